using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.Linq;


namespace ManikinCommunication.HighScore
{
	/// <summary>
	/// This class is an singleton object for holding and saving results
	/// </summary>
	public class ResultFile
	{
		#region File constants
		private static object syncRoot = new Object();
		internal static readonly string STORE_APPLICATION_FILES_PATH = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "ResusciAnneWirelessSkillReporter"); //HighScore and Settings
		private static readonly string HIGHSCORE_DIR_PATH = "HighScore";
		private static readonly string HIGHSCORE_COMPETITION_FILENAME_PATH = Path.Combine(HIGHSCORE_DIR_PATH, "CompetitionScore.xml");
		private static readonly string HIGHSCORE_CLASSROOM_FILENAME_PATH = Path.Combine(HIGHSCORE_DIR_PATH, "ClassroomScore.xml");
		internal static readonly string FILENAME_FORMAT = "{0}_{1}_{2}.xml";
		internal static readonly string FILENAME_OLD_FORMAT_VERSION1 = "{0}.xml";
		private static readonly string XML_ROOT = "data";

		//XML HIGHSCORE
		private static readonly string XML_HIGHSCORE_ENTRY = "highScoreEntry";
		private static readonly string XML_NAME_ENTRY = "name";
		private static readonly string XML_SCORE_ENTRY = "score";
		private static readonly string XML_DATE_ENTRY = "date";
		private static readonly string XML_TIME_ENTRY = "time";

		//DICTIONARY CONTS
		private static readonly string THE_NAME_KEY = "Name";

		//CULTURE CONST
		internal static readonly CultureInfo CONSTANT_APP_MAIN_CULTURE = CultureInfo.CreateSpecificCulture("en-US");
		/// <summary>
		/// The "no" culture is the fallback parser for scores written with a comma decimal
		/// separator; the main culture is always tried first.
		/// </summary>
		internal static readonly CultureInfo CONSTANT_APP_SECOND_CULTURE = CultureInfo.CreateSpecificCulture("no"); //this is a culture where the decimal separator is comma (,)

		#endregion

		private enum HighScore
		{
			NAME = 0,
			DATE = 1,
			TIME = 2,
			SCORE = 3,
			HL_FLAG = 4
		}

		private static volatile ResultFile instance;

		private ResultFile()
		{
			// The move runs once, when the singleton is first created, before any list is read or
			// written.
			MoveResultFilesToNewLocation();
		}

