/*
 * Describes a manikin; PopulateManikinInfo maps raw type strings to ADULT_STR or INFANT_STR before
 * storing it.
 */
namespace ManikinCommunication
{
    public struct ManikinInfoStruct
    {
        public const string ADULT_STR = "Adult";
        public const string INFANT_STR = "Infant";

        public string manikinType;
        public string manikinVariant;
        public string manikinUserDefinedName;
    }
}
