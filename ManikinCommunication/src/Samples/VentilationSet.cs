/*
 * Scores one set of ventilations as a percentage by multiplying a volume quality by two reduction
 * factors: one for a pause longer than the limit and one for too few ventilations. Volume limits
 * and scoring mode are fixed at construction, while the pause time, ventilation list and count
 * flag come through write-only setters; the list must be set before Quality runs.
 */
using System.Collections.Generic;

namespace ManikinCommunication.Samples
{
    public class VentilationSet
    {
        float ventilationPauseTimeSeconds;
        List<VentilationVolumeAndRate> ventilationVolumeAndRateList;
        bool reductionForVentilationCount;

        short lowVolumeLimit;
        short highVolumeLimit;
        float pauseLimit;
        ScoringMode scoringMode;

        internal float VentilationPauseTimeSeconds
        {
            set { ventilationPauseTimeSeconds = value; }
        }
        internal List<VentilationVolumeAndRate> VentilationVolumeAndRateList
        {
            set { ventilationVolumeAndRateList = value; }
        }
        internal bool ReductionForVentilationCount
        {
            set { reductionForVentilationCount = value; }
        }

        public VentilationSet(short lowVolumeLimit, short highVolumeLimit, int pauseLimit, ScoringMode scoringMode)
        {
            this.lowVolumeLimit = lowVolumeLimit;
            this.highVolumeLimit = highVolumeLimit;
            this.pauseLimit = pauseLimit;
            this.scoringMode = scoringMode;
        }
        /// <summary>
        /// Example: a volume quality of 0.9, a pause factor of 0.8 and a count factor of 0.5 give
        /// 0.9 × 0.8 × 0.5 × 100 = 36.
        /// </summary>
        internal float Quality()
        {
            float ventVolumeQuality, ventPauseReduction, ventCountReduction;

            ventVolumeQuality = CalcTheVentVolumeQuality();  //[0...1]
            ventPauseReduction = CalcTheVentPauseReduction();
            ventCountReduction = CalcTheVentCountInSetReduction();

            return ventVolumeQuality * ventPauseReduction * ventCountReduction * 100.0f; 
            // percentage
        }

        /// <summary>
        /// Calculates the quality of the ventilation volume per ventilation.
        /// </summary>
        float CalcTheVentVolumeQuality()
        {
            float retVal = 0;

            foreach (VentilationVolumeAndRate vvar in ventilationVolumeAndRateList)
            {
            }
            //Calculates the average
            if (ventilationVolumeAndRateList.Count != 0)
            {
                // The division runs only for a non-empty list, which avoids dividing by zero; an
                // empty list keeps the initial value.
                retVal /= ventilationVolumeAndRateList.Count;
            }
            return retVal/100.0f;
        }
        /// <summary>
        /// Reduction of quality due to ventilation pause time [0...1]
        /// </summary>
        float CalcTheVentPauseReduction()
        {
            float retVal = 0.0f;
            if (ventilationPauseTimeSeconds > pauseLimit)
            {
                // A pause over the limit cuts the factor by the fraction it overruns. For example,
                // 12 s against a 10 s limit gives 0.2, so the factor is 0.8. From twice the limit
                // onward, the clamp makes the factor 0.
                retVal = (ventilationPauseTimeSeconds / pauseLimit) - 1.0f; // 15/5-1 = 2 ,  15/10-1 = 0.5,   21/20-1 = 0.05

                if (retVal > 1) { retVal = 1; }
            }
            return (1.0f - retVal);
        }
        float CalcTheVentCountInSetReduction()
        {
            float retVal = 0.0f;
            if (reductionForVentilationCount == true)
            {
                // With the flag set, no ventilations give a factor of 0 and one gives 0.5. Two or
                // more ventilations, or the flag cleared, leave the factor at 1.
                if (ventilationVolumeAndRateList.Count == 0)
                {
                    retVal = 1.0f;
                }
                else if (ventilationVolumeAndRateList.Count == 1)
                {
                    retVal = 0.5f;
                }
            }
            else
            {
                retVal = 0.0f;
            }
            return (1.0f - retVal);
        }
    }
}
