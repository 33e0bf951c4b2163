using System.Configuration;

namespace SharedCS.Configuration
{
    /// <summary>
    /// Reads the appSettings of the running program's .config file.
    /// </summary>
    public class AppConfigReaderWriter
    {
        public enum Key
        {
            PageSize
        }

        /// <summary>
        /// False, and a null value, when the key is not there.
        /// </summary>
        public bool ReadValue(string key, out string value)
        {
            value = ConfigurationManager.AppSettings[key];
            return null != value;
        }

        /// <summary>
        /// The key's whole-number value, or the default when it is missing or not a number.
        /// </summary>
        public void ReadIntValue(Key key, ref int value, int defaultValue)
        {
            string text;
            if (!ReadValue(key.ToString(), out text) || !int.TryParse(text, out value))
            {
                value = defaultValue;
            }
        }
    }
}
