/*
 * Turns a Hashtable into a Dictionary keyed by each key's ToString(). A value is stored as an
 * Int32 when its text parses as one, and as its string otherwise. A value that is itself a
 * Hashtable becomes one nested dictionary converted by the same rule, with no deeper recursion.
 * Any exception is logged through ExceptionTrace and yields null.
 */
using System;
using System.Collections.Generic;

namespace ManikinCommunication
{
    class HashtableToDictionaryConverter
    {
        internal static Dictionary<string, Object> Convert(System.Collections.Hashtable hashtable)
        {
            // A null input, or one whose values cannot all be converted, gives null, not an empty
            // or partly filled dictionary.
            if (hashtable == null)
                return null;

            Dictionary<string, Object> retObject = new Dictionary<string, Object>();

            try
            {
                Boolean valueIsInt = false;
                Int32 intValue = 0;

                foreach (System.Collections.DictionaryEntry entry in hashtable)
                {
                    valueIsInt = false;
                    intValue = 0;

                    if (entry.Value is System.Collections.Hashtable)
                    {
                        Dictionary<string, Object> subDict = new Dictionary<string, Object>();

                        foreach (System.Collections.DictionaryEntry subentry in (entry.Value as System.Collections.Hashtable))
                        {
                            // For example "42" is stored as the int 42, while "4.2" or "abc" stay
                            // strings; a null value throws here and makes the whole result null.
                            valueIsInt = Int32.TryParse(subentry.Value.ToString(), out intValue);
                            if (valueIsInt)
                                subDict.Add(subentry.Key.ToString(), intValue);
                            else
                                subDict.Add(subentry.Key.ToString(), subentry.Value.ToString());
                        }

                        // Two keys with the same ToString() text make Add throw, so the catch
                        // returns null rather than keeping one of them.
                        retObject.Add(entry.Key.ToString(), subDict);
                    }
                    else
                    {
                        valueIsInt = Int32.TryParse(entry.Value.ToString(), out intValue);
                        if (valueIsInt)
                            retObject.Add(entry.Key.ToString(), intValue);
                        else
                            retObject.Add(entry.Key.ToString(), entry.Value.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                // Log to code log
                ManikinCommunicationWrapper.ExceptionTrace(e, -1);
                retObject = null;
            }

            return retObject;
        }
    }
}
