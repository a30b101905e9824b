/*
 * Drives one manikin through ManikinObj and feeds its data to an Analyse instance created in the
 * constructor. StartSampling powers the unit on, resets analysis, restarts timestamps and
 * sampling, polls, and stores the manikin description. After that, UpdateTick pulls queued
 * messages and HandleData routes each one to the analyser after dropping stale ones. StartTest
 * sends the method, guideline and log start; StopTest stops logging, retries reading scores and
 * statistics into the analyser, then stops the analyser's test. Exceptions from ManikinObj are
 * caught and traced with the manikin id rather than thrown, so methods report failure as false, an
 * empty string or null.
 */
using System;
using System.Diagnostics;
using System.Text;
using Utilities;
using System.Threading;

namespace ManikinCommunication
{
    class RamsManikin : Manikin
    {
        /// <summary>
        /// COMPRESSION_ATTEMPT_LIMIT is passed to the manikin in SendGuidelineToManikin.
        /// </summary>
        public const int COMPRESSION_LEANING_LIMIT = 5;
        public const int COMPRESSION_ATTEMPT_LIMIT = 10;
        public const int VENTILATION_ATTEMPT_LIMIT_ADULT = 150;
        public const int VENTILATION_ATTEMPT_LIMIT_INFANT = 7;

        /// <summary>
        /// Pause in milliseconds after power-on, after each sampling on or off step, and after each
        /// StopTest retry.
        /// </summary>
        private const int SLEEP_MS = 100;
        private const string THIS_CLASS_STR = "RamsManikin";

        private bool hasActivity = false;

        /// <summary>
        /// Latches: once the analyser reports active, every later read returns true without asking
        /// it again, even if it becomes inactive. Nothing in this class sets it back to false.
        /// </summary>
        public bool HasActivity
        {
            get
            {
                if (!hasActivity)
                {
                    hasActivity = analyseManager.IsActive;
                }
                return hasActivity;
            }
        }
        private Analyse analyseManager = null;
        /// <summary>
        /// Last accepted compression and ventilation timestamps; a sample whose timestamp is not
        /// greater than the stored one is dropped. StartSampling clears both to 0.
        /// </summary>
        private int lastCompTimestamp = 0;
        private int lastVentTimestamp = 0;

        // Disable the use of manikin data ( Cleaning after test )
        private bool disableUseOfManikinData = false;
        /// <summary>
        /// Passes the callbacks to the base class, then creates the analyser with the base class's
        /// id and callbacks.
        /// </summary>
        public RamsManikin(int id, Action<ManikinEvents, object[]> newUpdatedSamples,
            Action<int, string> newUpdateTestCountDownTimer, Action<Object, ManikinEvents, int> newUpdateTheTestResult)
            : base(id, newUpdatedSamples, newUpdateTestCountDownTimer, newUpdateTheTestResult)
        { 
            InitAnalyse();
        }

        private void InitAnalyse()
        {
            // TestEnded is handed to the analyser as a callback, so the analyser can end a test
            // through StopTest(false).
            analyseManager = new Analyse(Id, UpdatedSamples, UpdateTestCountDownTimer, 
                UpdateTheTestResult, TestEnded);
        }

        //
        // ReStartSampling:
        //
        internal void ReStartSampling()
        {
            // Turns sampling off before turning it on, so the state is reset even if sampling was
            // already on; each step sleeps SLEEP_MS.
            CompVentSamplesOff();
            CompVentSamplesOn();
        }

