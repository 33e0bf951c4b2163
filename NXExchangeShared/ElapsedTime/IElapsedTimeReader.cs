/*
 * Exposes an elapsed time as a whole number of seconds.
 */
namespace NXExchangeShared.ElapsedTime
{
    public interface IElapsedTimeReader
    {
        long ElapsedTimeSecs { get;}   
    }
}
