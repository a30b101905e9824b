/*
 * Checks the stored adult and infant setting sets through ManikinCommunicationWrapper and
 * ManikinSettings.Instance(): loading picks a set, saving changes only the set named, and a reset
 * restores the defaults. The constructor resets both sets first, so each test starts from defaults
 * whatever an earlier test saved.
 */
using System.Collections;
using System.Collections.Generic;
using ManikinCommunication;
using Xunit;

namespace Tests.ManikinCommunication
{
    // The settings live under $HOME (SpecialFolder.Personal), which Mono reads once at start:
    // the test run points HOME at a scratch folder (tests.runsettings).
    [Collection("WinForms")]
    public class SettingsTests
    {
        private readonly ManikinCommunicationWrapper wrapper = new ManikinCommunicationWrapper();

        public SettingsTests()
        {
            wrapper.ResetSettingsToDefault(true);
            wrapper.ResetSettingsToDefault(false);
        }

        [Fact]
        public void LoadSettingsPicksTheAdultOrInfantSet()
        {
            // true loads the infant set; isInfantSetting reports which set was loaded last.
            var infant = (Dictionary<string, object>)wrapper.LoadSettings(true);
            Assert.Equal(7, infant["VentilationAttemptVolume"]);
            Assert.True(wrapper.isInfantSetting());

            var adult = (Dictionary<string, object>)wrapper.LoadSettings(false);
            Assert.Equal(150, adult["VentilationAttemptVolume"]);
            // Nested tables come back as dictionaries of their own.
            Assert.Equal(4000, ((Dictionary<string, object>)adult["InactivityTime"])["comp2comp"]);
            Assert.False(wrapper.isInfantSetting());
        }

        [Fact]
        public void SavedSettingsLoadBackUntilResetToDefault()
        {
            // Values may be strings or nested tables. Only the keys given change, and only in the
            // adult set (false).
            wrapper.SaveSettings(new Hashtable { { "TestTime", "90" }, { "CompressionDepth", new Hashtable { { "min", 45 } } } }, false);
            wrapper.LoadSettings(true);
            // The infant set keeps its default of 120.
            Assert.Equal(120, ManikinSettings.Instance().GetSetting(SettingTables.TestTime, true));

            var adult = (Dictionary<string, object>)wrapper.LoadSettings(false);
            // The "90" saved as a string loads back as the number 90.
            Assert.Equal(90, adult["TestTime"]);
            Assert.Equal(45, ManikinSettings.Instance().GetSetting(SettingTables.CompressionDepth, false));
            // For the same table the infant set answers 60, untouched by the save.
            Assert.Equal(60, ManikinSettings.Instance().GetSetting(SettingTables.CompressionDepth, true));

            // The reset both restores the adult defaults and returns them.
            var reset = (Dictionary<string, object>)wrapper.ResetSettingsToDefault(false);
            Assert.Equal(120, reset["TestTime"]);
            Assert.Equal(50, ManikinSettings.Instance().GetSetting(SettingTables.CompressionDepth, false));
        }

        [Fact]
        public void GetSettingAnswersBothFlagsOfASingleValueTable()
        {
            // This table holds a single value, so the flag makes no difference.
            Assert.Equal(30, ManikinSettings.Instance().GetSetting(SettingTables.CompressionsPerSetSingleRescuerCPR, true));
            Assert.Equal(30, ManikinSettings.Instance().GetSetting(SettingTables.CompressionsPerSetSingleRescuerCPR, false));
        }
    }
}
