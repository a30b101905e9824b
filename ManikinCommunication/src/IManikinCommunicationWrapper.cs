/*
 * Declares the operations a caller uses to drive a set of manikins. These cover discovering
 * networked units through a count callback, choosing allowed units, connecting and polling, and
 * ordering ids. They also cover running practice and tests per id or for all, saving and loading
 * results and high-score lists, and loading, saving or resetting settings with an infant flag.
 * Several members pass values as object, so callers must know the concrete types the
 * implementation returns or expects.
 */
using System;
using System.Collections.Generic;

namespace ManikinCommunication
{
    public interface IManikinCommunicationWrapper
    {
        void StartSearchForNetworkedManikins(Action<int> networkedManikinsFound);
        bool GetNetworkedManikinInfo(int index, out NetworkedManikinInfo manikinInfo);
        void AddAllowedManikin(string manikinType);
        bool AddAllowedNetworkedManikin(NetworkedManikinInfo manikinInfo);
        bool HasInfantManikin();
        void ShowDebug(bool show);
        bool ConnectManikins(ManikinDetectMode mode);
        void DisconnectManikins();
        void StartPollingTheManikins();
        void StopPollingTheManikins();
        string GetIpAddress(int id);
        string GetManikinUserdefinedName(int id);
        void SetManikinsIdInSpecificOrder(List<int> list);
        void TerminateTheManikinsThatAreNotActivated();
        int GetNumberOfManikinsConnected();
        int GetCompressionDepthLimit();
        int GetVentilationVolumeLimit();
        ManikinInfoStruct GetManikinInfo(int id);
        void StartPractice();
        object StartTest(int id);
        void StopTest(int id);
        void CancelTest(int id);
        void StartTestAll();
        void StopTestAll();
        void CancelTestAll();
        void SaveTest(int id, string name);
        void SaveTestAll(object keyNameObj = null);
        void LoadCprResult(string name, string date, string time);
        void LoadHighScoreList();
        void ResetHighScoreList(int listEnum);
        bool DeleteHighScoreEntry(string name, string date, string time);
        void ExportHighScoreList();
        object LoadSettings(bool infant);
        void SaveSettings(object settingsObj, bool infant);
        object ResetSettingsToDefault(bool infant);
        bool isInfantSetting();
    }
}