        //
        // PopulateManikinInfo:
        //
        public void PopulateManikinInfo()
        {
            // Reads the raw type, variant and user name from the device, normalises the type to
            // Adult or Infant, and stores the result in the analyser.
            ManikinInfoStruct manikinInfo = new ManikinInfoStruct();
            manikinInfo.manikinType = GetManikinType();
            manikinInfo.manikinVariant = GetManikinVariant();
            manikinInfo.manikinUserDefinedName = GetManikinUserdefinedName();
            // Map to correct type
            switch (manikinInfo.manikinType)
            {
                // A raw type of RAMS becomes Adult and its variant is replaced with a fixed name.
                // BLS2010_Infant_TCP becomes Infant and keeps the device's variant.
                case "RAMS":
                    manikinInfo.manikinType = ManikinInfoStruct.ADULT_STR;
                    manikinInfo.manikinVariant = "Resusci Anne SkillReporter";
                    break;

                case "BLS2010_Adult":
                case "BLS2010_Adult_TCP":
                    manikinInfo.manikinType = ManikinInfoStruct.ADULT_STR;
                    break;

                case "BLS2010_Infant":
                case "BLS2010_Infant_TCP":
                    manikinInfo.manikinType = ManikinInfoStruct.INFANT_STR;
                    break;

                // Any unknown type becomes Adult, including the empty string GetManikinType
                // returns when the read throws.
                default:
                    manikinInfo.manikinType = ManikinInfoStruct.ADULT_STR;
                    break;
            }

            if(analyseManager != null)
            {
                analyseManager.SetManikinInfo(ref manikinInfo);
            }
        }

        //
        // StartSampling:
        //
        internal void StartSampling()
        {
            // The order matters. Analysis is reset, then sampling stops. The device timestamp and
            // the local last-timestamps are reset together, so new samples with small stamps are
            // not rejected as older than the previous session. Only then does sampling resume and
            // a poll go out.
            PowerOn();
            StartToAnalyseCpr();

            // Disable the use of manikin data ( Cleaning after test )
            this.disableUseOfManikinData = true;

            // With disableUseOfManikinData now true, HandleData skips samples stamped above
            // NO_MORE_TO_DO_AFTER_POLL until the restarted timestamps come through.
            CompVentSamplesOff();
            RestartTimeStamp();
            // Last compression and ventilation timestamp is updated
            // manually and needs to be cleared when restarting
            // the timestamp
            ResetLastCompressionTimeStamp();
            ResetLastVentilationTimeStamp();
            CompVentSamplesOn();

            // Poll data:
            PollRequest();

            // Use handpos signalled from the manikin?
            if (ManikinDescription == "BLS2010_Adult" ||
                ManikinDescription == "BLS2010_Adult_TCP" ||
                ManikinDescription == "BLS2010_Infant" ||
                ManikinDescription == "BLS2010_Infant_TCP")
            {
                // Only the BLS2010 types tell the analyser to use hand positions reported by the
                // manikin; other types leave the analyser as it is.
                if (analyseManager != null)
                {
                    analyseManager.SetUseHandposFromManikin();
                }
            }

            // Filled last, after the device has been powered on and polled.
            PopulateManikinInfo();
        }

        //
        // GetManikinInfo:
        //
        internal ManikinInfoStruct GetManikinInfo()
        {
            // Without an analyser this returns a default struct whose strings are null.
            ManikinInfoStruct manikinInfo = new ManikinInfoStruct();

            if (analyseManager != null)
            {
                manikinInfo = analyseManager.GetManikinInfo();
            }

            return manikinInfo;
        }

        //
        // StopSampling:
        //
        internal void StopSampling()
        {
            // The analyser's observation is completed before sampling is switched off.
            StopToAnalyseCpr();
            CompVentSamplesOff();
        }

        internal bool GetCprScoreFromManikin(ref CprScoreStruct cprScore)
        {
            try
            {
                // The locals start at -1 and are copied into cprScore only when the device call
                // returns true. Otherwise cprScore is left untouched, so the caller's -1 marker
                // survives.
                int overallScore_ = -1;
                int compressionScore_ = -1;
                int ventilationScore_ = -1;
                int flowFractionScore_ = -1;
                int flowFractionPercentage_ = -1;
                bool isAEDModeScoring_ = false;

                if (ManikinObj.GetCPRScore(
                                ref overallScore_,
                                ref compressionScore_,
                                ref ventilationScore_,
                                ref flowFractionScore_,
                                ref flowFractionPercentage_,
                                ref isAEDModeScoring_))
                {
                    // Each integer widens to float. worstErrorEnum and transitionScore are not set
                    // here.
                    cprScore.overallScore = overallScore_;
                    cprScore.compressionScore = compressionScore_;
                    cprScore.ventilationScore = ventilationScore_;
                    cprScore.flowFractionScore = flowFractionScore_;
                    cprScore.flowFractionPercentage = flowFractionPercentage_;
                    cprScore.isAEDModeScoring = isAEDModeScoring_;
                    return true;
                }
            }
            catch (Exception e)
            {
                // Exceptions are traced and reported as false.
                ManikinCommunicationWrapper.ExceptionTrace(e, this.Id);
            }
            return false;
        }

