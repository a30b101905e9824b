/*
 * Holds session statistics that the manikin fills by reference. StopTest presets
 * sessionDurationInSeconds to -1 and treats any non-negative value as a completed read.
 */
namespace ManikinCommunication
{
    public struct GuidelineIndependentStatsStruct
    {
        public int sessionDurationInSeconds;
        public int numCompsTotal;
        public int numCompCycles;
        public int sessionCompInactivityNumPeriods;
        public int averageCompDepth;
        public int averageReleaseDepth;
        public int averageCompRate;
        public int percentGoodHandpos;
        public int totalCompInactivityTime;
        public int averageCompInactivityTime;
        public int numVentsTotal;
        public int numVentCycles;
        public int averageVentilationVolume;
        public int averageVentilationRate;
    }
}
