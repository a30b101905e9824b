/*
 * Records one ventilation volume with its millisecond timestamp, overriding the base time property
 * to read and write the inherited milliSeconds field. The constructor leaves ErrorFlag false; only
 * its setter changes it.
 */
namespace ManikinCommunication.Samples
{
     class VentilationSample : Sample
     {
         int volume;
         bool errorFlag;

         public int Volume
         {
             get { return volume; }
             set { volume = value; }
         }

         public bool ErrorFlag
         {
             get { return errorFlag; }
             set { errorFlag = value; }
         }

         public override int MilliSeconds
         {
             get { return milliSeconds; }
             set { milliSeconds = value; }
         }

         public VentilationSample(int vol, int millis)
         {
             Volume = vol;
             MilliSeconds = millis;
         }
     }
}
