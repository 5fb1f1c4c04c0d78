// Replacement of the maker's framework core (Solribex): written here from this module's callers,
// not the maker's code. Value types, task helpers, results and small collection helpers.
using System.Collections;
using System.Runtime.CompilerServices;

namespace Solribex;

/// <summary>
/// The unit value of a screen that takes no input or gives no output.
/// </summary>
public readonly struct Void
{
    public static readonly Void Value = default;
}

/// <summary>
/// WithSync resumes on the captured context after an await; NoSync resumes anywhere.
/// </summary>
public static class TaskExtensions
{
    public static ConfiguredTaskAwaitable WithSync(this Task task) => task.ConfigureAwait(true);

    public static ConfiguredTaskAwaitable<T> WithSync<T>(this Task<T> task) => task.ConfigureAwait(true);

    public static ConfiguredValueTaskAwaitable WithSync(this ValueTask task) => task.ConfigureAwait(true);

    public static ConfiguredTaskAwaitable NoSync(this Task task) => task.ConfigureAwait(false);

    public static ConfiguredTaskAwaitable<T> NoSync<T>(this Task<T> task) => task.ConfigureAwait(false);
}

/// <summary>
/// A value on success, or the warning that explains why there is none.
/// </summary>
public sealed class Result<TValue, TAviso>
{
    private readonly TValue value;
    private readonly TAviso aviso;
    private readonly bool sucesso;

    private Result(TValue value, TAviso aviso, bool sucesso)
    {
        this.value = value;
        this.aviso = aviso;
        this.sucesso = sucesso;
    }

    public static implicit operator Result<TValue, TAviso>(TValue value) => new(value, default, true);

    public static implicit operator Result<TValue, TAviso>(TAviso aviso) => new(default, aviso, false);

    /// <summary>
    /// On success gives the value and the default warning; otherwise the default value and the
    /// warning.
    /// </summary>
    public bool TryGetValue(out TValue value, out TAviso aviso)
    {
        value = this.value;
        aviso = this.aviso;
        return sucesso;
    }
}

/// <summary>
/// Holds subscriptions and other disposables and releases them all at once.
/// </summary>
public sealed class DisposableContainer : IEnumerable, IDisposable
{
    private readonly List<IDisposable> itens = [];

    public void Add(IDisposable disposable)
    {
        lock (itens) itens.Add(disposable);
    }

    public void Dispose()
    {
        IDisposable[] liberar;
        lock (itens)
        {
            liberar = [.. itens];
            itens.Clear();
        }

        foreach (var item in liberar)
        {
            item.Dispose();
        }
    }

    public IEnumerator GetEnumerator() => itens.GetEnumerator();
}

/// <summary>
/// One page of a query's results.
/// </summary>
public sealed record Pagina<T>(IReadOnlyList<T> Itens);

public static class EnumerableExtensions
{
    /// <summary>
    /// The position of the first item that matches, or -1 when none does.
    /// </summary>
    public static int IndexOf<T>(this IEnumerable<T> source, Func<T, bool> predicate)
    {
        var indice = 0;
        foreach (var item in source)
        {
            if (predicate(item))
            {
                return indice;
            }

            indice++;
        }

        return -1;
    }
}
