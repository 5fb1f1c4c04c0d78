using System.Collections.Generic;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Pulverizacao.Utils;

/// <summary>
/// Extensões para manipulação de coleções na pulverização.
/// </summary>
public static class PulverizacaoExtensions
{
    /// <summary>
    /// Adiciona todos os elementos de uma coleção fonte em uma coleção destino.
    /// </summary>
    /// <typeparam name="T">Tipo dos elementos da coleção.</typeparam>
    /// <param name="destination">Coleção destino onde os elementos serão adicionados.</param>
    /// <param name="source">Coleção fonte com os elementos a serem adicionados.</param>
    public static void AddRange<T>(this ICollection<T> destination, IEnumerable<T> source)
    {
        // A null source or destination makes this a silent no-op rather than an exception, so
        // callers never need their own null checks.
        if (source == null || destination == null)
        {
            return;
        }

        // Items are added one at a time in source order, and duplicates are kept unless the
        // destination itself rejects them.
        foreach (var item in source)
        {
            destination.Add(item);
        }
    }
}
