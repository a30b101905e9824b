using System;

namespace ManikinCommunication.Samples
{
    /// <summary>
    /// Represents a CPR compression-sample. Holds depth and rate at an time (millis).
    /// </summary>
    internal class CompressionDepthAndRate : RateSample
    {
        private const Int16 SCORE_VARIABLE_COMPRESSION_TOO_SHALLOW = 200;
        private const Int16 SCORE_VARIABLE_COMPRESSION_LEANING = 60;
        private const Int16 SCORE_VARIABLE_COMPRESSION_RATE = 150;
        /// <summary>
        /// Bit flag in HandPosition meaning the hands were too low on the manikin.
        /// </summary>
        private const Int16 HANDPOSITION_ON_MANIKIN_TOO_LOW = 2;

        private Int16 maxDepth;
        private Int16 leaningDepth;
        private Int16 handPosition;
        private Boolean hasHandPositionError;
               

        /// <summary>
        /// Gets or sets the depth of the sample
        /// </summary>
        public Int16 MaxDepth
        {
            get { return maxDepth; }
            set { maxDepth = value; }
        }

        /// <summary>
        /// Gets or sets the leaningDepth of the sample
        /// </summary>
        public Int16 LeaningDepth
        {
            get { return leaningDepth; }
            set { leaningDepth = value; }
        }


        /// <summary>
        /// Gets or sets the handPosition of the sample
        /// </summary>
        public Int16 HandPosition
        {
            get { return handPosition; }
            set { handPosition = value; }
        }

        /// <summary>
        /// Gets or sets whether the sample has a hand position error
        /// </summary>
        public Boolean HasHandPositionError
        {
            get { return hasHandPositionError; }
            set { hasHandPositionError = value; }
        }

        /// <summary>
        /// Leaning depth and hand position are cast to Int16, so values outside -32768..32767 wrap
        /// instead of failing.
        /// </summary>
        public CompressionDepthAndRate(Int16 maxDepth, Int32 ratePM, Int32 leaningDepth, Int32 handPosition, Int32 millis, Boolean hasHandPositionError = false)
            : base(ratePM, millis)
        {
            this.maxDepth = maxDepth;
            this.leaningDepth = (Int16)leaningDepth;
            this.handPosition = (Int16)handPosition;
            this.hasHandPositionError = hasHandPositionError;
        }

        /// <summary>
        /// Tests only the too-low bit; for example HandPosition 6 (binary 110) reports an error, 5
        /// (101) does not.
        /// </summary>
        public Boolean HasErrorHandPosition()
        {
            return (HandPosition & HANDPOSITION_ON_MANIKIN_TOO_LOW) == HANDPOSITION_ON_MANIKIN_TOO_LOW;
        }
        
        /// <summary>
        /// True only when leaning depth is strictly greater than the limit; equal to the limit
        /// counts as no leaning.
        /// </summary>
        private Boolean HasLeaningDetection(Int16 leaningLimit)
        {
            return (leaningDepth > leaningLimit);
        }
    }
}
