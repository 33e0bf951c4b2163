using System;

namespace SharedCS.Counters
{
    public interface INowProvider
    {
        DateTime Now { get; }
    }

    /// <summary>
    /// The clock's current local time.
    /// </summary>
    public class NowProvider : INowProvider
    {
        public DateTime Now
        {
            get { return DateTime.Now; }
        }
    }
}
