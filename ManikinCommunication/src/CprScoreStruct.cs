/*
 * Carries CPR scores from the manikin. RamsManikin fills six fields from integers and treats a
 * negative overallScore as not yet read.
 */
namespace ManikinCommunication
{
    public struct CprScoreStruct
    {
        public float overallScore;
        public float compressionScore;
        public float ventilationScore;
        public float flowFractionScore;
        public float flowFractionPercentage;
        public bool isAEDModeScoring;
        public int worstErrorEnum;
        public float transitionScore;
    }
}
