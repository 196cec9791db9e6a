/*
 * Names the possible outcomes of a call.
 */
namespace BCMCallLogger.Classes
{
    public enum CallResults
    {
        /// <summary>
        /// As value zero, Transferred is the default, not Unknown.
        /// </summary>
        Transferred,
        Abandoned,
        Released,
        NoAnswer,
        Unknown
    }
}
