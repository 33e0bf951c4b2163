/*
 * Reads and writes the last recorded elapsed time and its timestamp, both as tick counts.
 */
namespace NXExchangeShared.ElapsedTime
{
    public interface IElapsedTimePersist
    {
        void ReadElapsedTime(out long lastRecordedElapsedTimeTicks, out long lastRecordedTimeStampTicks);
        void WriteElapsedTime(long lastRecordedElapsedTimeTicks, long lastRecordedTimeStampTicks);   
    }
}
