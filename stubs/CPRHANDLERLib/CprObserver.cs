// Stand-in for CprObserver of the outside library CPRHANDLERLib (a CPR event detector that cannot be
// had here). Written from the calls in ManikinCommunication/src/Analyse.cs only: it turns the raw
// compression depth (mm) and ventilation volume (ml) samples into attempt, peak, release, rate,
// hands-off and series events, raised synchronously from AddCompSample / AddVentSample, and keeps
// the session averages that Analyse reads at the end of a test.
using System;
using System.Collections.Generic;
using System.Linq;

namespace CPRHANDLERLib
{
    public delegate void AttemptedEventHandler(bool isCompression, int timeStamp, bool hasDutyCycleInfo, bool poorDutyCycle, short mvAvgDutyCycle);
    public delegate void CompletedEventHandler(bool isCompression, int timeStamp, bool hadError, bool incompleteRelease, short releaseLevel);
    public delegate void HandsOffEventHandler(int milliseconds);
    public delegate void RateUpdateEventHandler(bool isCompression, int timeStamp, float ratePerMin, bool hasError, bool isTooSlow);
    public delegate void LevelMaxReachedEventHandler(bool isCompression, int timeStamp, short levelMax, bool hasLevelError, bool isTooLittle, bool hasPositionError, short posError);

    public class CprObserver
    {
        /// <summary>
        /// A release that stays this long within the hysteresis of its lowest level is complete.
        /// </summary>
        private const int SettleMilliseconds = 500;

        private enum Phase { Idle, Rising, Releasing }

        /// <summary>
        /// Limits and state of one signal (compression or ventilation).
        /// </summary>
        private class Channel
        {
            public readonly bool IsCompression;
            public short Attempt, Leaning, Low, High, LowO2, HighO2, Hysteresis, RateMin, RateMax;
            public int BreakMilliseconds, InactivityMilliseconds;
            public short AverageLength = 3, ShortAverageLength = 3;

            public Phase Phase = Phase.Idle;
            public short LastLevel = short.MaxValue, Max, Min, PosError;
            public bool LevelError;
            public int RiseStartTs = -1, PeakTs, MinTs, LastAttemptTs = -1, LastItemTs, RunStart;
            public bool SeriesOpen;
            public int SeriesCount;

            public readonly List<float> Peaks = new List<float>();
            public readonly List<float> Intervals = new List<float>();
            public readonly List<float> PushTimes = new List<float>();
            public readonly List<float> RelaxTimes = new List<float>();

            public Channel(bool isCompression)
            {
                IsCompression = isCompression;
            }
        }

        private readonly Channel comp = new Channel(true);
        private readonly Channel vent = new Channel(false);
        private bool compLimitsSet, ventLimitsSet, rateLimitsSet, compRatioSet, ventRatioSet, timeoutsSet;
        private short dutyCycleMin, dutyCycleMax;
        private int lastTimeStamp = -1;
        private int pauseStart = -1, pauseReported, lastHandsOffTs = -1, handsOffTotal;

        public event AttemptedEventHandler Attempted;
        public event CompletedEventHandler Completed;
        public event HandsOffEventHandler HandsOff;
        public event RateUpdateEventHandler RateUpdate;
        public event LevelMaxReachedEventHandler LevelMaxReached;

        public bool Initialized
        {
            get { return compLimitsSet && ventLimitsSet && rateLimitsSet && compRatioSet && ventRatioSet && timeoutsSet; }
        }

        public bool HandsOffEnabled { get; set; }

        /// <summary>
        /// Hands-off time of the session in seconds, the pause still going on included.
        /// </summary>
        public float HandsOffTimeTotalAll
        {
            get { return (handsOffTotal + (comp.Phase == Phase.Idle && pauseReported > 0 ? lastTimeStamp - pauseStart : 0)) / 1000f; }
        }

