using System;

namespace ManikinCommunication.Samples
{
    /// <summary>
    /// Represents a CPR ventilation-sample. Holds volume and rate at an time (millis).
    /// </summary>
    internal class VentilationVolumeAndRate : RateSample
    {
        private const Int16 SCORE_VARIABLE_VENTILATION_VOLUME = 200;
        private Int16 maxVolume;

        /// <summary>
        /// Gets or sets the volume of the sample
        /// </summary>
        public Int16 MaxVolume
        {
            get { return maxVolume; }
            set { maxVolume = value; }
        }

        /// <summary>
        /// Volume is taken as Int16, so callers must convert before passing larger values.
        /// </summary>
        public VentilationVolumeAndRate(Int16 maxVol, Int32 ratePM, Int32 millis)
            : base(ratePM, millis)
        {
            this.maxVolume = maxVol;
        }

    }
}
