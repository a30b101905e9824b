/*
 * Records a compression depth error at a timestamp and computes how far the base level lies from
 * the limit it missed.
 */
namespace ManikinCommunication.Samples
{
    class CompressionDepthErrorSample : Sample
    {
        short baseLevel;
        bool isTooLittle;
        bool isTooMuch;
        int minDepthLimit;
        int maxDepthLimit;
        int acceptableLeaningLimit;

        public override int MilliSeconds
        {
            get { return milliSeconds; }
            set { milliSeconds = value; }
        }
      
        public short BaseLevel
        {
            get { return baseLevel; }
            set { baseLevel = value; }
        }
        
        /// <summary>
        /// Computed on every read, so a later change to BaseLevel changes the result.
        /// </summary>
        public int ErrorValue
        {
            get
            {
                return CalculateTheErrorValue();
            }
        }

        public CompressionDepthErrorSample(int timeStamp, short baseLevel, bool isTooLittle, bool isTooMuch,
               int minDepthLimit, int maxDepthLimit, int acceptableLeaningLimit)
        {
            MilliSeconds = timeStamp;
            BaseLevel = baseLevel;
            this.isTooLittle = isTooLittle;
            this.isTooMuch = isTooMuch;
            this.minDepthLimit = minDepthLimit;
            this.maxDepthLimit = maxDepthLimit;
            this.acceptableLeaningLimit = acceptableLeaningLimit;
        }

        /// <summary>
        /// Chooses exactly one limit: the minimum if too little, otherwise the maximum if too much,
        /// otherwise the leaning limit. Too little wins when both flags are set. minDepthLimit 50
        /// with baseLevel 40 and isTooLittle gives 10; maxDepthLimit 60 with baseLevel 70 and
        /// isTooMuch gives -10.
        /// </summary>
        private int CalculateTheErrorValue()
        {
            int retVal = 0;

            if (isTooLittle)
            {
                retVal = minDepthLimit - baseLevel;
            }
            else if (isTooMuch)
            {
                retVal = maxDepthLimit - baseLevel;
            }
            else
            {
                retVal = acceptableLeaningLimit - baseLevel;
            }
            return retVal;
        }
    }
}