        /// <summary>
        /// handsOffDelay: a pause in compressions longer than this is hands-off and breaks the rate.
        /// dutyCycleMin/Max: percent of the cycle spent pushing; 0 and 0 turn the check off.
        /// </summary>
        public bool SetCompLimitsEx(short attempt, short leaning, short low, short high, short hysteresis,
                                    int handsOffDelay, int dutyCycleMin, int dutyCycleMax)
        {
            if (attempt < 0 || leaning < 0 || low > high || hysteresis < 0 || handsOffDelay < 0 || dutyCycleMin > dutyCycleMax)
            {
                return compLimitsSet = false;
            }
            comp.Attempt = attempt;
            comp.Leaning = leaning;
            comp.Low = low;
            comp.High = high;
            comp.Hysteresis = hysteresis;
            comp.BreakMilliseconds = handsOffDelay;
            this.dutyCycleMin = (short)dutyCycleMin;
            this.dutyCycleMax = (short)dutyCycleMax;
            return compLimitsSet = true;
        }

        /// <summary>
        /// A breath whose volume does not fall back to the attempt level counts as an incomplete
        /// release; breaths further apart than timeoutMs start a new rate run. The inflation rate
        /// limits are taken but not judged here.
        /// </summary>
        public bool SetVentLimits(short attempt, short low, short lowO2, short high, short highO2, short hysteresis,
                                  int timeoutMs, short incRateFast, short incRateSlow, short incRateFastO2, short incRateSlowO2)
        {
            if (attempt < 0 || low > high || lowO2 > highO2 || hysteresis < 0 || timeoutMs < 0)
            {
                return ventLimitsSet = false;
            }
            vent.Attempt = vent.Leaning = attempt;
            vent.Low = low;
            vent.LowO2 = lowO2;
            vent.High = high;
            vent.HighO2 = highO2;
            vent.Hysteresis = hysteresis;
            vent.BreakMilliseconds = timeoutMs;
            return ventLimitsSet = true;
        }

        public bool SetRateLimits(short compMin, short compMax, short ventMin, short ventMax)
        {
            if (compMin < 0 || compMin > compMax || ventMin < 0 || ventMin > ventMax)
            {
                return rateLimitsSet = false;
            }
            comp.RateMin = compMin;
            comp.RateMax = compMax;
            vent.RateMin = ventMin;
            vent.RateMax = ventMax;
            return rateLimitsSet = true;
        }

        /// <summary>
        /// Items per series for one and two rescuers. Only checked for order: series are counted,
        /// not judged.
        /// </summary>
        public bool SetRatioLimits(bool isCompression, short min1, short nom1, short max1, short min2, short nom2, short max2)
        {
            bool ok = 0 <= min1 && min1 <= nom1 && nom1 <= max1 && 0 <= min2 && min2 <= nom2 && nom2 <= max2;
            if (isCompression)
            {
                compRatioSet = ok;
            }
            else
            {
                ventRatioSet = ok;
            }
            return ok;
        }

        /// <summary>
        /// A series of compressions or ventilations closes when the other kind starts or after its
        /// inactivity time. The crossover times are taken but not judged here.
        /// </summary>
        public bool SetTimeoutLimits(int comp2VentOne, int comp2VentTwo, int vent2CompOne, int vent2CompTwo,
                                     int compInactivity, int ventInactivity)
        {
            if (comp2VentOne < 0 || comp2VentTwo < 0 || vent2CompOne < 0 || vent2CompTwo < 0 || compInactivity < 0 || ventInactivity < 0)
            {
                return timeoutsSet = false;
            }
            comp.InactivityMilliseconds = compInactivity;
            vent.InactivityMilliseconds = ventInactivity;
            return timeoutsSet = true;
        }

        public void set_MovingAverageLength(bool isCompression, short length)
        {
            (isCompression ? comp : vent).AverageLength = Math.Max((short)1, length);
        }

        public void set_MovingAverageShortLength(bool isCompression, short length)
        {
            (isCompression ? comp : vent).ShortAverageLength = Math.Max((short)1, length);
        }

        /// <summary>
        /// Clears the session (averages, series, hands-off) and keeps the limits. An item in
        /// progress goes on and counts in the new session, so this may be called from an event.
        /// The flag is not used.
        /// </summary>
        public void Reset(bool all)
        {
            foreach (Channel ch in new[] { comp, vent })
            {
                ch.Peaks.Clear();
                ch.Intervals.Clear();
                ch.PushTimes.Clear();
                ch.RelaxTimes.Clear();
                ch.RunStart = 0;
                ch.SeriesCount = 0;
                ch.SeriesOpen = ch.Phase != Phase.Idle;
                if (ch.Phase == Phase.Idle)
                {
                    ch.LastAttemptTs = -1;
                }
            }
            handsOffTotal = 0;
            pauseReported = 0;
            lastHandsOffTs = -1;
            pauseStart = comp.Phase == Phase.Idle ? lastTimeStamp : -1;
        }

