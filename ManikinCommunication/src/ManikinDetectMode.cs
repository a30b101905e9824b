/*
 * Selects slow or fast detection when ConnectManikins is called.
 */
namespace ManikinCommunication
{
    public enum ManikinDetectMode
    {
        MAN_DETECT_SLOW = 0,
        MAN_DETECT_FAST = 1,
    }
}
