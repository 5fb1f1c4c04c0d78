// Replacement of the maker's framework length quantity: written here from this module's callers,
// not the maker's code.
namespace Solribex.Mathematics.Model.Dimensions.Length;

/// <summary>
/// A length in metres.
/// </summary>
public readonly struct Metre(double value)
{
    public double Value { get; } = value;
}
