/*
 * Lists the CPR methods; LogStart sends the chosen value as a byte protocol type.
 */
namespace ManikinCommunication
{
    enum CprMethodMode
    {
        CPR_1_RESCUER = 0,
        COMPRESSION = 1,
        VENTILATION = 2,
        CPR_2_RESCUER = 3,
    }
}
