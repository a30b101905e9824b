/*
 * Message identifiers for manikin data. RamsManikin casts each incoming message id to this type
 * and handles only LM_VENT, LM_COMP, LM_HANDS, LM_STATUS and LM_VERSION.
 */
namespace ManikinCommunication
{
    public enum ManikinEvents
    {
        WM_USER = 1024,
        LM_VENT = 1027,
        LM_COMP = 1028,
        LM_HANDS = 1031,
        LM_STATUS = 1032,
        LM_HANDSOFF = 1023,
        LM_COMP_RATE = 1019,
        LM_COMP_ATTEMPT = 1018,
        LM_COMP_PEAK = 1017,
        LM_COMP_COMPLETE = 1016,
        LM_VENT_RATE = 1004,
        LM_VENT_ATTEMPT = 1003,
        LM_VENT_PEAK = 1002,
        LM_VENT_COMPLETE = 1001,
        LM_HANDPOS_EVENT = 1000,
        LM_VERSION = 1036,
        HIGHSCORE_LIST = 924,
        TEST_RESULT = 923,
    }
}
