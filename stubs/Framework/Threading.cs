// Replacement of the maker's framework threading helpers: written here from this module's callers,
// not the maker's code.
using System.Runtime.CompilerServices;

namespace Solribex.Threading;

public static class ContextSwitcher
{
    /// <summary>
    /// Awaiting the result continues on the given context, at once when it is already current.
    /// </summary>
    public static SynchronizationContextAwaiter SwitchTo(this SynchronizationContext context) => new(context);
}

public readonly struct SynchronizationContextAwaiter(SynchronizationContext context) : INotifyCompletion
{
    public SynchronizationContextAwaiter GetAwaiter() => this;

    public bool IsCompleted => SynchronizationContext.Current == context;

    public void OnCompleted(Action continuation) => context.Post(_ => continuation(), null);

    public void GetResult()
    {
    }
}