        internal bool GetGuidelineIndependentStats(ref GuidelineIndependentStatsStruct stats)
        {
            try
            {
                // The fields go by ref, so the device call writes straight into the caller's
                // struct, not through locals as GetCprScoreFromManikin does.
                bool retVal = ManikinObj.GetGuidelineIndependentStatistics(
                    ref stats.sessionDurationInSeconds,
                    ref stats.numCompsTotal,
                    ref stats.numCompCycles,
                    ref stats.sessionCompInactivityNumPeriods,
                    ref stats.averageCompDepth,
                    ref stats.averageReleaseDepth,
                    ref stats.averageCompRate,
                    ref stats.percentGoodHandpos,
                    ref stats.totalCompInactivityTime,
                    ref stats.averageCompInactivityTime,
                    ref stats.numVentsTotal,
                    ref stats.numVentCycles,
                    ref stats.averageVentilationVolume,
                    ref stats.averageVentilationRate);

                // This runs whatever retVal is. For adult types the volume goes through 10 * (v /
                // 10f) and rounding: 523 gives 10 * 52.3, which rounds back to 523. If the stored
                // type is null, ToLower throws and the catch returns false.
                if (analyseManager.GetManikinInfo().manikinType.ToLower().Equals("adult"))
                {
                    float temp = (10 * (stats.averageVentilationVolume / (float)10));
                    stats.averageVentilationVolume = (int)Math.Round(temp);
                }

                return retVal;
            }
            catch (Exception e)
            {
                ManikinCommunicationWrapper.ExceptionTrace(e, this.Id);
            }
            return false;
        }

        internal bool GetGuidelineDependentStats(ref GuidelineDependentStatsStruct stats)
        {
            try
            {
                // Uses the same by-ref pattern; exceptions are traced and reported as false.
                return ManikinObj.GetGuidelineDependentStatistics(
                    ref stats.depthAdequatePerformance,
                    ref stats.correctReleasePerformance,
                    ref stats.compRateOKPerformance,
                    ref stats.compRateLowPerformance,
                    ref stats.volumeAdequatePerformance,
                    ref stats.volumeInsufficientPerformance,
                    ref stats.ventRateOKOngoingCompsPerformance,
                    ref stats.ventRateHighOngoingCompsPerformance,
                    ref stats.ventRateOKVentsOnlyPerformance,
                    ref stats.ventRateHighVentsOnlyPerformance,
                    ref stats.ventCorrectInflationTimePerformance,
                    ref stats.ventTooFastInflationTimePerformance,
                    ref stats.strokeLengthAdequatePerformance);
            }
            catch (Exception e)
            {
                ManikinCommunicationWrapper.ExceptionTrace(e, this.Id);
            }
            return false;
        }

        internal string GetIpAddress()
        {
            try
            {
                // Returns an empty string on failure. StopTest allows more retries when the
                // address is non-empty.
                return ManikinObj.GetIpAddress();
            }
            catch (Exception e)
            {
                ManikinCommunicationWrapper.ExceptionTrace(e, this.Id);
            }
            return "";
        }

        internal string GetManikinType()
        {
            try
            {
                // The empty string returned on failure falls into the Adult default in
                // PopulateManikinInfo.
                return ManikinObj.getType();
            }
            catch (Exception e)
            {
                ManikinCommunicationWrapper.ExceptionTrace(e, this.Id);
            }
            return "";
        }

        internal string GetManikinVariant()
        {
            try
            {
                return ManikinObj.getVariant();
            }
            catch (Exception e)
            {
                ManikinCommunicationWrapper.ExceptionTrace(e, this.Id);
            }
            return "";
        }
        
        internal string GetManikinUserdefinedName()
        {
            try
            {
                return ManikinObj.GetManikinUserDefinedName();
            }
            catch (Exception e)
            {
                ManikinCommunicationWrapper.ExceptionTrace(e, this.Id);
            }
	        return "";
        }

        internal void KeepAlive()
        {
            try
            {
                // Stops the metronome, then polls. Both share one try block, so the poll is
                // skipped if StopMetronom throws.
                ManikinObj.StopMetronom();
                PollRequest();
            }
            catch (Exception e)
            {
                ManikinCommunicationWrapper.ExceptionTrace(e, this.Id);
            }
        }

