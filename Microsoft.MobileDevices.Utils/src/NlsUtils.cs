/*
 * Kinds of problem characters, starting with SpecialSymbol at zero.
 */
namespace Microsoft.MobileDevices.Utils
{
    public enum ProblemCharacterType
    {
        SpecialSymbol = 0,
        TrailByte,
        BoundaryCharacter,
        DoubleByteSpace
    }
}
