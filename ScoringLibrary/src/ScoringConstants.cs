namespace ScoringLibrary
{
    /// <summary>
    /// Every scoring constant that the guideline does not give, kept here in one place. The limits
    /// come from the guideline; these are chosen values: how far past a limit a part falls to its
    /// lowest score, how steep the curve between the two is, what each part weighs, and how
    /// compressions and ventilations are weighed against each other in the CPR score.
    /// </summary>
    internal static class ScoringConstants
    {
        // The sigmoid width of a setting is this over the span between its limits, so the curve
        // runs from about e^-4 to e^4 whatever the span.
        internal const float SigmoidSteepness = 8f;

        // Distances past a guideline limit where a part reaches its lowest score.
        internal const short DepthMargin = 10;               // mm
        internal const short CompressionRateMargin = 20;     // per minute
        internal const short LeaningMargin = 10;             // mm above the leaning limit
        internal const short VolumeMargin = 200;             // ml
        internal const short VentilationRateMargin = 4;      // per minute

        // Percentages of compressions with the hands in place: lowest score at or below the first,
        // full score at the second.
        internal const short HandPositionLow = 50;
        internal const short HandPositionHigh = 100;

        // Flow fraction (hands-on percentage): CPR, and compressions only, where no ventilation
        // pauses are planned.
        internal const short FlowFractionLow = 40;
        internal const short FlowFractionHigh = 60;
        internal const short FlowFractionCompressionOnlyLow = 60;
        internal const short FlowFractionCompressionOnlyHigh = 80;

        // Compressions per set (30:2, or 15:2 for two rescuers on an infant): full score within
        // the tolerance, lowest past the margin. Two ventilations per set, no tolerance.
        internal const short CompressionsPerSet = 30;
        internal const short InfantTwoRescuerCompressionsPerSet = 15;
        internal const short CompressionsPerSetTolerance = 2;
        internal const short CompressionsPerSetMargin = 3;
        internal const short VentilationsPerSet = 2;
        internal const short VentilationsPerSetMargin = 1;

        // Percentage of the test time spent moving between compressions and ventilations.
        internal const short TransitionLow = 10;
        internal const short TransitionHigh = 30;

        // Weights: the compression parts add up to 1, as do the ventilation parts; a part's
        // reduction is at most its weight. The transition score stands on its own.
        internal const float DepthWeight = 0.35f;
        internal const float CompressionRateWeight = 0.25f;
        internal const float LeaningWeight = 0.1f;
        internal const float HandPositionWeight = 0.1f;
        internal const float FlowFractionWeight = 0.1f;
        internal const float CompressionsPerSetWeight = 0.1f;
        internal const float VolumeWeight = 0.6f;
        internal const float VentilationRateWeight = 0.2f;
        internal const float VentilationsPerSetWeight = 0.2f;
        internal const float TransitionWeight = 1f;

        // Share of the compression score in the CPR score when both are given.
        internal const float CompressionWeighting = 0.75f;
    }
}