        internal void StartTest()
        {
            if(analyseManager == null)
            {
                return;
            }
            // Marks the test prepared; LogStart then configures and starts logging, but only for
            // BLS2010 types.
            analyseManager.PrepareTheTest = true;
            LogStart();
        }
        
        internal void StopTest( bool aborted = true )
        {
            if(analyseManager == null)
            {
                return;
            }

            // Returns without reading results if no test was prepared, or if this is an abort and
            // no test is running. A normal end (aborted false, from TestEnded) goes on even when
            // IsTestOnGoing is false.
            if (!analyseManager.PrepareTheTest || (!analyseManager.IsTestOnGoing && aborted))
            {
                return;
            }

            // Each struct starts with a negative marker so the loop can tell which reads have
            // produced values. The loop allows 10 attempts, or 30 when the manikin has an IP
            // address, which bounds the wait to about 1 or 3 seconds of SLEEP_MS pauses plus call
            // time.
            CprScoreStruct cprScore = new CprScoreStruct();
            cprScore.overallScore = -1;
            int noOfAttempts = 10;

            if (GetIpAddress().Length != 0)
            {
                noOfAttempts = 30;
            }

            GuidelineIndependentStatsStruct generalPerformanceCompliance = new GuidelineIndependentStatsStruct();
            generalPerformanceCompliance.sessionDurationInSeconds = -1;

            GuidelineDependentStatsStruct generalPerformanceGuidelines = new GuidelineDependentStatsStruct();
            generalPerformanceGuidelines.depthAdequatePerformance = -1;
            generalPerformanceGuidelines.volumeAdequatePerformance = -1;
            
            // Logging is stopped before results are read.
            LogStop();

            // Loops while attempts remain and the score is negative, the session duration is
            // negative, or both guideline markers are negative. If the first pass returns score
            // 80, duration 120, depth -1 and volume 65, every condition is met and the loop ends
            // after one pass.
            while ((cprScore.overallScore < 0 ||
                    generalPerformanceCompliance.sessionDurationInSeconds < 0 ||
                    (generalPerformanceGuidelines.depthAdequatePerformance < 0 &&
                        generalPerformanceGuidelines.volumeAdequatePerformance < 0)) && 0 < noOfAttempts)
            {
                noOfAttempts--;
                // Any failed read ends retrying at once; values already passed to the analyser
                // stay there.
                if (!GetCprScoreFromManikin(ref cprScore) || !GetGuidelineIndependentStats(ref generalPerformanceCompliance) || !GetGuidelineDependentStats(ref generalPerformanceGuidelines))
                {
                    break;
                }
                // Only non-negative results are forwarded. A kind that became ready on an earlier
                // pass is read and forwarded again on each later pass.
                if (cprScore.overallScore >= 0)
                {
                    analyseManager.SetCprScoreFromManikin(ref cprScore);
                }

                if (generalPerformanceCompliance.sessionDurationInSeconds >= 0)
                {
                    analyseManager.SetGuidelineIndependentStatsFromManikin(ref generalPerformanceCompliance);
                }

                if (generalPerformanceGuidelines.depthAdequatePerformance >= 0 || generalPerformanceGuidelines.volumeAdequatePerformance >= 0)
                {
                    analyseManager.SetGuidelineDependentStatsFromManikin(ref generalPerformanceGuidelines);
                }

                Thread.Sleep(SLEEP_MS);
            }
            // Reached whether results were complete, attempts ran out or a read failed.
            analyseManager.StopTest();
        }

        internal void TestEnded()
        {
            // Treated as a normal end, so results are read even if the analyser no longer reports
            // the test as ongoing.
            StopTest(false);
        }
        internal void CancelTest()
        {
            if(analyseManager == null)
            {
                return;
            }
            // Only clears the prepared flag; nothing is sent to the manikin.
            analyseManager.PrepareTheTest = false;
        }
        internal DateTime ? SaveTest(string name)
        {
            // A prepared test that is still running is cancelled rather than saved, and null is
            // returned. A prepared test that has finished is neither saved nor cancelled. The
            // result is saved, and its timestamp returned, only when no test is prepared.
            DateTime ? retDateTime = null;

            if(analyseManager == null)
            {
                return retDateTime;
            }

            if (analyseManager.PrepareTheTest && analyseManager.IsTestOnGoing)
            {
                CancelTest();
            }
            else if (!analyseManager.PrepareTheTest)
            {
                retDateTime = analyseManager.SaveResult(name);
            }
	        return retDateTime;
        }

