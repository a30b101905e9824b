/*
 * Holds guideline-dependent performance figures that the manikin fills by reference. StopTest
 * presets depthAdequatePerformance and volumeAdequatePerformance to -1. It keeps polling until at
 * least one of them is non-negative, so these two act as readiness markers.
 */
namespace ManikinCommunication
{
    public struct GuidelineDependentStatsStruct
    {
        public int depthAdequatePerformance;
        public int correctReleasePerformance;
        public int compRateOKPerformance;
        public int compRateLowPerformance;
        public int volumeAdequatePerformance;
        public int volumeInsufficientPerformance;
        public int ventRateOKOngoingCompsPerformance;
        public int ventRateHighOngoingCompsPerformance;
        public int ventRateOKVentsOnlyPerformance;
        public int ventRateHighVentsOnlyPerformance;
        public int ventCorrectInflationTimePerformance;
        public int ventTooFastInflationTimePerformance;
        public int strokeLengthAdequatePerformance;
    }
}
