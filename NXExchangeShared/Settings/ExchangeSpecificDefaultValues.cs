namespace NXExchangeShared.Settings
{
    /// <summary>
    /// Exchange Specific Default Numeric Values
    /// </summary>
    public class ExchangeSpecificDefaultValues
    {
        /// <summary>
        /// JPEGMinPixelSize
        /// </summary>
        public static int JPEGMinPixelSize
        {
            get 
            {
                // The JPEG threshold is a pixel count, so 500000 pixels is roughly 800x625.
                return 500000;
            }
        }

        /// <summary>
        /// HIDContOlderThan
        /// </summary>
        public static int HidContOlderThan
        {
            get
            {
                // The value for HidContOlderThan is 1.
                return 1;
            }
        }
    }
}