        internal void ChangeTheIdNr(int newId)
        {
            if(analyseManager == null)
            {
                return;
            }
            // The analyser's session id and this object's Id change together; with no analyser,
            // neither changes.
            analyseManager.SessionId = newId;
            this.Id = newId;
        }

        internal void ReinitiateCprObserver()
        {
            if(analyseManager == null)
            {
                return;
            }
            // Guidelines are reloaded in the analyser before the active one is uploaded, so the
            // manikin receives the refreshed limits.
            analyseManager.InitCprGuidelines();

            SendGuidelineToManikin();
        }

        /// <summary>
        /// Timestamp threshold for HandleData after StartSampling: while the skip flag is on,
        /// samples stamped above this value are dropped.
        /// </summary>
        private const int NO_MORE_TO_DO_AFTER_POLL = 20;
        /// <summary>
        /// Static, so every instance shares this fake timestamp counter.
        /// </summary>
        private static int countTime = 0;

        /// <summary>
        /// Calls are removed unless DEBUG is defined. Writes one fake compression message with an
        /// increasing timestamp into the first slot and does nothing for an empty array.
        /// </summary>
        [Conditional("DEBUG")]
        private void FillDummyArrayWithData(ref MANIKINCOM2Lib.ManikinData[] mdata)
        {
            if (mdata.Length == 0)
            {
                return;
            }
            mdata[0].manikinid = 0x01;
            mdata[0].msgid = (int)ManikinEvents.LM_COMP;
            mdata[0].data = 0;
            mdata[0].timestamp = countTime++;
            mdata[0].fromlog = 0;
        }

        private void PowerOn()
        {
            try
            {
                ManikinObj.PowerOn();
                // Sleeps only if PowerOn does not throw.
                Thread.Sleep(SLEEP_MS);
            }
            catch (Exception e)
            {
                ManikinCommunicationWrapper.ExceptionTrace(e, this.Id);
            }
        }

        private void StartToAnalyseCpr()
        {
            if(analyseManager == null)
            {
                return;
            }

            try
            {
                // An exception here is traced, and StartSampling carries on with the remaining
                // steps.
                analyseManager.ResetCprHandler();
            }
            catch (Exception e)
            {
                ManikinCommunicationWrapper.ExceptionTrace(e, this.Id);
            }
        }

        private void ResetLastCompressionTimeStamp()
        {
            lastCompTimestamp = 0;
        }

        private void ResetLastVentilationTimeStamp()
        {
            lastVentTimestamp = 0;
        }

        private void RestartTimeStamp()
        {
            try
            {
                ManikinObj.ReStartTimeStamp();
            }
            catch (Exception e)
            {
                ManikinCommunicationWrapper.ExceptionTrace(e, this.Id);
            }
        }

        private bool CompVentSamplesOn()
        {
            // Both flags start true, so an exception leaves them true. If VentSamplesOn throws, no
            // trace line is written and the method returns true.
            bool ventOn = true;
            bool compOn = true;
            try
            {
                if(!ManikinObj.VentSamplesOn())
                {
                    ventOn = false;
                }
                if(!ManikinObj.CompSamplingOn())
                {
                    compOn = false;
                }

                Thread.Sleep(SLEEP_MS);
            }
            catch (Exception e)
            {
                ManikinCommunicationWrapper.ExceptionTrace(e, this.Id);
            }
            if(!ventOn || !compOn)
            {
                ManikinCommunicationWrapper.ManikinWrapperTrace(String.Format("Man ID : {0} . vent or comp is not on)", this.Id));
            }
	        // Returns false only when both ventilation and compression fail to start. With
	        // ventilation on, the result is true even if compression failed.
	        if(!ventOn)
            {
                return compOn;
            }
	        return true;
        }

