/*
 * Holds one CPR guideline's thresholds as plain fields: level limits, per-minute rate bounds,
 * per-rescuer counts, crossover and inactivity times, and flow-fraction percentages. RamsManikin
 * gets a value of this type from the analyser's active guideline and copies selected fields into
 * the manikin's limit call, mixing them with fixed numbers. The short versus int field types
 * decide the numeric type that call receives.
 */
namespace ManikinCommunication
{
    struct CprGuidelineStruct
    {
        public string guidelineName;
        public int CirculationCheckTimeMin;
        public short CompressionLevelAttempt;
        public short CompressionLevelLeaning;
        public short CompressionLevelLimitLow;
        /// <summary>
        /// When this value is uploaded to the manikin it is capped with Math.Min at 255, so 300 is
        /// sent as 255. CompressionPrMinMax gets the same cap.
        /// </summary>
        public short CompressionLevelLimitHigh;
        public short CompressionLevelHysteresis;
        public short InflationsLevelAttempt;
        public short InflationsLevelLimitLow;
        /// <summary>
        /// The O2 variants of the low and high inflation limits, and all four increment rates, are
        /// not part of the limit upload in RamsManikin. Only the non-O2 low and high limits are
        /// sent.
        /// </summary>
        public short InflationsLevelLimitLowO2;
        public short InflationsLevelLimitHigh;
        public short InflationsLevelLimitHighO2;
        public short InflationsLevelHysteresis;
        public short InflationsIncrateFast;
        public short InflationsIncrateSlow;
        public short InflationsIncrateFastO2;
        public short InflationsIncrateSlowO2;
        public short CompressionPrMinMin;
        public short CompressionPrMinMax;
        public short InflationsPrMinRateMin;
        public short InflationsPrMinRateMax;
        public short InflationCountMinOneRescuer;
        public short InflationCountNomOneRescuer;
        public short InflationCountMaxOneRescuer;
        public short InflationCountMinTwoRescuer;
        public short InflationCountNomTwoRescuer;
        public short InflationCountMaxTwoRescuer;
        public short CompressionsCountMinOneRescuer;
        public short CompressionsCountNomOneRescuer;
        public short CompressionsCountMaxOneRescuer;
        public short CompressionsCountMinTwoRescuer;
        public short CompressionsCountNomTwoRescuer;
        public short CompressionsCountMaxTwoRescuer;
        public int XoverComp2VentTimeOneRescuer;
        public int XoverComp2VentTimeTwoRescuer;
        public int XoverVent2CompTimeOneRescuer;
        public int XoverVent2CompTimeTwoRescuer;
        public int CompressionInactivityTimeMax;
        public int InflationsInactivityTimeMax;
        public short InflationsPrMinRateMinSingleRescuerCPR;
        public short InflationsPrMinRateMaxSingleRescuerCPR;
        public short InflationsPrMinRateMinTwoRescuerCPR;
        public short InflationsPrMinRateMaxTwoRescuerCPR;
        public short FlowFractionPercentCompressionsOnly;
        public short FlowFractionPercentSingleRescuerCPR;
        public short FlowFractionPercentTwoRescuerCPR;
    }
}
