/*
 * Stores one hand position reading together with its time in milliseconds.
 */
namespace ManikinCommunication.Samples
{
    class HandPositionSample : Sample
    {
        private short handPosition;

        public override int MilliSeconds
        {
            get { return milliSeconds; }
            set { milliSeconds = value; }
        }

        public short HandPosition
        {
            get { return handPosition; }
            set { handPosition = value; }
        }

        /// <summary>
        /// The int position is cast to short, so in an unchecked context a value outside the short
        /// range wraps, e.g. 40000 becomes -25536.
        /// </summary>
        public HandPositionSample(int handPosition, int millis)
        {
            this.HandPosition = (short)handPosition;
            this.MilliSeconds = millis;
        }
    }
}