        private bool PollRequest()
        {
            bool retVal = false;
            try
            {
                retVal = ManikinObj.PollRequest();
            }
            catch (Exception e)
            {
                ManikinCommunicationWrapper.ExceptionTrace(e, this.Id);
            }
            return retVal;
        }

        private bool SendGuidelineToManikin()
        {
            bool retVal = false;
            try
            {
                // Only the BLS2010 types receive limits; other types return false without a device
                // call.
                if (ManikinDescription == "BLS2010_Adult" ||
                    ManikinDescription == "BLS2010_Adult_TCP" ||
                    ManikinDescription == "BLS2010_Infant" ||
                    ManikinDescription == "BLS2010_Infant_TCP")
                {

                    if (analyseManager == null)
                    {
                        return false;
                    }

                    // Guideline fields and fixed numbers are passed by position. Any edit must
                    // keep the argument order of the device method.
                    CprGuidelineStruct guideline = analyseManager.GetActiveGuideline();

                    retVal = ManikinObj.SetLimitsEx(
                        guideline.InflationsLevelAttempt,
                        guideline.InflationsLevelLimitLow,
                        guideline.InflationsLevelLimitHigh,
                        700,
                        1500,
                        guideline.InflationsPrMinRateMinSingleRescuerCPR,
                        guideline.InflationsPrMinRateMaxSingleRescuerCPR,
                        guideline.InflationsPrMinRateMinTwoRescuerCPR,
                        guideline.InflationsPrMinRateMaxTwoRescuerCPR,
                        guideline.InflationsPrMinRateMin,
                        guideline.InflationsPrMinRateMax,
                        8,
                        2,
                        guideline.CompressionLevelLeaning,
                        2500,
                        guideline.CompressionLevelAttempt,
                        guideline.CompressionLevelLimitLow,
                        Math.Min((short)255, guideline.CompressionLevelLimitHigh),
                        guideline.CompressionPrMinMin,
                        Math.Min((short)255, guideline.CompressionPrMinMax),
                        guideline.CompressionsCountNomOneRescuer,
                        guideline.CompressionsCountNomTwoRescuer,
                        guideline.FlowFractionPercentCompressionsOnly,
                        guideline.FlowFractionPercentSingleRescuerCPR,
                        guideline.FlowFractionPercentTwoRescuerCPR,
                        3,
                        8,
                        RamsManikin.COMPRESSION_ATTEMPT_LIMIT,
                        20,
                        15,
                        false,
                        false,
                        "Custom.A");
                }
            }
            catch (Exception e)
            {
                ManikinCommunicationWrapper.ExceptionTrace(e, this.Id);
            }
	        return retVal;
        }

        private bool LogStart()
        {
            bool retVal = false;
            try
            {
                if (ManikinDescription == "BLS2010_Adult" ||
                    ManikinDescription == "BLS2010_Adult_TCP" ||
                    ManikinDescription == "BLS2010_Infant" ||
                    ManikinDescription == "BLS2010_Infant_TCP")
                {

                    if (analyseManager == null)
                    {
                        return false;
                    }

                    // Runs in order: protocol type, competition scoring mode, guideline limits,
                    // log start, each step gated on retVal. The result is true only if the
                    // protocol, limits and log start calls all succeed.
                    CprMethodMode mode = analyseManager.GetActiveCprMethod();

                    retVal = ManikinObj.SetCprProtocolType((byte)mode);
                    if (retVal)
                    {
                        ManikinObj.SetTrainingMode((byte)ScoringMode.COMPETITION);
                    }
		            if (retVal)
                        {
                        retVal = SendGuidelineToManikin();
                    }
                    if (retVal)
                    {
                        retVal = ManikinObj.LogStart();
                    }
                }
            }
            catch (Exception e)
            {
                ManikinCommunicationWrapper.ExceptionTrace(e, this.Id);
            }
            return retVal;
        }

        private bool LogStop()
        {
            bool retVal = false;
            try
            {
                if (ManikinDescription == "BLS2010_Adult" ||
                    ManikinDescription == "BLS2010_Adult_TCP" ||
                    ManikinDescription == "BLS2010_Infant" ||
                    ManikinDescription == "BLS2010_Infant_TCP")
                {
                    // Non-BLS2010 types return false without a device call.
                    retVal = ManikinObj.LogStop();
                }
            }
            catch (Exception e)
            {
                ManikinCommunicationWrapper.ExceptionTrace(e, this.Id);
            }
            return retVal;
        }

