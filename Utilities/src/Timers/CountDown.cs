/*
 * Counts down from a given number of seconds with a once-per-second WinForms timer, passing the
 * remaining time as mm:ss text to SetTimerText. At zero it calls CallBackWhenFinishedCountDown.
 * The timer is created disabled, and StartTimer only records the start time, so the Timer property
 * must be started separately. At zero, the tick handler is removed and the timer is stopped and
 * disposed.
 */
using System;
using System.Windows.Forms;

namespace Utilities.Timers
{
    public class CountDown
    {
        private System.Windows.Forms.Timer       timer;
        public System.Action CallBackWhenFinishedCountDown; 
        public System.Action<string>              SetTimerText;
        DateTime m_startTime;
        DateTime m_totalTime;

        public CountDown(int seconds)
        {
            try
            {
                // The duration is stored as a DateTime whose ticks equal the total time. A
                // negative seconds value makes this throw, and the exception is caught below.
                this.m_totalTime = new DateTime(TimeSpan.TicksPerSecond * seconds);
                SetupTimer();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + "Seconds is: " + seconds + "\n\n\n Details: " + e.StackTrace, "Error 6");
            }
        }//Ctor

        private void SetupTimer()
        {
            this.timer = new System.Windows.Forms.Timer();
            this.timer.Interval = 1000; //Every second
            this.timer.Enabled = false;           
            this.timer.Tick += TimerTick;
        }
        public void StartTimer()
        {
            m_startTime = DateTime.Now;
        }


        private void TimerTick(object sender, EventArgs e)
        {
            ShowTimerText();
        }
        private void StopTheTick()
        {
            this.timer.Tick -= TimerTick; //Stop the Tick
            ExitCountDown();
        }
        void ExitCountDown()
        {
            timer.Stop();
            timer.Dispose();
            if (CallBackWhenFinishedCountDown != null)
            {
                CallBackWhenFinishedCountDown.Invoke();
            }
        }
        public System.Windows.Forms.Timer Timer
        { get { return timer; } }

        public void ShowTimerText()
        {
            try
            {
                // If more than a day has passed since m_startTime, as with the default value when
                // StartTimer was never called, the start resets to now.
                if ((DateTime.Now - m_startTime).Ticks > TimeSpan.TicksPerDay)
                {
                    m_startTime = DateTime.Now;
                }
                // Remaining ticks are clamped at zero: for example, 90 seconds total after 30
                // elapsed leaves 60 seconds, shown as 01:00.
                long ticksLeft =  Math.Max( (m_totalTime.Ticks - (DateTime.Now - m_startTime).Ticks),0);

                DateTime timeLeft = new DateTime(ticksLeft);
                string result = timeLeft.ToString("mm:ss");
                if (SetTimerText != null)
                {
                    SetTimerText.Invoke(result);
                }
                // The countdown finishes with or without a text callback.
                if (ticksLeft == 0)
                {
                    StopTheTick();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + "\n\n\n Details: " + e.StackTrace, "Error 5");
            }
        }
    }
}
