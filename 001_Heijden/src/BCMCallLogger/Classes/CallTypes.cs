/*
 * Names the kinds of call by direction or origin.
 */
namespace BCMCallLogger.Classes
{
    public enum CallTypes
    {
        /// <summary>
        /// As value zero, Incoming is the default, not Unknown.
        /// </summary>
        Incoming,
        Outgoing,
        FromTransfer,
        Unknown
    }
}
