/*
 * Timestamped rate samples for compressions and ventilations, ordered in time by their
 * MilliSeconds value through CompareTo so that mixed sample types can be sorted together.
 * RateSample adds a rate per minute, and the ventilation sample also carries a moving-average rate
 * as a double.
 */
using Utilities;

namespace ManikinCommunication.Samples
{
    //Base
    internal abstract class Sample : System.IComparable<Sample>
    {
        protected int milliSeconds;

        public abstract int MilliSeconds { get; set; }

        /// <summary>
        /// Compares only the timestamps, so two samples taken at the same millisecond compare equal
        /// whatever their rates are.
        /// </summary>
        public int CompareTo(Sample otherSample)
        {
            return this.MilliSeconds.CompareTo(otherSample.MilliSeconds);
        }
    }
    internal class RateSample : Sample
    {
        protected int ratePerMinute;

        public int RatePerMinute
        {
            get { return ratePerMinute; }
            set { ratePerMinute = value; }
        }
        public override int MilliSeconds
        {
            get { return milliSeconds; }
            set { milliSeconds = value; }
        }
        public RateSample(int ratePM, int millis)
        {
            RatePerMinute = ratePM;
            milliSeconds = millis;
        }
    }
    //Compression
    internal class CompressionRateSample : RateSample
    {
        public CompressionRateSample(int ratePM, int millis)
            : base(ratePM, millis)
        {
        }
    }
    //Ventilation
    internal class VentilationRateSample : RateSample
    {
        public double ratePM_MovingAverage_Double;

        public VentilationRateSample(int ratePM, int millis, double ratePM_MovingAverage_Double)
            : base(ratePM, millis)
        {
            this.ratePM_MovingAverage_Double = ratePM_MovingAverage_Double;
        }
    }
}
