/*
 * Turns a live stream of manikin compression, ventilation, hand-position and battery readings into
 * the result of one timed CPR test. Each Add*Sample call passes the value to the UI callback and
 * to a CprObserver COM object. The observer's attempted, completed, rate, peak and hands-off
 * events fill the sample lists, but only while testReady is true. Setting PrepareTheTest to true
 * loads guideline limits and creates the countdown, and the first attempt of the kind the CPR mode
 * counts starts it. StopTest cleans and trims the lists, computes statistics and scores into
 * resultDictionary (preferring statistics sent by the manikin when their flags are set) and passes
 * that dictionary to the result callback.
 */
namespace ManikinCommunication
{
    using Samples;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;
    using Utilities.Timers;
    using ScoringLibrary;
    using HighScore;
    using CPRHANDLERLib;

    public partial class Analyse
    {
        #region Constant declarations

        // Compression limit settings
        private const bool SetLimitsForCompression = true;
        // Ventilation
        private const bool SetLimitsForVentilation = false;

        /// <summary>
        /// Decimal places kept when the per-transition inactivity time is rounded and when the
        /// overall score is rounded in competition mode, so 87.456 becomes 87.46.
        /// </summary>
        private const int SECOND_DECIMALS = 2;
        private const int PERCENT_DECIMAL = 2;
        private const int PERCENT_DECIMAL_FOR_SUMMATIVE_DETAILS = 0;

        // Keywords for the values written in a dictionary
        internal const string DATE_STR = "Date";
        internal const string TIME_STR = "Time";
        internal const string ASSEMBLY_NAME_AND_VERSION = "AssemblyNameAndVersion";
        internal const string MANIKIN_FIRMWARE_VERSION = "ManikinFirmwareVersion";


        /// <summary>
        /// Key for a bool in the result. It tells whether the overall score was taken from the
        /// score the manikin sent rather than from the local scoring module.
        /// </summary>
        internal const string SCORE_IS_FROM_MANIKIN = "ManikinScore";
        internal const string TOTAL_SCORE = "TotalCprScore";

        internal const string COMPRESSION_SCORE = "CompressionScore";

        internal const string VENTILATION_SCORE = "VentilationScore";

        internal const string FLOW_FRACTION_SCORE = "FlowFractionScore";
        internal const string FLOW_FRACTION_PERC = "FlowFractionPercent";

        /// <summary>
        /// Key for the grade text chosen by GetGrade. Its value is one of the three grade strings
        /// that follow.
        /// </summary>
        public const string SCORE_LEVEL = "ScoreLevel";
        public const string BASIC_GRADE_STR = "Basic CPR performer";
        public const string INTERMEDIATE_GRADE_STR = "Intermediate CPR performer";
        public const string ADVANCED_GRADE_STR = "Advanced CPR performer";

        /// <summary>
        /// Formats for the finish date and time written by AddTimeAndDateToResult. The time uses a
        /// 24-hour clock with no seconds.
        /// </summary>
        internal const string DATE_FORMAT_STR = "dd.MM.yyyy";
        internal const string TIME_FORMAT_STR = "HH:mm";

        // Additional detailed results
        public const string WORST_ERROR = "WorstErrorEnum";
        public const string MANIKIN_TYPE = "ManikinType";
        public const string MANIKIN_VARIANT = "ManikinVariant";
        public const string MANIKIN_USER_DEFINED_NAME = "ManikinUserDefinedName";

        /// <summary>
        /// Keys for the per-sample maps built at the end. Compression samples map a millisecond
        /// timestamp string to a depth, and rate samples map one to a rate per minute.
        /// </summary>
        internal const string COMPRESSION_SAMPLES_STR = "CompressionSamples";
        internal const string COMPRESSION_RATE_SAMPLES_STR = "CompressionRateSamples";
        internal const string COMPRESSION_MEAN_RATIO_STR = "CompressionMeanRatio";
        internal const string COMPRESSION_MEAN_RATE_STR = "CompressionMeanRate";
        internal const string COMPRESSION_MEAN_DEPTH_STR = "CompressionMeanDepth";
        /// <summary>
        /// Totals and per-cycle averages. The per-cycle entries are written only for one- and
        /// two-rescuer CPR.
        /// </summary>
        public const string NUM_COMP = "TotalCompressions";
        public const string COMP_PER_CYCLE = "AverageCompPerCycle";

        internal const string VENTILATION_SAMPLES_STR = "VentilationSamples";
        internal const string VENTILATION_MEAN_VOLUME_STR = "VentilationMeanVolume";
        internal const string VENTILATION_MEAN_RATE_STR = "VentilationMeanRate";
        public const string VENT_PER_CYCLE = "AverageVentPerCycle";
        public const string NUM_VENT = "TotalVentilations";

        /// <summary>
        /// The cycles entry holds the observer's ventilation series count. The duration entry holds
        /// whole seconds, capped at the scheduled test time.
        /// </summary>
        internal const string SESSION_CYCLES_STR = "SessionCycles";
        internal const string SESSION_DURATION_STR = "SessionDuration";

        #endregion

        #region Variable declarations

        /// <summary>
        /// Sent as the first argument of every sample event and passed to the timer and result
        /// callbacks and to exception traces, so a listener can tell sessions apart.
        /// </summary>
        private int sessionId;

        /// <summary>
        /// COM object that receives every raw sample and raises the events that drive the sample
        /// lists. It is released in the finalizer.
        /// </summary>
        private CprObserver cprObserverManager;

        /// <summary>
        /// Filled by InitGuidelines from ManikinSettings. Its limits go to the observer, to the
        /// depth-error samples and to the scoring module. Until the first PrepareTheTest it holds
        /// default values, so the rate midpoints computed by the constructor are zero.
        /// </summary>
        private CprGuidelineStruct selectedGuidelineStruct;

        /// <summary>
        /// Gates every Store...DuringTest method, so samples are kept only between a successful
        /// PrepareTheTest(true) and PrepareTheTest(false).
        /// </summary>
        private bool testReady;

        // Samples
        private List<CompressionSample> comprSampleList;
        /// <summary>
        /// Raw samples, observer rates, one depth record per compression peak, and depth-error
        /// samples. They are rebuilt by the cleaning and filtering steps in GetTheResults, so
        /// timestamps in them must stay comparable across lists.
        /// </summary>
        private List<CompressionRateSample> comprRateSampleList;
        private List<CompressionDepthAndRate> comprDepthList;
        private List<CompressionDepthErrorSample> comprDepthErrorList;

        private List<VentilationSample> ventSampleList;
        private List<VentilationRateSample> ventRateSampleList;
        private List<VentilationVolumeAndRate> ventVolumeList;
        private List<VentilationSet> ventSetsList;

        private List<HandPositionSample> handPositionSampleList;

        private List<HandsoffTimeSample> handsOffTimeSampleList;

        /// <summary>
        /// Set as side effects of the per-series averages during result calculation, and read by
        /// CalcTotalTransitionTime. Those averages must therefore run before the total result is
        /// computed.
        /// </summary>
        private int numCompCycles;
        private int numVentCycles;

        // Compression variables
        private int compressionReleaseOkCount;
        /// <summary>
        /// Classification counters are zeroed at test start and incremented only while results are
        /// calculated. Release counters are incremented on each completed event.
        /// </summary>
        private int compressionTooShallowCount;
        private int compressionTooDeepCount;
        private int compressionAdequateDepthCount;
        private int compressionTooSlowCount;
        private int compressionTooFastCount;
        private int compressionAdequateRateCount;

        /// <summary>
        /// Rate last stored during the test, copied into each compression depth record. It starts
        /// at the midpoint of the guideline rate range and is set to -1 by a hands-off event until
        /// the next rate update.
        /// </summary>
        private int currentCompressionRatePM;
        private int currentCompressionDepthLeaningLevel;
        private int lastCompressionValue;
        /// <summary>
        /// True between an attempted and a completed compression during the test. If it is still
        /// true at StopTest, FilterIncompleteEvents trims the unfinished compression.
        /// </summary>
        private bool compressionEventStartedFlag;
        private int lastCompressionValueCheck;
        /// <summary>
        /// Checks every 500 ms whether the compression value has stalled. It is halted while a
        /// compression is in progress.
        /// </summary>
        private System.Windows.Forms.Timer compressionValueCheckTimer;

        /// <summary>
        /// Average hands-off time in whole seconds, or the manikin's value when independent
        /// statistics were sent.
        /// </summary>
        private double avgHandsOffSec;
        /// <summary>
        /// Length of the last pause reported by the observer, in whole seconds because of the
        /// integer division in ProcessHandsOff. Reset to zero once it has been stored with the next
        /// compression attempt.
        /// </summary>
        private float currentHandsOffTimeInSeconds;

        // Hand position variables
        private int currentHandPosition;

        // Ventilation variables
        private int ventilationReleaseOkCount;
        /// <summary>
        /// Ventilation counters mirror the compression ones. The rate counters are filled only in
        /// ventilation-only mode.
        /// </summary>
        private int ventilationTooLittleVolumeCount;
        private int ventilationTooMuchVolumeCount;
        private int ventilationAdequateVolumeCount;
        private int ventilationTooSlowCount;
        private int ventilationTooFastCount;
        private int ventilationAdequateRateCount;

        /// <summary>
        /// Rate copied into each ventilation volume record. It starts at the midpoint of the
        /// guideline inflation rate range.
        /// </summary>
        private int currentVentilationRatePM;
        private int lastVentilationValue;
        private bool ventilationEventStartedFlag;
        private int lastVentilationValueCheck;
        private System.Windows.Forms.Timer ventilationValueCheckTimer;

        // Total variables
        private float totalTransitionTimeBetweenCompAndVent;
        /// <summary>
        /// Timestamp of the first sample seen during the test. It is captured only while
        /// lastTestTimeStampMS is still zero, and both are cleared at test start.
        /// </summary>
        private int firstTestTimeStamp;
        private int lastTestTimeStampMS;
        /// <summary>
        /// Timestamp of the most recent completed event during the test. It is the cut-off used to
        /// trim an unfinished compression.
        /// </summary>
        private int lastCompletedEventTestTimeStamp;

        /// <summary>
        /// Test length read from settings when the countdown is created.
        /// </summary>
        private int scheduledTestDurationInSeconds;

        /// <summary>
        /// Null until GetTheResults stamps the finish time; SaveResult returns it.
        /// </summary>
        private DateTime? testFinishedDt;

        /// <summary>
        /// Read from settings in SetupTheTest, with fallbacks of CLASSROOM and CPR_1_RESCUER when
        /// reading fails.
        /// </summary>
        private ScoringMode currentScoringMode;
        private CprMethodMode currentCprMode;

        // Score
        private CprScoreStruct cprScore;

        /// <summary>
        /// Values sent by the manikin. Each is used only when its matching use flag below is true,
        /// and all three flags are cleared at test start.
        /// </summary>
        private CprScoreStruct cprScoreFromManikin;
        private GuidelineIndependentStatsStruct guidelineIndependentStatsFromManikin;
        private GuidelineDependentStatsStruct guidelineDependentStatsFromManikin;

        private ManikinInfoStruct manikinInfo;

        private bool useCprScoreFromManikin;
        private bool useGuidelineIndependentStatsFromManikin;
        private bool useGuidelineDependentStatsFromManikin;
        /// <summary>
        /// Unlike the other flags, this one survives ClearTotalResultValues(true), so a
        /// hand-position source chosen before the first sample stays in force for the test.
        /// </summary>
        private bool useHandposFromManikinEvent;

        // Result dictionary
        private Dictionary<string, object> resultDictionary;
        /// <summary>
        /// Set on the first attempted event of any kind. Nothing in this class sets it back to
        /// false.
        /// </summary>
        public bool IsActive = false;
        /// <summary>
        /// Firmware version built from successive AddManikinFirmwareVersion calls as dot-separated
        /// parts.
        /// </summary>
        private string manikinFirmwareVersion;
        /// <summary>
        /// Latest timestamp seen by any Add*Sample call. Hands-off events and the stall timers
        /// carry no timestamp of their own and use this one.
        /// </summary>
        private int currentTimeStamp;
        #endregion

       #region Event declarations
        /// <summary>
        /// Created by SetTestAnalyseTime and set to null by StopTheTest. A test counts as running
        /// while its Timer is enabled.
        /// </summary>
        private CountDown countDownTimer;

        // Action to update the test timer in the parent application
        private Action<int, string> ShowTestCountDownTimer;

        // Action to give the test result back to the end user
        private Action<object, ManikinEvents, int> TestEndedAndGiveTheResult;

        // Action to update graphs
        private Action<ManikinEvents, object[]> UpdateSampleEvent;

        // Action to inform the parent that the test has ended
        protected Action TestEnded;
        #endregion
        #region Properties

        /// <summary>
        /// Write-only, so the id used in events and guideline names can be changed after
        /// construction.
        /// </summary>
        internal int SessionId { set { sessionId = value; } }
       
        /// <summary>
        /// True sets up guidelines, modes and the countdown; false stops the countdown. testReady
        /// changes only when that work did not throw. Exceptions are shown in a message box and not
        /// rethrown, so callers cannot detect a failed setup.
        /// </summary>
        public bool PrepareTheTest
        {
            get { return testReady; }
            set
            {
                try
                {
                if (value == true)
                {
                    SetupTheTest();
                }
                else
                {
                    StopTheTest();
                }

                testReady = value;
               }
                catch(Exception e)
                {
                   MessageBox.Show(e.Message + "\n\n\n Details: " + e.StackTrace, "Error 2");
                    }
            }
        }

        /// <summary>
        /// False before PrepareTheTest(true), and between preparation and the first counted
        /// attempt, because the countdown exists but is not enabled yet.
        /// </summary>
        public bool IsTestOnGoing { get { return countDownTimer != null && countDownTimer.Timer.Enabled; } }

        #endregion

        #region Public methods

        internal CprGuidelineStruct GetActiveGuideline()
        {
            return selectedGuidelineStruct;
        }
        internal CprMethodMode GetActiveCprMethod()
        {
            return currentCprMode;
        }

              // Keywords for the values written in a dictionary
        private string COMP_RATE_STATS = "CompressionRateStats";
        /// <summary>
        /// These keys are instance fields rather than constants. The compression entries are
        /// written only outside ventilation-only mode, and the rate and depth entries hold nested
        /// dictionaries of counts or percentages.
        /// </summary>
        private string COMP_RATE_STATS_PERCENTAGE = "CompressionRateStatsPercentage";
        private string COMP_DEPTH_STATS = "CompressionDepthStats";
        private string COMP_DEPTH_STATS_PERCENTAGE = "CompressionDepthStatsPercentage";
        private string CORR_HAND_POS = "CorrectHandPosition";
        private string AVG_HANDS_OFF = "AverageHandsOffTime";
        private string CORR_RELEASED = "CorrectlyReleasedCompression";
        private string TRANSITION_TIME_STR = "Inactivity";

        /// <summary>
        /// The ventilation rate entries are written only in ventilation-only mode, the volume
        /// entries in every mode except compression-only, and the release percentage in all modes.
        /// </summary>
        private string VENT_RATE_STATS = "VentilationRateStats";
        private string VENT_RATE_STATS_PERCENTAGE = "VentilationRateStatsPercentage";
        private string VENT_VOLUME_STATS = "VentilationVolumeStats";
        private string VENT_VOLUME_STATS_PERCENTAGE = "VentilationVolumeStatsPercentage";
        private string CORR_RELEASED_VENTILATION = "CorrectlyReleasedVentilation";

        #endregion

        #region Contructor and destructor
        /// <summary>
        /// Constructor.
        /// </summary>
        public Analyse(int newSessionId, Action<ManikinEvents, object[]> newUpdatedSamples, Action<int, string> newUpdateTestCountDownTimer, Action<object, ManikinEvents, int> newUpdateTheTestResult, Action testEnded)
        {
            // Order matters here. The lists must exist before ClearTestValues clears them, and the
            // observer must exist before any sample arrives. The stall timers start running at
            // once.
            sessionId = newSessionId;
            TestEnded = testEnded;

            UpdateSampleEvent = newUpdatedSamples;
            ShowTestCountDownTimer = newUpdateTestCountDownTimer;
            TestEndedAndGiveTheResult = newUpdateTheTestResult;

            testReady = false;

            InitLists();
            ClearTestValues();

            InitCprObserver();

            SetupValueCheckTimer();
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~Analyse()
        {
            // Releases the COM reference to the observer when this object is finalized, and only
            // when the runtime reports it as a COM object.
            if (cprObserverManager != null)
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(cprObserverManager))
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(cprObserverManager);
                }