		/// <summary>
		/// Moves HighScore folder and it's content to new location...
		/// </summary>
		private void MoveResultFilesToNewLocation()
		{
			// note: the new location is: [My Documents]\ResusciAnneWirelessSkillReporter\
			// note: the old location is the application directory, e.g. C:\Program Files\ResusciAnneWirelessSkillReporter\
			string applicationDirectoryPath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), HIGHSCORE_DIR_PATH);
			string highScoreDirectoryPath = Path.Combine(STORE_APPLICATION_FILES_PATH, HIGHSCORE_DIR_PATH);

			if (!Directory.Exists(applicationDirectoryPath))
			{
				return;
			}

			try
			{
				//Create all of the directories, the new HighScore folder itself first
				Directory.CreateDirectory(highScoreDirectoryPath);
				foreach (string dirPath in Directory.GetDirectories(applicationDirectoryPath, "*", SearchOption.AllDirectories))
				{
					// Replacing the old root with the new one maps each subfolder to the same
					// relative place under My Documents.
					Directory.CreateDirectory(dirPath.Replace(applicationDirectoryPath, highScoreDirectoryPath));
				}

				//Copy all the files that are not at the new location yet
				foreach (string newPath in Directory.GetFiles(applicationDirectoryPath, "*", SearchOption.AllDirectories))
				{
					// Files already at the new location are newer and kept: when the old folder
					// cannot be deleted, this runs again at every start.
					string targetPath = newPath.Replace(applicationDirectoryPath, highScoreDirectoryPath);
					if (!File.Exists(targetPath))
					{
						File.Copy(newPath, targetPath);
					}
				}

				//And remove the old files..
				Directory.Delete(applicationDirectoryPath, true);
			}
			catch (Exception ex)
			{
				ManikinCommunicationWrapper.ExceptionTrace(ex, ManikinCommunicationWrapper.DEBUG_LEVEL_DEFAULT);
				//Some of the files might not be good at this stage...
			}
		}

		/// <summary>
		/// Gets instance of ResultFile object
		/// </summary>
		public static ResultFile Instance()
		{
			// Double-checked locking; the field is volatile so a second thread never sees a
			// half-built instance.
			if (instance == null)
			{
				//current object isn't initialized until a thread needs it
				lock (syncRoot)
				{
					if (instance == null)
					{
						//current object is still not initialized so it is safe to proceed		
						instance = new ResultFile();
					}
				}
			}

			return instance;
		}

		/// <summary>
		/// Saves result to file
		/// </summary>
		/// <param name="name"></param>
		/// <param name="resultDict"></param>
		public void SaveResult(string name, Dictionary<string, object> resultDict, ScoringMode scoringMode)
		{
			if (string.IsNullOrEmpty(name))
			{
				return;
			}

			// Empty results are not stored, so no list entry appears without a result file.
			if (resultDict.Count == 0)
			{
				return;
			}

			string highScoreFilePath = GetHighScoreFilePath(scoringMode);

			// Creates the directory and an empty list file when missing; nothing is saved if
			// either fails.
			if (CheckHighScoreFile(highScoreFilePath))
			{
				SaveToFile(name, resultDict, scoringMode);
			}			
		}

		/// <summary>
		/// Get high score list in an ArrayList
		/// </summary>
		/// <param name="arrL"></param>
		internal void LoadHighscoreList(ref ArrayList arrL, ScoringMode scoringMode, params DateTime?[] testDt)
		{
			LoadHighscoreList(ref arrL, scoringMode);

			// Runs after the list is built, because it flips the HL_FLAG slot that the loader set
			// to false.
			AddHighLightFlagToNameInList(testDt, ref arrL);
		}

		internal void LoadHighscoreList(ref ArrayList arrList, ScoringMode scoringMode)
		{
			List<HighScoreClass> highscoreList = new List<HighScoreClass>();

			LoadHighscoreFromFile(ref highscoreList, scoringMode);

			foreach (HighScoreClass highscoreEntry in highscoreList)
			{
				ArrayList subList = new ArrayList();

				// Slot order must match the HighScore enum, since AddHighLightFlagToNameInList
				// indexes rows by it.
				subList.Add(highscoreEntry.name);		//HighScore.NAME
				subList.Add(highscoreEntry.dateStr);	//HighScore.DATE
				subList.Add(highscoreEntry.timeStr);	//HighScore.TIME
				subList.Add(highscoreEntry.score.ToString());	//HighScore.SCORE
				subList.Add(false);	//HighScore.HL_FLAG		//false: no highlight

				arrList.Add(subList);
			}
		}

		/// <summary>
		/// Load results from file
		/// </summary>
		/// <param name="name"></param>
		/// <param name="dateStr">NB! Date string format = dd.MM.yyyy</param>
		/// <param name="timeStr">NB! Time string format = HH:mm</param>
		/// <param name="resultDict"></param>
		public void LoadResult(string name, string dateStr, string timeStr, ref Dictionary<string, object> resultDict, ScoringMode scoringMode)
		{
			if (String.Empty == name)
			{
				return;
			}

			string highScoreFilePath = GetHighScoreFilePath(scoringMode);

			LoadResultFromFile(name, dateStr, timeStr, highScoreFilePath, ref resultDict);
		}
		
		/// <summary>
		/// Resets High Score list. That is deletes the highscore file
		/// </summary>
		/// <param name="listEnum"></param>
		internal void ResetHighScoreList(int listEnum)
		{
			ScoringMode scoringMode = ScoringMode.COMPETITION;

			// Values that are not a defined ScoringMode fall back to the competition list.
			if (Enum.IsDefined(typeof (ScoringMode), listEnum)) //NB! Int is casted to Enum
			{
				//"valid enum"
				scoringMode = (ScoringMode)Enum.ToObject(typeof (ScoringMode), listEnum);
			}
			else
			{
				//"data error"
				scoringMode = ScoringMode.COMPETITION;
			}
			DeleteHighScoreFile(scoringMode);
		}

		internal bool DeleteHighScoreEntry(string name, string dateStr, string timeStr)
		{
			bool successfulDelete = false;
			
			try
			{
                // The mode comes from the current setting, so an entry is removed from whichever
                // list is active now.
                ScoringMode scoringMode = (ScoringMode) ManikinSettings.Instance().GetSetting(SettingTables.Scoring, true);
				
				// The list entry is removed before the result file; if deleting the file throws,
				// the list is already saved without the entry and false is returned.
				DeleteEntryFromHighScoreList(name, dateStr, timeStr, scoringMode);

				DeleteResultFile(name, dateStr, timeStr, scoringMode);

				successfulDelete = true;
			}
			catch (Exception ex)
			{
				ManikinCommunicationWrapper.ExceptionTrace(ex, ManikinCommunicationWrapper.DEBUG_LEVEL_DEFAULT);
			}

			return successfulDelete;
		}

		/// <summary>
		/// Export the highest score entries into a Excel readable format.
		/// </summary>
		internal void ExportHighScoreList()
		{
            ScoringMode scoringMode = (ScoringMode) ManikinSettings.Instance().GetSetting(SettingTables.Scoring, true);
			string highScoreFilePath = GetHighScoreFilePath(scoringMode);

			try
			{
				string exportFileName = Export.ExportXml.GetNewExportFileName();
				if (!String.IsNullOrEmpty(exportFileName))
				{
					Export.ExportFormat exportFormat = (Export.ExportFormat)Enum.Parse(
						typeof(Export.ExportFormat), Path.GetExtension(exportFileName).Replace(".", "").ToUpper());

					switch (exportFormat)
					{
						case Export.ExportFormat.CSV:
							Export.ExportXml.ToCSV(highScoreFilePath, exportFileName);
							break;
						case Export.ExportFormat.XLS:
							Export.ExportXml.ToExcel(highScoreFilePath, exportFileName);
							break;
					}
				}
			}
			catch (Exception ex)
			{
				ManikinCommunicationWrapper.ExceptionTrace(ex, ManikinCommunicationWrapper.DEBUG_LEVEL_DEFAULT);

				string caption = "Could not save to file, you may try another file format in the save dialog." + Environment.NewLine + Environment.NewLine;
				caption += "The exception message: " + Environment.NewLine + ex.Message;

				MessageBox.Show(caption, "ExportHighScoreList", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		#region Save result
		/// <summary>
		/// Saves result to file
		/// </summary>
		/// <param name="name"></param>
		/// <param name="resultDict"></param>
		private void SaveToFile(string name, Dictionary<string, object> resultDict, ScoringMode scoringMode)
		{
			try
			{
				string xmlHighScoreFilePath = GetHighScoreFilePath(scoringMode);
				float totalCprScore = (float)resultDict["TotalCprScore"];
				string timeStr = (string)resultDict["Time"];
				string dateStr = (string)resultDict["Date"];


				//Use higscore filepath as path to individual result files.
				string savePath = Path.GetDirectoryName(xmlHighScoreFilePath);
				// Result files live in a folder named after the list file, e.g.
				// HighScore\CompetitionScore beside CompetitionScore.xml, so each scoring mode
				// keeps its own results.
				string saveDirPath = Path.Combine(savePath, Path.GetFileNameWithoutExtension(xmlHighScoreFilePath));
				Directory.CreateDirectory(saveDirPath);

				#region SAVE ORDERED TO HIGHSCORE FILE (according to score)

				// The list entry is written before the result file; if the result save fails, the
				// list still shows the entry but loading it finds no file.
				AddNameAndTimeDateAndScoringToHighScoreFile(name, dateStr, timeStr, totalCprScore, scoringMode);

				#endregion

				#region SAVE RESULT
				//make highscore result file string...

				saveDirPath = Path.Combine(saveDirPath, string.Format(FILENAME_FORMAT, name, dateStr.Replace(".",""), timeStr.Replace(":","")));
				SaveTheResultToXmlFile(saveDirPath, resultDict);
				#endregion
			}
			catch (Exception ex)
			{
				string mess = string.Format("Something went wrong with Saving to file.{0} Please contact Zalrevel for support." + ex.Message + "\n\n\n" + ex.StackTrace, Environment.NewLine);
				ManikinCommunicationWrapper.ManikinWrapperTrace(mess);
				ManikinCommunicationWrapper.ExceptionTrace(ex, ManikinCommunicationWrapper.DEBUG_LEVEL_DEFAULT);
			}
		}

		private void AddNameAndTimeDateAndScoringToHighScoreFile(string name, string dateStr, string timeStr, float totScore, ScoringMode scoringMode)
		{
			try
			{
				List<HighScoreClass> highscoreList = new List<HighScoreClass>();

				LoadHighscoreFromFile(ref highscoreList, scoringMode);

				HighScoreClass newHighScoreEntry = new HighScoreClass(name, dateStr, timeStr, totScore);
				highscoreList.Add(newHighScoreEntry);

				ScoringSortHighScoreList(ref highscoreList, scoringMode);

				SaveHighScoreListToXml(highscoreList, GetHighScoreFilePath(scoringMode));
			}
			catch (Exception ex)
			{
				ManikinCommunicationWrapper.ExceptionTrace(ex, ManikinCommunicationWrapper.DEBUG_LEVEL_DEFAULT);
				MessageBox.Show(ex.ToString());
			}
		}

		/// <summary>
		/// Sorts a list based on scoring mode...
		/// </summary>
		/// <param name="highscoreList"></param>
		/// <param name="scoringMode"></param>
		private void ScoringSortHighScoreList(ref List<HighScoreClass> highscoreList, ScoringMode scoringMode)
		{
			switch (scoringMode)
			{
				case ScoringMode.CLASSROOM:
					// Classroom groups by name, best score first per person; competition ranks by
					// score with name breaking ties.
					highscoreList = highscoreList
						.OrderBy(highscoreEntry => highscoreEntry.name)
						.ThenByDescending(highscoreEntry => highscoreEntry.score)
						.ToList();
					break;
				case ScoringMode.COMPETITION:
					highscoreList = highscoreList
						.OrderByDescending(highscoreEntry => highscoreEntry.score)
						.ThenBy(highscoreEntry => highscoreEntry.name)
						.ToList();
					break;
				// Other modes keep the list in its current order.
				default: break;
			}
		}

		/// <summary>
		/// Saves results in List result.. from High to low
		/// </summary>
		/// <param name="highscoreList"></param>
		private void SaveHighScoreListToXml(List<HighScoreClass> highscoreList, string highScoreFilePath)
		{
			XmlDocument highscoreXml = new XmlDocument();
			XmlNode root = highscoreXml.CreateElement(XML_ROOT);
			highscoreXml.AppendChild(root);
			try
			{
				//save to highscore file... (in the order of the list)
				foreach (HighScoreClass hscore in highscoreList)
				{
					XmlElement highscoreEl = highscoreXml.CreateElement(XML_HIGHSCORE_ENTRY);
					highscoreEl.SetAttribute(XML_NAME_ENTRY, hscore.name);
					highscoreEl.SetAttribute(XML_SCORE_ENTRY, hscore.score.ToString(CONSTANT_APP_MAIN_CULTURE));
					highscoreEl.SetAttribute(XML_DATE_ENTRY, hscore.dateStr.ToString());
					highscoreEl.SetAttribute(XML_TIME_ENTRY, hscore.timeStr.ToString());
					root.AppendChild(highscoreEl);
				}

				//save xml doc
				highscoreXml.Save(highScoreFilePath);
			}
			catch (Exception ex)
			{
				ManikinCommunicationWrapper.ExceptionTrace(ex, ManikinCommunicationWrapper.DEBUG_LEVEL_DEFAULT);
				MessageBox.Show(ex.ToString());
			}
		}

		/// <summary>
		/// Save result to xml file
		/// </summary>
		/// <param name="name"></param>
		/// <param name="resultDict"></param>
		private void SaveTheResultToXmlFile(string fileNamePath, Dictionary<string, object> resultDict)
		{
			try
			{
				string xmlInString = ResultSerializer.EncodeResult(resultDict);

				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(xmlInString);

				if (fileNamePath != "" && fileNamePath != null)
				{
					xmlDoc.Save(fileNamePath);
				}
				else
				{
					throw new Exception("No filename, can not save result.");
				}

				// Settings are appended after the result is on disk, because this step reloads the
				// saved file and adds the settings document under its "result" root.
				AddTheCurrentSettingsToTheResultFile(fileNamePath);
			}
			catch (Exception ex)
			{
				string mess = string.Format("Something went wrong with Saving the results to XML.{0} Please contact Zalrevel for support." + ex.Message + "\n\n\n" + ex.StackTrace, Environment.NewLine);
				ManikinCommunicationWrapper.ManikinWrapperTrace(mess);
				ManikinCommunicationWrapper.ExceptionTrace(ex, ManikinCommunicationWrapper.DEBUG_LEVEL_DEFAULT);
			}
		}

		/// <summary>
		/// Adds current settings to the result file...
		/// </summary>
		/// <param name="fileNamePath"></param>
		private void AddTheCurrentSettingsToTheResultFile(string fileNamePath)
		{
			if (File.Exists(fileNamePath) == false)
			{
				return; 
			}

			XmlDocument resultDoc = new XmlDocument();
			XmlDocument settingsDoc = new XmlDocument();
			// With no resolver, external entities and DTDs referenced by the files are not fetched
			// while loading.
			resultDoc.XmlResolver = null;
			settingsDoc.XmlResolver = null;

			resultDoc.Load(fileNamePath);
			settingsDoc.Load(ManikinSettings.Instance().AbsoluteSettingsFilePath);

			XmlNode resultRootNode = resultDoc.SelectSingleNode("result");
			// The settings node must be imported into the result document before it can be
			// appended there.
			XmlNode settingsRootNode = resultDoc.ImportNode(settingsDoc.SelectSingleNode("Settings"), true);

			//Append
			resultRootNode.AppendChild(settingsRootNode);

			resultDoc.Save(fileNamePath);
		}

		/// <summary>
		/// Loads the current settings from the result file...
		/// </summary>
		/// <param name="fileNamePath"></param>
		/// <param name="resultDict"></param>
		private void LoadSettingsFromTheResultFile(string fileNamePath, ref Dictionary<string, object> resultDict)
		{
			if (File.Exists(fileNamePath) == false)
			{
				return;
			}

			Dictionary<string, object> settingsDict = ManikinSettings.Instance().LoadSettingsFromResultFile(fileNamePath);

			if (settingsDict.Count > 0)
			{
				resultDict.Add("Settings", settingsDict);
			}
		}
		#endregion

		#region Load result
		/// <summary>
		/// Load a result from file
		/// </summary>
		/// <param name="name"></param>
		/// <param name="dateStr"></param>
		/// <param name="timeStr"></param>
		/// <param name="highScoreFilePath"></param>
		/// <param name="resultDict"></param>
		private void LoadResultFromFile(string name, string dateStr, string timeStr, string highScoreFilePath, ref Dictionary<string, object> resultDict)
		{
			//default filename for this structure is:
			// [name]_[dateStr]_[timeStr]

			string savePath = string.Empty;
			string saveDirPath = string.Empty;
			string fileNamePath = string.Empty;

			try
			{
				savePath = Path.GetDirectoryName(highScoreFilePath);
				saveDirPath = Path.Combine(savePath, Path.GetFileNameWithoutExtension(highScoreFilePath));
				fileNamePath = Path.Combine(saveDirPath, string.Format(FILENAME_FORMAT, name, dateStr.Replace( ".", ""), timeStr.Replace( ":", "" )));

				//no settings are loaded into this dict
				resultDict = ResultSerializer.DecodeResult(fileNamePath);

				// An empty dictionary from the current format is taken to mean the file is in the
				// older name-only format, which is tried next.
				if (resultDict.Count == 0)
				{
					//Legacy file format?
					//human readable file format.
					fileNamePath = Path.Combine(saveDirPath, string.Format(FILENAME_OLD_FORMAT_VERSION1, name));
					resultDict = ResultSerializer.DecodeResult_OldVersion(fileNamePath);

					//no settings are loaded into this dict..
				}
				else
				{
					//loading settings into this dict
					LoadSettingsFromTheResultFile(fileNamePath, ref resultDict);
				}

				// The name is added only when something was loaded, so an empty dictionary still
				// tells the caller nothing was found.
				if (resultDict.Count != 0)
				{
					AddNameToDictionary(name, ref resultDict);
				}
			}
			catch (Exception ex)
			{
				ManikinCommunicationWrapper.ExceptionTrace(ex, ManikinCommunicationWrapper.DEBUG_LEVEL_DEFAULT);
			}
		}

		/// <summary>
		/// Inserts the name into the result... because historical reasons...
		/// </summary>
		/// <param name="name"></param>
		/// <param name="resultDict"></param>
		private void AddNameToDictionary(string name, ref Dictionary<string, object> resultDict)
		{
			// Add throws if a "Name" key is already in the dictionary; the exception is caught by
			// the caller's handler.
			resultDict.Add(THE_NAME_KEY, name);
		}

		#region highscore methods
		/// <summary>
		/// Load a default highscorelist from file
		/// </summary>
		/// <returns></returns>
		private void LoadHighscoreFromFile(ref List<HighScoreClass> highscoreList, ScoringMode scoringMode)
		{
			string highScoreFilePath = GetHighScoreFilePath(scoringMode);

			if (CheckHighScoreFile(highScoreFilePath))
			{
				using (XmlReader reader = XmlReader.Create(highScoreFilePath))
				{
					try
					{
						// Stops on the root element; ReadToDescendant then finds the first entry
						// and ReadToNextSibling walks the others directly under it, so the first entry
						// is read also when no whitespace comes before it.
						reader.MoveToContent();
						while (reader.Name == XML_ROOT ? reader.ReadToDescendant(XML_HIGHSCORE_ENTRY) : reader.ReadToNextSibling(XML_HIGHSCORE_ENTRY))
						{
							string name = reader.GetAttribute(XML_NAME_ENTRY);
							// Commas are turned into points before parsing, so a stored "87,5"
							// reads as 87.5 under en-US; this runs before either culture is tried.
							string scoreEntry = reader.GetAttribute(XML_SCORE_ENTRY).Replace(",", ".");
							string dateStr = reader.GetAttribute(XML_DATE_ENTRY);
							string timeStr = reader.GetAttribute(XML_TIME_ENTRY);
							float score = 0.0f;

							// The culture used for writing in the xml file is culture:en-US
							try
							{
								// Scores are written with en-US, so this parse succeeds for every
								// file this class saved itself; the second culture and finally 0
								// are fallbacks for anything else.
								score = float.Parse(scoreEntry, CONSTANT_APP_MAIN_CULTURE);
							}
							catch
							{
								try
								{
									score = float.Parse(scoreEntry, CONSTANT_APP_SECOND_CULTURE);
								}
								catch (Exception ex)
								{
									score = 0.0f;
									ManikinCommunicationWrapper.ExceptionTrace(ex, ManikinCommunicationWrapper.DEBUG_LEVEL_DEFAULT);
								}
							}

							// Missing date or time attributes become empty strings so the Equals
							// comparisons in delete and highlight never see null.
							if (dateStr == null)
							{
								dateStr = "";
							}

							if (timeStr == null)
							{
								timeStr = "";
							}

							// Entries without a name are dropped on load, so the next save of the
							// list removes them from the file for good.
							if (!String.IsNullOrEmpty(name))
							{
								HighScoreClass highscoreEntry = new HighScoreClass(name, dateStr, timeStr, score);
								highscoreList.Add(highscoreEntry);
							}
						}
					}
					catch (Exception ex)
					{
						ManikinCommunicationWrapper.ExceptionTrace(ex, ManikinCommunicationWrapper.DEBUG_LEVEL_DEFAULT);
					}
				}
			}
		}

		/// <summary>
		/// Add highlight flag to name in list
		/// </summary>
		/// <param name="testDts"></param>
		/// <param name="arrL"></param>
		private void AddHighLightFlagToNameInList(DateTime?[] testDts, ref ArrayList arrL)
		{
			for (int i = 0; i < arrL.Count; i++)
			{
				ArrayList unitL = (ArrayList)arrL[i];
				string listDateStr = (string)unitL[(int)HighScore.DATE];
				string listTimeStr = (string)unitL[(int)HighScore.TIME];

				foreach (DateTime? testDt in testDts)
				{
					if (testDt != null)
					{
						// Test times are formatted like the stored strings, dd.MM.yyyy and HH:mm,
						// so matching is to the minute and several rows can be flagged.
						string testDateStr = testDt.Value.ToString("dd.MM.yyyy");
						string testTimeStr = testDt.Value.ToString("HH:mm");

						bool equalDate = listDateStr.Equals(testDateStr);
						bool equalTime = listTimeStr.Equals(testTimeStr);

						if (equalDate && equalTime)
						{
							unitL[(int)HighScore.HL_FLAG] = true;
						}
					}
				}
			}
		}

		private bool CheckHighScoreFile(string highScoreFilePath)
		{
			bool success = true;
			bool success2 = true;
			// Both steps run only when the file is missing; an existing file is never reset here.
			if (!File.Exists(highScoreFilePath))
			{
				success = CreateDefaultDir();
				success2 = CreateDefaultHighScoreXmlFile(highScoreFilePath);
			}

			return success && success2;
		}

		private bool CreateDefaultDir()
		{
			bool success = true;

			try
			{
				string saveDirPath = Path.Combine(STORE_APPLICATION_FILES_PATH, HIGHSCORE_DIR_PATH);
				Directory.CreateDirectory(saveDirPath);
			}
			catch (Exception ex)
			{
				success = false;
				ManikinCommunicationWrapper.ExceptionTrace(ex, ManikinCommunicationWrapper.DEBUG_LEVEL_DEFAULT);
			}

			return success;
		}


		private bool CreateDefaultHighScoreXmlFile(string highScoreCompetitionFilePath)
		{
			bool success = true;

			try
			{
				XmlDocument highScoreXmlDoc = new XmlDocument();
				XmlElement root = highScoreXmlDoc.CreateElement(XML_ROOT);
				highScoreXmlDoc.AppendChild(root);
				highScoreXmlDoc.Save(highScoreCompetitionFilePath);
			}
			catch (Exception ex)
			{
				success = false;
				ManikinCommunicationWrapper.ExceptionTrace(ex, ManikinCommunicationWrapper.DEBUG_LEVEL_DEFAULT);
			}

			return success;
		}
		#endregion
		#endregion

		#region Delete or edit file
		/// <summary>
		/// Deletes the highscore file
		/// NB!
		/// This approach is used for not deleting other files in dir...
		/// </summary>
		private void DeleteHighScoreFile(ScoringMode scoringMode)
		{
			try
			{
				string highScoreFilePath = GetHighScoreFilePath(scoringMode);
				// Only the list file is deleted; the result files in its folder stay, which is why
				// this method deletes one file rather than the directory.
				File.Delete(highScoreFilePath);
			}
			catch (Exception ex)
			{
				ManikinCommunicationWrapper.ExceptionTrace(ex, ManikinCommunicationWrapper.DEBUG_LEVEL_DEFAULT);
			}
		}

		/// <summary>
		/// Deletes a result file based on name, dateStr and timeStr
		/// </summary>
		/// <param name="name"></param>
		/// <param name="dateStr"></param>
		/// <param name="timeStr"></param>
		private string DeleteResultFile(string name, string dateStr, string timeStr, ScoringMode scoringMode)
		{
			ConvertNullRefToEmptyStrings(ref dateStr, ref timeStr);
						
			string saveDirPath = "";
			string fileNamePath = "";

			string savePath = Path.GetDirectoryName(GetHighScoreFilePath(scoringMode));
			string saveDir = Path.GetFileNameWithoutExtension(GetHighScoreFilePath(scoringMode));
			saveDirPath = Path.Combine(savePath, saveDir);
			// Must match the name built in SaveToFile; the legacy name-only file is tried when
			// this one is absent.
			fileNamePath = Path.Combine(saveDirPath, string.Format(FILENAME_FORMAT, name, dateStr.Replace(".",""), timeStr.Replace(":","")));

			if (File.Exists(fileNamePath))
			{
				File.Delete(fileNamePath);
			}
			else
			{
				//Legacy file format?
				fileNamePath = Path.Combine(saveDirPath, string.Format(FILENAME_OLD_FORMAT_VERSION1, name));
				if (File.Exists(fileNamePath))
				{
					File.Delete(fileNamePath);
				}
			}

			// Returns the legacy path when the current-format file was not found, whether or not
			// that file existed.
			return fileNamePath;
		}

		/// <summary>
		/// Ddeletes an entry in the highscore list based on name, dateStr, timeStr
		/// </summary>
		/// <param name="name"></param>
		/// <param name="dateStr"></param>
		/// <param name="timeStr"></param>
		private void DeleteEntryFromHighScoreList(string name, string dateStr, string timeStr, ScoringMode scoringMode)
		{
			ConvertNullRefToEmptyStrings(ref dateStr, ref timeStr);
			
			//New version with new Name_DateStr_timeStr structure
			List<HighScoreClass> highscoreList = new List<HighScoreClass>();

			LoadHighscoreFromFile(ref highscoreList, scoringMode);

			//find highscore in list
			HighScoreClass highscoreThatNeedRemove = null;

			foreach (HighScoreClass hscore in highscoreList)
			{
				// Only the first matching entry is removed; duplicates with the same name, date
				// and time stay.
				if (hscore.name.Equals(name) &&
					hscore.dateStr.Equals(dateStr) &&
					hscore.timeStr.Equals(timeStr))
				{
					highscoreThatNeedRemove = hscore;
					break;
				}
			}

			//found highscore and removed it from list
			if (highscoreThatNeedRemove != null)
			{
				highscoreList.Remove(highscoreThatNeedRemove);
			}
			else
			{
				string message = string.Format("Could not find entry: name = '{0}' date = '{1}' time ='{2}'", name, dateStr, timeStr);
				ManikinCommunicationWrapper.ManikinWrapperTrace(message);
			}

			ScoringSortHighScoreList(ref highscoreList, scoringMode);

			SaveHighScoreListToXml(highscoreList, GetHighScoreFilePath(scoringMode));
		}

		#endregion

		#region Paths and file names

		/// <summary>
		/// Empty strings and null both end up as "", so callers can call Replace and Equals safely.
		/// </summary>
		private static void ConvertNullRefToEmptyStrings(ref string x, ref string y)
		{
			if (string.IsNullOrEmpty(x))
			{
				x = "";
			}
			if (string.IsNullOrEmpty(y))
			{
				y = "";
			}
		}
		
		/// <summary>
		/// Get the path to the Classroom highscore file
		/// </summary>
		/// <returns></returns>
		private static string GetHighScoreClassroomFilePath()
		{
			return Path.Combine(STORE_APPLICATION_FILES_PATH, HIGHSCORE_CLASSROOM_FILENAME_PATH);
		}

		/// <summary>
		/// Get the path to the Competition highscore file
		/// </summary>
		/// <returns></returns>
		private static string GetHighScoreCompetitionFilePath()
		{
			return Path.Combine(STORE_APPLICATION_FILES_PATH, HIGHSCORE_COMPETITION_FILENAME_PATH);
		}

		private static string GetHighScoreFilePath(ScoringMode mode)
		{
			switch (mode)
			{
				case ScoringMode.CLASSROOM: return GetHighScoreClassroomFilePath();
				case ScoringMode.COMPETITION: return GetHighScoreCompetitionFilePath();
				// Unknown modes give null, which makes path methods and file checks fail further
				// on.
				default: return null;
			}
		}
		#endregion
	}

	class HighScoreClass
	{
		public string name { get; set; }
		public string dateStr { get; set; }
		public string timeStr { get; set; }
		public float score { get; set; }

		public HighScoreClass(string name, string dateStr, string timeStr, float totScore)
		{
			this.name = name;
			this.dateStr = dateStr;
			this.timeStr = timeStr;
			score = totScore;
		}

		public override string ToString()
		{
			// Same shape as FILENAME_FORMAT but with the date and time separators kept.
			return string.Format("{0}_{1}_{2}", name, dateStr, timeStr);
		}
	}
}
