using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace ManikinCommunication.HighScore
{
    /// <summary>
    /// This class make it possible to serialize data to a xml file, and to retreives those data again
    /// </summary>
    public class ResultSerializer
    {
        /// <summary>
        /// Name of the root element. The decoders stop reading when they see an element with this
        /// name again, which is the closing root tag.
        /// </summary>
        internal const string ROOT_STR = "result";
        private const string SAMPLE_ELEMENT_STR = "sample";
        private const string MILLISECONDS_STR = "ms";
        private const string ERROR_STR = "err";
        private const string SAMPLES_STR = "Samples";
        private const string TIMESTAMP_STR = "timestamp";
        /// <summary>
        /// Time attribute name in older files. The old-version decoder tries it before "ms".
        /// </summary>
        private const string OLD_MILLISECONDS_STR = "milliseconds";

        /// <summary>
        /// Positions inside a ventilation sample ArrayList: time, volume, error. The decoders build
        /// each sample in this same order.
        /// </summary>
        private enum SamplesEnum
        {
            TIMESTAMP,
            VALUE,
            ERROR_VALUE
        };

        /// <summary>
        /// Encodes the result to a xml-structured string
        /// </summary>
        /// <param name="dict">The Dictionary which contains the result</param>
        /// <returns>The result as a xml-structured string</returns>
        internal static String EncodeResult(Dictionary<string, Object> dict)
        {
            // Writes a result element with one child per key. Keys become element names, so they
            // must be valid XML names. No XML declaration or indentation is written.
            StringBuilder stringBuilder = new StringBuilder();

            using (XmlTextWriter textWriter = new XmlTextWriter(new StringWriter(stringBuilder)))
            {
                try
                {
                    textWriter.WriteStartElement(ROOT_STR);

                    foreach (KeyValuePair<String, Object> pair in dict)
                    {
                        textWriter.WriteStartElement(pair.Key);
                        WriteValue(textWriter, pair);
                        textWriter.WriteEndElement();
                    }

                    textWriter.WriteEndElement(); // end on result element
                }
                catch (Exception e)
                {
                    // A failure is traced and swallowed, and whatever was written before it is
                    // still returned.
                    ManikinCommunicationWrapper.ExceptionTrace(e);
                }
                finally
                {
                    // Flushing pushes buffered output into the StringBuilder before it is read
                    // below.
                    textWriter.Flush();
                    textWriter.Close();
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Write a single value to a xml-file (independent of file type because of textWriter)
        /// </summary>
        /// <param name="writer">The write stream to be used</param>
        /// <param name="pair">A KeyValuePair where the Value-element contains that data to be written</param>
        private static void WriteValue(XmlTextWriter writer, KeyValuePair<String, Object> pair)
        {
            // Collections are checked first because they recurse. Only exact boxed float and
            // double get the fixed culture.
            if (pair.Value is Dictionary<string, Object>)
            {
                // write dictionary is used to write Sample dictionaries
                WriteDictionary(writer, pair.Key, pair.Value as Dictionary<string, Object>);
                return;
            }

            if (pair.Value is ArrayList)
            {
                // write array list is used to write VentilationSample and Breath counting samples
                WriteArrayList(writer, pair.Value as ArrayList);
                return;
            }

            // The decoders replace commas with dots and parse with the main culture first, so the
            // writer must use that same decimal sign.
            if (pair.Value is float)
            {
                float tempFloatVar = (float)pair.Value;
                // the decimal point sign must be explicit the same as used by the eventhandler at manikin classes
                writer.WriteString(tempFloatVar.ToString(ResultFile.CONSTANT_APP_MAIN_CULTURE));
                return;
            }

            if (pair.Value is Double)
            {
                Double tempDoubleVar = (Double)pair.Value;
                // the decimal point sign must be explicit the same as used by the eventhandler at manikin classes
                writer.WriteString(tempDoubleVar.ToString(ResultFile.CONSTANT_APP_MAIN_CULTURE));
                return;
            }

            // Any other value, including int and bool, is written with its own ToString.
            writer.WriteString(pair.Value.ToString());
        }

        /// <summary>
        /// Write a list of sample date decoded as key value pairs to a xml file.
        /// </summary>
        /// <param name="writer">The write stream to be used</param>
        /// <param name="keyStr">The keyString retreived from the dictionary, used to decide if the sample contains the string "Samples"</param>
        /// <param name="tempDict">The sample dictionary</param>
        private static void WriteDictionary(XmlTextWriter writer, String keyStr, Dictionary<string, Object> tempDict)
        {
            foreach (KeyValuePair<String, Object> pair in tempDict)
            {
                // For keys ending in "Samples" (for example "CompressionSamples"), each entry
                // becomes a sample element with an ms attribute. Otherwise each entry key becomes
                // the element name.
                if (keyStr.EndsWith(SAMPLES_STR, StringComparison.OrdinalIgnoreCase))
                {
                    writer.WriteStartElement(SAMPLE_ELEMENT_STR);
                    writer.WriteAttributeString(MILLISECONDS_STR, pair.Key);
                }
                else
                {
                    writer.WriteStartElement(pair.Key);
                }

                WriteValue(writer, pair);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Write a list of sample data decoded as a ArrayList to a xml file.
        /// </summary>
        /// <param name="writer">The write stream to be used</param>
        /// <param name="arrayList">The ArrayList to be saved, containing VentilationSamples</param>
        private static void WriteArrayList(XmlTextWriter writer, ArrayList arrayList)
        {
            // A list of lists writes one sample per inner list. A flat list is treated as a single
            // sample.
            for (int i = 0; i < arrayList.Count; i++)
            {
                if (arrayList[i] is ArrayList)
                {
                    WriteArrayList(writer, arrayList[i] as ArrayList);
                }
                else
                {
                    // we need three elements to write a ventilation: time + value + error
                    if (arrayList.Count < 3)
                    {
                        // A flat list shorter than three entries writes nothing.
                        break;
                    }

                    writer.WriteStartElement(SAMPLE_ELEMENT_STR);
                    writer.WriteAttributeString(MILLISECONDS_STR, arrayList[(int)SamplesEnum.TIMESTAMP].ToString());
                    writer.WriteAttributeString(ERROR_STR, arrayList[(int)SamplesEnum.ERROR_VALUE].ToString());
                    writer.WriteString(arrayList[(int)SamplesEnum.VALUE].ToString());
                    writer.WriteEndElement();
                    // Only one sample is written per flat list. For example, [1200, 500, false]
                    // becomes a sample element with ms="1200" and err="False", holding 500.
                    break;
                }
            }
        }

        /// <summary>
        /// Decodes the result from an xml-file to a Dictionary
        /// </summary>
        /// <param name="filePath">The full file path to the xml-file which contains the result</param>
        /// <returns>The decoded Dictionary</returns>
        internal static Dictionary<String, Object> DecodeResult(String filePath)
        {
            // Returns top-level values as float, int 0 or string. Sample collections come back as
            // a Dictionary (ms to value) or an ArrayList of [ms, volume, error].
            Dictionary<String, Object> tempDict = new Dictionary<string, object>();
            bool valueException = false;

            try
            {
                if (!File.Exists(filePath))
                {
                    // A missing file returns here with an empty dictionary, before the
                    // default-filling below runs.
                    return tempDict;
                }

                using (XmlReader reader = XmlReader.Create(filePath))
                {
                    reader.ReadStartElement();
                    while (reader.Read())
                    {
                        if (reader.Name == ROOT_STR)
                        {
                            break;
                        }

                        string currentElement = reader.Name;
                        // Nothing from the Settings element onwards is decoded.
                        if (currentElement == "Settings")
                        {
                            // Stop run when reach Settings part
                            break;
                        }

                        // An element with no content is stored as an empty dictionary, so an empty
                        // sample collection keeps its key.
                        if (reader.IsEmptyElement)
                        {
                            tempDict.Add(currentElement, new Dictionary<string, Object>());
                            reader.Read();
                        }
                        else
                        {
                            // Commas become dots first, so "12,5" parses as 12.5 under either
                            // culture. Text that parses under neither culture stays a string.
                            string text = reader.ReadString().Replace(",", ".");
                            object value;
                            try
                            {
                                value = float.Parse(text, ResultFile.CONSTANT_APP_MAIN_CULTURE);
                            }
                            catch
                            {
                                try
                                {
                                    value = float.Parse(text, ResultFile.CONSTANT_APP_SECOND_CULTURE);
                                }
                                catch
                                {
                                    if (string.IsNullOrEmpty(text))
                                    {
                                        // Empty text gives a boxed int 0, not a float.
                                        value = 0;
                                    }
                                    else
                                    {
                                        value = text;
                                    }
                                }
                            }

                            tempDict.Add(currentElement, value);

                            // read the subelements
                            Dictionary<string, Object> tempSubDict = new Dictionary<string, Object>();
                            ArrayList tempSubList = new ArrayList();

                            // read the date samples
                            bool isSubElement = false;
                            // Children are read until the reader is back on the end tag named
                            // after the parent.
                            while (reader.Name != currentElement)
                            {
                                isSubElement = true;
                                if (reader.HasAttributes)
                                {
                                    // get hand position sample data
                                    if (reader.AttributeCount == 1)
                                    {
                                        // A sample with one attribute must carry "ms". Its text is
                                        // stored as an int under the ms string.
                                        if (reader.MoveToAttribute(MILLISECONDS_STR))
                                        {
                                            string millis = reader.GetAttribute(MILLISECONDS_STR);                                        
                                            int posValue = int.Parse(reader.ReadString());

                                            tempSubDict.Add(millis, posValue);
                                        }
                                        else
                                        {
                                            // A single attribute other than "ms" aborts decoding.
                                            // The whole result is cleared below.
                                            valueException = true;
                                            break;
                                        }
                                    }
                                    // get ventilation sample data
                                    else if (reader.AttributeCount == 2)
                                    {
                                        // A sample with two attributes is a ventilation sample. A
                                        // sample with three or more attributes matches neither
                                        // branch.
                                        ArrayList sample = new ArrayList();
                                        try
                                        {
                                            int millis = int.Parse(reader.GetAttribute(MILLISECONDS_STR));
                                            Object error;
                                            try
                                            {
                                                // The error attribute is "True"/"False" in newer
                                                // files. In older files it is parsed as an int.
                                                error = bool.Parse(reader.GetAttribute(ERROR_STR));
                                            }
                                            catch
                                            {
                                                // old xml files does not have the error attribute states as bool
                                                error = int.Parse(reader.GetAttribute(ERROR_STR));
                                            }

                                            int volume = int.Parse(reader.ReadString());

                                            sample.Add(millis);
                                            sample.Add(volume);
                                            sample.Add(error);

                                            tempSubList.Add(sample);
                                        }
                                        catch (Exception e)
                                        {
                                            // A ventilation sample that fails to parse is traced
                                            // and left out. Reading continues.
                                            ManikinCommunicationWrapper.ExceptionTrace(e);
                                        }
                                    }
                                }
                                else
                                {
                                    // Parsed with the main culture that the writer uses. Unlike
                                    // the top-level values, commas are not replaced.
                                    string value2 = reader.ReadString();
                                    tempSubDict.Add(reader.Name, float.Parse(value2, ResultFile.CONSTANT_APP_MAIN_CULTURE));
                                }

                                reader.ReadEndElement(); // ends on sample element
                                reader.Read(); // ends on end element of the type of sample i.e. "CompressionSamples"             
                            }

                            if (valueException)
                            {
                                break;
                            }

                            // The placeholder value read from the parent's own text is replaced by
                            // the collected samples. If every child was skipped, the key is
                            // dropped, and the defaults may fill it later.
                            if (isSubElement)
                            {
                                tempDict.Remove(currentElement);

                                if (tempSubDict.Count != 0)
                                {
                                    tempDict.Add(currentElement, tempSubDict);
                                }

                                if (tempSubList.Count != 0)
                                {
                                    tempDict.Add(currentElement, tempSubList);
                                }
                            }

                            reader.ReadEndElement(); // ends on end element of the name i.e. "HandPositionSamples"
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ManikinCommunicationWrapper.ExceptionTrace(e);
            }

            // Defaults are filled even after an exception, so a partly read file still has every
            // expected key.
            FixMissingOrChangedValuesInPreVersion2ResultObj(ref tempDict);

            if (valueException)
            {
                // Clearing comes after the defaults, so a bad sample attribute always yields an
                // empty result.
                tempDict.Clear();
            }

            return tempDict;
        }

        /// <summary>
        /// Decodes the result from an old version xml-file to a Dictionary
        /// </summary>
        /// <param name="filePath">The full file path to the xml-file which contains the result</param>
        /// <returns>The decoded Dictionary</returns>
        internal static Dictionary<String, Object> DecodeResult_OldVersion(String filePath)
        {
            // Older files have no Settings stop and may use "milliseconds" for the time attribute.
            // Their ventilation samples carry no error flag.
            Dictionary<String, Object> tempDict = new Dictionary<string, object>();

            try
            {
                if (!File.Exists(filePath))
                {
                    return tempDict;
                }

                using (XmlReader reader = XmlReader.Create(filePath))
                {
                    reader.ReadStartElement();
                    while (reader.Read())
                    {
                        if (reader.Name == ROOT_STR)
                        {
                            break;
                        }

                        string currentElement = reader.Name;

                        if (reader.IsEmptyElement)
                        {
                            tempDict.Add(currentElement, new Dictionary<string, Object>());
                            reader.Read();
                        }
                        else
                        {
                            string text = reader.ReadString().Replace(",", ".");
                            Object value;
                            try
                            {
                                value = float.Parse(text, ResultFile.CONSTANT_APP_MAIN_CULTURE);
                            }
                            catch
                            {
                                try
                                {
                                    value = float.Parse(text, ResultFile.CONSTANT_APP_SECOND_CULTURE);
                                }
                                catch
                                {
                                    if (string.IsNullOrEmpty(text))
                                    {
                                        value = 0;
                                    }
                                    else
                                    {
                                        // Maps old level names to the current names. Matching is
                                        // literal and case-sensitive, so the spellings here must
                                        // match the stored text exactly.
                                        if (currentElement == "ScoreLevel")
                                        {
                                            // Score level in old version is a string in that file structure and should not be converted to enum
                                            text = text.Replace("Beginner", "Basic CPR performer");
                                            text = text.Replace("Advanced CPR Preformer", "Intermediate CPR performer");
                                            text = text.Replace("Master CPR Preformer", "Advanced CPR performer");
                                        }

                                        value = text;
                                    }
                                }
                            }

                            tempDict.Add(currentElement, value);

                            // read the subelements
                            Dictionary<string, Object> tempSubDict = new Dictionary<string, Object>();
                            ArrayList tempSubList = new ArrayList();

                            // read the date samples
                            bool isSubElement = false;
                            while (reader.Name != currentElement)
                            {
                                isSubElement = true;
                                if (reader.HasAttributes)
                                {
                                    // get ventilation sample data
                                    if (currentElement.Equals("VentilationSamples"))
                                    {
                                        ArrayList sample = new ArrayList();
                                        try
                                        {
                                            // "milliseconds" is tried first, then "ms". A sample
                                            // with neither attribute is skipped.
                                            string millis = reader.GetAttribute(OLD_MILLISECONDS_STR);
                                            if (string.IsNullOrEmpty(millis))
                                            {
                                                millis = reader.GetAttribute(MILLISECONDS_STR);
                                            }

                                            if (!string.IsNullOrEmpty(millis))
                                            {
                                                int millisValue = int.Parse(millis);
                                                int volumeValue = int.Parse(reader.ReadString());
                                                bool errorValue = false; // old xml files are not saving the error values

                                                sample.Add(millisValue);
                                                sample.Add(volumeValue);
                                                sample.Add(errorValue);

                                                tempSubList.Add(sample);
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            ManikinCommunicationWrapper.ExceptionTrace(e);
                                        }

                                        reader.ReadEndElement(); // ends on sample element
                                        reader.Read(); // ends on end element of the type of sample i.e. "CompressionSamples"
                                    }
                                    else
                                    {
                                        // Other timed samples are stored as float under their time
                                        // string. A sample with no time attribute is skipped.
                                        string millis = reader.GetAttribute(OLD_MILLISECONDS_STR);
                                        if (string.IsNullOrEmpty(millis))
                                        {
                                            millis = reader.GetAttribute(MILLISECONDS_STR);
                                        }

                                        if (!string.IsNullOrEmpty(millis))
                                        {
                                            tempSubDict.Add(millis, float.Parse(reader.ReadString(), ResultFile.CONSTANT_APP_MAIN_CULTURE));
                                        }

                                        reader.ReadEndElement(); // ends on sample element
                                        reader.Read(); // ends on end element of the type of sample i.e. "CompressionSamples"
                                    }
                                }
                                else
                                {
                                    // Samples without attributes are keyed by element name. They
                                    // are parsed with the main culture.
                                    tempSubDict.Add(reader.Name, float.Parse(reader.ReadString(), ResultFile.CONSTANT_APP_MAIN_CULTURE));
                                    reader.ReadEndElement(); // ends on sample element
                                    reader.Read(); // ends on end element of the type of sample i.e. "CompressionSamples"
                                }
                            }

                            if (isSubElement)
                            {
                                tempDict.Remove(currentElement);

                                if (tempSubDict.Count != 0)
                                {
                                    tempDict.Add(currentElement, tempSubDict);
                                }

                                if (tempSubList.Count != 0)
                                {
                                    tempDict.Add(currentElement, tempSubList);
                                }
                            }

                            reader.ReadEndElement(); // ends on end element of the name i.e. "HandPositionSamples"
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ManikinCommunicationWrapper.ExceptionTrace(e);
            }

            // This fix-up runs outside the try above, so any exception it raises reaches the
            // caller.
            FixMissingOrChangedValuesInOldVersionResultObj(ref tempDict);

            return tempDict;
        }

        /// <summary>
        /// Fix missing data old version result object
        /// </summary>
        /// <param name="tempDict">The result object</param>
        private static void FixMissingOrChangedValuesInOldVersionResultObj(ref Dictionary<string, Object> tempDict)
        {
            // get the right naming
            if (tempDict.ContainsKey("MeanVentilationVolume"))
            {
                // The cast needs a boxed float. The value is moved to the current key name.
                float value = (float)tempDict["MeanVentilationVolume"];
                tempDict.Remove("MeanVentilationVolume");
                tempDict["VentilationMeanVolume"] = value;
            }

            if (!tempDict.ContainsKey("CompressionMeanDepth"))
            {
                // -1 marks a value the old file did not contain.
                tempDict["CompressionMeanDepth"] = -1;
            }

            if (!tempDict.ContainsKey("CompressionMeanRate"))
            {
                tempDict["CompressionMeanRate"] = -1;
            }

            if (!tempDict.ContainsKey("CompressionMeanRatio"))
            {
                tempDict["CompressionMeanRatio"] = -1;
            }

            if (!tempDict.ContainsKey("ManikinScore"))
            {
                // Old files are treated as not having a manikin score.
                tempDict["ManikinScore"] = false;
            }

            // update all new results
            FixMissingOrChangedValuesInPreVersion2ResultObj(ref tempDict);

            // old result (version 2 in development and older); a file without samples keeps none
            if (tempDict.ContainsKey("CompressionSamples"))
            {
                tempDict["CompressionSamples"] = FixMissingStartPointForCompressionSamples(tempDict["CompressionSamples"]);
            }

            if (tempDict.ContainsKey("VentilationSamples"))
            {
                tempDict["VentilationSamples"] = FixMissingStartPointForVentilationSamples(tempDict["VentilationSamples"]);
            }
        }

        /// <summary>
        /// Fix missing data in old version 2 result object
        /// </summary>
        /// <param name="tempDict">The result object</param>
        private static void FixMissingOrChangedValuesInPreVersion2ResultObj(ref Dictionary<string, Object> tempDict)
        {
            // Used by both decoders. Only absent keys are filled: numbers get -1, the manikin type
            // gets "Adult", and the texts get "".
            if (!tempDict.ContainsKey("SessionCycles"))
            {
                tempDict["SessionCycles"] = -1;
            }

            if (!tempDict.ContainsKey("SessionDuration"))
            {
                tempDict["SessionDuration"] = -1;
            }

            if (!tempDict.ContainsKey("VentilationMeanRate"))
            {
                tempDict["VentilationMeanRate"] = -1;
            }

            if (!tempDict.ContainsKey("CompressionScore"))
            {
                tempDict["CompressionScore"] = -1;
            }

            if (!tempDict.ContainsKey("VentilationScore"))
            {
                tempDict["VentilationScore"] = -1;
            }

            if (!tempDict.ContainsKey("FlowFractionScore"))
            {
                tempDict["FlowFractionScore"] = -1;
            }

            if (!tempDict.ContainsKey("FlowFractionPercent"))
            {
                tempDict["FlowFractionPercent"] = -1;
            }

            if (!tempDict.ContainsKey("ManikinType"))
            {
                tempDict["ManikinType"] = "Adult";
            }

            if (!tempDict.ContainsKey("ManikinVariant"))
            {
                tempDict["ManikinVariant"] = "";
            }

            if (!tempDict.ContainsKey("ManikinUserDefinedName"))
            {
                tempDict["ManikinUserDefinedName"] = "";
            }
        }

        /// <summary>
        /// Adds zero points so each rise in the curve starts from zero 1 ms earlier. Example:
        /// {100:0, 200:35, 300:0, 400:40} becomes {100:0, 199:0, 200:35, 300:0, 399:0, 400:40}.
        /// </summary>
        private static object FixMissingStartPointForCompressionSamples(object compressionSamples)
        {
            // the only exception is when the result was save/upload and complete old result file structure is used (even older than in version 2 in development - first bug fix element)
            Dictionary<string, Object> compSamples = compressionSamples as Dictionary<string, Object>;
            // Anything that is not a dictionary, such as the int 0 placeholder, is returned
            // unchanged.
            if (compSamples == null)
            {
                return compressionSamples;
            }

            List<KeyValuePair<string, Object>> oldList = compSamples.ToList();
            List<int> zeroElementIndexPos = new List<int>();
            int listSize = oldList.Count;

            int index = 0;
            foreach (KeyValuePair<string, Object> pair in oldList)
            {
                // The last sample has no following sample, so a zero there adds nothing.
                if (index >= listSize - 1)
                {
                    index++;
                    continue;
                }

                // Values must be boxed floats, or this cast throws.
                if ((float)pair.Value == 0)
                {
                    zeroElementIndexPos.Add(index + 1);
                }

                index++;
            }

            // Inserting from the highest index down keeps the lower stored indexes valid.
            zeroElementIndexPos.Reverse();

            foreach (int index2 in zeroElementIndexPos)
            {
                KeyValuePair<string, Object> pair2 = oldList[index2];
                // Keys must be integer millisecond strings.
                int newMilliSeconds = int.Parse(pair2.Key) - 1;
                KeyValuePair<string, Object> newPair = new KeyValuePair<string, Object>(newMilliSeconds.ToString(), 0);
                oldList.Insert(index2, newPair);
            }

            // check if a zero element should be added at start
            if (listSize > 0)
            {
                // If the first value is not zero, a zero is added 1 ms before it. The inserts
                // above only happen at index 1 or later, so index 0 is still the original first
                // sample.
                KeyValuePair<string, Object> pair = oldList[0];
                if ((float)pair.Value != 0)
                {
                    int newMilliSeconds = int.Parse(oldList[0].Key) - 1;
                    KeyValuePair<string, Object> newPair = new KeyValuePair<string, Object>(newMilliSeconds.ToString(), 0);
                    oldList.Insert(0, newPair);
                }
            }

            // The indexer is used so that an inserted key equal to an existing key overwrites it
            // instead of throwing. The later entry in the list wins.
            compSamples.Clear();
            foreach (KeyValuePair<string, Object> pair in oldList)
            {
                compSamples[pair.Key] = pair.Value;
            }

            return compSamples;
        }

        /// <summary>
        /// Same zero-point rule for [ms, volume, error] samples. The inserted points are [ms - 1,
        /// 0, false]. The list is changed in place.
        /// </summary>
        private static object FixMissingStartPointForVentilationSamples(object ventilationSamples)
        {
            // the only exception is when the result was save/upload and complete old result file structure is used (even older than in version 2 in development - first bug fix element)
            ArrayList ventSamples = ventilationSamples as ArrayList;
            // Anything that is not an ArrayList is returned unchanged.
            if (ventSamples == null)
            {
                return ventilationSamples;
            }

            List<int> zeroElementIndexPos = new List<int>();
            int listSize = ventSamples.Count;

            for (int i = 0; i < listSize; i++)
            {
                if (i >= listSize - 1)
                {
                    continue;
                }

                ArrayList sample = (ArrayList)ventSamples[i];

                // Volume must be a boxed int, or this cast throws.
                if ((int)sample[(int)SamplesEnum.VALUE] == 0)
                {
                    zeroElementIndexPos.Add(i + 1);
                }
            }

            // Highest index first, so the earlier indexes stay valid while inserting.
            zeroElementIndexPos.Reverse();

            foreach (int index in zeroElementIndexPos)
            {
                int currentMilliSecond = (int)((ArrayList)ventSamples[index])[(int)SamplesEnum.TIMESTAMP];

                int newMilliSecond = currentMilliSecond - 1;
                ArrayList zeroElement = new ArrayList();
                zeroElement.Add(newMilliSecond);
                zeroElement.Add(0);
                zeroElement.Add(false);
                ventSamples.Insert(index, zeroElement);
            }

            // The listSize check keeps an empty list from being indexed. Index 0 is still the
            // original first sample here.
            if (listSize > 0 && (int)((ArrayList)ventSamples[0])[(int)SamplesEnum.VALUE] != 0)
            {
                int currentMilliSecond = (int)((ArrayList)ventSamples[0])[(int)SamplesEnum.TIMESTAMP];

                int newMilliSecond = currentMilliSecond - 1;
                ArrayList zeroElement = new ArrayList();
                zeroElement.Add(newMilliSecond);
                zeroElement.Add(0);
                zeroElement.Add(false);
                ventSamples.Insert(0, zeroElement);
            }

            // This is the same list object that was passed in.
            return ventSamples;
        }
    }
}