        private void CompVentSamplesOff()
        {
            try
            {
                // Compression goes off before ventilation, the reverse of the order in
                // CompVentSamplesOn; one pause follows both calls.
                ManikinObj.CompSamplingOff();
                ManikinObj.VentSamplesOff();
                Thread.Sleep(SLEEP_MS);
            }
            catch (Exception e)
            {
                ManikinCommunicationWrapper.ExceptionTrace(e, this.Id);
            }
        }

        private void StopToAnalyseCpr()
        {
            if(analyseManager == null)
            {
                return;
            }

            // Call out some object to do some analyse of the cpr
            try
            {
                // Exceptions are traced so that StopSampling can still switch sampling off
                // afterwards.
                analyseManager.CompleteCprObserverTest();
            }
            catch (Exception e)
            {
                ManikinCommunicationWrapper.ExceptionTrace(e, Id);
            }         
        }

        /// <summary>
        /// Static counter shared by all instances, incremented only by the DEBUG-only array dump.
        /// </summary>
        static private int arrayCounter = 0;

        internal void UpdateTick()
        {
            int length = -1;
            try
            {
                // Starts with an empty array, which the device call replaces through the out
                // parameter.
                Array mdatas = Array.CreateInstance(typeof(MANIKINCOM2Lib.ManikinData), 0);
                length = ManikinObj.getManikinDatasEx(out mdatas);
                
                // The batch is handled only when the returned length is positive and the array
                // holds fewer than MAX_MANIKIN_DATA_SIZE elements; otherwise all of it is dropped.
                // The loop walks the array itself, so its element count, not length, decides how
                // many messages are handled.
                if ((0 < length) && (mdatas.Length < MAX_MANIKIN_DATA_SIZE))
                {
                    foreach (MANIKINCOM2Lib.ManikinData mvalue in mdatas)
                    {
                        // Each field widens to Int64; for the numeric fromlog field, any non-zero
                        // value becomes true.
                        Int64 manikinId = Convert.ToInt64(mvalue.manikinid);
                        Int64 manikinMsgId = Convert.ToInt64(mvalue.msgid);
                        Int64 manikinData = Convert.ToInt64(mvalue.data);
                        Int64 manikinTimeStamp = Convert.ToInt64(mvalue.timestamp);
                        bool manikinFromLog = Convert.ToBoolean(mvalue.fromlog);
                              
                        HandleData(manikinId, manikinMsgId, manikinData, manikinTimeStamp, manikinFromLog);
                    }
                }

            }
            catch (Exception e)
            {
                ManikinCommunicationWrapper.ExceptionTrace(e, this.Id);
            }
        }

        private void HandleData(Int64 manikinId, Int64 manikinMsgId, Int64 manikinData, Int64 manikinTimeStamp, bool manikinFromLog)
        {
            // Messages with a manikin id of 0 or less are ignored.
            if (manikinId > 0)
            {
                // After StartSampling, samples stamped above NO_MORE_TO_DO_AFTER_POLL are dropped
                // until one at or below it arrives; that sample clears the flag and is processed.
                // Stamps 5400, 5500 and 12 drop the first two and accept 12.
                if (disableUseOfManikinData)
                {
                    if (manikinTimeStamp > NO_MORE_TO_DO_AFTER_POLL)
                    {
                        return;
                    }
                    disableUseOfManikinData = false;
                }

                if (analyseManager == null)
                {
                    return;
                }

                // Unlisted ids, such as the rate, peak and complete events, fall through and are
                // ignored.
                switch ((ManikinEvents)manikinMsgId)
                {
                    case ManikinEvents.LM_VENT:
                        // Ventilation and compression pass their own timestamp checks first. Hand,
                        // status and version messages go straight to the analyser without one.
                        if (CheckVentilationTimeStamp((int)manikinTimeStamp))
                        {
                            analyseManager.AddVentilationSample((int)manikinData, (int)manikinTimeStamp,
                                ManikinEvents.LM_VENT);
                        }
                        break;

                    case ManikinEvents.LM_COMP:
                        if (CheckCompressionTimeStamp((int)manikinTimeStamp))
                        {
                            analyseManager.AddCompressionSample((int)manikinData, (int)manikinTimeStamp,
                                ManikinEvents.LM_COMP);
                        }
                        break;

                    case ManikinEvents.LM_HANDS:
                        analyseManager.AddHandPositionSample((int)manikinData, (int)manikinTimeStamp,
                            ManikinEvents.LM_HANDS);
                        break;

                    case ManikinEvents.LM_STATUS:
                        analyseManager.AddBatterySample((int)manikinData, (int)manikinTimeStamp,
                            ManikinEvents.LM_STATUS);
                        break;

                    case ManikinEvents.LM_VERSION:
                        analyseManager.AddManikinFirmwareVersion((int)manikinData);
                        break;
                }
            }
        }

