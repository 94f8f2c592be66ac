namespace Microsoft.MobileDevices.Utils
{
    /// <summary>
    /// SpecialSymbol is fixed at 0, and the other values follow in declared order.
    /// </summary>
    public enum ProblemCharacterType
    {
        SpecialSymbol = 0,
        TrailByte,
        BoundaryCharacter,
        DoubleByteSpace
    }

    /// <summary>
    /// The values are set explicitly, so reordering the members leaves their numbers unchanged.
    /// </summary>
    public enum TestScenario
    {
        General = 0,
        Filename = 1,
        Network = 2,
        ConvertRoundTrip = 3,
        WhitespaceProcessing = 4,
        TextDisplay = 5
    }
}
