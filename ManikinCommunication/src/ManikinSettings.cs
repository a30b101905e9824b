using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ManikinCommunication.HighScore;

namespace ManikinCommunication
{
    /// <summary>
    /// The settings, one XML file for adults and one for infants beside the high-score data, each
    /// with the document element Settings and one element per table: a single value in the
    /// attribute "value", a range in "min" and "max", keyed values in attributes of their own. The
    /// defaults ship in the Settings folder beside this assembly. The active set is the one last
    /// loaded, saved or reset.
    /// </summary>
    public class ManikinSettings
    {
        private const string SETTINGS_ROOT = "Settings";
        private const string VALUE_ATTR = "value";
        private const string DEFAULT_DIR = "Settings";
        private const string ADULT_FILENAME = "Settings.xml";
        private const string INFANT_FILENAME = "SettingsInfant.xml";

        private static readonly object syncRoot = new object();
        private static ManikinSettings instance;

        private bool infant = false;
        private XmlDocument settingsDoc;

        private ManikinSettings()
        {
            Load(false);
        }

        public static ManikinSettings Instance()
        {
            lock (syncRoot)
            {
                if (instance == null)
                {
                    instance = new ManikinSettings();
                }
                return instance;
            }
        }

        /// <summary>
        /// Full path of the active settings file.
        /// </summary>
        public string AbsoluteSettingsFilePath
        {
            get { return SettingsFilePath(infant); }
        }

        /// <summary>
        /// The value of a single-value table for either flag, else its maximum (true) or minimum
        /// (false). 0 when the table or value is missing.
        /// </summary>
        public int GetSetting(SettingTables table, bool max)
        {
            XmlElement element = settingsDoc.DocumentElement[table.ToString()];
            if (element != null && element.HasAttribute(VALUE_ATTR))
            {
                return GetSetting(table, VALUE_ATTR);
            }
            return GetSetting(table, max ? "max" : "min");
        }

        /// <summary>
        /// The value stored under key in a table, 0 when missing.
        /// </summary>
        public int GetSetting(SettingTables table, string key)
        {
            XmlElement element = settingsDoc.DocumentElement[table.ToString()];
            int value = 0;
            if (element != null)
            {
                int.TryParse(element.GetAttribute(key), out value);
            }
            return value;
        }

        public Dictionary<string, object> LoadSettingsToDictionary(bool infant)
        {
            Load(infant);
            return ToDictionary(settingsDoc.DocumentElement);
        }

        /// <summary>
        /// Writes the given tables into the set and makes it the active one. A plain value is
        /// stored as the table's value, a dictionary as the table's keyed values.
        /// </summary>
        public void SaveSettings(Dictionary<string, object> settings, bool infant)
        {
            Load(infant);
            foreach (KeyValuePair<string, object> table in settings)
            {
                XmlElement element = settingsDoc.DocumentElement[table.Key];
                if (element == null)
                {
                    element = (XmlElement)settingsDoc.DocumentElement.AppendChild(settingsDoc.CreateElement(table.Key));
                }
                Dictionary<string, object> values = table.Value as Dictionary<string, object>;
                if (values == null)
                {
                    element.SetAttribute(VALUE_ATTR, Convert.ToString(table.Value));
                    continue;
                }
                foreach (KeyValuePair<string, object> value in values)
                {
                    element.SetAttribute(value.Key, Convert.ToString(value.Value));
                }
            }
            settingsDoc.Save(SettingsFilePath(infant));
        }

        public Dictionary<string, object> ResetToDefaultValues(bool infant)
        {
            if (File.Exists(SettingsFilePath(infant)))
            {
                File.Delete(SettingsFilePath(infant));
            }
            return LoadSettingsToDictionary(infant);
        }

        /// <summary>
        /// The settings saved with a result, empty when it has none.
        /// </summary>
        public Dictionary<string, object> LoadSettingsFromResultFile(string path)
        {
            XmlDocument resultDoc = new XmlDocument();
            resultDoc.XmlResolver = null;
            resultDoc.Load(path);
            return ToDictionary(resultDoc.SelectSingleNode("/result/" + SETTINGS_ROOT) as XmlElement);
        }

        private void Load(bool infant)
        {
            string path = SettingsFilePath(infant);
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.Copy(DefaultFilePath(infant), path);
            }
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(path);
            settingsDoc = doc;
            this.infant = infant;
        }

        private static Dictionary<string, object> ToDictionary(XmlElement settings)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            if (settings == null)
            {
                return dict;
            }
            foreach (XmlNode node in settings.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element == null)
                {
                    continue;
                }
                if (element.Attributes.Count == 1 && element.HasAttribute(VALUE_ATTR))
                {
                    dict[element.Name] = ToValue(element.GetAttribute(VALUE_ATTR));
                    continue;
                }
                Dictionary<string, object> values = new Dictionary<string, object>();
                foreach (XmlAttribute attribute in element.Attributes)
                {
                    values[attribute.Name] = ToValue(attribute.Value);
                }
                dict[element.Name] = values;
            }
            return dict;
        }

        private static object ToValue(string text)
        {
            int value;
            if (int.TryParse(text, out value))
            {
                return value;
            }
            return text;
        }

        private static string SettingsFilePath(bool infant)
        {
            return Path.Combine(ResultFile.STORE_APPLICATION_FILES_PATH, infant ? INFANT_FILENAME : ADULT_FILENAME);
        }

        private static string DefaultFilePath(bool infant)
        {
            // The code base, not the location, since a shadow-copied assembly runs without its files.
            string dir = Path.GetDirectoryName(new Uri(typeof(ManikinSettings).Assembly.CodeBase).LocalPath);
            return Path.Combine(dir, DEFAULT_DIR, infant ? INFANT_FILENAME : ADULT_FILENAME);
        }
    }
}
