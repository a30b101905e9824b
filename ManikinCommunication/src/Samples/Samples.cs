/*
 * Defines two kinds of Sample that each override MilliSeconds to read and write the inherited
 * milliSeconds field. CompressionSample carries a depth and a hand position. HandsoffTimeSample
 * carries a fractional hands-off time and a flag marking the last sample of a test.
 */
using System;

namespace ManikinCommunication.Samples
{
    internal class CompressionSample : Sample
    {
        private Int32 depth;
        private Int16 handPosition;

        public int Depth
        {
            get { return depth; }
            set { depth = value; }
        }

        /// <summary>
        /// Gets or sets the length of the Sample-duration
        /// </summary>
        public override int MilliSeconds
        {
            get { return milliSeconds; }
            set { milliSeconds = value; }
        }

        public Int16 HandPosition
        {
            get { return handPosition; }
            set { handPosition = value; }
        }

        /// <summary>
        /// Delegates to the full constructor with a hand position of 0.
        /// </summary>
        public CompressionSample(Int32 depth, Int32 millis)
            : this(depth, millis, 0) { }

        public CompressionSample(Int32 depth, Int32 millis, Int16 handpos)
        {
            this.Depth = depth;
            this.MilliSeconds = millis;
            this.HandPosition = handpos;
        }
    }

    internal class HandsoffTimeSample : Sample
    {
        private float handsoffTime;
        private bool isSampleLastInTest;
        public override int MilliSeconds
        {
            get { return milliSeconds; }
            set { milliSeconds = value; }
        }

        public float HandsoffTime
        {
            get { return handsoffTime; }
            set { handsoffTime = value; }
        }

        /// <summary>
        /// Math.Round rounds halves to even, so 2.5 gives 2 and 3.5 gives 4; the setter stores the
        /// int as a whole-valued float.
        /// </summary>
        public int HandsoffTimeInt
        {
            get { return Convert.ToInt32(Math.Round(handsoffTime)); }
            set { handsoffTime = value; }
        }

        public bool IsSampleLastInTest
        {
            get { return isSampleLastInTest; }
            set { isSampleLastInTest = value; }
        }
        /// <summary>
        /// Assigns through the properties, so the overridden MilliSeconds setter fills the base
        /// field.
        /// </summary>
        public HandsoffTimeSample(float handsoffTime, int millis, bool lastSampleDuringTest)
        {
            this.HandsoffTime = handsoffTime;
            this.MilliSeconds = millis;
            this.IsSampleLastInTest = lastSampleDuringTest;
        }
    }
}