                cprObserverManager = null;
            }
        }
        /// <summary>
        /// Init the Lists
        /// </summary>
        private void InitLists()
        {
            // Creates every list and the result dictionary once. Later tests clear and reuse them
            // rather than replacing them.
            comprSampleList = new List<CompressionSample>();
            comprRateSampleList = new List<CompressionRateSample>();
            comprDepthList = new List<CompressionDepthAndRate>();
            comprDepthErrorList = new List<CompressionDepthErrorSample>();

            ventSampleList = new List<VentilationSample>();
            ventRateSampleList = new List<VentilationRateSample>();
            ventVolumeList = new List<VentilationVolumeAndRate>();
            ventSetsList = new List<VentilationSet>();

            handPositionSampleList = new List<HandPositionSample>();
            handsOffTimeSampleList = new List<HandsoffTimeSample>();

            resultDictionary = new Dictionary<string, object>();
        }        

        /// <summary>
        /// WinForms timers tick on the UI message loop. Compression is checked every 500 ms and
        /// ventilation every 1500 ms, and both are enabled immediately.
        /// </summary>
        private void SetupValueCheckTimer()
        {
            compressionValueCheckTimer = new System.Windows.Forms.Timer();
            compressionValueCheckTimer.Enabled = true;
            compressionValueCheckTimer.Interval = 500;
            compressionValueCheckTimer.Tick += new EventHandler(CompressionValueCheckTimer_Tick);

            ventilationValueCheckTimer = new System.Windows.Forms.Timer();
            ventilationValueCheckTimer.Enabled = true;
            ventilationValueCheckTimer.Interval = 1500;
            ventilationValueCheckTimer.Tick += new EventHandler(VentilationValueCheckTimer_Tick);
        }

        /// <summary>
        /// Disabling the timer and zeroing the check value means a stalled reading is judged afresh
        /// after the event completes.
        /// </summary>
        private void HaltCompressionValueCheckTimer()
        {
            compressionValueCheckTimer.Enabled = false;
            lastCompressionValueCheck = 0;
        }

        /// <summary>
        /// The check value is zeroed before enabling, so the first tick only records the current
        /// value and cannot emit a zero straight away.
        /// </summary>
        private void ResumeCompressionValueCheckTimer()
        {
            lastCompressionValueCheck = 0;
            compressionValueCheckTimer.Enabled = true;
        }

        private void HaltVentilationValueCheckTimer()
        {
            ventilationValueCheckTimer.Enabled = false;
            lastVentilationValueCheck = 0;
        }

        private void ResumeVentilationValueCheckTimer()
        {
            lastVentilationValueCheck = 0;
            ventilationValueCheckTimer.Enabled = true;
        }
        #endregion

        #region Guidelines
        // ------------------ 2010 Guidelines - Default values --------------------
        private void InitGuidelines()
        {
            // ComprLevel ('ComprLevel' parameters)
            selectedGuidelineStruct.CompressionLevelLeaning = (short)ManikinSettings.Instance().GetSetting(SettingTables.CompressionAcceptableLeaningDepth, false);
            // Each limit comes from ManikinSettings. The bool picks the upper (true) or lower
            // (false) bound of a setting pair, as the paired Low/High and Min/Max fields show.
            selectedGuidelineStruct.CompressionLevelAttempt = (short)ManikinSettings.Instance().GetSetting(SettingTables.CompressionAttemptDepth, false);
            selectedGuidelineStruct.CompressionLevelLimitLow = (short)ManikinSettings.Instance().GetSetting(SettingTables.CompressionDepth, false);
            selectedGuidelineStruct.CompressionLevelLimitHigh = (short)ManikinSettings.Instance().GetSetting(SettingTables.CompressionDepth, true);
            selectedGuidelineStruct.CompressionPrMinMin = (short)ManikinSettings.Instance().GetSetting(SettingTables.CompressionRate, false);
            selectedGuidelineStruct.CompressionPrMinMax = (short)ManikinSettings.Instance().GetSetting(SettingTables.CompressionRate, true);

            // InflatLevel ('InflatLevel' and 'InflatRate' parameters)
            selectedGuidelineStruct.InflationsLevelAttempt = (short)ManikinSettings.Instance().GetSetting(SettingTables.VentilationAttemptVolume, false);
            // The O2 volume limits copy the plain ones, so the observer gets the same volume
            // window for both.
            selectedGuidelineStruct.InflationsLevelLimitLow = (short)ManikinSettings.Instance().GetSetting(SettingTables.VentilationVolume, false);
            selectedGuidelineStruct.InflationsLevelLimitHigh = (short)ManikinSettings.Instance().GetSetting(SettingTables.VentilationVolume, true);
            selectedGuidelineStruct.InflationsLevelLimitLowO2 = selectedGuidelineStruct.InflationsLevelLimitLow;
            selectedGuidelineStruct.InflationsLevelLimitHighO2 = selectedGuidelineStruct.InflationsLevelLimitHigh;

            selectedGuidelineStruct.InflationsPrMinRateMin = (short)ManikinSettings.Instance().GetSetting(SettingTables.VentilationRate, false);
            selectedGuidelineStruct.InflationsPrMinRateMax = (short)ManikinSettings.Instance().GetSetting(SettingTables.VentilationRate, true);

            // New setting fields - Single rescuer CPR
            selectedGuidelineStruct.InflationsPrMinRateMinSingleRescuerCPR = (short)ManikinSettings.Instance().GetSetting(SettingTables.VentilationRateSingleRescuerCPR, false);
            // Separate inflation rate ranges are read for one- and two-rescuer CPR besides the
            // general range passed to SetRateLimits.
            selectedGuidelineStruct.InflationsPrMinRateMaxSingleRescuerCPR = (short)ManikinSettings.Instance().GetSetting(SettingTables.VentilationRateSingleRescuerCPR, true);

            // New setting fields - Two rescuer CPR
            selectedGuidelineStruct.InflationsPrMinRateMinTwoRescuerCPR = (short)ManikinSettings.Instance().GetSetting(SettingTables.VentilationRateTwoRescuerCPR, false);
            selectedGuidelineStruct.InflationsPrMinRateMaxTwoRescuerCPR = (short)ManikinSettings.Instance().GetSetting(SettingTables.VentilationRateTwoRescuerCPR, true);
            
            // The session id in the name shows up in the error text built by SetCprObserverLimits.
            selectedGuidelineStruct.guidelineName = "2010_Resuscitation_Guidelines_" + sessionId;
            // These three values are fixed here rather than read from settings.
            selectedGuidelineStruct.CompressionLevelHysteresis = 1;
            selectedGuidelineStruct.InflationsLevelHysteresis = 0;
            selectedGuidelineStruct.CirculationCheckTimeMin = 5;

            // The nominal compressions per set come from settings, and the allowed range is one
            // either side. A nominal 30 gives a minimum of 29 and a maximum of 31.
            selectedGuidelineStruct.CompressionsCountNomOneRescuer = (short)ManikinSettings.Instance().GetSetting(SettingTables.CompressionsPerSetSingleRescuerCPR, false);
            selectedGuidelineStruct.CompressionsCountNomTwoRescuer = (short)ManikinSettings.Instance().GetSetting(SettingTables.CompressionsPerSetTwoRescuerCPR, false);
            selectedGuidelineStruct.CompressionsCountMaxOneRescuer = (short)(selectedGuidelineStruct.CompressionsCountNomOneRescuer + 1);
            selectedGuidelineStruct.CompressionsCountMaxTwoRescuer = (short)(selectedGuidelineStruct.CompressionsCountNomTwoRescuer + 1);
            selectedGuidelineStruct.CompressionsCountMinOneRescuer = (short)(selectedGuidelineStruct.CompressionsCountNomOneRescuer - 1);
            selectedGuidelineStruct.CompressionsCountMinTwoRescuer = (short)(selectedGuidelineStruct.CompressionsCountNomTwoRescuer - 1);

            // Two inflations per set are nominal, minimum and maximum for both rescuer modes.
            selectedGuidelineStruct.InflationCountMaxOneRescuer = 2;
            selectedGuidelineStruct.InflationCountMaxTwoRescuer = 2;
            selectedGuidelineStruct.InflationCountMinOneRescuer = 2;
            selectedGuidelineStruct.InflationCountMinTwoRescuer = 2;
            selectedGuidelineStruct.InflationCountNomOneRescuer = 2;
            selectedGuidelineStruct.InflationCountNomTwoRescuer = 2;

            // Crossover and inactivity times are fixed millisecond values passed to
            // SetTimeoutLimits.
            selectedGuidelineStruct.XoverComp2VentTimeOneRescuer = 3500; // Now only here until settings interface and database has valid data
            selectedGuidelineStruct.XoverComp2VentTimeTwoRescuer = 2500; // Now only here until settings interface and database has valid data
            selectedGuidelineStruct.XoverVent2CompTimeOneRescuer = 3000; // Now only here until settings interface and database has valid data
            selectedGuidelineStruct.XoverVent2CompTimeTwoRescuer = 2000; // Now only here until settings interface and database has valid data

            selectedGuidelineStruct.CompressionInactivityTimeMax = 4000;
            selectedGuidelineStruct.InflationsInactivityTimeMax = 3000; // Now only here until settings interface and database has valid data
            selectedGuidelineStruct.InflationsIncrateFast = 500; // Now only here until settings interface and database has valid data
            selectedGuidelineStruct.InflationsIncrateFastO2 = 600; // Now only here until settings interface and database has valid data
            selectedGuidelineStruct.InflationsIncrateSlow = 0;
            selectedGuidelineStruct.InflationsIncrateSlowO2 = 0; // Now only here until settings interface and database has valid data

            // Flow fraction targets per CPR mode, read from settings like the other limits.
            selectedGuidelineStruct.FlowFractionPercentCompressionsOnly = (short)ManikinSettings.Instance().GetSetting(SettingTables.FlowFractionPercentCompressionsOnly, false);
            selectedGuidelineStruct.FlowFractionPercentSingleRescuerCPR = (short)ManikinSettings.Instance().GetSetting(SettingTables.FlowFractionPercentSingleRescuerCPR, false);
            selectedGuidelineStruct.FlowFractionPercentTwoRescuerCPR = (short)ManikinSettings.Instance().GetSetting(SettingTables.FlowFractionPercentTwoRescuerCPR, false);

            // Must run after the struct is filled, because it reads every limit from it. Failures
            // surface only through the trace it writes.
            SetCprObserverLimits();

            // Set the moving average to use 3 samples
            cprObserverManager.set_MovingAverageLength(true, 3);
            // Moving average lengths are set to 3 samples for both values of the bool flag, for
            // both the normal and the short average.
            cprObserverManager.set_MovingAverageShortLength(true, 3);
            cprObserverManager.set_MovingAverageLength(false, 3);
            cprObserverManager.set_MovingAverageShortLength(false, 3);
        }

        /// <summary>
        /// Resets the observer, then pushes each limit group. A failing call appends its name to
        /// the message and the method continues, so one trace lists every failure. It returns true
        /// only when all calls succeeded and the observer reports Initialized.
        /// </summary>
        private bool SetCprObserverLimits()
        {
            CprGuidelineStruct guideline = selectedGuidelineStruct;

            bool error = false;
            string errorString = "Error: '" + selectedGuidelineStruct.guidelineName + "'\n - ";

            ResetCprHandler();

            if (false == cprObserverManager.SetCompLimitsEx(guideline.CompressionLevelAttempt,
                guideline.CompressionLevelLeaning,
                guideline.CompressionLevelLimitLow,
                guideline.CompressionLevelLimitHigh,
                guideline.CompressionLevelHysteresis,
                2000,
                0,
                0))
            {
                errorString += "'CompLimits'\n - ";
                error = true;
            }

            // The ventilation timeout is a local 6000 rather than a guideline field.
            int timeoutMilliseconds = 6000;
            if (false == cprObserverManager.SetVentLimits(guideline.InflationsLevelAttempt,
                                    guideline.InflationsLevelLimitLow,
                                    guideline.InflationsLevelLimitLowO2,
                                    guideline.InflationsLevelLimitHigh,
                                    guideline.InflationsLevelLimitHighO2,
                                    guideline.InflationsLevelHysteresis,
                                    timeoutMilliseconds,
                                    guideline.InflationsIncrateFast,
                                    guideline.InflationsIncrateSlow,
                                    guideline.InflationsIncrateFastO2,
                                    guideline.InflationsIncrateSlowO2))
            {
                errorString += "'VentLimits'\n - ";
                error = true;
            }

            if (false == cprObserverManager.SetRateLimits(guideline.CompressionPrMinMin, guideline.CompressionPrMinMax, guideline.InflationsPrMinRateMin, guideline.InflationsPrMinRateMax))
            {
                errorString += "'RateLimits'\n - ";
                error = true;
            }
                    
            // Ratio limits are set twice. The bool selects ventilation (false) or compression
            // (true) counts, as the error labels show.
            if (false == cprObserverManager.SetRatioLimits(false,
                    guideline.InflationCountMinOneRescuer,
                    guideline.InflationCountNomOneRescuer,
                    guideline.InflationCountMaxOneRescuer,
                    guideline.InflationCountMinTwoRescuer,
                    guideline.InflationCountNomTwoRescuer,
                    guideline.InflationCountMaxTwoRescuer ))
            {
                errorString += "'RatioLimits for Vents'\n - ";
                error = true;
            }
                
            if (false == cprObserverManager.SetRatioLimits(true,
                    guideline.CompressionsCountMinOneRescuer,
                    guideline.CompressionsCountNomOneRescuer,
                    guideline.CompressionsCountMaxOneRescuer,
                    guideline.CompressionsCountMinTwoRescuer,
                    guideline.CompressionsCountNomTwoRescuer,
                    guideline.CompressionsCountMaxTwoRescuer ) )
            {
                errorString += "'RatioLimits for Comps'\n - ";
                error = true;
            }
                
            if (false == cprObserverManager.SetTimeoutLimits(guideline.XoverComp2VentTimeOneRescuer,
                                        guideline.XoverComp2VentTimeTwoRescuer,
                                        guideline.XoverVent2CompTimeOneRescuer,
                                        guideline.XoverVent2CompTimeTwoRescuer,
                                        guideline.CompressionInactivityTimeMax,
                                        guideline.InflationsInactivityTimeMax))
            {
                errorString += "'TimeoutLimits'\n - ";
                error = true;
            }

            if (false == cprObserverManager.Initialized)
            {
                errorString += "'Not Initialized'\n";
                error = true;
            }

            if( error )
            {
                ManikinCommunicationWrapper.ManikinWrapperTrace(errorString);
            }

            return !error;
        }

        /// <summary>
        /// Entry point for reloading guideline limits; SetupTheTest calls it each time a test is
        /// prepared.
        /// </summary>
        internal void InitCprGuidelines()
        {
            InitGuidelines();
        }
        #endregion

        #region CprHandlerLib
        /// <summary>
        /// All five observer events are wired here, so every result list is fed only through these
        /// handlers.
        /// </summary>
        private void InitCprObserver()
        {
            cprObserverManager = new CprObserver();
            cprObserverManager.Attempted += cprObserver_Attempted;
            cprObserverManager.Completed += cprObserver_Completed;
            cprObserverManager.HandsOff += cprObserver_HandsOff;
            cprObserverManager.RateUpdate += cprObserver_RateUpdate;
            cprObserverManager.LevelMaxReached += cprObserver_LevelMaxReached;
        }

        /// <summary>
        /// Called by StopTest before results are built, so an open series is closed inside the
        /// observer before its averages and series counts are read. Exceptions are traced, not
        /// thrown.
        /// </summary>
        internal void CompleteCprObserverTest()
        {
            try
            {
                cprObserverManager.ForcePendingSeriesCompletedEvent();
            }
            catch(Exception e)
            {
                ManikinCommunicationWrapper.ExceptionTrace(e, sessionId);
            }
        }

        /// <summary>
        /// Called when limits are set and when a test starts. Exceptions are traced, not thrown, so
        /// a failed reset does not stop the test from starting.
        /// </summary>
        internal void ResetCprHandler()
        {
            try
            {
                cprObserverManager.Reset(true);
            }
            catch( Exception e)
            {
                ManikinCommunicationWrapper.ExceptionTrace(e, sessionId);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="isCompression"></param>
        /// <param name="timeStamp"></param>
        /// <param name="hasDutyCycleInfo"></param>
        /// <param name="poorDutyCycle"></param>
        /// <param name="mvAvgDutyCycle"></param>
        private void cprObserver_Attempted(bool isCompression, int timeStamp, bool hasDutyCycleInfo, bool poorDutyCycle, short mvAvgDutyCycle)
        {
            // The duty-cycle arguments are not passed on.
            ProcessAttempted(isCompression, timeStamp);
        }

        internal void ProcessAttemptedFromManikinEvent(bool isCompression, int timeStamp)
        {
        }

        /// <summary>
        /// Handles the start of a compression or ventilation. An attempt of the kind the CPR mode
        /// counts may start the test, which clears earlier values first. The kind-specific steps
        /// then mark the event as open and pause the stall timer.
        /// </summary>
        private void ProcessAttempted(bool isCompression, int timeStamp)
        {
            // Marks this instance active on its first attempt, whether or not a test is prepared.
            if (IsActive == false)
            {
                IsActive = true;
            }

            //We count 1 cycle with a compression and with a ventilation, not separately.
            if (IsTheRightSampleInCprMethodDuringTest(isCompression) == true)
            {
                // Starts only if the countdown exists and is not yet running. That start also
                // resets the hands-off time, so the hands-off store below skips a zero pause on
                // the first attempt.
                StartTheCountDownTimerAtFirstSample(timeStamp);
            }

            if (isCompression)
            {
                SetStartCompressionFlag();

                // The false flag marks this as a pause between compressions, not the final one
                // stored by StopTest.
                StoreHandsOffTimeInListDuringTest(currentHandsOffTimeInSeconds, timeStamp, false);

                // A zero hands-off value clears the pause display before the attempt is shown.
                UpdateTheSampleEvent(ManikinEvents.LM_HANDSOFF, timeStamp, 0);
                UpdateTheSampleEvent(ManikinEvents.LM_COMP_ATTEMPT, timeStamp);

                // Stopping the stall timer during a compression keeps it from emitting a zero
                // value mid-stroke.
                HaltCompressionValueCheckTimer();

                // Reset after storing, so the same pause is not stored again by the next attempt.
                ResetHandsOffTime();
            }
            else
            {
                SetStartVentilationFlag();

                UpdateTheSampleEvent(ManikinEvents.LM_VENT_ATTEMPT, timeStamp);

                HaltVentilationValueCheckTimer();
            }
        }

        /// <summary>
        /// Checks to see if the right sample is being used in the this CPR mode during the test
        /// </summary>
        /// <param name="isCompression">
        /// A <see cref="System.Boolean"/>
        /// </param>
        /// <returns>
        /// A <see cref="System.Boolean"/>
        /// </returns>
        private bool IsTheRightSampleInCprMethodDuringTest(bool isCompression)
        {
            // Without a prepared test nothing counts. Example: in COMPRESSION mode a ventilation
            // attempt returns false and does not start the countdown. Both CPR rescuer modes and
            // any other mode accept either kind.
            if (testReady == false)
            {
                return this.testReady;
            }
            
            bool testStarted = false;

            switch (currentCprMode)
            {
                case CprMethodMode.CPR_1_RESCUER:
                case CprMethodMode.CPR_2_RESCUER:
                    testStarted = true;
                    break;
                case CprMethodMode.COMPRESSION:
                    if (isCompression == true)
                    {
                        testStarted = true;
                    }
                    break;
                case CprMethodMode.VENTILATION:
                    if (isCompression == false)
                    {
                        testStarted = true;
                    }
                    break;
                default:
                    testStarted = true;
                    break;
            }

            return testStarted;
        }

        /// <summary>
        /// Only set during a test, so attempts before preparation never trigger trimming at
        /// StopTest.
        /// </summary>
        private void SetStartCompressionFlag()
        {
            if (testReady == true)
            {
                this.compressionEventStartedFlag = true;
            }
        }

        private void SetStartVentilationFlag()
        {
            if (testReady == true)
            {
                this.ventilationEventStartedFlag = true;
            }
        }

        /// <summary>
        /// Store the handsoff time during the test
        /// </summary>
        /// <param name="handsoffTime">
        /// A <see cref="System.Int64"/>
        /// </param>
        /// <param name="millis"></param>
        private void StoreHandsOffTimeInListDuringTest(float handsoffTime, int timeStamp, bool lastSampleDuringTest = true)
        {
            // A zero duration is skipped, so an attempt with no preceding hands-off event adds
            // nothing. The last-in-test flag is read by CalcCompressionHandsOffTimeAverage.
            if (testReady == true && handsoffTime != 0)
            {
                HandsoffTimeSample tmpSample = new HandsoffTimeSample(handsoffTime, timeStamp, lastSampleDuringTest);

                handsOffTimeSampleList.Add(tmpSample);
            }
        }

        // -------------------------------------------------------------------

        /// <summary>
        /// 
        /// </summary>
        /// <param name="isCompression"></param>
        /// <param name="timeStamp"></param>
        /// <param name="hadError"></param>
        /// <param name="incompleteRelease"></param>
        /// <param name="releaseLevel"></param>
        private void cprObserver_Completed(bool isCompression, int timeStamp,
                                            bool hadError, bool incompleteRelease, short releaseLevel)
        {
            // The hadError argument is not passed on.
            ProcessCompleted(isCompression, timeStamp, incompleteRelease, releaseLevel);
        }

        internal void ProcessCompletedFromManikinEvent(bool isCompression, int timeStamp,
                                                        bool hadError, bool incompleteRelease, short releaseLevel)
        {
        }

        /// <summary>
        /// Handles the end of a compression or ventilation. It closes the open-event flag, counts a
        /// correct release and resumes the stall timer.
        /// </summary>
        private void ProcessCompleted(bool isCompression, int timeStamp, bool incompleteRelease, short releaseLevel)
        {
            if(testReady == true)
            {
                // Records the time of the last completed event so FilterIncompleteEvents can trim
                // samples that belong to an event that never completed.
                lastCompletedEventTestTimeStamp = timeStamp;
            }

            // Compression releases also set the leaning level that the next depth records carry.
            if (isCompression == true)
            {
                SetEndCompressionFlag();

                // Cleared regardless of testReady, unlike the flag setter above.
                compressionEventStartedFlag = false;

                // Counted whether or not a test is prepared. ClearTestValues zeroes the count when
                // the test starts.
                if (incompleteRelease == false)
                {
                    compressionReleaseOkCount++;
                }

                UpdateTheSampleEvent(ManikinEvents.LM_COMP_COMPLETE, timeStamp, incompleteRelease, releaseLevel);

                // Depth records stored after this point read the value, so each peak carries the
                // release level of the latest completed compression before it.
                StoreLeaningDepthWhenCompressionCompleted(releaseLevel, timeStamp);

                if(incompleteRelease == true)
                {
                    // An incomplete release is stored as a depth error with both too-little and
                    // too-much false.
                    StoreCompressionDepthErrorsValuesInListDuringTest(releaseLevel, timeStamp, false, false);
                }

                ResumeCompressionValueCheckTimer();

            }
            else
            {
                SetEndVentilationFlag();

                // Counted whether or not a test is prepared, like the compression count.
                if (incompleteRelease == false)
                {
                    ventilationReleaseOkCount++;
                }

                UpdateTheSampleEvent(ManikinEvents.LM_VENT_COMPLETE, timeStamp);

                ResumeVentilationValueCheckTimer();
            }
        }
        
        /// <summary>
        /// Clears the flag only during a test; ProcessCompleted clears it again unconditionally.
        /// </summary>
        private void SetEndCompressionFlag()
        {
            if (testReady == true)
            {
                this.compressionEventStartedFlag = false;
            }
        }

        private void SetEndVentilationFlag()
        {
            if (testReady == true)
            {
                this.ventilationEventStartedFlag = false;
            }
        }

        /// <summary>
        ///
        /// </summary>
        /// <param name="data"></param>
        private void StoreLeaningDepthWhenCompressionCompleted(int data, int millis = 0)
        {
            // The optional timestamp is not used; only the level is kept.
            if (testReady == true)
            {
                currentCompressionDepthLeaningLevel = data;
            }
        }

        // -------------------------------------------------------------------
        /// <summary>
        /// 
        /// </summary>
        /// <param name="milliseconds"></param>
        private void cprObserver_HandsOff(int milliseconds)
        {
            ProcessHandsOff(milliseconds);
        }

        internal void ProcessHandsOffFromManikinEvent(int milliseconds)
        {
        }

        /// <summary>
        /// A hands-off event stores a -1 rate sample, which rate statistics skip and which becomes
        /// the current rate for following depth records. Milliseconds become whole seconds by
        /// integer division, so 2999 ms gives 2 s. The latest sample timestamp is used because the
        /// event carries none.
        /// </summary>
        private void ProcessHandsOff(int milliseconds)
        {
            StoreCompressionRateSampleInListDuringTest(-1, this.currentTimeStamp);
            currentHandsOffTimeInSeconds = milliseconds / 1000;

            UpdateTheSampleEvent(ManikinEvents.LM_COMP_RATE, currentTimeStamp, -1);
            UpdateTheSampleEvent(ManikinEvents.LM_HANDSOFF, currentTimeStamp, (int)currentHandsOffTimeInSeconds);
        }

        // -------------------------------------------------------------------
        /// <summary>
        /// 
        /// </summary>
        /// <param name="isCompression"></param>
        /// <param name="timeStamp"></param>
        /// <param name="ratePerMin"></param>
        /// <param name="hasError"></param>
        /// <param name="isTooSlow"></param>
        private void cprObserver_RateUpdate(bool isCompression, int timeStamp, float ratePerMin,
                                            bool hasError, bool isTooSlow)
        {
            ProcessRateUpdate(isCompression, timeStamp, ratePerMin);
        }

        internal void ProcessRateUpdateFromManikinEvent(bool isCompression, int timeStamp, float ratePerMin)
        {
        }

        /// <summary>
        /// Rates are rounded half away from zero, so 109.5 per minute becomes 110.
        /// </summary>
        private void ProcessRateUpdate(bool isCompression, int timeStamp, float ratePerMin)
        {
            int kalkulertRate = (int)Math.Round(ratePerMin, 0, MidpointRounding.AwayFromZero);

            if (isCompression)
            {
                UpdateTheSampleEvent(ManikinEvents.LM_COMP_RATE, timeStamp, kalkulertRate);
                StoreCompressionRateSampleInListDuringTest(kalkulertRate, timeStamp);
            }
            else
            {
                UpdateTheSampleEvent(ManikinEvents.LM_VENT_RATE, timeStamp, kalkulertRate);
                // Kept so that each ventilation volume record stores the latest rate.
                currentVentilationRatePM = kalkulertRate;
                StoreVentilationRateSampleInListDuringTest(currentVentilationRatePM, timeStamp);
            }
        }

        /// <summary>
        /// Store the compression frequency average sample during the test
        /// </summary>
        /// <param name="ratePM">
        /// A <see cref="System.Int32"/>
        /// </param>
        /// <param name="millis">
        /// A <see cref="System.Int64"/>
        /// </param>
        private void StoreCompressionRateSampleInListDuringTest(int ratePM, int timeStamp)
        {
            // Stored only during a test, and the current rate changes only here, so rates reported
            // before preparation are not copied into depth records.
            if (testReady == true)
            {
                currentCompressionRatePM = ratePM;

                CompressionRateSample tmpSample = new CompressionRateSample(currentCompressionRatePM, timeStamp);

                comprRateSampleList.Add(tmpSample);
            }
        }

        /// <summary>
        /// Store the ventilation frequency average sample during the test
        /// </summary>
        /// <param name="ratePM">
        /// A <see cref="System.Int32"/>
        /// </param>
        /// <param name="millis">
        /// A <see cref="System.Int64"/>
        /// </param>
        private void StoreVentilationRateSampleInListDuringTest(int ratePM, int timeStamp)
        {
            // The first rate sample of a test is averaged with the midpoint of the guideline
            // range. With limits 9 and 12 the midpoint is 10 (integer division), so a first rate
            // of 14 is stored with average 12. Later samples use their own rate as the average.
            if (testReady == true)
            {
                double tmpAverage = ratePM;

                if (ventRateSampleList.Count == 0)
                {
                    float tmp = ((selectedGuidelineStruct.InflationsPrMinRateMin + selectedGuidelineStruct.InflationsPrMinRateMax) / 2);
                    tmpAverage = (ratePM + tmp) / 2f;
                }

                // Legg til ny verdi i listen
                VentilationRateSample tmpSample = new VentilationRateSample(ratePM, timeStamp, tmpAverage);

                ventRateSampleList.Add(tmpSample);
            }
        }

        // -------------------------------------------------------------------
        /// <summary>
        /// 
        /// </summary>
        /// <param name="isCompression"></param>
        /// <param name="timeStamp"></param>
        /// <param name="levelMax"></param>
        /// <param name="hasLevelError"></param>
        /// <param name="isTooLittle"></param>
        /// <param name="hasPositionError"></param>
        /// <param name="posError"></param>
        private void cprObserver_LevelMaxReached(bool isCompression, int timeStamp, short levelMax, bool hasLevelError, bool isTooLittle, bool hasPositionError, short posError)
        {
            ProcessLevelMaxReached(isCompression, timeStamp, levelMax, hasLevelError, isTooLittle, hasPositionError, posError);
        }

        internal void ProcessLevelMaxReachedFromManikinEvent(bool isCompression, int timeStamp, short levelMax,
                                                            bool hasLevelError, bool isTooLittle, bool hasPositionError, short posError)
        {
        }

        /// <summary>
        /// Handles the peak of a compression or ventilation and routes it to the depth,
        /// hand-position, error or volume lists.
        /// </summary>
        private void ProcessLevelMaxReached(bool isCompression, int timeStamp, short levelMax,
                                            bool hasLevelError, bool isTooLittle, bool hasPositionError, short posError)
        {
            // Too much means a level error that is not too little. With neither error flag, both
            // isTooLittle and isTooMuch can be false.
            bool isTooMuch = (hasLevelError && !isTooLittle) ? true : false;

            if (isCompression)
            {
                // Only the bit with value 2 of posError decides the hand-position flag in the UI
                // event and list.
                bool isHandPosOK = (posError & 2) == 0 ? true : false;

                UpdateTheSampleEvent(ManikinEvents.LM_COMP_PEAK, timeStamp, levelMax, isHandPosOK, isTooLittle, isTooMuch);

                // The depth record keeps the whole posError. CalcCorrectHandpositionRate counts
                // only zero as correct, so any set bit counts as wrong there.
                StoreCompressionDepthInListDuringTest(levelMax, timeStamp, posError);

                if(isHandPosOK == false)
                {
                    // Hand-position samples are stored only for the value-2 bit, with the value 2.
                    StoreHandPositionSampleInListDuringTest(2, timeStamp);
                }

                if (hasLevelError)
                {
                    StoreCompressionDepthErrorsValuesInListDuringTest(levelMax, timeStamp, isTooLittle, isTooMuch);
                }
            }
            else
            {
                // Volumes from non-infant manikins are rounded to the nearest 10 with .NET's
                // default half-to-even rounding. So 347 becomes 350 and 345 becomes 340.
                if(manikinInfo.manikinType != ManikinInfoStruct.INFANT_STR)
                {
                    levelMax = (short)(10 * Math.Round(levelMax / 10f));
                }

                UpdateTheSampleEvent(ManikinEvents.LM_VENT_PEAK, timeStamp, levelMax, isTooLittle, isTooMuch);

                StoreVentilationVolumeInListDuringTest(levelMax, timeStamp);
            }
        }

        /// <summary>
        /// Store the compression values
        /// </summary>
        /// <param name="levelMax">
        /// A <see cref="System.Int32"/>
        /// </param>
        /// <param name="millis">
        /// A <see cref="System.Int64"/>
        /// </param>
        /// <param name="millis">
        /// A <see cref="System.Int64"/>
        /// </param>
        private void StoreCompressionDepthInListDuringTest(short levelMax, int timeStamp,int handPosition)
        {
          if (testReady == true)
            {
                CompressionDepthAndRate tmpSample = new CompressionDepthAndRate(levelMax, currentCompressionRatePM,
                                                                            currentCompressionDepthLeaningLevel, handPosition, timeStamp, false);
                comprDepthList.Add(tmpSample);
            }
        }
        
        /// <summary>
        /// Each error sample records the guideline limits in force when it was stored, along with
        /// the measured level.
        /// </summary>
        private void StoreCompressionDepthErrorsValuesInListDuringTest(short levelMax, int timeStamp, bool isTooLittle, bool isTooMuch)
        {
            if (testReady == true)
            {
                int compLittleLimit = selectedGuidelineStruct.CompressionLevelLimitLow;
                int compMuchLimit = selectedGuidelineStruct.CompressionLevelLimitHigh;

                int leaningErrorLevel = selectedGuidelineStruct.CompressionLevelLeaning;

                CompressionDepthErrorSample tmpSample = new CompressionDepthErrorSample(timeStamp, levelMax, isTooLittle, isTooMuch, compLittleLimit, compMuchLimit, leaningErrorLevel);
                comprDepthErrorList.Add(tmpSample);
            }
        }

        /// <summary>
        /// Each volume record carries the ventilation rate current at the peak.
        /// </summary>
        private void StoreVentilationVolumeInListDuringTest(short levelMax, int millis)
        {
            if (testReady == true)
            {
                VentilationVolumeAndRate tmpSample = new VentilationVolumeAndRate(levelMax, currentVentilationRatePM, millis);

                ventVolumeList.Add(tmpSample);
            }
        }

        /// Manikin send the final result on the cpr score
        internal void SetCprScoreFromManikin(ref CprScoreStruct cprScore)
        {
            // These values are only honoured if they arrive after the test starts, since the use
            // flags are cleared when the first counted attempt clears the test values.
            cprScoreFromManikin = cprScore;
            useCprScoreFromManikin = true;
        }

        /// Manikin send statistics to override values shown
        internal void SetGuidelineIndependentStatsFromManikin(ref GuidelineIndependentStatsStruct stats)
        {
            guidelineIndependentStatsFromManikin = stats;
            useGuidelineIndependentStatsFromManikin = true;
        }

        /// <summary>
        /// Dependent statistics are used alone only for the compression release percentage.
        /// Elsewhere both flags must be set.
        /// </summary>
        internal void SetGuidelineDependentStatsFromManikin(ref GuidelineDependentStatsStruct stats)
        {
            guidelineDependentStatsFromManikin = stats;
            useGuidelineDependentStatsFromManikin = true;
        }

        /// <summary>
        /// Once set, hand position is taken from manikin events. Compression samples then carry 0
        /// for hand position.
        /// </summary>
        internal void SetUseHandposFromManikin()
        {
            useHandposFromManikinEvent = true;
        }

        internal void SetManikinInfo(ref ManikinInfoStruct info)
        {
            manikinInfo = info;
        }

        /// <summary>
        /// Returns the info last set, or default values if none was set.
        /// </summary>
        internal ManikinInfoStruct GetManikinInfo()
        {
            return manikinInfo;
        }


        /// <summary>
        /// Call in Analyse to store the data values sent from the manikin
        /// </summary>
        /// <param name="data">
        /// A <see cref="System.Int32"/>
        /// </param>
        internal void AddCompressionSample(int data, int timeStamp, ManikinEvents manikinEvent)
        {
            // Order: timestamps are stored first, then the UI is updated, then the sample is
            // stored, and the observer receives it last. Any observer event raised during that
            // call finds currentTimeStamp already updated.
            this.StoreCurrentTimeStamp(timeStamp);

            StoreLastTimeStampDuringTest(timeStamp);

            UpdateTheSampleEvent(manikinEvent, timeStamp, data);

            short handposition = (short)this.currentHandPosition;
            if(useHandposFromManikinEvent)
            {
                handposition = 0;
            }

            StoreCompressionSampleInListDuringTest(data, timeStamp, handposition);

            lastCompressionValue = data;

            // The value is cast to short for the observer, while the list keeps the int.
            cprObserverManager.AddCompSample(timeStamp, (short)lastCompressionValue, handposition, false);
        }
        /// <summary>
        /// Store the compression value during the test
        /// </summary>
        /// <param name="data">
        /// A <see cref="System.Int32"/>
        /// </param>
        /// <param name="millis">
        /// A <see cref="System.Int64"/>
        /// </param>
        private void StoreCompressionSampleInListDuringTest(int data, int millis, short handposition)
        {
          // Raw samples are kept only during a test. They are the base of the exported compression
          // curve and of the flow-fraction time span.
          if (testReady == true)
          {
                CompressionSample tmpSample = new CompressionSample(data, millis, handposition);

                comprSampleList.Add(tmpSample);
            }
        }

        /// <summary>
        /// Same order as AddCompressionSample, without the hand position.
        /// </summary>
        internal void AddVentilationSample(int data, int timeStamp, ManikinEvents manikinEvent)
        {
            this.StoreCurrentTimeStamp(timeStamp);

            StoreLastTimeStampDuringTest(timeStamp);

            UpdateTheSampleEvent(manikinEvent, timeStamp, data);

            StoreVentilationSampleInListDuringTest(data, timeStamp);

            lastVentilationValue = data;

            cprObserverManager.AddVentSample(timeStamp, (short)lastVentilationValue, true);
        }

        
        /// <summary>
        /// Store the ventilation values
        /// </summary>
        /// <param name="data">
        /// A <see cref="System.Int32"/>
        /// </param>
        /// <param name="millis">
        /// A <see cref="System.Int64"/>
        /// </param>
        private void StoreVentilationSampleInListDuringTest(int data, int millis)
        {
          // Raw ventilation samples feed the exported curve, the inactivity time and the
          // incomplete-ventilation trimming.
          if (testReady == true)
            {
                VentilationSample tmpSample = new VentilationSample(data, millis);

                ventSampleList.Add(tmpSample);
            }
        }

        /// <summary>
        /// Only 0 and 2 are accepted, and any other value leaves the previous hand position in
        /// place. The UI event sends true when the position is not 0.
        /// </summary>
        internal void AddHandPositionSample(int data, int timeStamp, ManikinEvents manikinEvent)
        {
            this.StoreCurrentTimeStamp(timeStamp);

            if (data == 0 || data == 2)
            {
                this.currentHandPosition = data;

                if(useHandposFromManikinEvent)
                {
                    UpdateTheSampleEvent(ManikinEvents.LM_HANDPOS_EVENT, timeStamp, this.currentHandPosition != 0);
                }
            }
        }

        /// <summary>
        /// Store the hand position error values during the test
        /// </summary>
        /// <param name="data">
        /// A <see cref="System.Int32"/>
        /// </param>
        /// <param name="millis">
        /// A <see cref="System.Int64"/>
        /// </param>
        private void StoreHandPositionSampleInListDuringTest(int data, int millis)
        {
            // Unlike the other stores, this one also needs a running countdown, so hand errors
            // before the first counted attempt are not kept.
            if (testReady == true && countDownTimer != null && countDownTimer.Timer.Enabled == true)
            {
                // Legg til ny verdi i listen
                HandPositionSample tmpSample = new HandPositionSample(data, millis);

                handPositionSampleList.Add(tmpSample);
            }
        }

        /// <summary>
        /// Only the lowest bit is kept. An event is raised only when it is set, and then with value
        /// 1.
        /// </summary>
        internal void AddBatterySample(int data, int timeStamp, ManikinEvents manikinEvent)
        {
            this.StoreCurrentTimeStamp(timeStamp);

            if (IsLowBatteryValue(ref data))
            {
                UpdateTheSampleEvent(manikinEvent, timeStamp, data);
            }
        }

        /// <summary>
        /// Each call appends one part. Seven parts ("a.b.c.d.e.f.g", six dots) or a null value make
        /// the next call start a new string. So calls 1, 2, 3 on a fresh instance give "1.2.3".
        /// </summary>
        internal void AddManikinFirmwareVersion(int firmwareVersion)
        {
            if(manikinFirmwareVersion == null || manikinFirmwareVersion.Split(new [] {"."}, StringSplitOptions.None).Length - 1 >= 6)
            {
                manikinFirmwareVersion = firmwareVersion.ToString();
            }
            else
            {
                manikinFirmwareVersion += "." + firmwareVersion.ToString();
            }
        }

        /// <summary>
        /// Masks the caller's value in place, so the event gets 0 or 1, never the raw reading.
        /// </summary>
        private bool IsLowBatteryValue(ref int data)
        {
            data = data & 0x01;
            return data == 0x01;
        }

        /// <summary>
        /// The first sample seen during a test sets both timestamps. Later samples move only the
        /// last one.
        /// </summary>
        private void StoreLastTimeStampDuringTest(int millis)
        {
            if (testReady == true)
            {
                if (lastTestTimeStampMS == 0)
                {
                    firstTestTimeStamp = millis;
                }

                lastTestTimeStampMS = millis;
            }
        }

        private void StoreCurrentTimeStamp(int timeStamp)
        {
            this.currentTimeStamp = timeStamp;
        }

        /// <summary>
        /// Tested if the current test data is ready for a new test. Then clears old test values.
        /// </summary>
        /// <param name="millis"></param>
        private void StartTheCountDownTimerAtFirstSample(int millis)
        {
            // Runs once per prepared test. It clears earlier samples but keeps an in-progress
            // stroke, starts the countdown, resets the observer and hands-off time, and enables
            // hands-off counting.
            if (IsTestNotStartedYet() == true)
            {
                ClearTestValues(true);
                StartTimerCountDownTick();
                ResetCprHandler();
                ResetHandsOffTime();
                EnableTheHandsOffTimeCounter(true);
            }
        }

        /// <summary>
        /// Starts both the Timer whose Enabled state marks a running test and the countdown itself.
        /// </summary>
        private void StartTimerCountDownTick()
        {
            countDownTimer.Timer.Start();
            countDownTimer.StartTimer();
        }

        /// <summary>
        /// Returns false when no countdown exists, so samples arriving before PrepareTheTest(true)
        /// never start a test.
        /// </summary>
        private bool IsTestNotStartedYet()
        {
            bool isReady = false;

            if (countDownTimer != null)
            {
                isReady = !countDownTimer.Timer.Enabled;
            }
            else
            {
                isReady = false;
            }

            return isReady;
        }

        private void ResetHandsOffTime()
        {
            currentHandsOffTimeInSeconds = 0;
        }

        /// <summary>
        /// Hands-off counting is disabled when a test is prepared and enabled only when it starts.
        /// </summary>
        private void EnableTheHandsOffTimeCounter(bool handsOffEnableFlag)
        {
            cprObserverManager.HandsOffEnabled = handsOffEnableFlag;
        }

        /// <summary>
        /// The session id is put in front of the arguments. For example, (timeStamp, 0) is sent as
        /// [sessionId, timeStamp, 0].
        /// </summary>
        private void UpdateTheSampleEvent(ManikinEvents manikinEvent, params object[] args)
        {
            List<object> tmpArgs = new List<object>();
            tmpArgs.Add(sessionId);
            foreach (object dataVal in args)
            {
                tmpArgs.Add(dataVal);
            }

            if ( UpdateSampleEvent != null )
            {
                UpdateSampleEvent(manikinEvent, tmpArgs.ToArray());
            }
        }        

        /// <summary>
        /// Callbacks are detached before stopping, so a finished countdown can no longer raise
        /// TestEnded. Setting the field to null makes IsTestOnGoing false.
        /// </summary>
        private void StopTheTest()
        {
            if (countDownTimer != null)
            {
                countDownTimer.CallBackWhenFinishedCountDown = null;
                countDownTimer.SetTimerText = null;
                countDownTimer.Timer.Stop();
                countDownTimer.Timer.Dispose();
                countDownTimer = null;
            }
        }

        /// <summary>
        /// Setup the test parameters
        /// </summary>
        private void SetupTheTest()
        {
          // Guidelines must load before ClearTestValues, because the rate midpoints it computes
          // come from them. The countdown is created last.
          try{
            InitCprGuidelines();
            ClearTestValues(true);
            EnableTheHandsOffTimeCounter(false);
            SetScoringMode();
            SetCprMethodMode();
            SetTestAnalyseTime();
          }
          catch(Exception e)
          {
            MessageBox.Show(e.Message + "\n\n\n Details: " + e.StackTrace, "Error 3");
            // Passed on, so that PrepareTheTest leaves testReady unchanged.
            throw;
          }
        }
        #endregion

        #region Calculate results

        /// <summary>
        /// Clears all test values
        /// </summary>
        private void ClearTestValues(bool startTest = false)
        {
            // Clears lists, counters and totals in one pass. With startTest true, an in-progress
            // stroke survives in the raw lists.
            ClearTheLists(startTest);
            ClearCompressionValues();
            ClearVentilationValues();
            ClearTotalResultValues(true);
        }

        /// <summary>
        /// Clears all the sample lists
        /// </summary>
        private void ClearTheLists(bool startTest = false)
        {
            // On construction (false) the raw lists are emptied. At test start (true) a stroke
            // already under way is kept in short form.
            if (startTest == false)
            {
                comprSampleList.Clear();
                ventSampleList.Clear();
            }
            else
            {
              ClearSampleListForTest();
            }

            comprDepthErrorList.Clear();
            comprRateSampleList.Clear();
            comprDepthList.Clear();
            ventRateSampleList.Clear();
            ventVolumeList.Clear();
            ventSetsList.Clear();
            handPositionSampleList.Clear();
            handsOffTimeSampleList.Clear();
            resultDictionary.Clear();
        }

        /// <summary>
        /// Trims both raw lists down to a stroke that was already under way when the test started.
        /// </summary>
        private void ClearSampleListForTest()
        {
            ClearCompressionSampleListForTest();
            ClearVentilationSampleListForTest();
        }

        /// <summary>
        /// Keeps a stroke already past the attempt level at test start. Example: last depth 25 at
        /// 10000 ms, attempt level 10, gives (0, 9960), (3, 9980), (25, 10000). A last depth below
        /// the attempt level leaves the list empty.
        /// </summary>
        private void ClearCompressionSampleListForTest()
        {
            if (comprSampleList.Count <= 0)
            {
              return;
            }

            int sampleCount = comprSampleList.Count;
            CompressionSample lastSample = comprSampleList[sampleCount - 1];
            comprSampleList.Clear();

            if((lastSample.Depth) < this.selectedGuidelineStruct.CompressionLevelAttempt)
            {// no point in pretending a compression has started
              return;
            }

            // keep the compression start and add back the last sample taken 
            comprSampleList.Add(new CompressionSample(0, lastSample.MilliSeconds - 40) );
            comprSampleList.Add(new CompressionSample(3, lastSample.MilliSeconds - 20) );
            comprSampleList.Add(lastSample);
        }

        /// <summary>
        /// Same idea for ventilation. A last volume 300 at 8000 ms, above the attempt level,
        /// becomes (100, 7950) and (300, 8000).
        /// </summary>
        private void ClearVentilationSampleListForTest()
        {
            if (ventSampleList.Count <= 0)
            {
              return;
            }

            int sampleCount = ventSampleList.Count;
            VentilationSample lastSample = ventSampleList[sampleCount - 1];
            ventSampleList.Clear();

            if((lastSample.Volume) < this.selectedGuidelineStruct.InflationsLevelAttempt)
            {// no point in pretending a ventilation has started
              return;
            }

            // keep the ventilation start and add back the last sample taken 
            ventSampleList.Add(new VentilationSample(100, lastSample.MilliSeconds - 50) );
            ventSampleList.Add(lastSample);
        }


        /// <summary>
        /// Clear all compression related test values
        /// </summary>
        private void ClearCompressionValues()
        {
            // The rate midpoint uses integer division, so limits 100 and 120 give 110, and 101 and
            // 120 give 110.
            compressionReleaseOkCount = 0;
            currentHandPosition = 0;
            compressionTooShallowCount = 0;
            compressionTooDeepCount = 0;
            compressionAdequateDepthCount = 0;
            compressionTooSlowCount = 0;
            compressionTooFastCount = 0;
            compressionAdequateRateCount = 0;
            currentCompressionRatePM =
                    ((selectedGuidelineStruct.CompressionPrMinMin + selectedGuidelineStruct.CompressionPrMinMax) / 2);
            avgHandsOffSec = 0;

            // Both cycle counts are cleared here, although they are recomputed during result
            // calculation.
            numCompCycles = 0;
            numVentCycles = 0;

            ClearCompressionLeaningLevel();
        }

        private void ClearCompressionLeaningLevel()
        {
            currentCompressionDepthLeaningLevel = 0;
        }

        /// <summary>
        /// Clear all ventilation related test values
        /// </summary>
        private void ClearVentilationValues()
        {
            ventilationReleaseOkCount = 0;
            ventilationTooLittleVolumeCount = 0;
            ventilationTooMuchVolumeCount = 0;
            ventilationAdequateVolumeCount = 0;
            ventilationTooSlowCount = 0;
            ventilationTooFastCount = 0;
            ventilationAdequateRateCount = 0;
            // Same integer midpoint for ventilation, for example 10 for limits 8 and 12.
            currentVentilationRatePM =
                    ((selectedGuidelineStruct.InflationsPrMinRateMin +
                        selectedGuidelineStruct.InflationsPrMinRateMax) / 2);
        }

        /// <summary>
        /// Clear all total result test values
        /// </summary>
        /// <param name="startTest">
        /// A <see cref="System.Boolean"/>
        /// </param>
        private void ClearTotalResultValues(bool startTest)
        {
            // Zeroes the timestamps, the cached transition time and the local score, and drops the
            // manikin-sent statistics.
            totalTransitionTimeBetweenCompAndVent = 0;
            firstTestTimeStamp = 0;
            lastTestTimeStampMS = 0;
            lastCompletedEventTestTimeStamp = 0;
            testFinishedDt = null;
            cprScore.overallScore = 0;
            cprScore.compressionScore = 0;
            cprScore.ventilationScore = 0;
            cprScore.flowFractionPercentage = 0;

            useCprScoreFromManikin = false;
            useGuidelineIndependentStatsFromManikin = false;
            useGuidelineDependentStatsFromManikin = false;

            // needed for results but must be first set when the test is ready!
            if(startTest == false)
            {
              // Cleared only on construction, because hand-position source selection may arrive
              // before the first sample.
              useHandposFromManikinEvent = false;
            }

            cprScore.worstErrorEnum = 0;
        }

        /// <summary>
        /// Set the scoring mode
        /// </summary>
        private void SetScoringMode()
        {
            // Falls back to CLASSROOM if the setting cannot be read or converted.
            try
            {
                currentScoringMode = (ScoringMode)ManikinSettings.Instance().GetSetting(SettingTables.Scoring, true);
            }
            catch(Exception e)
            {
                currentScoringMode = ScoringMode.CLASSROOM;

                ManikinCommunicationWrapper.ExceptionTrace(e, sessionId);
            }
        }

        /// <summary>
        /// Set the cpr mode internally
        /// </summary>
        private void SetCprMethodMode()
        {
            // Falls back to CPR_1_RESCUER if the setting cannot be read or converted.
            try
            {
                currentCprMode = (CprMethodMode)ManikinSettings.Instance().GetSetting(SettingTables.Cpr, true);
            }
            catch(Exception e)
            {
                currentCprMode = CprMethodMode.CPR_1_RESCUER;

                ManikinCommunicationWrapper.ExceptionTrace(e, sessionId);
            }
        }

        /// <summary>
        /// Setup the testanalyse time with configured time
        /// </summary>
        private void SetTestAnalyseTime()
        {
          // Wires the finish and text callbacks, then shows the starting time. Exceptions are
          // shown and swallowed; the countdown may then stay null, and no sample can start the
          // test.
          try
          {
            scheduledTestDurationInSeconds = GetTheScheduledTestTimeInSeconds();
            countDownTimer = new CountDown(scheduledTestDurationInSeconds);
            countDownTimer.CallBackWhenFinishedCountDown = CountDownFinished;
            countDownTimer.SetTimerText = ShowTimerStr;
            countDownTimer.ShowTimerText();
          }
          catch(Exception e)
          {
            MessageBox.Show(e.Message + "\n\n\n Details: " + e.StackTrace, "Error 4");
          }
        }

        /// <summary>
        /// Get the scheduled test time
        /// </summary>
        /// <returns>
        /// A <see cref="System.Int32"/>
        /// </returns>
        private int GetTheScheduledTestTimeInSeconds()
        {
            // Read on each call, so CalcSessionDuration uses the current setting, which can differ
            // from the one used for the countdown.
            return ManikinSettings.Instance().GetSetting(SettingTables.TestTime, true);
        }

        /// <summary>
        /// Let the user know the test has ended.
        /// </summary>
        private void CountDownFinished()
        {
            // Only notifies the parent; results are built when StopTest is called.
            this.TestEnded.Invoke();
        }


        /// <summary>
        /// Save the result against a name
        /// </summary>
        /// <param name="name">
        /// A <see cref="System.String"/>
        /// </param>
        internal DateTime? SaveResult(string name)
        {
            // Saves whatever the result dictionary holds. It returns null if no results were
            // built, and still returns after a save exception, which is only traced.
            try
            {
                // Save result
                ResultFile.Instance().SaveResult(name, resultDictionary, currentScoringMode);
            }
            catch(Exception e)
            {
                ManikinCommunicationWrapper.ExceptionTrace(e, sessionId);
            }

            return testFinishedDt;
        }

        /// <summary>
        /// Stops the current running test
        /// </summary>
        internal void StopTest()
        {
            // Order: the last pause is stored while testReady is still true, flagged last-in-test.
            // Then the test is stopped so later samples are ignored, the observer closes its open
            // series, and only then are results computed.
            StoreHandsOffTimeInListDuringTest(currentHandsOffTimeInSeconds, lastTestTimeStampMS, true);

            PrepareTheTest = false;

            CompleteCprObserverTest();
            object results = GetTheResults();

            // Give results back to interested clients
            if (TestEndedAndGiveTheResult != null)
            {
                // The object passed is resultDictionary itself, which is cleared again when the
                // next test starts.
                TestEndedAndGiveTheResult(results, ManikinEvents.TEST_RESULT, sessionId);
            }
        }

        /// <summary>
        /// Calculate all test result values
        /// </summary>
        private object GetTheResults()
        {
            // Order matters. Raw lists are cleaned and trimmed before statistics. Compression and
            // ventilation results set the cycle counts that CalculateTotalResult needs, and
            // samples are exported after all filtering.
            CleanTheSampleLists();
            FilterIncompleteEvents();
            CalculateCompressionResult();
            CalculateHandpositionResult();
            CalculateVentilationResult();
            CalculateTotalResult();
            AddTheSamplesToResult();
            AddTimeAndDateToResult();
            AddManikinInfoToResult();
            AddTheAssemblyVersionToResult();

            return resultDictionary;
        }

        /// <summary>
        /// Only the raw lists are cleaned; depth and volume records are untouched here.
        /// </summary>
        private void CleanTheSampleLists()
        {
            CleanTheCompressionListFromRedundantValues();
            CleanTheVentilationListFromRedundantValues();
        }

        /// <summary>
        /// Removes pause noise, then drops each sample equal to the one before it, then inserts
        /// zeros. Depths 0, 0, 5, 5, 8 become 0, 5, 8 before the zeros. Starting previousDepth at
        /// -1 keeps the first sample.
        /// </summary>
        private void CleanTheCompressionListFromRedundantValues()
        {
            CleanTheCompressionNoiseDuringHandOffTime();

            List<CompressionSample> tmpSamplesToRemove = new List<CompressionSample>();

            int previousDepth = -1;

            foreach (CompressionSample element in comprSampleList)
            {
                if (element.Depth == previousDepth)
                {
                    tmpSamplesToRemove.Add(element);
                }

                previousDepth = element.Depth;
            }

            for (int i = 0; i < tmpSamplesToRemove.Count; i++)
            {
                comprSampleList.Remove(tmpSamplesToRemove[i]);
            }

            AddZeroValueToStartOfEveryCompression();
        }

        /// <summary>
        /// For each stored pause, compression samples strictly inside its window (end minus whole
        /// seconds times 1000, end) are removed. A zero is placed 10 ms before the first one, and
        /// because it is not in the removal list it survives. Example: a 3 s pause ending at 20000
        /// with a sample at 17100 gives a zero at 17090.
        /// </summary>
        private void CleanTheCompressionNoiseDuringHandOffTime()
        {
            List<CompressionSample> tmpSampleToRemove = new List<CompressionSample>();
            List<int> indexListToAddNewZeroValue = new List<int>();

            foreach (HandsoffTimeSample handsoff in handsOffTimeSampleList)
            {
                int handsoffStartMillis = handsoff.MilliSeconds - (handsoff.HandsoffTimeInt * 1000);
                int handsoffEndMillis = handsoff.MilliSeconds;

                bool firstIndexAdded = false;

                foreach (CompressionSample sample in comprSampleList)
                {
                    if (sample.MilliSeconds > handsoffStartMillis && sample.MilliSeconds < handsoffEndMillis)
                    {
                        tmpSampleToRemove.Add(sample);

                        if (firstIndexAdded == false)
                        {
                            firstIndexAdded = true;

                            int index = comprSampleList.IndexOf(sample);
                            indexListToAddNewZeroValue.Add(index);
                        }
                    }
                }
            }

            // Inserting from the highest index down keeps the indexes still to be used valid.
            indexListToAddNewZeroValue.Reverse();

            foreach (int index in indexListToAddNewZeroValue)
            {
                CompressionSample tmpSample = comprSampleList[index];
                int tmpMillis = tmpSample.MilliSeconds - 10;
                CompressionSample newSample = new CompressionSample(0, tmpMillis);
                comprSampleList.Insert(index, newSample);
            }

            for (int i = 0; i < tmpSampleToRemove.Count; i++)
            {
                comprSampleList.Remove(tmpSampleToRemove[i]);
            }
        }

        /// <summary>
        /// After each zero that is not last, another zero is inserted 1 ms before the next sample.
        /// A zero also goes 1 ms before a first sample that is not zero. Example: (0, 1000), (12,
        /// 1040) becomes (0, 1000), (0, 1039), (12, 1040).
        /// </summary>
        private void AddZeroValueToStartOfEveryCompression()
        {
            List<int> indexListToAddZeroValue = new List<int>();

            int listLength = comprSampleList.Count;

            for (int i = 0; i < listLength; i++)
            {
                if (i < (listLength - 1) && comprSampleList[i].Depth == 0)
                {
                    indexListToAddZeroValue.Add(i + 1);
                }
            }

            indexListToAddZeroValue.Reverse();

            foreach (int index in indexListToAddZeroValue)
            {
                CompressionSample tmpSample = comprSampleList[index];
                int tmpMillis = tmpSample.MilliSeconds - 1;
                CompressionSample newSample = new CompressionSample(0, tmpMillis, 0);
                comprSampleList.Insert(index, newSample);
            }

            // listLength holds the count from before the insertions, so this only checks that the
            // list was not empty.
            if (listLength > 0)
            {
                int tmpMillis = 0;
                if (comprSampleList[0].Depth != 0)
                {
                    tmpMillis = comprSampleList[0].MilliSeconds - 1;
                    CompressionSample newSample = new CompressionSample(0, tmpMillis, 0);
                    comprSampleList.Insert(0, newSample);
                }
            }
        }

        /// <summary>
        /// previousVolume starts at 0, so leading zeros are dropped along with repeats. Volumes 0,
        /// 0, 200, 200, 0 become 200, 0 before the zeros are re-added.
        /// </summary>
        private void CleanTheVentilationListFromRedundantValues()
        {
            FilterNoiseVentilationFromList();

            List<VentilationSample> tmpSamplesToRemove = new List<VentilationSample>();

            int previousVolume = 0;

            foreach (VentilationSample element in ventSampleList)
            {
                if (element.Volume == previousVolume)
                {
                    tmpSamplesToRemove.Add(element);
                }

                previousVolume = element.Volume;
            }

            for (int i = 0; i < tmpSamplesToRemove.Count; i++)
            {
                ventSampleList.Remove(tmpSamplesToRemove[i]);
            }

            AddZeroValueToStartOfEveryVentilation();
        }

        /// <summary>
        /// Finds rises that return to zero without reaching the attempt level and removes their
        /// positive samples. With attempt level 100, volumes 0, 40, 60, 0, 300, 0 lose 40 and 60,
        /// and the 300 rise is kept.
        /// </summary>
        private void FilterNoiseVentilationFromList()
        {
            bool tooMuchVolume = false;
            bool leaningUpwardsInVentilation = false;
            int ventilationAttemptLevel = this.selectedGuidelineStruct.InflationsLevelAttempt;
            List<VentilationSample> zeroValuesSampleList = new List<VentilationSample>();

            foreach (VentilationSample ventilationSample in ventSampleList)
            {
                // Check if the leaning is going upwards
                if(leaningUpwardsInVentilation == false && ventilationSample.Volume > 0)
                {
                  // A rise begins at the first positive volume after a zero or at the list start.
                  leaningUpwardsInVentilation = true;
                }

                // Check if there are too much volume during the ventilation
                if(leaningUpwardsInVentilation == true && ventilationSample.Volume >= ventilationAttemptLevel)
                {
                  // Reaching the attempt level keeps this rise.
                  tooMuchVolume = true;
                }

                // Mark the zero values
                if(leaningUpwardsInVentilation == true && ventilationSample.Volume == 0)
                {
                  // The zero ending the rise is recorded only for rises that stayed below the
                  // attempt level; both flags then reset for the next rise.
                  if(tooMuchVolume == false)
                  {// to filter out low volume ventilations
                    zeroValuesSampleList.Add(ventilationSample);
                  }

                  leaningUpwardsInVentilation = false;
                  tooMuchVolume = false;
                }
            }

            List<int> indexListToRemove = new List<int>();

            // Zeros are handled from the latest back, and each walk runs from the list end.
            // Removal indexes are therefore gathered in falling order, and RemoveAt does not shift
            // those still to be removed.
            for (int i = zeroValuesSampleList.Count - 1; i >= 0; i--)
            {
                VentilationSample zeroSample = zeroValuesSampleList[i];
                int zeroSampleMillis = zeroSample.MilliSeconds;

                for (int j = ventSampleList.Count - 1; j >= 0; j--)
                {
                    VentilationSample sample = ventSampleList[j];

                    // Positive samples before the zero are marked until the walk meets an earlier
                    // sample at or below zero, the start of that rise.
                    if (sample.MilliSeconds < zeroSampleMillis && sample.Volume > 0)
                    {
                        indexListToRemove.Add(j);
                    }
                    if (sample.MilliSeconds < zeroSampleMillis && sample.Volume <= 0)
                    {
                        break;
                    }
                }

            }

            foreach (int index in indexListToRemove)
            {
                ventSampleList.RemoveAt(index);
            }
        }

        private void AddZeroValueToStartOfEveryVentilation()
        {
            List<int> indexListToAddZeroValue = new List<int>();

            int listLength = ventSampleList.Count;

            for (int i = 0; i < listLength; i++)
            {
                if (i < (listLength - 1) && ventSampleList[i].Volume == 0)
                {
                    indexListToAddZeroValue.Add(i + 1);
                }
            }

            indexListToAddZeroValue.Reverse();

            foreach (int index in indexListToAddZeroValue)
            {
                VentilationSample tmpSample = ventSampleList[index];
                int tmpMillis = tmpSample.MilliSeconds - 1;
                VentilationSample newSample = new VentilationSample(0, tmpMillis);
                ventSampleList.Insert(index, newSample);
            }

            if (listLength > 0)
            {
                int tmpMillis = 0;
                if (ventSampleList[0].Volume != 0)
                {
                    tmpMillis = ventSampleList[0].MilliSeconds - 1;
                    VentilationSample newSample = new VentilationSample(0, tmpMillis);
                    ventSampleList.Insert(0, newSample);
                }
            }
        }

        /// <summary>
        /// Trims only the kinds whose last attempt never completed during the test.
        /// </summary>
        private void FilterIncompleteEvents()
        {
            if (compressionEventStartedFlag == true)
            {
                FilterIncompleteCompressionsAndChangeVariables();
            }

            if (ventilationEventStartedFlag == true)
            {
                FilterIncompleteVentilationsAndChangeVariables();
            }
        }

        /// <summary>
        /// Raw samples and depth records after the last completed event are dropped. Zero-depth raw
        /// samples are kept so the curve still returns to baseline.
        /// </summary>
        private void FilterIncompleteCompressionsAndChangeVariables()
        {
            RemoveSamplesForIncompleteCompressionEvent(lastCompletedEventTestTimeStamp);
            RemoveLastMaxCompressionDepth(lastCompletedEventTestTimeStamp);
        }

        /// <summary>
        /// With a last completion at 50000 ms, a sample (12, 50200) is removed and (0, 50300) is
        /// kept.
        /// </summary>
        private void RemoveSamplesForIncompleteCompressionEvent(int lastTimestampLimitValue = 0)
        {
            for (int i = comprSampleList.Count - 1; i >= 0; i--)
            {
                CompressionSample tmpSample = comprSampleList[i];

                if (lastTimestampLimitValue < tmpSample.MilliSeconds && tmpSample.Depth != 0)
                {
                    comprSampleList.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Drops every depth record later than the cut-off, so the unfinished compression is not
        /// counted.
        /// </summary>
        private void RemoveLastMaxCompressionDepth(int lastTimestampLimitValue = 0)
        {
            for (int i = comprDepthList.Count - 1; i >= 0; i--)
            {
                if (lastTimestampLimitValue < comprDepthList[i].MilliSeconds)
                {
                    comprDepthList.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Ventilation trimming uses the last zero sample as the cut-off, not the last completed
        /// event.
        /// </summary>
        private void FilterIncompleteVentilationsAndChangeVariables()
        {
            int lastDepthValueMillis = 0;

            lastDepthValueMillis = RemoveSamplesForIncompleteVentilationEvent(lastDepthValueMillis);

            RemoveLastMaxVentilationVolume(lastDepthValueMillis);
        }

        /// <summary>
        /// Walks back from the end, removing samples up to and including the last zero, and returns
        /// that zero's time. Example: (0, 40000), (150, 40100), (300, 40200) are all removed and
        /// 40000 is returned. With no zero the list empties and the default 0 comes back.
        /// </summary>
        private int RemoveSamplesForIncompleteVentilationEvent(int lastTimestampLimitValue = 0)
        {
            for (int i = ventSampleList.Count - 1; i >= 0; i--)
            {
                int tmpVentSample = ventSampleList[i].Volume;

                if ( tmpVentSample == 0)
                {
                    lastTimestampLimitValue = ventSampleList[i].MilliSeconds;
                    ventSampleList.RemoveAt(i);
                    break;
                }
                else
                {
                    ventSampleList.RemoveAt(i);
                }
            }

            return lastTimestampLimitValue;
        }

        /// <summary>
        /// Drops each volume record later than the cut-off. A cut-off of 0 removes every record
        /// with a positive timestamp.
        /// </summary>
        private void RemoveLastMaxVentilationVolume(int lastTimestampLimitValue = 0)
        {
            for (int i = ventVolumeList.Count - 1; i >= 0; i--)
            {
                if (lastTimestampLimitValue < ventVolumeList[i].MilliSeconds)
                {
                    ventVolumeList.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Calculate all the compression parameters
        /// </summary>
        private void CalculateCompressionResult()
        {
            // Runs after trimming, so counts and percentages use only finished compressions. The
            // last step also sets numCompCycles.
            CalcCompressionCount();
            CalcCompressionCorrectReleased();
            CalcCompressionMeanDepth();

            CalcCompressionHandsOffTimeAverage();
            CalcCompressionDepthSamplesStats();
            CalcCompressionRateSampleStats();
            CalcCompressionMeanRate();

            CalcCompressionRatio();
            calculateAverageNumberOfCompressionPerSeries();
        }

        /// <summary>
        /// Splits the observer's compression-to-relaxation ratio r into shares r/(r+1) and 1/(r+1).
        /// With r = 0.8 the text is "0.80 (44% / 56%)". The ratio uses the app's main culture, and
        /// the percentages use the current culture.
        /// </summary>
        private void CalcCompressionRatio()
        {
            decimal ratio = 0;
            ratio = (decimal)cprObserverManager.get_AverageCompRelaxRatio(false, 0);
            decimal relaxationShare = 1/(ratio + 1);
            decimal compressionShare = relaxationShare * ratio;

            string ratioInProcentString =
                string.Format("{0} ({1:00%} / {2:00%})", ratio.ToString("0.00", ManikinCommunication.HighScore.ResultFile.CONSTANT_APP_MAIN_CULTURE), compressionShare, relaxationShare);
                
            resultDictionary[COMPRESSION_MEAN_RATIO_STR] = ratioInProcentString;
        }

        /// <summary>
        /// The observer's average is rounded half away from zero, unless manikin statistics
        /// override it. The key is omitted in ventilation-only mode.
        /// </summary>
        private void CalcCompressionMeanRate()
        {
            double compressionRate = 0;
            compressionRate = Math.Round((double)(cprObserverManager.get_AverageCompressionRate(false)), 0, MidpointRounding.AwayFromZero);

            if(useGuidelineIndependentStatsFromManikin)
            {
                compressionRate = guidelineIndependentStatsFromManikin.averageCompRate;
            }

            if(currentCprMode != CprMethodMode.VENTILATION)
            {
                resultDictionary[COMPRESSION_MEAN_RATE_STR] = compressionRate;
            }
        }

        /// <summary>
        /// Counts rate samples against the settings' rate limits, skipping the -1 values stored at
        /// hands-off. With manikin statistics the counts are rebuilt from percentages. Example: 40
        /// compressions, 75% OK and 20% low give 30 adequate, 8 slow and 2 fast.
        /// </summary>
        private void CalcCompressionRateSampleStats()
        {
            int compMinRate = ManikinSettings.Instance().GetSetting(SettingTables.CompressionRate, false);
            int compMaxRate = ManikinSettings.Instance().GetSetting(SettingTables.CompressionRate, true);

            foreach (object item in comprRateSampleList)
            {
                CompressionRateSample sample = (CompressionRateSample)item;
                if (sample.RatePerMinute >= 0)
                {
                    if (sample.RatePerMinute < compMinRate)
                    {
                        compressionTooSlowCount++;
                    }
                    else if (sample.RatePerMinute > compMaxRate)
                    {
                        compressionTooFastCount++;
                    }
                    else
                    {
                        compressionAdequateRateCount++;
                    }
                }
            }

            // Both manikin flags are needed. A manikin total of zero keeps the local counts while
            // the percentages still come from the manikin.
            if(useGuidelineDependentStatsFromManikin && useGuidelineIndependentStatsFromManikin)
            {
                int numberOfCompressions = guidelineIndependentStatsFromManikin.numCompsTotal;
                if(numberOfCompressions > 0)
                {
                    float numberAdequateRateCompressions = guidelineDependentStatsFromManikin.compRateOKPerformance * numberOfCompressions / 100.0f;
                    float numberLowRateCompressions = guidelineDependentStatsFromManikin.compRateLowPerformance * numberOfCompressions / 100.0f;
                    float numberHighRateCompressions = (100 - (guidelineDependentStatsFromManikin.compRateOKPerformance + guidelineDependentStatsFromManikin.compRateLowPerformance)) * numberOfCompressions / 100.0f;

                    compressionAdequateRateCount = (int)Math.Round(numberAdequateRateCompressions, 0, MidpointRounding.AwayFromZero);
                    compressionTooSlowCount = (int)Math.Round(numberLowRateCompressions, 0, MidpointRounding.AwayFromZero);

                    // A zero or negative remainder leaves no too-fast compressions.
                    if (numberHighRateCompressions > 0)
                    {
                        compressionTooFastCount = (int)Math.Round(numberHighRateCompressions, 0, MidpointRounding.AwayFromZero);
                    }
                    else
                    {
                        // To avoid noise from rounding of
                        compressionTooFastCount = 0;
                    }
                }

                Dictionary<string, object> compRateAmountDictionary = new Dictionary<string, object>();
                compRateAmountDictionary.Add("TooSlow", compressionTooSlowCount);
                compRateAmountDictionary.Add("AdequateRate", compressionAdequateRateCount);
                compRateAmountDictionary.Add("TooFast", compressionTooFastCount);

                if(currentCprMode != CprMethodMode.VENTILATION)
                {
                    resultDictionary[COMP_RATE_STATS] = compRateAmountDictionary;
                }

                Dictionary<string, object> compRatePercentageDictionary = new Dictionary<string, object>();
                compRatePercentageDictionary.Add("TooSlowPercentage", guidelineDependentStatsFromManikin.compRateLowPerformance);
                compRatePercentageDictionary.Add("AdequateRatePercentage", guidelineDependentStatsFromManikin.compRateOKPerformance);
                compRatePercentageDictionary.Add("TooFastPercentage", 100 - (guidelineDependentStatsFromManikin.compRateOKPerformance + guidelineDependentStatsFromManikin.compRateLowPerformance));

                if(currentCprMode != CprMethodMode.VENTILATION)
                {
                    resultDictionary[COMP_RATE_STATS_PERCENTAGE] = compRatePercentageDictionary;
                }
            }
            else
            {
                // Percentages stay -1 when there are no rate samples. Too fast is the remainder,
                // so the three sum to 100: 3 slow, 14 adequate and 3 fast give 15, 70 and 15.
                float totalCompressions = (float)(this.compressionTooSlowCount + this.compressionTooFastCount + this.compressionAdequateRateCount);

                int percentageLowRateCompressions = -1;
                int percentageAdequateRateCompressions = -1;
                int percentageHighRateCompressions = -1;

                if(totalCompressions > 0)
                {
                    percentageLowRateCompressions = (int)Math.Round(100f * this.compressionTooSlowCount / totalCompressions);
                    percentageAdequateRateCompressions = (int)Math.Round(100f * this.compressionAdequateRateCount / totalCompressions);
                    percentageHighRateCompressions = 100 - percentageLowRateCompressions - percentageAdequateRateCompressions;
                }

                Dictionary<string, object> compRateAmountDictionary = new Dictionary<string, object>();
                compRateAmountDictionary.Add("TooSlow", compressionTooSlowCount);
                compRateAmountDictionary.Add("AdequateRate", compressionAdequateRateCount);
                compRateAmountDictionary.Add("TooFast", compressionTooFastCount);

                if(currentCprMode != CprMethodMode.VENTILATION)
                {
                    resultDictionary[COMP_RATE_STATS] = compRateAmountDictionary;
                }

                Dictionary<string, object> compRatePercentageDictionary = new Dictionary<string, object>();
                compRatePercentageDictionary.Add("TooSlowPercentage", percentageLowRateCompressions);
                compRatePercentageDictionary.Add("AdequateRatePercentage", percentageAdequateRateCompressions);
                compRatePercentageDictionary.Add("TooFastPercentage", percentageHighRateCompressions);

                if(currentCprMode != CprMethodMode.VENTILATION)
                {
                    resultDictionary[COMP_RATE_STATS_PERCENTAGE] = compRatePercentageDictionary;
                }
            }
        }

        /// <summary>
        /// Classifies each depth record against the settings' depth limits. The too-shallow
        /// percentage is always local. Example: 20 records with 4 shallow give 20%. With manikin
        /// statistics of 70% adequate, too deep becomes 100 - 20 - 70 = 10%.
        /// </summary>
        private void CalcCompressionDepthSamplesStats()
        {
            int compMinLevel = ManikinSettings.Instance().GetSetting(SettingTables.CompressionDepth, false);
            int compMaxLevel = ManikinSettings.Instance().GetSetting(SettingTables.CompressionDepth, true);

            int numberOfCompressions = comprDepthList.Count;

            foreach (CompressionDepthAndRate compLevelSample in comprDepthList)
            {

                if (compLevelSample.MaxDepth < compMinLevel)
                {
                    compressionTooShallowCount++;
                }
                else if (compLevelSample.MaxDepth > compMaxLevel)
                {
                    compressionTooDeepCount++;
                }
                else
                {
                    compressionAdequateDepthCount++;
                }
            }

            int compressionTooShallowPercentage = 0;
            if (comprDepthList.Count > 0)
            {
                compressionTooShallowPercentage = (int)Math.Round((float)(100f * compressionTooShallowCount / (float)comprDepthList.Count));
            }

            if (useGuidelineDependentStatsFromManikin && useGuidelineIndependentStatsFromManikin)
            {
                // Only the adequate count is replaced with the manikin's figure; the shallow and
                // deep counts stay local.
                numberOfCompressions = guidelineIndependentStatsFromManikin.numCompsTotal;
                if(numberOfCompressions > 0)
                {
                    float numberOfAdequateDepthCompressions = guidelineDependentStatsFromManikin.depthAdequatePerformance * numberOfCompressions / 100.0f;
                    compressionAdequateDepthCount = (int)Math.Round(numberOfAdequateDepthCompressions, 0, MidpointRounding.AwayFromZero);
                }

                Dictionary<string, object> compDepthPercentageDictionary = new Dictionary<string, object>();
                compDepthPercentageDictionary.Add("AdequateDepthPercentage", guidelineDependentStatsFromManikin.depthAdequatePerformance);
                compDepthPercentageDictionary.Add("TooDeepPercentage", 100 - compressionTooShallowPercentage - guidelineDependentStatsFromManikin.depthAdequatePerformance);
                compDepthPercentageDictionary.Add("TooShallowPercentage", compressionTooShallowPercentage);

                if(currentCprMode != CprMethodMode.VENTILATION)
                {
                    resultDictionary[COMP_DEPTH_STATS_PERCENTAGE] = compDepthPercentageDictionary;
                }
            }
            else
            {
                // Without records both percentages are 0, so too deep becomes 100 - 0 - 0 = 100.
                int compressionAdequateDepthPercentage = 0;
                if (comprDepthList.Count > 0)
                {
                    compressionAdequateDepthPercentage = (int)Math.Round((float)(100f * compressionAdequateDepthCount / (float)comprDepthList.Count));
                }

                Dictionary<string, object> compDepthPercentageDictionary = new Dictionary<string, object>();
                compDepthPercentageDictionary.Add("AdequateDepthPercentage", compressionAdequateDepthPercentage);
                compDepthPercentageDictionary.Add("TooDeepPercentage", 100 - compressionTooShallowPercentage - compressionAdequateDepthPercentage);
                compDepthPercentageDictionary.Add("TooShallowPercentage", compressionTooShallowPercentage);

                if(currentCprMode != CprMethodMode.VENTILATION)
                {
                    resultDictionary[COMP_DEPTH_STATS_PERCENTAGE] = compDepthPercentageDictionary;
                }
            }

            Dictionary<string, object> compDepthAmountDictionary = new Dictionary<string, object>();
            compDepthAmountDictionary.Add("TooShallow", compressionTooShallowCount);
            compDepthAmountDictionary.Add("AdequateDepth", compressionAdequateDepthCount);
            compDepthAmountDictionary.Add("TooDeep", compressionTooDeepCount);

            if(currentCprMode != CprMethodMode.VENTILATION)
            {
                resultDictionary[COMP_DEPTH_STATS] = compDepthAmountDictionary;
            }
        }

        /// <summary>
        /// Averages the stored pauses, but a final pause flagged last-in-test that is shorter than
        /// the earlier average is left out. Example: 4, 6, then a last 2 gives 5; 4, 6, 8 gives 6.
        /// A single last pause of 3 compares against 0 and gives 3. The result is floored to whole
        /// seconds.
        /// </summary>
        private void CalcCompressionHandsOffTimeAverage()
        {
            double tmpAverageCompressionHandsOff = 0;

            if (handsOffTimeSampleList.Count != 0)
            {
                for (int i = 0; i < handsOffTimeSampleList.Count; i++)
                {
                    if (i == handsOffTimeSampleList.Count - 1)
                    {
                        double tmpCompareValue = 0;

                        if (i != 0)
                        {
                            tmpCompareValue = (tmpAverageCompressionHandsOff / i);
                        }
                        else
                        {
                            tmpCompareValue = (tmpAverageCompressionHandsOff / 1);
                        }

                        if (handsOffTimeSampleList[i].HandsoffTime < tmpCompareValue && handsOffTimeSampleList[i].IsSampleLastInTest)
                        {
                            tmpAverageCompressionHandsOff = tmpCompareValue;
                        }
                        else
                        {
                            tmpAverageCompressionHandsOff += handsOffTimeSampleList[i].HandsoffTime;
                            tmpAverageCompressionHandsOff = tmpAverageCompressionHandsOff / (i + 1);
                        }
                        break;
                    }
                    else
                    {
                        tmpAverageCompressionHandsOff += handsOffTimeSampleList[i].HandsoffTime;
                    }
                }
            }
            avgHandsOffSec = Math.Floor(tmpAverageCompressionHandsOff);

            if(useGuidelineIndependentStatsFromManikin)
            {
                avgHandsOffSec = guidelineIndependentStatsFromManikin.averageCompInactivityTime;
            }

            if(currentCprMode != CprMethodMode.VENTILATION)
            {
                resultDictionary[AVG_HANDS_OFF] = avgHandsOffSec;
            }
        }

        /// <summary>
        /// Calculate mean compression depth for entire test
        /// </summary>
        private void CalcCompressionMeanDepth()
        {
            // Uses the observer's average level for the first flag true, rounded half away from
            // zero, unless manikin statistics override it.
            double compressionPushMeanHeight = 0.0;

            compressionPushMeanHeight = Math.Round((double)(cprObserverManager.get_AverageLevel(true, false)), 0, MidpointRounding.AwayFromZero);
            if(useGuidelineIndependentStatsFromManikin)
            {
                compressionPushMeanHeight = guidelineIndependentStatsFromManikin.averageCompDepth;
            }

            if(currentCprMode != CprMethodMode.VENTILATION)
            {
                resultDictionary[COMPRESSION_MEAN_DEPTH_STR] = compressionPushMeanHeight;
            }
        }

        /// <summary>
        /// Calculate compression percentage which was correct released
        /// </summary>
        private void CalcCompressionCorrectReleased()
        {
            // Correct releases as a percentage of depth records, rounded half away from zero. The
            // release count includes completions whose records were trimmed, so it can exceed the
            // record count. 31 of 30 would be 103, and the cap makes it 100. With zero records the
            // result stays 0.
            double compressionCorrectReleased = 0;

            if (compressionReleaseOkCount != 0 && comprDepthList.Count != 0)
            {
                compressionCorrectReleased = Math.Round((double)compressionReleaseOkCount / (double)comprDepthList.Count * 100, 0, MidpointRounding.AwayFromZero);
            }

            // Only the dependent manikin statistics are needed here; the cap below applies to that
            // value as well.
            if (useGuidelineDependentStatsFromManikin)
            {
                compressionCorrectReleased = guidelineDependentStatsFromManikin.correctReleasePerformance;
            }

            if(compressionCorrectReleased > 100)
            {
                compressionCorrectReleased = 100;
            }

            if(currentCprMode != CprMethodMode.VENTILATION)
            {
                resultDictionary[CORR_RELEASED] = compressionCorrectReleased;
            }
        }

        /// <summary>
        /// Calculate compressions count
        /// </summary>
        private void CalcCompressionCount()
        {
            // The number of depth records, or the manikin's total when independent statistics were
            // sent.
            int numberOfCompressions = comprDepthList.Count;
            if(useGuidelineIndependentStatsFromManikin)
            {
                numberOfCompressions = guidelineIndependentStatsFromManikin.numCompsTotal;
            }

            if(currentCprMode != CprMethodMode.VENTILATION)
            {
                resultDictionary[NUM_COMP] = numberOfCompressions;
            }
        }

        /// <summary>
        /// Calculate Hand position rates
        /// </summary>
        private void CalculateHandpositionResult()
        {
            // Hand position has a single result, computed from the compression depth records.
            CalcCorrectHandpositionRate();
        }

        /// <summary>
        /// Calculate correct hand position rate for entire test
        /// </summary>
        private void CalcCorrectHandpositionRate()
        {
            // Counts depth records whose stored position is 0. 27 of 30 gives 90. With no records
            // the result is 0 unless the manikin sent its own value.
            double correctHandPosition = 0.0;
            int correctHandPosCount = 0;
            foreach (CompressionDepthAndRate depthValue in comprDepthList)
            {
                if (depthValue.HandPosition == 0)
                {
                    correctHandPosCount++;
                }
            }

            if (comprDepthList.Count > 0)
            {
                correctHandPosition = Math.Round((double)correctHandPosCount / (double)comprDepthList.Count * 100, 0, MidpointRounding.AwayFromZero);
            }

            if(useGuidelineIndependentStatsFromManikin)
            {
                correctHandPosition = guidelineIndependentStatsFromManikin.percentGoodHandpos;
            }

            if(currentCprMode != CprMethodMode.VENTILATION)
            {
                resultDictionary[CORR_HAND_POS] = correctHandPosition;
            }
        }

        /// <summary>
        /// Calculate all the ventilation parameters
        /// </summary>
        private void CalculateVentilationResult()
        {
            // Runs after compression results. Its last step sets numVentCycles, which the total
            // result needs.
            CalcVentilationCount();
            CalcVentilationCorrectReleased();
            CalcVentilationVolumeSamplesStats();
            CalcVentilationRateSampleStats();
            CalcVentilationMeanVolume();
            CalcVentilationMeanRate();
            calculateAverageNumberOfVentilationsPerSeries();
        }

        /// <summary>
        /// 
        /// </summary>
        private void CalcVentilationMeanVolume()
        {
            // Mean of peak volumes rounded half away from zero. With no records it stays 0 unless
            // the manikin sent a value.
            double volumeMeanValue = 0;

            foreach (VentilationVolumeAndRate sample in ventVolumeList)
            {
                volumeMeanValue += sample.MaxVolume;
            }

            if (ventVolumeList.Count > 0)
            {
                volumeMeanValue = Math.Round(volumeMeanValue / ventVolumeList.Count, 0, MidpointRounding.AwayFromZero);
            }

            if(useGuidelineIndependentStatsFromManikin)
            {
                volumeMeanValue = guidelineIndependentStatsFromManikin.averageVentilationVolume;
            }

            resultDictionary[VENTILATION_MEAN_VOLUME_STR] = volumeMeanValue;
        }

        /// <summary>
        /// Computed from the volume count over the test span, unless manikin statistics override
        /// it. Written in every mode.
        /// </summary>
        private void CalcVentilationMeanRate()
        {
            double ventilationRate = calculateAverageVentilationRate();

            if(useGuidelineIndependentStatsFromManikin)
            {
                ventilationRate = guidelineIndependentStatsFromManikin.averageVentilationRate;
            }

            resultDictionary[VENTILATION_MEAN_RATE_STR] = ventilationRate;
        }

        /// <summary>
        /// Reads the CPR mode from settings again rather than using currentCprMode. Outside
        /// ventilation-only mode it returns at once, leaving the rate counters at zero and writing
        /// no rate entries.
        /// </summary>
        private void CalcVentilationRateSampleStats()
        {
            CprMethodMode cprMode = (CprMethodMode)ManikinSettings.Instance().GetSetting(SettingTables.Cpr, true);

            if (CprMethodMode.VENTILATION != cprMode)
            {
                return;
            }

            int minRate = ManikinSettings.Instance().GetSetting(SettingTables.VentilationRate, false);
            int maxRate = ManikinSettings.Instance().GetSetting(SettingTables.VentilationRate, true);

            foreach (object sampleStat in ventRateSampleList)
            {
                VentilationRateSample sample = (VentilationRateSample)sampleStat;
                // too slow?
                if (sample.RatePerMinute < minRate)
                {
                    ventilationTooSlowCount++;
                }// too fast?
                else if (sample.RatePerMinute > maxRate)
                {
                    ventilationTooFastCount++;
                }
                else
                {
                    ventilationAdequateRateCount++;
                }
            }


            if(useGuidelineDependentStatsFromManikin && useGuidelineIndependentStatsFromManikin)
            {
                int numberOfVentilations = guidelineIndependentStatsFromManikin.numVentsTotal;
                // && binds before ||, so a 100% OK rate enters this block even when the total is
                // zero. With OK 80 and high 15 over 20 ventilations the counts are 16 adequate, 3
                // fast and 1 slow.
                if(numberOfVentilations > 0 && guidelineDependentStatsFromManikin.ventRateHighVentsOnlyPerformance >= 0 || guidelineDependentStatsFromManikin.ventRateOKVentsOnlyPerformance == 100)
                {
                    float numberOfAdequateRateVentilations = guidelineDependentStatsFromManikin.ventRateOKVentsOnlyPerformance * numberOfVentilations / 100.0f;
                    float numberOfTooFastRateVentilations = guidelineDependentStatsFromManikin.ventRateHighVentsOnlyPerformance * numberOfVentilations / 100.0f;
                    float numberOfTooSlowRateVentilations = (100 - (guidelineDependentStatsFromManikin.ventRateOKVentsOnlyPerformance + guidelineDependentStatsFromManikin.ventRateHighVentsOnlyPerformance)) * numberOfVentilations / 100.0f;

                    // A 100% OK rate sets both error counts to zero.
                    if(guidelineDependentStatsFromManikin.ventRateOKVentsOnlyPerformance == 100)
                    {
                        numberOfTooFastRateVentilations = 0;
                        numberOfTooSlowRateVentilations = 0;
                    }

                    ventilationAdequateRateCount = (int)Math.Round(numberOfAdequateRateVentilations, 0, MidpointRounding.AwayFromZero);
                    ventilationTooFastCount = (int)Math.Round(numberOfTooFastRateVentilations, 0, MidpointRounding.AwayFromZero);

                    if (numberOfTooSlowRateVentilations > 0)
                    {
                        ventilationTooSlowCount = (int)Math.Round(numberOfTooSlowRateVentilations, 0, MidpointRounding.AwayFromZero);
                    }
                    else
                    {
                        // To avoid noise from rounding error.
                        ventilationTooSlowCount = 0;
                    }
                }

                Dictionary<string, object> ventRatePercentageDictionary = new Dictionary<string, object>();
                ventRatePercentageDictionary.Add("TooSlowPercentage", 100 - (guidelineDependentStatsFromManikin.ventRateOKVentsOnlyPerformance + guidelineDependentStatsFromManikin.ventRateHighVentsOnlyPerformance));
                ventRatePercentageDictionary.Add("AdequateRatePercentage", guidelineDependentStatsFromManikin.ventRateOKVentsOnlyPerformance);
                ventRatePercentageDictionary.Add("TooFastPercentage", guidelineDependentStatsFromManikin.ventRateHighVentsOnlyPerformance);

                if(currentCprMode == CprMethodMode.VENTILATION)
                {
                    resultDictionary[VENT_RATE_STATS_PERCENTAGE] = ventRatePercentageDictionary;
                }
            }
            else
            {
                // Calculate the percentage of occurrence for each rate. They stay at -1, which
                // marks "no data", when there are no rate samples.
                int slowRatePctCount = -1;
                int adequateRatePctCount = -1;
                int tooFastRatePctCount = -1;
                if (ventRateSampleList.Count > 0)
                {
                    // Too fast is the remainder, so 2 slow and 7 adequate out of 10 give 20%, 70%
                    // and 10%.
                    slowRatePctCount = ( int ) Math.Round( 100f * ventilationTooSlowCount / ventRateSampleList.Count );
                    adequateRatePctCount = ( int ) Math.Round( 100f * ventilationAdequateRateCount / ventRateSampleList.Count );
                    tooFastRatePctCount = 100 - slowRatePctCount - adequateRatePctCount;
                }

                Dictionary<string, object> ventRatePercentageDictionary = new Dictionary<string, object>();
                ventRatePercentageDictionary.Add("TooSlowPercentage", slowRatePctCount);
                ventRatePercentageDictionary.Add("AdequateRatePercentage", adequateRatePctCount);
                ventRatePercentageDictionary.Add("TooFastPercentage", tooFastRatePctCount);

                if (currentCprMode == CprMethodMode.VENTILATION)
                {
                    resultDictionary[VENT_RATE_STATS_PERCENTAGE] = ventRatePercentageDictionary;
                }
            }

            Dictionary<string, object> ventRateAmountDictionary = new Dictionary<string, object>();
            ventRateAmountDictionary.Add("TooSlow", ventilationTooSlowCount);
            ventRateAmountDictionary.Add("AdequateRate", ventilationAdequateRateCount);
            ventRateAmountDictionary.Add("TooFast", ventilationTooFastCount);

            if(currentCprMode == CprMethodMode.VENTILATION)
            {
                resultDictionary[VENT_RATE_STATS] = ventRateAmountDictionary;
            }
        }

        /// <summary>
        /// Classifies peak volumes against the settings' limits. With manikin statistics of 60%
        /// adequate and 30% insufficient over 10 ventilations, the counts are 6, 3 and 1.
        /// </summary>
        private void CalcVentilationVolumeSamplesStats()
        {
            int minLevel = ManikinSettings.Instance().GetSetting(SettingTables.VentilationVolume, false);
            int maxLevel = ManikinSettings.Instance().GetSetting(SettingTables.VentilationVolume, true);

            foreach (VentilationVolumeAndRate volLevelSample in ventVolumeList)
            {
                if (volLevelSample.MaxVolume < minLevel)
                {
                    ventilationTooLittleVolumeCount++;
                }
                else if (volLevelSample.MaxVolume > maxLevel)
                {
                    ventilationTooMuchVolumeCount++;
                }
                else
                {
                    ventilationAdequateVolumeCount++;
                }
            }


            int numberOfVentilations = ventVolumeList.Count;
            if(useGuidelineDependentStatsFromManikin && useGuidelineIndependentStatsFromManikin)
            {
                numberOfVentilations = guidelineIndependentStatsFromManikin.numVentsTotal;
                // A manikin total of zero keeps the local counts while the percentages still come
                // from the manikin.
                if(numberOfVentilations > 0)
                {
                    float numberOfAdequateVolumeVentilations = guidelineDependentStatsFromManikin.volumeAdequatePerformance * numberOfVentilations / 100.0f;
                    float numberOfTooFewVolumeVentilations = guidelineDependentStatsFromManikin.volumeInsufficientPerformance * numberOfVentilations / 100.0f;
                    float numberOfTooMuchVolumeVentilations = (100 - (guidelineDependentStatsFromManikin.volumeAdequatePerformance + guidelineDependentStatsFromManikin.volumeInsufficientPerformance)) * numberOfVentilations / 100.0f;

                    ventilationAdequateVolumeCount = (int)Math.Round(numberOfAdequateVolumeVentilations, 0, MidpointRounding.AwayFromZero);
                    ventilationTooLittleVolumeCount = (int)Math.Round(numberOfTooFewVolumeVentilations, 0, MidpointRounding.AwayFromZero);

                    if (numberOfTooMuchVolumeVentilations > 0)
                    {
                        ventilationTooMuchVolumeCount = (int)Math.Round(numberOfTooMuchVolumeVentilations, 0, MidpointRounding.AwayFromZero);
                    }
                    else
                    {
                        // To avoid noise from rounding error
                        ventilationTooMuchVolumeCount = 0;
                    }
                }

                Dictionary<string, object> ventVolumeDictionary = new Dictionary<string, object>();
                ventVolumeDictionary.Add("TooLittleVolumePercentage", guidelineDependentStatsFromManikin.volumeInsufficientPerformance);
                ventVolumeDictionary.Add("AdequateVolumePercentage", guidelineDependentStatsFromManikin.volumeAdequatePerformance);
                ventVolumeDictionary.Add("TooMuchVolumePercentage", 100 - (guidelineDependentStatsFromManikin.volumeAdequatePerformance + guidelineDependentStatsFromManikin.volumeInsufficientPerformance));

                if(currentCprMode != CprMethodMode.COMPRESSION)
                {
                    resultDictionary[VENT_VOLUME_STATS_PERCENTAGE] = ventVolumeDictionary;
                }
            }
            else
            {
                // Calculate the percentage of occurrence for each volume. They stay at -1, which
                // marks "no data", when no ventilations were given.
                int tooLittlePctCount = -1;
                int inLimitPctCount = -1;
                int tooMuchPctCount = -1;
                if (numberOfVentilations > 0)
                {
                    // Too much is the remainder, so the three percentages sum to 100.
                    tooLittlePctCount = (int)Math.Round(100f * ventilationTooLittleVolumeCount / numberOfVentilations);
                    inLimitPctCount = (int)Math.Round(100f * ventilationAdequateVolumeCount / numberOfVentilations);
                    tooMuchPctCount = 100 - tooLittlePctCount - inLimitPctCount;
                }

                Dictionary<string, object> ventVolumeDictionary = new Dictionary<string, object>();
                ventVolumeDictionary.Add("TooLittleVolumePercentage", tooLittlePctCount);
                ventVolumeDictionary.Add("AdequateVolumePercentage", inLimitPctCount);
                ventVolumeDictionary.Add("TooMuchVolumePercentage", tooMuchPctCount);

                if(currentCprMode != CprMethodMode.COMPRESSION)
                {
                    resultDictionary[VENT_VOLUME_STATS_PERCENTAGE] = ventVolumeDictionary;
                }

            }

            Dictionary<string, object> ventVolumeAmountDictionary = new Dictionary<string, object>();
            ventVolumeAmountDictionary.Add("TooLittleVolume", ventilationTooLittleVolumeCount);
            ventVolumeAmountDictionary.Add("AdequateVolume", ventilationAdequateVolumeCount);
            ventVolumeAmountDictionary.Add("TooMuchVolume", ventilationTooMuchVolumeCount);

            if(currentCprMode != CprMethodMode.COMPRESSION)
            {
                resultDictionary[VENT_VOLUME_STATS] = ventVolumeAmountDictionary;
            }
        }

        /// <summary>
        /// Calculate percentage of ventilations which was correct released
        /// </summary>
        private void CalcVentilationCorrectReleased()
        {
            // Correct releases as a percentage of volume records, with no cap. With no releases or
            // no records the value stays 0.
            double ventilationCorrectReleased = 0;

            if (ventilationReleaseOkCount != 0 && ventVolumeList.Count != 0)
            {
                ventilationCorrectReleased = Math.Round((double)ventilationReleaseOkCount / (double)ventVolumeList.Count * 100, 0, MidpointRounding.AwayFromZero);
            }

            resultDictionary[CORR_RELEASED_VENTILATION] = ventilationCorrectReleased;
        }

        /// <summary>
        /// Calculate ventilation count
        /// </summary>
        private int CalcVentilationCount()
        {
            // Also called from the per-series average, which writes the same key again with the
            // same value.
            int numberOfVentilations = ventVolumeList.Count;
            if(useGuidelineIndependentStatsFromManikin)
            {
                numberOfVentilations = guidelineIndependentStatsFromManikin.numVentsTotal;
            }

            resultDictionary[NUM_VENT] = numberOfVentilations;

            return numberOfVentilations;
        }

        /// <summary>
        /// Calculate all the total parameters
        /// </summary>
        private void CalculateTotalResult()
        {
            // Order: transition time needs the cycle counts computed earlier, the score needs the
            // transition time, and the grade needs the rounded score.
            CalcSessionDuration();
            CalcNumVentCycles();
            CalcTotalTransitionTime();
            CalcTotalCprScore();
            SetGradeOnScore();
        }

        private void CalcSessionDuration()
        {
            // Integer division gives whole seconds, so 95400 ms becomes 95. The manikin's value,
            // if any, is also capped at the scheduled time.
            int sessionDurationInSeconds = (lastTestTimeStampMS - firstTestTimeStamp) / 1000;
            int scheduledTestDuration = GetTheScheduledTestTimeInSeconds();

            if(useGuidelineIndependentStatsFromManikin)
            {
                sessionDurationInSeconds = guidelineIndependentStatsFromManikin.sessionDurationInSeconds;
            }

            if(sessionDurationInSeconds > scheduledTestDuration)
            {
                sessionDurationInSeconds = scheduledTestDuration;
            }

            resultDictionary[SESSION_DURATION_STR] = sessionDurationInSeconds;
        }

        private int CalcNumVentCycles()
        {
            // Uses the observer's series count for the false flag, which is written as the cycle
            // count.
            int numberOfVentCycles = cprObserverManager.get_ItemSeriesCount(false);
            if(useGuidelineIndependentStatsFromManikin)
            {
                numberOfVentCycles = guidelineIndependentStatsFromManikin.numVentCycles;
            }

            resultDictionary[SESSION_CYCLES_STR] = numberOfVentCycles;
            return numberOfVentCycles;
        }

        /// <summary>
        /// Only classroom scoring gets this entry. The inactivity is divided by the number of
        /// transitions, compression cycles plus ventilation cycles minus one. So 12 s over 5 and 5
        /// cycles gives 12 / 9 = 1.33.
        /// </summary>
        private void CalcTotalTransitionTime()
        {
            if (currentScoringMode != ScoringMode.CLASSROOM)
            {
                return;
            }
            totalTransitionTimeBetweenCompAndVent = GetInactivityTime();

            float tmpTotalTransitionTime = 0;
            if (numCompCycles + numVentCycles > 1)
            {
                tmpTotalTransitionTime = (float)Math.Round((totalTransitionTimeBetweenCompAndVent / (numCompCycles + (numVentCycles - 1))), SECOND_DECIMALS);
            }
            resultDictionary[TRANSITION_TIME_STR] = tmpTotalTransitionTime;
        }

        /// <summary>
        /// Returns the cached value when one exists. Otherwise it merges both raw lists in sorted
        /// order and sums every gap where the sample kind switches. Example: comp 10000, vent
        /// 12500, vent 13500, comp 16000 gives 2500 + 2500 ms = 5.0 s.
        /// </summary>
        private float GetInactivityTime()
        {
            if (totalTransitionTimeBetweenCompAndVent > 0)
            {
                return totalTransitionTimeBetweenCompAndVent;
            }
            List<Sample> tmpSampleList = CreateTotalSampleListSorted();

            totalTransitionTimeBetweenCompAndVent = 0;
            int tmpTransitionTime = 0;
            Sample tmpLastSample = null;

            int minTimeBetweenVents = ManikinSettings.Instance().GetSetting(SettingTables.InactivityTime, "vent2vent");
            int minTimeComp2Vent = ManikinSettings.Instance().GetSetting(SettingTables.InactivityTime, "comp2vent");
            int minTimeVent2Comp = ManikinSettings.Instance().GetSetting(SettingTables.InactivityTime, "vent2comp");
            int minTimeBetweenComps = ManikinSettings.Instance().GetSetting(SettingTables.InactivityTime, "comp2comp");
            if( minTimeBetweenComps < 1000 ) { minTimeBetweenComps = 1000; }

            // Sum the transition time between compressions and ventilations
            foreach (Sample sampleItem in tmpSampleList)
            {
                // Gaps between two samples of the same kind are not added.
                if (tmpLastSample != null)
                {
                    tmpTransitionTime = sampleItem.MilliSeconds - tmpLastSample.MilliSeconds;

                    if (sampleItem is VentilationSample && tmpLastSample is CompressionSample)
                    {
                        totalTransitionTimeBetweenCompAndVent += tmpTransitionTime;
                    }
                    else if (sampleItem is CompressionSample && tmpLastSample is VentilationSample)
                    {
                        totalTransitionTimeBetweenCompAndVent += tmpTransitionTime;
                    }
                }
                tmpLastSample = sampleItem;
            }

            if (tmpLastSample == null)
            {
                string message = "No samples made, getInactivityTime()";
                ManikinCommunicationWrapper.ManikinWrapperTrace(message);
            }

            // With no switch the result is 0.1 s, which is above zero, so later calls return it
            // from the cache.
            if (totalTransitionTimeBetweenCompAndVent <= 0)
            {
                totalTransitionTimeBetweenCompAndVent = 0.1f;
            }
            else
            {
                totalTransitionTimeBetweenCompAndVent /= 1000f;
            }

            return totalTransitionTimeBetweenCompAndVent;
        }

        private void CalcTotalCprScore()
        {
          // Any exception is traced and leaves the score keys unwritten, so the rest of the result
          // is still delivered.
          try
          {
            bool isScoreFromManikin;
            CprScoreStruct totalScore = GetTotalCprScore( out isScoreFromManikin );

            resultDictionary[SCORE_IS_FROM_MANIKIN] = isScoreFromManikin;
            resultDictionary[TOTAL_SCORE] = totalScore.overallScore;
            resultDictionary[VENTILATION_SCORE] = totalScore.ventilationScore;

            if(currentCprMode != CprMethodMode.VENTILATION)
            {
                resultDictionary[COMPRESSION_SCORE] = totalScore.compressionScore;
                resultDictionary[FLOW_FRACTION_SCORE] = totalScore.flowFractionScore;
                resultDictionary[FLOW_FRACTION_PERC] = totalScore.flowFractionPercentage;
            }

            resultDictionary[WORST_ERROR] = totalScore.worstErrorEnum;
          }
          catch(Exception e)
          {
            string message = string.Format("Something went wrong calculating total cpr score.{0} Please contact Zalrevel for support."+e.Message+"\n\n\n"+e.StackTrace, Environment.NewLine);
            ManikinCommunicationWrapper.ManikinWrapperTrace(message);
            ManikinCommunicationWrapper.ExceptionTrace(e, -1);
          }
        }

        /// <summary>
        /// The scoring module fills the cprScore field and returns only a transition score. A
        /// manikin score then replaces the whole field, and in classroom mode its overall score is
        /// scaled by the transition score: 80 with 90 gives 72. The 1.0 default lasts only if the
        /// module call throws out.
        /// </summary>
        private CprScoreStruct GetTotalCprScore(out bool isScoreFromManikin)
        {
            CprScoreStruct totalCPRScore = new CprScoreStruct();
            totalCPRScore.transitionScore = 1.0f;

          try
          {
            totalCPRScore = GetTotalCPRScoreFromScoringModule();
          }
          catch(Exception e)
          {
            string message = string.Format("Something went wrong getting total cpr score.{0} Please contact Zalrevel for support."+e.Message+"\n\n\n"+e.StackTrace, Environment.NewLine);
            ManikinCommunicationWrapper.ManikinWrapperTrace(message);
            ManikinCommunicationWrapper.ExceptionTrace(e, -1);
          }

            cprScore.transitionScore = totalCPRScore.transitionScore;

            if(useCprScoreFromManikin)
            {
                cprScore = cprScoreFromManikin;

                if(currentScoringMode == ScoringMode.CLASSROOM)
                {
                    cprScore.overallScore = (cprScore.overallScore * totalCPRScore.transitionScore) / 100.0f;
                }
            }

            // Only competition mode keeps decimals.
            RoundTheCprScore(currentScoringMode != ScoringMode.COMPETITION);

            isScoreFromManikin = useCprScoreFromManikin;

            return cprScore;
        }

        /// <summary>
        /// Sets up a fresh scoring object with the CPR mode, infant flag, competition flag and the
        /// guideline limits. It feeds it the test's quality data and copies the resulting scores
        /// into the cprScore field. Exceptions are traced and leave the scores set so far in place.
        /// </summary>
        private CprScoreStruct GetTotalCPRScoreFromScoringModule()
        {
            CprScoreStruct totalCPRScore = new CprScoreStruct();

            try
            {

                // Setup total score
                ScoringManagerWrapper scoringObj = new ScoringManagerWrapper();

                scoringObj.Setup((int)currentCprMode,
                                manikinInfo.manikinType == ManikinInfoStruct.INFANT_STR,
                                currentScoringMode == ScoringMode.COMPETITION,
                                selectedGuidelineStruct.CompressionLevelLimitLow,
                                selectedGuidelineStruct.CompressionLevelLimitHigh,
                                selectedGuidelineStruct.CompressionPrMinMin,
                                selectedGuidelineStruct.CompressionPrMinMax,
                                selectedGuidelineStruct.CompressionLevelLeaning,
                                selectedGuidelineStruct.InflationsLevelLimitLow,
                                selectedGuidelineStruct.InflationsLevelLimitHigh,
                                selectedGuidelineStruct.InflationsPrMinRateMin,
                                selectedGuidelineStruct.InflationsPrMinRateMax);
                AddCPRQualityToScoring(scoringObj);

                // The sub-scores go into the cprScore field; only the transition score travels in
                // the returned struct.
                cprScore.overallScore = scoringObj.getCPRScore();
                cprScore.compressionScore = scoringObj.getCompressionScore();
                cprScore.ventilationScore = scoringObj.getVentilationScore();
                cprScore.flowFractionScore = scoringObj.getFlowFractionScore();
                cprScore.worstErrorEnum = scoringObj.getWorstErrorEnum();
                totalCPRScore.transitionScore = scoringObj.getTransitionScore();
                float compressionPerSetScore = scoringObj.getCompressionsPerSetScore();
                float depthScore = scoringObj.getDepthScore();

            }
            catch(Exception e)
            {
                string message = string.Format("Something went getting total cpr score from module.{0} Please contact Zalrevel for support."+e.Message+"\n\n\n"+e.StackTrace, Environment.NewLine);
                ManikinCommunicationWrapper.ManikinWrapperTrace(message);
                ManikinCommunicationWrapper.ExceptionTrace(e, -1);
            }

            return totalCPRScore;
        }

        /// <summary>
        /// Calculate the flow Fraction
        /// </summary>
        /// <returns>
        /// A <see cref="System.Single"/>
        /// </returns>
        private float CalculateFlowFraction()
        {
          // Returns a fraction between compressions and pauses, not a percentage;
          // AddCPRQualityToScoring multiplies it by 100.
          return this.GetCompressionFlowTimeFraction();
        }

        private float GetCompressionFlowTimeFraction()
        {
            // The observer's hands-off total is in seconds and the span in milliseconds, so the
            // total is turned into milliseconds before the division.
            float handsOffTimeInSeconds = cprObserverManager.HandsOffTimeTotalAll;
            // A test without compression samples, such as a ventilation-only test, keeps 0 and
            // gets no flow fraction below.
            int totalTimeWithCompressionMillis = 0;
            // With pauses stored, the span runs from the first compression sample to the later of
            // the last pause and the last sample. Without pauses the last sample's timestamp is
            // used on its own. Example: 12 s hands-off over 120000 ms gives 1 - 12000 / 120000 =
            // 0.9.
            if (handsOffTimeSampleList.Count > 0 && comprSampleList.Count > 0)
            {
                totalTimeWithCompressionMillis = Math.Max(handsOffTimeSampleList[handsOffTimeSampleList.Count - 1].MilliSeconds,
                                                                comprSampleList[comprSampleList.Count - 1].MilliSeconds) - comprSampleList[0].MilliSeconds;
            }
            else if (comprSampleList.Count > 0)
            {
                totalTimeWithCompressionMillis = comprSampleList[comprSampleList.Count - 1].MilliSeconds;
            }

            // Fewer than two compression samples give 0.
            if (comprSampleList.Count > 1)
            {
                return 1f - (handsOffTimeInSeconds * 1000f / totalTimeWithCompressionMillis);
            }
            else
            {
                return 0f;
            }
        }

        /// <summary>
        /// Clamps to 0..100 and then rounds half away from zero, so 104 becomes 100, and 87.456
        /// becomes 87 or, with decimals kept, 87.46.
        /// </summary>
        private void RoundTheCprScore(bool removeDecimals)
        {
            if (cprScore.overallScore < 0)
            {
                this.cprScore.overallScore = 0;
            }
            else if (this.cprScore.overallScore > 100)
            {
                this.cprScore.overallScore = 100;
            }

            if (removeDecimals == true)
            {
                //Round of the total score to no decimals
                this.cprScore.overallScore = (float)Math.Round(this.cprScore.overallScore, 0, MidpointRounding.AwayFromZero);
            }
            else
            {
                this.cprScore.overallScore = (float)Math.Round(this.cprScore.overallScore, SECOND_DECIMALS, MidpointRounding.AwayFromZero);
            }
        }

        private void AddCPRQualityToScoring(ScoringManagerWrapper so)
        {
            //Add flowFraction
            cprScore.flowFractionPercentage = 100f * CalculateFlowFraction();
            // The percentage is stored in cprScore as well as passed on, so the result shows the
            // same figure the module scored.
            so.updateScoringWithFlowFraction(cprScore.flowFractionPercentage);

            //Add compressions
            foreach (CompressionDepthAndRate compressionPoint in comprDepthList)
            {
                // Every remaining depth record is scored with its own rate, hand-position error
                // and leaning depth.
                so.addCompression(compressionPoint.MaxDepth, compressionPoint.RatePerMinute, compressionPoint.HasErrorHandPosition(), compressionPoint.LeaningDepth);
            }

            //Add compressions per set
            float compressionsPerSet = calculateAverageNumberOfCompressionPerSeries();
            // This call also writes the per-cycle entry and sets numCompCycles again.
            so.updateScoringWithCompressionsPerSet(compressionsPerSet);

            //Add ventilations
            for (int index = 0; index < ventVolumeList.Count; index++)
            {
                // The first two ventilations are scored with rate -1, so three ventilations are
                // scored with -1, -1 and then the third one's rate.
                int vpm = -1;
                if (index > 1)
                {
                    vpm = ventVolumeList[index].RatePerMinute;
                }
                so.updateScoringWithVentilation(ventVolumeList[index].MaxVolume, vpm);
            }

            //Add ventilations per set
            float ventilationsPerSet = calculateAverageNumberOfVentilationsPerSeries();
            // This call also writes the count, cycles and per-cycle entries and sets
            // numVentCycles.
            so.updateScoringWithVentilationsPerSet(ventilationsPerSet);

            // Uses the inactivity computed by CalcTotalTransitionTime, which stays 0 outside
            // classroom mode.
            float transitionTime = GetPercentageTimeUsedForTransitionBetweenCompAndVent();
            so.updateScoringWithTransitionFraction(transitionTime);

            // The first record's values and the set averages are written to the trace for each
            // scoring run.
            string testString1 = "Flow Fraction: " + cprScore.flowFractionPercentage;
            string testString2 = "Compression depth1: ";
            if (comprDepthList.Count > 0)
            {
                testString2 += comprDepthList[0].MaxDepth;
            }
            string testString3 = "Compression rate1: ";
            if (comprDepthList.Count > 0)
            {
                testString3 += comprDepthList[0].RatePerMinute;
            }
            string testString4 = "Compression handPos1: ";
            if (comprDepthList.Count > 0)
            {
                testString4 += comprDepthList[0].HasErrorHandPosition();
            }
            string testString5 = "Compression leaning1: ";
            if (comprDepthList.Count > 0)
            {
                testString5 += comprDepthList[0].LeaningDepth;
            }

            string testString7 = "Compressions per set:" + compressionsPerSet;

            string testString8 = "Ventilation Volume 1: ";
            if (ventVolumeList.Count > 0)
            {
                testString8 += ventVolumeList[0].MaxVolume;
            }
            string testString9 = "Vent Rate: ";
            if (ventVolumeList.Count > 0)
            {
                testString9 += ventVolumeList[0].RatePerMinute;
            }
            string testString10 = "Vents per set:" + ventilationsPerSet;

            string testString11 = "Magic number:" + transitionTime;

            ManikinCommunicationWrapper.ManikinWrapperTrace(testString1);
            ManikinCommunicationWrapper.ManikinWrapperTrace(testString2);
            ManikinCommunicationWrapper.ManikinWrapperTrace(testString3);
            ManikinCommunicationWrapper.ManikinWrapperTrace(testString4);
            ManikinCommunicationWrapper.ManikinWrapperTrace(testString5);
            ManikinCommunicationWrapper.ManikinWrapperTrace(testString7);
            ManikinCommunicationWrapper.ManikinWrapperTrace(testString8);
            ManikinCommunicationWrapper.ManikinWrapperTrace(testString9);
            ManikinCommunicationWrapper.ManikinWrapperTrace(testString10);
            ManikinCommunicationWrapper.ManikinWrapperTrace(testString11);
        }

        /// <summary>
        /// Ventilations divided by the observer's series count: 10 over 5 gives 2, and 0 when there
        /// are no series. The rounded value is written only for rescuer modes, where Math.Round
        /// rounds half to even, so 2.5 becomes 2.
        /// </summary>
        private float calculateAverageNumberOfVentilationsPerSeries()
        {
            int numberOfVentilations = CalcVentilationCount();
            numVentCycles = CalcNumVentCycles();
            float numberOfventilationsPerSeries = 0;
            if (numVentCycles > 0)
            {
                numberOfventilationsPerSeries = (float)numberOfVentilations / (float)numVentCycles;
            }

            if(currentCprMode == CprMethodMode.CPR_1_RESCUER || currentCprMode == CprMethodMode.CPR_2_RESCUER)
            {
                resultDictionary[VENT_PER_CYCLE] = Math.Round(numberOfventilationsPerSeries);
            }

            return numberOfventilationsPerSeries;
        }

        /// <summary>
        /// Counts compression cycles in depth records. A gap over 3000 ms starts a new cycle, and
        /// so does a ventilation before a compression that is not the first. Example: 30
        /// compressions, a ventilation, then 30 more give two cycles.
        /// </summary>
        private float calculateAverageNumberOfCompressionPerSeries()
        {
            // A gap over 3000 ms between compression peaks starts a new cycle.
            double maxCycleTimeMillis = 3000;
            // The first cycle is counted up front. previousCompressionMillis starts at
            // int.MaxValue, so the first gap is negative and adds none.
            int numberOfCompCycles = 1;
            int lastCompCycleStart = 0;
            int previousCompressionMillis = int.MaxValue;
            int numberOfCompressions = comprDepthList.Count;

            int ventIndex = 0;
            for (int compIndex = 0; compIndex < comprDepthList.Count; )
            {
                bool compressionInterrupted = ventIndex < ventVolumeList.Count && ventVolumeList[ventIndex].MilliSeconds < comprDepthList[compIndex].MilliSeconds;
                if (comprDepthList[compIndex].MilliSeconds - previousCompressionMillis > maxCycleTimeMillis || (compIndex > 0 && compressionInterrupted == true))
                {
                    numberOfCompCycles++;
                    // The estimated cycle start is the midpoint between the previous compression
                    // and this one. The trailing-cycle trim below uses it.
                    lastCompCycleStart = (comprDepthList[compIndex].MilliSeconds + previousCompressionMillis) / 2;
                }
                previousCompressionMillis = comprDepthList[compIndex].MilliSeconds;

                // When ventilations come first, ventIndex skips past them while compIndex stays
                // put. The same compression is then checked again with no ventilation before it
                // and a gap of 0, so it is counted once.
                if (compressionInterrupted == true)
                {
                    for (; ventIndex < ventVolumeList.Count && ventVolumeList[ventIndex].MilliSeconds < comprDepthList[compIndex].MilliSeconds; ventIndex++) ;
                }
                else
                {
                    compIndex++;
                }
            }

            if (comprDepthList.Count > 0 && lastTestTimeStampMS - comprDepthList[comprDepthList.Count - 1].MilliSeconds < maxCycleTimeMillis)
            {
                // Leave out the last, incomplete cycle
                for (int i = 0; i < comprDepthList.Count; i++)
                {
                    // Compressions after the last cycle start are removed from the count along
                    // with that cycle. With only one cycle the start is 0, so every compression
                    // after time 0 goes and the average becomes 0.
                    if (comprDepthList[i].MilliSeconds > lastCompCycleStart)
                    {
                        numberOfCompressions -= (comprDepthList.Count - i);
                        numberOfCompCycles--;
                        break;
                    }
                }
            }

            float numberOfComprPerSeries = 0;

            string message = "Num comp used for calculating comp per set: " + numberOfCompressions;
            ManikinCommunicationWrapper.ManikinWrapperTrace(message);
            message = "Num set used for calculating comp per set: " + numberOfCompCycles;
            ManikinCommunicationWrapper.ManikinWrapperTrace(message);

            if (numberOfCompCycles != 0)
            {
                numberOfComprPerSeries = ((float)numberOfCompressions / (float)numberOfCompCycles);
            }

            numCompCycles = numberOfCompCycles;

            if(currentCprMode == CprMethodMode.CPR_1_RESCUER || currentCprMode == CprMethodMode.CPR_2_RESCUER)
            {
              // Written rounded half to even for rescuer modes only; the unrounded average is
              // returned for scoring.
              resultDictionary[COMP_PER_CYCLE] = Math.Round(numberOfComprPerSeries);
            }

            return numberOfComprPerSeries;
        }

        /// <summary>
        /// Ventilations per minute over the whole test span: 12 volume records over 120000 ms give
        /// 6. Fewer than two records, or no span, give 0.
        /// </summary>
        private double calculateAverageVentilationRate()
        {
            double ventilationRate = 0.0;
            if (ventVolumeList.Count > 1 && lastTestTimeStampMS > firstTestTimeStamp)
            {
                ventilationRate = (ventVolumeList.Count * 60000.0) / (lastTestTimeStampMS - firstTestTimeStamp);
            }

            ventilationRate = Math.Round(ventilationRate, 0, MidpointRounding.AwayFromZero);

            return ventilationRate;
        }

        /// <summary>
        /// Replaces ventSetsList with one set per stored pause and returns the mean of their
        /// Quality values, or 0 when there are none.
        /// </summary>
        private float CalcAllTheVentilationSets()
        {
            float totalVentilationSetQuality = 0;

            totalVentilationSetQuality = 0;
            //sets using ventilation using volume
            ventSetsList = CalcAndSetupAVentilationSetList_Temp();
            foreach (VentilationSet set in ventSetsList)
            {
                totalVentilationSetQuality += set.Quality();
            }
            if (ventSetsList.Count != 0)
            {
                totalVentilationSetQuality /= ventSetsList.Count;
            }

            return totalVentilationSetQuality;
        }

        /// <summary>
        /// Each stored pause becomes a set covering the same window as in
        /// CleanTheCompressionNoiseDuringHandOffTime, with the volume records strictly inside it.
        /// The pause at the last test timestamp gets a false reduction flag only while a
        /// ventilation is still open.
        /// </summary>
        private List<VentilationSet> CalcAndSetupAVentilationSetList_Temp()
        {
            List<VentilationSet> ventilationSetList = new List<VentilationSet>();

            int startSetTimeMillis;
            int endSetTimeMillis;
            VentilationSet ventSet;
            foreach (HandsoffTimeSample handoff in handsOffTimeSampleList)
            {
                startSetTimeMillis = handoff.MilliSeconds - (handoff.HandsoffTimeInt * 1000);
                endSetTimeMillis = handoff.MilliSeconds;
                ventSet = CreateANewVentilationSetInstance();
                ventSet.VentilationPauseTimeSeconds = handoff.HandsoffTime;
                ventSet.VentilationVolumeAndRateList = GetTheVolumeAndRateListForThisSet(startSetTimeMillis, endSetTimeMillis);
                ventSet.ReductionForVentilationCount = handoff.MilliSeconds == lastTestTimeStampMS ? !ventilationEventStartedFlag : true;

                ventilationSetList.Add(ventSet);
            }

            float totalVentilationSetQuality = 0;
            foreach (VentilationSet set in ventilationSetList)
            {
                totalVentilationSetQuality += set.Quality();
            }
            if (ventilationSetList.Count != 0)
            {
                totalVentilationSetQuality /= ventilationSetList.Count;
            }

            return ventilationSetList;
        }

        /// <summary>
        /// Splits a merged sample list into compression runs. Runs with no depth record inside them
        /// are removed as noise.
        /// </summary>
        private void FilterTheSampleListFromCompressionNoise(ref List<Sample> sampleList)
        {
            if (sampleList.Count <= 0)
                return;
            Dictionary<int, int> startEndTimeMillisListDict = new Dictionary<int, int>();
            GetCompressionSetStartEndTimeListDict(sampleList, ref startEndTimeMillisListDict);
            foreach (KeyValuePair<int, int> keyValue in startEndTimeMillisListDict)
            {
                int startTimeMillis = keyValue.Key;
                int endTimeMillis = keyValue.Value;
                bool compressionExist = DoesCompressionExist(startTimeMillis, endTimeMillis);
                if (compressionExist == false)
                {
                    RemoveCompressionNoiseSampleFromList(startTimeMillis, endTimeMillis, ref sampleList);
                }
            }
        }

        /// <summary>
        /// A run starts at the timestamp of the non-compression sample before it, or at the first
        /// compression if none came earlier. It ends at the next non-compression sample or at the
        /// last sample. Example: V 1000, C 1200, C 1300, V 2000 give the run (1000, 2000).
        /// </summary>
        private void GetCompressionSetStartEndTimeListDict(List<Sample> sampleList, ref Dictionary<int, int> startEndTimeMillisListDict)
        {
            Sample tmpLastScreenSample = null;
            int startSetTimeMillis = 0;
            int endSetTimeMillis = 0;
            bool isItACompressionSample = false;

            foreach (Sample sampleItem in sampleList)
            {
                if (sampleItem is CompressionSample)
                {
                    isItACompressionSample = true;
                    if (startSetTimeMillis == 0)
                    {
                        startSetTimeMillis = sampleItem.MilliSeconds;
                    }
                    if (sampleList.IndexOf(sampleItem) == sampleList.Count - 1)
                    {
                        endSetTimeMillis = sampleItem.MilliSeconds;
                        startEndTimeMillisListDict.Add(startSetTimeMillis, endSetTimeMillis);
                    }
                }
                else
                {
                    if (isItACompressionSample)
                    {
                        isItACompressionSample = false;
                        endSetTimeMillis = sampleItem.MilliSeconds;
                        startEndTimeMillisListDict.Add(startSetTimeMillis, endSetTimeMillis);
                    }
                    tmpLastScreenSample = sampleItem;
                    startSetTimeMillis = tmpLastScreenSample.MilliSeconds;
                }
            }
        }

        /// <summary>
        /// Both ends are inclusive. An empty or reversed range returns false.
        /// </summary>
        private bool DoesCompressionExist(int startTime, int endTime)
        {
            bool compReleased = false;
            if (startTime >= endTime)
                return compReleased;

            foreach (CompressionDepthAndRate compressionSample in comprDepthList)
            {
                if (compressionSample.MilliSeconds >= startTime && compressionSample.MilliSeconds <= endTime)
                {
                    compReleased = true;
                    break;
                }
            }

            return compReleased;
        }

        /// <summary>
        /// Removes compression samples within the inclusive range, leaving ventilation samples in
        /// place.
        /// </summary>
        private void RemoveCompressionNoiseSampleFromList(int startTime, int endTime, ref List<Sample> sampleList)
        {
            List<Sample> sampleToRemove = new List<Sample>();

            foreach (Sample sampleItem in sampleList)
            {
                if (sampleItem is CompressionSample && sampleItem.MilliSeconds >= startTime && sampleItem.MilliSeconds <= endTime)
                {
                    sampleToRemove.Add(sampleItem);
                }
            }

            foreach (Sample sampleItem in sampleToRemove)
            {
                sampleList.Remove(sampleItem);
            }
        }

        /// <summary>
        /// Whatever is passed in is replaced by a new set built from the guideline volume limits,
        /// the configured hands-off time and the current scoring mode.
        /// </summary>
        private VentilationSet CreateANewVentilationSetInstance(VentilationSet ventSetX = null)
        {
            short minLevel = selectedGuidelineStruct.InflationsLevelLimitLow;
            short maxLevel = selectedGuidelineStruct.InflationsLevelLimitHigh;
            int handsOffTime = ManikinSettings.Instance().GetSetting(SettingTables.HandsOffTime, true);

            ventSetX = new VentilationSet(minLevel, maxLevel, handsOffTime, currentScoringMode);

            return ventSetX;
        }

        /// <summary>
        /// Fills the set from the time window and appends it to ventSetsList.
        /// </summary>
        private void AddAVentilationSetToList(int startSetTimeMillis, int endSetTimeMillis, ref VentilationSet ventSetX, bool reductionForVentilationCount = true)
        {
            ventSetX.VentilationPauseTimeSeconds = GetThePauseTimeSecondsForThisSet(startSetTimeMillis, endSetTimeMillis);
            ventSetX.VentilationVolumeAndRateList = GetTheVolumeAndRateListForThisSet(startSetTimeMillis, endSetTimeMillis);
            ventSetX.ReductionForVentilationCount = reductionForVentilationCount;

            ventSetsList.Add(ventSetX);
        }

        /// <summary>
        /// Starts from the window length rounded half away from zero, so 3499 ms gives 3 s. It then
        /// takes the first stored pause ending at or after the window end, and truncates to int.
        /// </summary>
        private int GetThePauseTimeSecondsForThisSet(int startSetTimeMillis, int endSetTimeMillis)
        {
            double tmpHandsOffTimeInSeconds = Math.Round((endSetTimeMillis - startSetTimeMillis) / 1000.0, 0, MidpointRounding.AwayFromZero);
            string tmpStrToWrite = "";

            foreach (HandsoffTimeSample handsOffSample in handsOffTimeSampleList)
            {
                if (handsOffSample.MilliSeconds >= endSetTimeMillis)
                {
                    tmpHandsOffTimeInSeconds = handsOffSample.HandsoffTime;
                    break;
                }
            }

            if (!string.IsNullOrEmpty(tmpStrToWrite))
            {
                // Add trace
                ManikinCommunicationWrapper.ManikinWrapperTrace(tmpStrToWrite);
            }

            return (int)tmpHandsOffTimeInSeconds;
        }

        /// <summary>
        /// Both ends are exclusive, so a record exactly at a pause boundary belongs to no set.
        /// </summary>
        private List<VentilationVolumeAndRate> GetTheVolumeAndRateListForThisSet(int startSetTimeMillis, int endSetTimeMillis)
        {
            List<VentilationVolumeAndRate> tmpVolumeList = new List<VentilationVolumeAndRate>();

            //Go trough all the sample
            foreach (VentilationVolumeAndRate sample in ventVolumeList)
            {
                //Add samples that match the time stamps
                if (sample.MilliSeconds > startSetTimeMillis && sample.MilliSeconds < endSetTimeMillis)
                {
                    tmpVolumeList.Add(sample);
                }
            }

            return tmpVolumeList;
        }

        /// <summary>
        /// The test span is divided down to whole seconds first: 5 s over 100500 ms gives 100 s, so
        /// the result is 5%. A span under one second divides by zero and gives an infinite or NaN
        /// float.
        /// </summary>
        private float GetPercentageTimeUsedForTransitionBetweenCompAndVent()
        {
            float testTime = (float)((lastTestTimeStampMS - firstTestTimeStamp) / 1000);

            return 100f * (totalTransitionTimeBetweenCompAndVent / testTime);
        }

        private void SetGradeOnScore()
        {
            resultDictionary[SCORE_LEVEL] = GetGrade();
        }

        /// <summary>
        /// With limits of 80 (true bound) and 50 (false bound), a score of 85 is advanced, 80 is
        /// intermediate and 50 is basic.
        /// </summary>
        private string GetGrade()
        {
            string legend = BASIC_GRADE_STR;
            int testLimit = ManikinSettings.Instance().GetSetting(SettingTables.ScoreLevel, true);
            int masterLimit = ManikinSettings.Instance().GetSetting(SettingTables.ScoreLevel, false);

            if (cprScore.overallScore > testLimit)
            {
                legend = ADVANCED_GRADE_STR;
            }
            else if (cprScore.overallScore <= testLimit && cprScore.overallScore > masterLimit)
            {
                legend = INTERMEDIATE_GRADE_STR;
            }

            return legend;
        }

        /// <summary>
        /// Merges compression and ventilation samples and sorts them with the samples' own
        /// comparison, for the kind-switch walk in GetInactivityTime.
        /// </summary>
        private List<Sample> CreateTotalSampleListSorted()
        {
            List<Sample> tmpList = new List<Sample>();

            //Add all the compression samples to the sample list
            foreach (CompressionSample tmpSample in comprSampleList)
            {
                tmpList.Add(tmpSample);
            }

            //Add all the ventilation sample to the sample list
            foreach (VentilationSample tmpSample in ventSampleList)
            {
                tmpList.Add(tmpSample);
            }

            tmpList.Sort();

            return tmpList;
        }
        #endregion

        #region Add results to dictionary
        /// <summary>
        /// Add the compression and ventilation values to the result dictionary
        /// </summary>
        private void AddTheSamplesToResult()
        {
            // Runs after all cleaning and trimming, so the exported samples match the statistics.
            AddTheCompressionSamplesToResult();
            AddTheCompressionRateSamplesToResult();
            AddTheCompressionErrorSamplesToResult();
            AddTheVentilationSamplesToResult();
            AddTheHandpositionSamplesToResult();
            AddTheHandsoffTimeSamplesToResult();
        }

        /// <summary>
        /// Keys are timestamp strings, so timestamps must be unique in the list, or ToDictionary
        /// throws.
        /// </summary>
        private void AddTheCompressionSamplesToResult()
        {
            Dictionary<string, object> compValues = comprSampleList.ToDictionary(t => t.MilliSeconds.ToString(), d => (object)d.Depth);
            resultDictionary[COMPRESSION_SAMPLES_STR] = compValues;
        }
        
        /// <summary>
        /// Includes the -1 entries stored at each hands-off event.
        /// </summary>
        private void AddTheCompressionRateSamplesToResult()
        {
            Dictionary<string, object> compRateValues = comprRateSampleList.ToDictionary(t => t.MilliSeconds.ToString(), d => (object)d.RatePerMinute);
            resultDictionary[COMPRESSION_RATE_SAMPLES_STR] = compRateValues;
        }
        
        /// <summary>
        /// Each entry is a list of timestamp, base level and error value.
        /// </summary>
        private void AddTheCompressionErrorSamplesToResult()
        {
            ArrayList errors = new ArrayList();

            ArrayList sampleElement;
          foreach (CompressionDepthErrorSample errorSample in comprDepthErrorList )
             {
                sampleElement = new ArrayList();
                sampleElement.Add(errorSample.MilliSeconds);
                sampleElement.Add(errorSample.BaseLevel);
                sampleElement.Add(errorSample.ErrorValue);

                errors.Add(sampleElement);
             }

            const string compErrorKey = "CompressionErrorsSamples";
            resultDictionary[compErrorKey] = errors;
        }
        
        /// <summary>
        /// Error flags are set first, so each exported entry is timestamp, volume and flag.
        /// </summary>
        private void AddTheVentilationSamplesToResult()
        {
            SetVentilationErrorsOnSamples();

            ArrayList ventilations = new ArrayList();

            ArrayList sampleElement;
            foreach (VentilationSample ventilationSample in ventSampleList)
            {
                // Add error flag for ventilation samples
                sampleElement = new ArrayList();
                sampleElement.Add(ventilationSample.MilliSeconds);
                sampleElement.Add(ventilationSample.Volume);
                sampleElement.Add(ventilationSample.ErrorFlag);

                ventilations.Add(sampleElement);
            }

            resultDictionary[VENTILATION_SAMPLES_STR] = ventilations;
        }

        /// <summary>
        /// For each volume record outside the limits, flags the whole breath around it. Example:
        /// volumes 0, 200, 450, 300, 0 at 0, 100, 200, 300, 400 with the record at 200 flag all
        /// five. The backward walk covers the rise and the forward walk the fall.
        /// </summary>
        private void SetVentilationErrorsOnSamples()
        {
            List<int> volumeMillis = new List<int>();
            int minVolume = ManikinSettings.Instance().GetSetting(SettingTables.VentilationVolume, false);
            int maxVolume = ManikinSettings.Instance().GetSetting(SettingTables.VentilationVolume, true);

            foreach (VentilationVolumeAndRate sample in ventVolumeList)
            {
                if (sample.MaxVolume < minVolume || sample.MaxVolume > maxVolume)
                {
                    volumeMillis.Add(sample.MilliSeconds);
                }
            }

            foreach (int volumeMillisInList in volumeMillis)
            {
                for (int i = ventSampleList.Count - 1; i >= 0; i--)
                {
                    VentilationSample tmpSampleCurrent = ventSampleList[i];

                    VentilationSample tmpSamplePrev;
                    if (i > 0)
                    {
                        tmpSamplePrev = ventSampleList[i - 1];
                    }
                    else
                    {
                        tmpSamplePrev = ventSampleList[i];
                    }

                    // Samples after the record's time are skipped. The walk stops at the rise's
                    // start, where a sample is no higher than the one before it or is zero.
                    if (volumeMillisInList >= tmpSampleCurrent.MilliSeconds)
                    {
                        tmpSampleCurrent.ErrorFlag = true;

                        if (tmpSampleCurrent.Volume <= tmpSamplePrev.Volume || tmpSampleCurrent.Volume == 0)
                        {
                            break;
                        }
                    }
                }

                for (int i = 0; i < ventSampleList.Count; i++)
                {
                    VentilationSample tmpSampleCurrent = ventSampleList[i];
                    VentilationSample tmpSampleNext;

                    if (i < (ventSampleList.Count - 1))
                    {
                        tmpSampleNext = ventSampleList[i + 1];
                    }
                    else
                    {
                        tmpSampleNext = ventSampleList[i];
                    }

                    // The walk stops at the fall's end, where a sample is no higher than the next
                    // or is zero; the last sample compares with itself.
                    if (volumeMillisInList <= tmpSampleCurrent.MilliSeconds)
                    {
                        tmpSampleCurrent.ErrorFlag = true;

                        if (tmpSampleCurrent.Volume <= tmpSampleNext.Volume || tmpSampleCurrent.Volume == 0)
                        {
                            break;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Timestamps must be unique, as in the compression map; each value is the stored position
        /// code.
        /// </summary>
        private void AddTheHandpositionSamplesToResult()
        {
            Dictionary<string, object> handValues = handPositionSampleList.ToDictionary(t => t.MilliSeconds.ToString(), d => (object)d.HandPosition);
            string handPosKey = "HandpositionSamples";
            resultDictionary[handPosKey] = handValues;
        }

        /// <summary>
        /// Values are the stored pause lengths, including the final one added by StopTest.
        /// </summary>
        private void AddTheHandsoffTimeSamplesToResult()
        {
            Dictionary<string, object> handsoffValues = handsOffTimeSampleList.ToDictionary(t => t.MilliSeconds.ToString(), d => (object)d.HandsoffTime);
            string handsoffKey = "HandsoffTimeSamples";
            resultDictionary[handsoffKey] = handsoffValues;
        }

        /// <summary>
        /// The finish time is taken when results are built, not when the countdown ends.
        /// </summary>
        private void AddTimeAndDateToResult()
        {
            testFinishedDt = DateTime.Now;

            resultDictionary[DATE_STR] = testFinishedDt.Value.ToString(DATE_FORMAT_STR);
            resultDictionary[TIME_STR] = testFinishedDt.Value.ToString(TIME_FORMAT_STR);
        }

        /// <summary>
        /// GetCallingAssembly names the assembly of the calling method, here this class's own
        /// GetTheResults.
        /// </summary>
        private void AddTheAssemblyVersionToResult()
        {
            System.Reflection.AssemblyName cprAssembly = System.Reflection.Assembly.GetCallingAssembly().GetName();

            resultDictionary[ASSEMBLY_NAME_AND_VERSION] = string.Format("{0}: {1}", cprAssembly.Name, cprAssembly.Version.ToString());
        }

        /// <summary>
        /// The firmware entry may be null if no version part was received.
        /// </summary>
        private void AddManikinInfoToResult()
        {
            resultDictionary[MANIKIN_TYPE] = manikinInfo.manikinType;
            resultDictionary[MANIKIN_VARIANT] = manikinInfo.manikinVariant;
            resultDictionary[MANIKIN_USER_DEFINED_NAME] = manikinInfo.manikinUserDefinedName;
            resultDictionary[MANIKIN_FIRMWARE_VERSION] = manikinFirmwareVersion;
        }
        #endregion

       #region Events      

        /// <summary>
        /// Show the timer text
        /// </summary>
        /// <param name="strTime">
        /// A <see cref="System.String"/>
        /// </param>
        private void ShowTimerStr(string strTime)
        {
            if (ShowTestCountDownTimer != null)
            {
                ShowTestCountDownTimer(sessionId, strTime);
            }
        }

        /// <summary>
        /// Show the sample list
        /// </summary>
        /// <param name="sampleList">
        /// A <see cref="List<Sample>"/>
        /// </param>
        [Conditional("DEBUG")]
        private void ShowListDebug(List<Sample> sampleList)
        {
            StringBuilder stringBuilder = new StringBuilder();

            foreach (Sample sample in sampleList)
            {
                stringBuilder.AppendFormat("{0}, ", sample.MilliSeconds.ToString());
            }

            MessageBox.Show(stringBuilder.ToString());
        }

        /// <summary>
        /// Event that is called when the timer ticks
        /// </summary>
        /// <param name="sender">
        /// A <see cref="System.Object"/>
        /// </param>
        /// <param name="e">
        /// A <see cref="System.EventArgs"/>
        /// </param>
        private void CompressionValueCheckTimer_Tick(Object sender, EventArgs e)
        {
            // Emits a zero compression value when the reading has stayed at the same nonzero value
            // for two ticks. The check value is not updated then, so the zero repeats every 500 ms
            // until the reading changes. Example: 15 on one tick and 15 on the next sends 0.
            if (lastCompressionValueCheck == lastCompressionValue && lastCompressionValue != 0)
            {
                UpdateTheSampleEvent(ManikinEvents.LM_COMP, currentTimeStamp, 0);
            }
            else
            {
                lastCompressionValueCheck = lastCompressionValue;
            }
        }

        /// <summary>
        /// Event that is called when the timer ticks
        /// </summary>
        /// <param name="sender">
        /// A <see cref="System.Object"/>
        /// </param>
        /// <param name="e">
        /// A <see cref="System.EventArgs"/>
        /// </param>
        private void VentilationValueCheckTimer_Tick(Object sender, EventArgs e)
        {
            // Same stall check for ventilation, on a 1500 ms period.
            if (lastVentilationValueCheck == lastVentilationValue && lastVentilationValue != 0)
            {
                UpdateTheSampleEvent(ManikinEvents.LM_VENT, currentTimeStamp, 0);
            }
            else
            {
                lastVentilationValueCheck = lastVentilationValue;
            }
        }
        #endregion
    }
}