        /// <summary>
        /// Closes the open compression or ventilation series, so it is counted.
        /// </summary>
        public void ForcePendingSeriesCompletedEvent()
        {
            CloseSeries(comp);
            CloseSeries(vent);
        }

        public void AddCompSample(int timeStamp, short depth, short handPosition, bool reserved)
        {
            AddSample(comp, timeStamp, depth, handPosition);

            // Hands-off: the time since the last release, once it is longer than the delay,
            // reported at every new whole second.
            if (comp.Phase != Phase.Idle)
            {
                return;
            }
            if (pauseStart < 0)
            {
                pauseStart = timeStamp;
            }
            int pause = timeStamp - pauseStart;
            if (HandsOffEnabled && pause > 0 && pause >= comp.BreakMilliseconds && timeStamp != lastHandsOffTs
                && (pauseReported == 0 || pause / 1000 != pauseReported / 1000))
            {
                pauseReported = pause;
                lastHandsOffTs = timeStamp;
                HandsOff?.Invoke(pause);
            }
        }

        /// <summary>
        /// withOxygen selects the O2 volume limits.
        /// </summary>
        public void AddVentSample(int timeStamp, short volume, bool withOxygen)
        {
            AddSample(vent, timeStamp, volume, 0, withOxygen);
        }

        public float get_AverageLevel(bool isCompression, bool movingAverage)
        {
            Channel ch = isCompression ? comp : vent;
            return Mean(ch.Peaks, movingAverage ? ch.AverageLength : ch.Peaks.Count);
        }

        public float get_AverageCompressionRate(bool movingAverage)
        {
            int n = movingAverage ? Math.Min(comp.AverageLength, comp.Intervals.Count - comp.RunStart) : comp.Intervals.Count;
            float interval = Mean(comp.Intervals, n);
            return interval > 0 ? 60000f / interval : 0f;
        }

        /// <summary>
        /// Push time over release time of the compressions (0 without data). The int is not used.
        /// </summary>
        public float get_AverageCompRelaxRatio(bool movingAverage, int unused)
        {
            int n = movingAverage ? comp.AverageLength : comp.RelaxTimes.Count;
            float relax = Mean(comp.RelaxTimes, n);
            return relax > 0 ? Mean(comp.PushTimes, n) / relax : 0f;
        }

        public int get_ItemSeriesCount(bool isCompression)
        {
            return (isCompression ? comp : vent).SeriesCount;
        }

        private void AddSample(Channel ch, int ts, short level, short handPosition, bool withOxygen = false)
        {
            lastTimeStamp = ts;
            foreach (Channel other in new[] { comp, vent })
            {
                if (other.SeriesOpen && other.Phase == Phase.Idle && other.InactivityMilliseconds > 0
                    && ts - other.LastItemTs > other.InactivityMilliseconds)
                {
                    CloseSeries(other);
                }
            }

            if (ch.Phase == Phase.Idle)
            {
                if (level > ch.Attempt)
                {
                    StartItem(ch, ts, level, handPosition);
                }
                else if (level <= ch.LastLevel || ch.RiseStartTs < 0)
                {
                    ch.RiseStartTs = ts;
                }
                ch.LastLevel = level;
                return;
            }

            if (handPosition == 2)
            {
                ch.PosError |= 2;
            }
            if (ch.Phase == Phase.Rising)
            {
                if (level > ch.Max)
                {
                    ch.Max = level;
                    ch.PeakTs = ts;
                }
                else if (level < ch.Max - ch.Hysteresis || level <= 0)
                {
                    short low = withOxygen ? ch.LowO2 : ch.Low;
                    short high = withOxygen ? ch.HighO2 : ch.High;
                    bool tooLittle = ch.Max < low;
                    ch.LevelError = tooLittle || ch.Max > high;
                    ch.Peaks.Add(ch.Max);
                    ch.Phase = Phase.Releasing;
                    ch.Min = level;
                    ch.MinTs = ts;
                    LevelMaxReached?.Invoke(ch.IsCompression, ch.PeakTs, ch.Max, ch.LevelError, tooLittle, ch.PosError != 0, ch.PosError);
                }
            }
            if (ch.Phase == Phase.Releasing)
            {
                if (level < ch.Min)
                {
                    ch.Min = level;
                    ch.MinTs = ts;
                }
                if (level <= 0 || level > ch.Min + ch.Hysteresis || ts - ch.MinTs >= SettleMilliseconds)
                {
                    bool incomplete = ch.Min > ch.Leaning;
                    ch.Phase = Phase.Idle;
                    ch.PushTimes.Add(ch.PeakTs - ch.RiseStartTs);
                    ch.RelaxTimes.Add(ch.MinTs - ch.PeakTs);
                    ch.RiseStartTs = ch.MinTs;
                    ch.LastItemTs = ts;
                    if (ch.IsCompression)
                    {
                        pauseStart = ch.MinTs;
                        pauseReported = 0;
                    }
                    Completed?.Invoke(ch.IsCompression, ts, ch.LevelError || incomplete, incomplete, ch.Min);

                    // Pushed again before letting go down to the attempt level.
                    if (ch.Phase == Phase.Idle && level > ch.Attempt)
                    {
                        StartItem(ch, ts, level, handPosition);
                    }
                }
            }
            ch.LastLevel = level;
        }