        /// <summary>
        /// Accepts only strictly increasing timestamps and records each accepted one. With 200
        /// stored, 200 and 150 are rejected, while 250 is accepted and stored. After a reset to 0,
        /// a first stamp of 0 is rejected.
        /// </summary>
        private bool CheckCompressionTimeStamp(int timestamp )
        {
              int diff = timestamp - lastCompTimestamp;
              if( diff <= 0)
              {
                   return false;
              }
              lastCompTimestamp = timestamp;
              return true;
        }

        /// <summary>
        /// Same rule for ventilation, tracked separately so compression stamps never block
        /// ventilation stamps.
        /// </summary>
        private bool CheckVentilationTimeStamp(int timestamp )
        {
              int diff = timestamp - lastVentTimestamp;
              if(diff <= 0)
              {
                   return false;
              }
              lastVentTimestamp = timestamp;
              return true;
        }

        /// <summary>
        /// DEBUG-only; formats each field of one message on its own line.
        /// </summary>
        [Conditional("DEBUG")]
        private void DebugManikinData(MANIKINCOM2Lib.ManikinData mdata)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("\nManikin Id        = {0} {1}", mdata.manikinid, Environment.NewLine);
            builder.AppendFormat("Msg Id            = {0} {1}", mdata.msgid, Environment.NewLine);
            builder.AppendFormat("Data              = {0} {1}", mdata.data, Environment.NewLine);
            builder.AppendFormat("Timestamp         = {0} {1}", mdata.timestamp, Environment.NewLine);
            builder.AppendFormat("FromLog           = {0} {1}", mdata.fromlog , Environment.NewLine);
        }


        /// <summary>
        /// DEBUG-only and changes the array passed in. It writes the array's properties and element
        /// types, sets each of the first length elements to null, and clears them. It then lists
        /// the element types again and traces the text.
        /// </summary>
        [Conditional("DEBUG")]
        private void ReadManikinDataArray(ref Array ar, int length )
        {
            ++arrayCounter;
            string stringToWrite = 
                string.Format(
                "{0}GetLength ={1}{0}" +
                "ar.Length = {2}{0}" +
                "length getManikinData = {3}{0}" +
                " ToString = {4}{0}" +
                "arrayCounter={5}{0}" +
                "IsSynchronized = {6}{0}" +
                "IsReadOnly = {7}{0}" +
                "GetType = {8}{0}" +
                "Rank = {9}{0}" +
                "ar.GetValue(0) = {10}{0}",
                Environment.NewLine,
                ar.GetLength(0),
                ar.Length,
                length,
                ar.ToString(),
                arrayCounter,
                ar.IsSynchronized,
                ar.IsReadOnly,
                ar.GetType(),
                ar.Rank,
                (length == 0 ? "No elements" : ar.GetValue(0).ToString()));

            for (int i = 0; i < length; ++i)
            {
                stringToWrite += string.Format("\nar.GetValue({1}) = {0}\n", ar.GetValue(i).GetType().FullName, i);
            }
            stringToWrite += "==> SETVALUE(null,i)\n";
            for (int i = 0; i < length; ++i)
            {
                ar.SetValue(null, i);
            }

            if (length > 0)
            {
                Array.Clear(ar, 0, length);
            }
            for (int i = 0; i < length; ++i)
            {
                stringToWrite += string.Format("\nar.GetValue({1}) = {0}\n", ar.GetValue(i).GetType().FullName, i);
            }

            ManikinCommunicationWrapper.ManikinWrapperTrace( stringToWrite );
        }
    };
}
