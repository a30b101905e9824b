/*
 * Names the setting tables in one enum whose members take implicit integer values in declaration
 * order, counting up from zero.
 */
namespace ManikinCommunication
{
    public enum SettingTables
    {
        /// <summary>
        /// Implicit values start here at 0, so ShowCompressionRatio is 11 and Version is 12.
        /// </summary>
        TestTime,
        Scoring,
        Cpr,
        CompressionDepth,
        CompressionRate,
        VentilationVolume,
        VentilationRate,
        InactivityTime,
        HandsOffTime,
        ScoreLevel,
        MetricUnit,
        ShowCompressionRatio,

        //SET_TABLE_VALUE.DM_178 = 101B 201H = 12
        Version,

        /* added with version 3.1.0 */
        CompressionAttemptDepth,
        CompressionAcceptableLeaningDepth,
        VentilationAttemptVolume,

        /* added with version 3.3.0 */
        CompressionDepthRangeMin,
        /// <summary>
        /// CompressionAttemptDepth through VentilationAttemptVolume take 13 to 15, and
        /// CompressionDepthRangeMin takes 16, so this member is 17.
        /// </summary>
        CompressionDepthRangeMax,
        CompressionDepthDefault,
        CompressionRateRangeMin,
        CompressionRateRangeMax,
        CompressionRateDefault,
        VentilationVolumeRangeMin,
        VentilationVolumeRangeMax,
        VentilationVolumeDefault,
        VentilationRateRangeMin,
        VentilationRateRangeMax,
        VentilationRateDefault,
        VentilationRateSingleRescuerCPR,
        VentilationRateTwoRescuerCPR,
        CompressionsPerSetSingleRescuerCPR,
        CompressionsPerSetTwoRescuerCPR,
        FlowFractionPercentCompressionsOnly,
        FlowFractionPercentSingleRescuerCPR,
        /// <summary>
        /// This last member is 34; adding new members only after it leaves every earlier value
        /// unchanged.
        /// </summary>
        FlowFractionPercentTwoRescuerCPR,
    }
}