        private void StartItem(Channel ch, int ts, short level, short handPosition)
        {
            Channel other = ch.IsCompression ? vent : comp;
            CloseSeries(other);
            other.LastAttemptTs = -1;
            other.RunStart = other.Intervals.Count;
            if (ch.IsCompression)
            {
                if (pauseReported > 0)
                {
                    handsOffTotal += ts - pauseStart;
                }
                pauseStart = -1;
                pauseReported = 0;
            }
            ch.SeriesOpen = true;
            ch.LastItemTs = ts;
            if (ch.RiseStartTs < 0)
            {
                ch.RiseStartTs = ts;
            }

            bool rateUpdate = false;
            if (ch.LastAttemptTs >= 0)
            {
                int interval = ts - ch.LastAttemptTs;
                if (interval <= 0 || (ch.BreakMilliseconds > 0 && interval > ch.BreakMilliseconds))
                {
                    ch.RunStart = ch.Intervals.Count;
                }
                else
                {
                    ch.Intervals.Add(interval);
                    rateUpdate = true;
                }
            }
            ch.LastAttemptTs = ts;
            ch.Phase = Phase.Rising;
            ch.Max = level;
            ch.PeakTs = ts;
            ch.PosError = (short)(handPosition == 2 ? 2 : 0);
            ch.LevelError = false;

            if (rateUpdate)
            {
                float rate = 60000f / Mean(ch.Intervals, Math.Min(ch.AverageLength, ch.Intervals.Count - ch.RunStart));
                bool tooSlow = rate < ch.RateMin;
                RateUpdate?.Invoke(ch.IsCompression, ts, rate, tooSlow || rate > ch.RateMax, tooSlow);
            }

            // Duty cycle: share of the last cycles spent pushing, in percent.
            bool hasDutyCycle = ch.IsCompression && ch.PushTimes.Count > 0;
            short dutyCycle = 0;
            if (hasDutyCycle)
            {
                float push = Mean(ch.PushTimes, ch.ShortAverageLength);
                float cycle = push + Mean(ch.RelaxTimes, ch.ShortAverageLength);
                dutyCycle = (short)(cycle > 0 ? Math.Round(100 * push / cycle) : 0);
            }
            bool poorDutyCycle = hasDutyCycle && dutyCycleMax > 0 && (dutyCycle < dutyCycleMin || dutyCycle > dutyCycleMax);
            Attempted?.Invoke(ch.IsCompression, ts, hasDutyCycle, poorDutyCycle, dutyCycle);
        }

        private void CloseSeries(Channel ch)
        {
            if (ch.SeriesOpen)
            {
                ch.SeriesOpen = false;
                ch.SeriesCount++;
            }
        }

        /// <summary>
        /// Mean of the last count values (0 when there are none).
        /// </summary>
        private static float Mean(List<float> values, int count)
        {
            count = Math.Min(count, values.Count);
            return count > 0 ? values.Skip(values.Count - count).Average() : 0f;
        }
    }
}
