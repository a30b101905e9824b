using ManikinCommunication.HighScore;
using Utilities.Logging;
using MANIKINCOM2Lib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace ManikinCommunication
{
    /// <summary>
    /// Manikin communication wrapper class.
    /// </summary>
    public partial class ManikinCommunicationWrapper : IManikinCommunicationWrapper
    {
        /// <summary>
        /// Passed to the factory as the upper bound. The id range 1..6 in CheckManikinIdRange and
        /// the six-slot array in SaveTestAll both match this value.
        /// </summary>
        private const int MAX_NUMBER_MANIKINS = 6;
        /// <summary>
        /// Source tag attached to every trace line written by this class.
        /// </summary>
        private const string THIS_CLASS_STR = "ManikinCommunicationWrapper";
        /// <summary>
        /// Manikin id passed to ExceptionTrace when no single manikin is concerned.
        /// </summary>
        public const int DEBUG_LEVEL_DEFAULT = -1;

        /// <summary>
        /// Manikin factory object from the dll.
        /// </summary>
        private ManikinFactory manikinFactory;
        /// <summary>
        /// Contains all the manikins.
        /// </summary>
        private List<RamsManikin> ramsManikinList;
        /// <summary>
        /// Contains the allowed manikins.
        /// </summary>
        private List<string> allowedManikinsList;
        /// <summary>
        /// Timer for the crm files.
        /// </summary>
        private System.Windows.Forms.Timer manikinPollTimer;
        /// <summary>
        /// Keeps the manikin alive when not used, only active if searched for manikins.
        /// </summary>
        private System.Windows.Forms.Timer keepManikinPowerOn;
        /// <summary>
        /// Enables updating values.
        /// </summary>
        private Action<ManikinEvents, object[]> UpdateData;
        /// <summary>
        /// Update the timer
        /// </summary>
        private Action<int, string> UpdateTimer;
        /// <summary>
        /// Updates the test results.
        /// </summary>
        private Action<object, ManikinEvents, int> UpdateTestResult;
        /// <summary>
        /// Can display a message on the pc.
        /// </summary>
        private Action<string> ShowMessage;
        /// <summary>
        /// Use to display the information about networked manikins.
        /// </summary>
        private Action<int> NetworkedManikinsFound;
        //Other
        /// <summary>
        /// The number of manikins connected to the computer.
        /// </summary>
        int numNetworkedManikins;

        /// <summary>
        /// Constructor, setups the manikin factory that comes from the dll.
        /// </summary>
        /// <param name="newUpdateData">Updates the data.</param>
        /// <param name="newUpdateTimer">Updates the timer.</param>
        /// <param name="newUpdateTestResult">Updates the test results.</param>
        /// <param name="showMessage">Display the message.</param>
        public ManikinCommunicationWrapper(
            Action<ManikinEvents, object[]> newUpdateData = null,
            Action<int, string> newUpdateTimer = null,
            Action<object, ManikinEvents, int> newUpdateTestResult = null,
            Action<string> showMessage = null)
        {
            // Any callback may be null; the ones invoked in this class are null-checked first.
            UpdateData = newUpdateData;
            UpdateTimer = newUpdateTimer;
            UpdateTestResult = newUpdateTestResult;
            ShowMessage = showMessage;

            SetupManikinFactory();

            ramsManikinList = new List<RamsManikin>();
            allowedManikinsList = new List<string>();
            // "NONE" is always the first allowed type, and every ConnectManikins call passes the
            // whole list to the factory.
            AddAllowedManikin("NONE");
            SetupManikinPollTimer();
            SetupKeepManikinPowerOn();
        }
        /// <summary>
        /// Finalizer.
        /// </summary>
        ~ManikinCommunicationWrapper()
        {
            // Runs on the finalizer thread and only empties the list; the manikins are not
            // terminated here.
            ClearAllLists();

            if (manikinFactory != null)
            {
                // ReleaseComObject is only valid on a runtime-callable wrapper, hence the check.
                if (Marshal.IsComObject(manikinFactory))
                {
                    Marshal.ReleaseComObject(manikinFactory);
                }
                manikinFactory = null;
            }
        }

        /// <summary>
        /// Creates the manikin factory and listens for the networked manikins it finds.
        /// </summary>
        void SetupManikinFactory()
        {
            manikinFactory = new ManikinFactory();
            manikinFactory.NetworkedManikinsFound += manikinFactory_NetworkedManikinsFound;
        }

        /// <summary>
        /// Send the networked manikin values to the UI.
        /// </summary>
        /// <param name="numManikins">Number of manikins found.</param>
        void manikinFactory_NetworkedManikinsFound(int numManikins)
        {
            numNetworkedManikins = numManikins;
            if (NetworkedManikinsFound != null) { NetworkedManikinsFound.Invoke(numManikins); }
        }

        /// <summary>
        /// Setup the manikin timer for the crm files.
        /// </summary>
        void SetupManikinPollTimer()
        {
            manikinPollTimer = new System.Windows.Forms.Timer();
            manikinPollTimer.Enabled = false;
            // Windows Forms timer ticks are delivered on the UI thread through the message loop,
            // so a tick never overlaps other UI handlers.
            manikinPollTimer.Interval = 10;//ms
            manikinPollTimer.Tick += manikinTimer_Tick;
        }
        /// <summary>
        /// Keep the manikins alive, setup.
        /// </summary>
        void SetupKeepManikinPowerOn()
        {
            keepManikinPowerOn = new System.Windows.Forms.Timer();
            keepManikinPowerOn.Enabled = false;
            // Every 5 s each manikin gets a keep-alive; the timer is enabled only after a search
            // has found manikins.
            keepManikinPowerOn.Interval = 5000;//ms
            keepManikinPowerOn.Tick += keepManikinPowerOn_Tick;
        }

        /// <summary>
        /// Clears all the manikins.
        /// </summary>
        void ClearAllLists()
        {
            ramsManikinList.Clear();
        }
        /// <summary>
        /// Create a new manikin for a connected manikin.
        /// </summary>
        /// <param name="numberOfManikinsConnected">The number of manikins connected to the computer.</param>
        void SetupRamsManikinList(short numberOfManikinsConnected)
        {
            RamsManikin ram;

            try
            {
                // Ids start at 1 and match the index passed to getManikin. List index i therefore
                // holds id i + 1.
                for (int i = 1; i <= numberOfManikinsConnected; i++)
                {
                    ram = new RamsManikin(i, UpdateData, UpdateTimer, UpdateTestResult);
                    ram.ManikinObj = ((IManikinFactory)manikinFactory).getManikin(i);

                    // A port of 0 is reported as USB; any other value is shown as that COM port
                    // number.
                    if (((IZalrevelManikin)ram.ManikinObj).getPort() == 0) { ram.LocationDescription = "USB"; }
                    else { ram.LocationDescription = string.Format("COM{0}", ((IZalrevelManikin)ram.ManikinObj).getPort()); }

                    ram.ManikinDescription = ((IZalrevelManikin)ram.ManikinObj).getType();

                    ramsManikinList.Add(ram);
                }
            }
            catch (Exception ex)
            {
                // Manikins added before a failure remain in the list, so the list can hold fewer
                // entries than requested.
                ExceptionTrace (ex, 0);
            }
        }
        /// <summary>
        /// Restarts the sampling that will sample data into the manikin, starts recording.
        /// </summary>
        void ReStartTheManikinSampling()
        {
            int i;

            // The count is re-read on each iteration, and list index i corresponds to id i + 1.
            for (i = 0; i < GetNumberOfManikinsConnected(); i++)
            {
                ramsManikinList[i].ReStartSampling();
            }
        }
        /// <summary>
        /// Starts the sampling that will sample data into the manikin, starts recording.
        /// </summary>
        void StartTheManikinSampling()
        {
            int i;

            for (i = 0; i < GetNumberOfManikinsConnected(); i++)
            {
                ramsManikinList[i].StartSampling();
            }
        }
        /// <summary>
        /// Stops the sampling that will sample data into the manikin, stops recording.
        /// </summary>
        void StopTheManikinSampling()
        {
            int i;

            for (i = 0; i < GetNumberOfManikinsConnected(); i++)
            {
                ramsManikinList[i].StopSampling();
            }
        }
        /// <summary>
        /// Gets the progress of the searching of manikins progressbar.
        /// </summary>
        /// <param name="progress">The current progress.</param>
        /// <param name="total">The total progress when finished.</param>
        void GetProgress(ref int progress, ref int total)
        {
            ((IManikinFactory)manikinFactory).getProgress(ref progress, ref total);
        }

        /// <summary>
        /// Terminates all manikins.
        /// </summary>
        void TerminateAllManikins()
        {
            // Polling stops first so that no tick reaches a manikin while it is being terminated.
            StopPollingTheManikins();

            string str;
            try
            {
                foreach (RamsManikin ram in ramsManikinList)
                {
                    TerminateManikin(ram);
                }
                // Keep-alive is switched off before the list is emptied. If an exception escapes
                // the loop, neither step runs.
                keepManikinPowerOn.Enabled = false;
                ClearAllLists();
            }
            catch (Exception ex)
            {
                str = string.Format("Message: {0} {1}StackTrace: {2}{3}",
                    ex.Message, Environment.NewLine, ex.StackTrace, Environment.NewLine);
                ManikinWrapperTrace(str);
            }
        }
        /// <summary>
        /// Terminates a manikin and sends a trace if it fails.
        /// </summary>
        /// <param name="manikin">Manikin to terminate</param>
        void TerminateManikin(RamsManikin manikin)
        {
            bool wasEnabled = false;
            try
            {
                // The poll timer is paused during Terminate and restored afterwards. The manikin
                // stays in the list; removing it is up to the caller.
                wasEnabled = manikinPollTimer.Enabled;
                manikinPollTimer.Enabled = false;
                ((IZalrevelManikin)manikin.ManikinObj).Terminate();
                // The timer stays off once the list is empty.
                if (GetNumberOfManikinsConnected() == 0) { manikinPollTimer.Enabled = false; }
                else { manikinPollTimer.Enabled = wasEnabled; }
            }
            catch (Exception e)
            {
                ExceptionTrace(e, manikin.Id);
            }
        }
        /// <summary>
        /// Removes a manikin from the manikin list.
        /// </summary>
        /// <param name="manikin">Manikin to remove</param>
        void RemoveFromLists(RamsManikin manikin)
        {
            foreach (RamsManikin man in ramsManikinList)
            {
                if (man.Equals(manikin))
                {
                    // Returns straight after Remove, because continuing the foreach over a
                    // modified list would throw InvalidOperationException.
                    ramsManikinList.Remove(manikin);
                    return;
                }
            }
        }
        /// <summary>
        /// Checks if the id of a manikin is allowed in its range.
        /// </summary>
        /// <param name="id">Id of a manikin.</param>
        /// <returns>True if the id is wihtin its range, false if not.</returns>
        bool CheckManikinIdRange(int id)
        {
            // Valid ids are 1..6 and no higher than the connected count. With 3 connected, only
            // 1..3 pass.
            return (id > 0 && id < 7) && !(GetNumberOfManikinsConnected() < id);
        }
        /// <summary>
        /// The data for the highscore list.
        /// </summary>
        /// <param name="testDt">Test date and time for each manikin, not obligatory.</param>
        void LoadHighScoreList(params DateTime?[] testDt)
        {
            ArrayList highScoreList = new ArrayList();
            ManikinCommunication.ScoringMode mode =
                       (ScoringMode)ManikinSettings.Instance().GetSetting(SettingTables.Scoring, true);
            ResultFile.Instance().LoadHighscoreList(ref highScoreList, mode, testDt);

            if (UpdateTestResult != null)
            {
                // An id of -1 means the result is not tied to one manikin.
                int id = -1;//default
                UpdateTestResult(highScoreList, ManikinEvents.HIGHSCORE_LIST, id);
            }
        }
        /// <summary>
        /// Reload the cpr observer for all the manikins.
        /// </summary>
        void ReloadCprObserverForAllManikins()
        {
            for (int i = 0; i < GetNumberOfManikinsConnected(); i++)
            {
                ramsManikinList[i].ReinitiateCprObserver();
            }
        }
        
        /// <summary>
        /// The ticker for the crm files.
        /// </summary>
        void manikinTimer_Tick(object sender, EventArgs e)
        {
            foreach (RamsManikin ram in ramsManikinList)
            {
                // The try/catch is per manikin, so one failure does not skip the others in the
                // same tick.
                try
                {
                    ram.UpdateTick();
                }
                catch (Exception ex)
                {
                    ExceptionTrace(ex);
                }
            }
        }
        /// <summary>
        /// Keep the manikins awake.
        /// </summary>
        void keepManikinPowerOn_Tick(object sender, EventArgs e)
        {
            foreach (RamsManikin ram in ramsManikinList)
            {
                try
                {
                    ram.KeepAlive();
                }
                catch (Exception ex)
                {
                    ExceptionTrace(ex);
                }
            }
        }

        /// <summary>
        /// Create a trace to a file about a manikins activity.
        /// </summary>
        /// <param name="id">Manikin id.</param>
        /// <param name="data">Data that was collected from a manikin.</param>
        /// <param name="timeMs">Time in ms</param>
        /// <param name="manEvent">The manikin event.</param>
        [Conditional("DEBUG")]
        void LogDataToFile(int id, int data, long timeMs, ManikinEvents manEvent)
        {
            string str = string.Format("ID: {0}\tData: {1}\tTime(ms): {2}\tEvent: {3}", 
                id.ToString(), data.ToString(), timeMs.ToString(), manEvent.ToString());
            switch(id)
            {
                // Ids 1..6 write nothing; only ids outside that range reach the trace.
                case 1:
                    break;
                case 2:
                    break;
                case 3:
                    break;
                case 4:
                    break;
                case 5:
                    break;
                case 6:
                    break;
                default:
                    ManikinWrapperTrace(str);
                    break;
            }
        }

        /// <summary>
        /// Handles an exception.
        /// </summary>
        /// <param name="manikinId">Id of the manikin for which error occurred. Else -1</param>
        /// <param name="exc">Catched error</param>
        public static void ExceptionTrace(Exception exc, int manikinId = -1)
        {
            // The exception text is argument {2} and the id is {1}. An id of -1 is written as
            // "false".
            string str = string.Format("{0}ExceptionName: {2} {0}ID: {1}", 
                Environment.NewLine, manikinId == -1 ? "false" : manikinId.ToString(), exc.ToString());
            ManikinWrapperTrace(str);
        }

        /// <summary>
        /// Create a trace to a file.
        /// </summary>
        /// <param name="str">The text to trace.</param>
        public static void ManikinWrapperTrace(string str)
        {
            TraceLogging.WriteTraceLogging(str, THIS_CLASS_STR);
        }

        /// <summary>
        /// Start searching for networked manikins.
        /// </summary>
        /// <param name="networkedManikinsFound">Called with the number of networked manikins found.</param>
        public void StartSearchForNetworkedManikins(Action<int> networkedManikinsFound)
        {
            try
            {
                // The callback is stored before the search starts so it is in place when results
                // arrive.
                NetworkedManikinsFound = networkedManikinsFound;
                if (manikinFactory != null) { ((IManikinFactory)manikinFactory).StartSearchForNetworkedManikins(); }
            }
            catch (Exception ex)
            {
                ExceptionTrace(ex);
            }
        }
        /// <summary>
        /// Get the networked manikins from the ManikinFactory. Will return true if found
        /// then returns the id, IP and port for the manikin.
        /// </summary>
        /// <param name="index">The index of the manikin sent.</param>
        /// <param name="manikinInfo">Get the manikins info.</param>
        /// <returns>True id manikin was found, false if not.</returns>
        public bool GetNetworkedManikinInfo(int index, out NetworkedManikinInfo manikinInfo)
        {
            // The factory fills the struct fields directly through the out arguments.
            if (((IManikinFactory)manikinFactory).GetNetworkedManikinInfo(index, out manikinInfo.Id, out manikinInfo.Ip, out manikinInfo.Port))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Add the selected manikin type to the allowedManikinsList.
        /// </summary>
        public void AddAllowedManikin(string manikinType)
        {
            allowedManikinsList.Add(manikinType);
        }
        /// <summary>
        /// Checks if an infant manikin has tried to be connected.
        /// </summary>
        /// <returns>If an infant manikin was tried to be connected return true
        /// else return false.</returns>
        public bool HasInfantManikin()
        {
            int noOfManikins = GetNumberOfManikinsConnected();

            bool hasInfantManikin = false;
            for (int i = 1; i <= noOfManikins; i++)
            {
                // Ids are 1-based and list indexes are 0-based.
                if(ramsManikinList[i - 1] != null)
                {
                    // The info must be populated before GetManikinInfo reads the type.
                    ramsManikinList[i - 1].PopulateManikinInfo();
                    ManikinInfoStruct info = GetManikinInfo(i);
                    // Only the exact string "Infant" matches; the loop stops at the first one
                    // found.
                    if(info.manikinType == "Infant")
                    {
                        hasInfantManikin = true;
                        break;
                    }
                }
            }

            return hasInfantManikin;
        }

        /// <summary>
        /// Add a new networked manikin to the manikin factory allowed manikins.
        /// </summary>
        /// <param name="manikinInfo">The infomation about the manikin</param>
        /// <returns>True if it was allowed, false if it wasn't.</returns>
        public bool AddAllowedNetworkedManikin(NetworkedManikinInfo manikinInfo)
        {
            return (manikinFactory as IManikinFactory).AllowNetworkManikin
                (manikinInfo.Id, manikinInfo.Ip, manikinInfo.Port);
        }

        /// <summary>
        /// Show debug.
        /// </summary>
        /// <param name="show">True to show the debug information.</param>
        public void ShowDebug(bool show)
        {
            if (manikinFactory != null)
            {
                ((IManikinFactory)manikinFactory).ShowDebug(show);
            }
        }

        /// <summary>
        /// Connects the manikins.
        /// </summary>
        /// <returns>True if the search for manikins was ok, false if it wasn't.</returns>
        public bool ConnectManikins(ManikinDetectMode mode)
        {
            bool ok = false;
            short numberOfManikins = 0;

            try
            {
                // Checked before TerminateAllManikins, because that call empties the list this
                // loop reads.
                int oldManikins = GetNumberOfManikinsConnected();
                bool hasNetworkedManikins = false;
                if (oldManikins != 0)
                {
                    foreach (RamsManikin ram in ramsManikinList)
                    {
                        if (ram.GetIpAddress().Length > 0)
                        {
                            hasNetworkedManikins = true;
                            break;
                        }
                    }
                }
                TerminateAllManikins();
                if (hasNetworkedManikins)
                {
                    //This is so the old manikins will have time to timeout
                    Thread.Sleep(10000);
                }
                ((IManikinFactory)manikinFactory).SetMaxNumberOfManikins(MAX_NUMBER_MANIKINS);

                foreach (string manikinType in allowedManikinsList)
                {
                    ((IManikinFactory)manikinFactory).AllowManikin(manikinType);
                }
                // This result becomes the return value unless no manikins are found or an error
                // occurs, which both force false.
                ok = ((IManikinFactory)manikinFactory).initAllKeepOpen((int)mode);
                ProgressForm progressForm = new ProgressForm();
                progressForm.ManikinFactory = manikinFactory;
                // oldProgress starts at -1 so that the first report of 0 is still forwarded. total
                // starts at 1 in case the factory leaves it unchanged.
                int progress = 0, oldProgress = -1, total = 1;
                try
                {
                    using (progressForm)
                    {
                        progressForm.TopMost = true;
                        progressForm.Show();
                        do
                        {
                            // Polls every 100 ms until the factory reports -1. DoEvents keeps the
                            // form painting and the Cancel button responsive. TheProgress ignores
                            // the final -1.
                            Thread.Sleep(100);
                            GetProgress(ref progress, ref total);
                            // Only increases are forwarded to the dialog.
                            if (progress > oldProgress)
                            {
                                progressForm.TheProgress(progress, total);
                                oldProgress = progress;
                            }
                            Application.DoEvents();
                        } while (progress != -1);
                        progressForm.Hide();
                        progressForm.Close();
                    }

                    // Read only after the search has ended, then narrowed to short for
                    // SetupRamsManikinList.
                    numberOfManikins = (short)(((IManikinFactory)manikinFactory).getNumberOfManikins());
                    if (numberOfManikins > 0)
                    {
                        // Cleared again so the list is rebuilt from the factory's count alone.
                        ClearAllLists();
                        SetupRamsManikinList(numberOfManikins);
                        // Keep-alive runs only when at least one manikin was found.
                        keepManikinPowerOn.Enabled = true;
                        Application.DoEvents();
                    }
                    else
                    {
                        ok = false;
                    }
                }
                catch (Exception ex)
                {
                    // Errors from the search and dialog are shown to the user; errors outside it
                    // are only traced.
                    MessageBox.Show(ex.Message + "\n\n\n Details: " + ex.StackTrace, "Error 12");
                    ok = false;
                }
            }
            catch (Exception ex)
            {
                ExceptionTrace(ex);
                ok = false;
            }
                        
            return ok;
        }
        /// <summary>
        /// Starts the disconnecting.
        /// </summary>
        public void DisconnectManikins()
        {
            TerminateAllManikins();
        }

        /// <summary>
        /// Very important function for updating data from the connected manikin nessessary in order to show compression data.
        /// </summary>
        public void StartPollingTheManikins()
        {
            // Sampling starts before the timer, so the first tick already finds sampling running.
            StartTheManikinSampling();
            manikinPollTimer.Enabled = true;// Starts to receive data from manikin every 10 ms
        }
        /// <summary>
        /// Stops pulling the manikins.
        /// </summary>
        public void StopPollingTheManikins()
        {
            // The reverse of the start order: ticks stop before sampling does.
            manikinPollTimer.Enabled = false;
            StopTheManikinSampling();//Stops receiving data
        }

        /// <summary>
        /// Gets the cpr score from a manikin.
        /// </summary>
        /// <param name="id">Id for a certain manikin.</param>
        /// <param name="cprScore">Receives the cpr score.</param>
        /// <returns>True if the score was retrieved, false if not.</returns>
        public bool GetCprScoreFromManikin(int id, ref CprScoreStruct cprScore)
        {
            if (CheckManikinIdRange(id))
            {
                // After the range check, the 1-based id becomes the list index.
                id--;
                return ramsManikinList[id].GetCprScoreFromManikin(ref cprScore);
            }
            return false;
        }
        /// <summary>
        /// Gets the guideline independent statistics from a manikin.
        /// </summary>
        /// <param name="id">Id for a certain manikin.</param>
        /// <param name="stats">Receives the statistics.</param>
        /// <returns>True if the statistics were retrieved, false if not.</returns>
        public bool GetGuidelineIndependentStats(int id, ref GuidelineIndependentStatsStruct stats)
        {
            if (CheckManikinIdRange(id))
            {
                id--;
                return ramsManikinList[id].GetGuidelineIndependentStats(ref stats);
            }
            return false;
        }
        /// <summary>
        /// Gets the guideline dependent statistics from a manikin.
        /// </summary>
        /// <param name="id">Id for a certain manikin.</param>
        /// <param name="stats">Receives the statistics.</param>
        /// <returns>True if the statistics were retrieved, false if not.</returns>
        public bool GetGuidelineDependentStats(int id, ref GuidelineDependentStatsStruct stats)
        {
            if (CheckManikinIdRange(id))
            {
                id--;
                return ramsManikinList[id].GetGuidelineDependentStats(ref stats);
            }
            return false;
        }

        ///<summary>
        ///Retrieves the IP address of a manikin.
        ///</summary>
        public string GetIpAddress(int id)
        {
            if (CheckManikinIdRange(id))
            {
                id--;
                return ramsManikinList[id].GetIpAddress();
            }
            return "";
        }
        /// <summary>
        /// Gets the userdefined name that is saved for a manikin.
        /// </summary>
        /// <param name="id">Id for a certan manikin.</param>
        /// <returns>"" if not else the userdefined name.</returns>
        public string GetManikinUserdefinedName(int id)
        {
            if (CheckManikinIdRange(id))
            {
                id--;
                return ramsManikinList[id].GetManikinUserdefinedName();
            }
            return "";
        }

        /// <summary>
        /// Gets the Manikin
        /// </summary>
        /// <param name="id">The id of the manikin</param>
        /// <returns>A struct consisting of information about a manikin.</returns>
        public ManikinInfoStruct GetManikinInfo(int id)
        {

            // An invalid id returns a default-constructed struct.
            ManikinInfoStruct manikin = new ManikinInfoStruct();
            if (CheckManikinIdRange(id))
            {
                id--;
                manikin = ramsManikinList[id].GetManikinInfo();
            }
            return manikin;
        }

        /// <summary>
        /// Will set the manikins id (number/x - like an axis on a graph) in a special order that you want the manikin to be in.
        /// Changes the value that you receive on the polling of data and sampling.
        /// </summary>
        /// <param name="idSpecificOrderList">A list of the id's of the manikins in a specific order that they will be in.</param>
        public void SetManikinsIdInSpecificOrder(List<int> idSpecificOrderList)
        {
            try
            {
                // Each listed id is moved to position i, and ids not found are skipped. With ids
                // 1,2,3 and order [3,1], the list becomes 3,1,2.
                for (int i = 0; i < idSpecificOrderList.Count; i++)
                {
                    int tempId = idSpecificOrderList[i];
                    RamsManikin ram = ramsManikinList.Find(m => m.Id == tempId);
                    if (ram != null)
                    {
                        ramsManikinList.Remove(ram);
                        ramsManikinList.Insert(i, ram);
                    }
                }

                // Then every manikin is renumbered 1..n by its new position, so the order list
                // must use the ids from before this call.
                for (int i = 0; i < GetNumberOfManikinsConnected(); i++)
                {
                    ramsManikinList[i].ChangeTheIdNr(i + 1);
                }
            }
            catch (Exception e)
            {
                ExceptionTrace(e);
            }
        }

        /// <summary>
        /// Terminates the manikins that the user doesn't want to use.
        /// </summary>
        public void TerminateTheManikinsThatAreNotActivated()
        {
            List<int> idListOfDisconnectedManikins = new List<int>();
            try
            {
                // Removal happens in a second pass, because removing inside this foreach would
                // throw.
                foreach (RamsManikin ram in ramsManikinList)
                {
                    if (ram.HasActivity == false) // User has or hasn't activated this manikin
                    {
                        idListOfDisconnectedManikins.Add(ram.Id);
                       TerminateManikin(ram);
                    }
                }

                foreach (int id in idListOfDisconnectedManikins)
                {
                    bool found = false;
                    RamsManikin manikinToBeDisconnected = null;

                    foreach (RamsManikin m in ramsManikinList)
                    {
                        if (m.Id == id)
                        {
                            manikinToBeDisconnected = m;
                            found = true;
                            break;
                        }
                    }

                    if (found && manikinToBeDisconnected != null)
                    {
                        ramsManikinList.Remove(manikinToBeDisconnected);
                    }
                }

                // The manikins left are renumbered 1..n by position, as ids are list positions.
                for (int i = 0; i < GetNumberOfManikinsConnected(); i++)
                {
                    ramsManikinList[i].ChangeTheIdNr(i + 1);
                }
            }
            catch (Exception e)
            {
                string str = string.Format("Message: {0} {1}StackTrace: {2}{3}",
                    e.Message, Environment.NewLine, e.StackTrace, Environment.NewLine);
                ManikinWrapperTrace(str);
            }
        }
        /// <summary>
        /// Returns the number of manikins connected to the computer via a port or network.
        /// </summary>
        /// <returns>The number of manikins connected.</returns>
        public int GetNumberOfManikinsConnected()
        {
            return ramsManikinList.Count;
        }
        /// <summary>
        /// Retrieves the compression depth limit level that was chosen in the UI.
        /// </summary>
        /// <returns>The compression depth limit.</returns>
        public int GetCompressionDepthLimit()
        {
            return 5;
        }
        /// <summary>
        /// Retrieves the ventilation volume limit.
        /// </summary>
        /// <returns>The ventilation volume limit.</returns>
        public int GetVentilationVolumeLimit()
        {
            return 150;
        }

        /// <summary>
        /// Summary description for the CPR 2.0 UPDATED version.
        /// </summary>
        public void StartPractice()
        {
            ReStartTheManikinSampling();  
        }
        /// <summary>
        /// Summary description for the CPR 2.0 UPDATED version.
        /// </summary>
        public object StartTest(int id)
        {
            if (CheckManikinIdRange(id))
            {
                id--;
                ramsManikinList[id].StartTest();
            }
            // The high-score list is loaded and returned even when the id is out of range.
            ArrayList highScoreList = new ArrayList();
            ManikinCommunication.ScoringMode mode =
                       (ScoringMode)ManikinSettings.Instance().GetSetting(SettingTables.Scoring, true);
            ResultFile.Instance().LoadHighscoreList(ref highScoreList, mode);
            return highScoreList;      
        }
        /// <summary>
        /// Summary description for the CPR 2.0 UPDATED version.
        /// </summary>
        /// <param name="id">Manikin id.</param>
        public void StopTest(int id)
        {
            if (CheckManikinIdRange(id))
            {
                id--;
                ramsManikinList[id].StopTest(true);
            }
        }
        /// <summary>
        /// Summary description for the CPR 2.0 UPDATED version.
        /// </summary>
        /// <param name="id">Manikin id.</param>
        public void CancelTest(int id)
        {
            if (CheckManikinIdRange(id))
            {
                id--;
                ramsManikinList[id].CancelTest();
            }
        }

        /// <summary>
        /// Summary description for the CPR 2.0 UPDATED version.
        /// </summary>
        public void StartTestAll()
        {
            int count = GetNumberOfManikinsConnected();
            for (int i = 1; i <= count; i++)
            {
                StartTest(i);
            }
        }
        /// <summary>
        /// Summary description for the CPR 2.0 UPDATED version.
        /// </summary>
        public void StopTestAll()
        {
            int count = GetNumberOfManikinsConnected();
            for (int i = 1; i <= count; i++)
            {
                StopTest(i);
            }
        }
        /// <summary>
        /// Summary description for the CPR 2.0 UPDATED version.
        /// </summary>
        public void CancelTestAll()
        {
            int count = GetNumberOfManikinsConnected();
            for (int i = 1; i <= count; i++)
            {
                CancelTest(i);
            }
            // After every test is cancelled, sampling is restarted for practice.
            StartPractice();
        }

        /// <summary>
        /// Save a test from a manikin.
        /// </summary>
        /// <param name="id">Manikin id.</param>
        /// <param name="name">The name of the person loged into the manikin.</param>
        public void SaveTest(int id, string name)
        {
            // An invalid id leaves testDt empty, and the high-score list is still reloaded.
            DateTime? testDt = new DateTime?();
            if (CheckManikinIdRange(id))
            {
                id--;
                testDt = ramsManikinList[id].SaveTest(name);
            }
            LoadHighScoreList(testDt);
        }
        /// <summary>
        /// Save the test for all the manikins.
        /// </summary>
        /// <param name="keyNameObj">A Hashtable of the id and the name of the person in the manikin.</param>
        public void SaveTestAll(Object keyNameObj = null)
        {
            Dictionary<string, object> keyNameDic = HashtableToDictionaryConverter.Convert(keyNameObj as Hashtable);
            // The slot is the id minus 1; six slots match the largest allowed id.
            DateTime?[] testDts = new DateTime?[MAX_NUMBER_MANIKINS];
            if (keyNameDic != null)
            {
                int result = 0;
                bool ok = false;
                try
                {
                    foreach (KeyValuePair<string, object> keyValue in keyNameDic)
                    {
                        // Keys that are not numeric or not a valid id are skipped. An exception
                        // stops the remaining entries.
                        ok = int.TryParse(keyValue.Key, out result);
                        if (ok)
                        {
                            if (CheckManikinIdRange(result))
                            {
                                result--;
                                string name = keyValue.Value.ToString();
                                testDts[result] = ramsManikinList[result].SaveTest(name);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    ExceptionTrace(e);
                }
            }
            // Reloaded even when nothing was saved.
            LoadHighScoreList(testDts);
        }
        ///<summary>
        ///Returns the data in the highscore list in a hashtable.
        ///</summary>
        /// <param name="name">Name of the person.</param>
        /// <param name="dateStr">Date of the test.</param>
        /// <param name="timeStr">Time of the test.</param>
        public void LoadCprResult(string name, string dateStr ,string timeStr )
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            ScoringMode mode = (ScoringMode)ManikinSettings.Instance().GetSetting(SettingTables.Scoring, true);
            ResultFile.Instance().LoadResult(name, dateStr, timeStr, ref result, mode);
            if (result.Count != 0)
            {  
                if (UpdateTestResult != null)
                {
                    int id = -1;//default
                    UpdateTestResult(result, ManikinEvents.TEST_RESULT, id);
                }
            }
            else
            {
                if (ShowMessage != null) 
                {
                    string message = string.Format ("Something went wrong with reading or finding the result file." +
                        "{0} Please contact Evlanor for support.", Environment.NewLine);
                    ManikinWrapperTrace(message);
                    ShowMessage(message);
                }
            }
        }
        ///<summary>
        ///Loads the highscore list.
        ///</summary>
        public void LoadHighScoreList()
        {
            ArrayList highScoreList = new ArrayList();
            ManikinCommunication.ScoringMode mode = 
                        (ScoringMode)ManikinSettings.Instance().GetSetting(SettingTables.Scoring, true);
            ResultFile.Instance().LoadHighscoreList(ref highScoreList, mode);

            if (UpdateTestResult != null)
            {
                int id = -1;//default
                UpdateTestResult(highScoreList, ManikinEvents.HIGHSCORE_LIST, id);
            }
        }
        ///<summary>
        ///Resets the highscore list.
        ///</summary>
        ///<param name="listEnum">Checks what listEnum it should use.</param>
        public void ResetHighScoreList(int listEnum)
        {
            ResultFile.Instance().ResetHighScoreList(listEnum);
        }
        ///<summary>
        ///Deletes the name of a person..
        ///</summary>
        ///<param name="name">Name of the person.</param>
        ///<param name="dateStr">Date of the test.</param>
        ///<param name="timeStr">Time of the test.</param>
        public bool DeleteHighScoreEntry(string name, string dateStr, string timeStr)
        {
            return ResultFile.Instance().DeleteHighScoreEntry(name, dateStr, timeStr);
        }
        public void ExportHighScoreList()
        {
            ResultFile.Instance().ExportHighScoreList();
        }

        ///<summary>
        ///Loads all settings in text format.
        ///</summary>
        public object LoadSettings(bool infant)
        {
            object settings = ManikinSettings.Instance().LoadSettingsToDictionary(infant);
            // Observers are reloaded so each manikin scores with the settings just loaded.
            ReloadCprObserverForAllManikins();
            return settings;
        }
        public bool isInfantSetting(){
            // Only the stored ventilation attempt volume setting is compared here; any value other
            // than 7 returns false.
            if (ManikinSettings.Instance().GetSetting(SettingTables.VentilationAttemptVolume, false) == RamsManikin.VENTILATION_ATTEMPT_LIMIT_INFANT) return true;
            return false;
        }
        ///<summary>
        ///Saves the settings to a text format.
        ///Will Reload the settings from the manikin after a save of settings.
        ///</summary>
        public void SaveSettings(object settingsObj, bool infant)
        {
            Dictionary<string, object> keyValPairs = HashtableToDictionaryConverter.Convert(settingsObj as Hashtable);
            if (keyValPairs != null)
            {
                ManikinSettings.Instance().SaveSettings(keyValPairs, infant);
                // Settings are saved and observers reloaded only when the argument converts to a
                // dictionary.
                ReloadCprObserverForAllManikins();
            }
        }
        /// <summary>
        /// Resets the settings to default.
        /// </summary>
        public object ResetSettingsToDefault(bool infant)
        {
            object result = ManikinSettings.Instance().ResetToDefaultValues(infant);
            ReloadCprObserverForAllManikins();
            return result;
        }
    }
}
