/*
 * Scoring modes; LogStart sends COMPETITION to the manikin as a byte.
 */
namespace ManikinCommunication
{
    public enum ScoringMode
    {
        COMPETITION = 0,
        CLASSROOM = 1,
    }
}
