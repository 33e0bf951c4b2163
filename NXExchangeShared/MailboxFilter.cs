/*
 * Narrows a list of mailbox names to those configured as Mailbox1 to Mailbox5 in the application
 * config. Both FilterNames and ConfiguredMailboxCount re-read the configuration on each use
 * through GetMailboxNamesFromAppConfig.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharedCS.Configuration;

namespace NXExchangeShared
{
    public class MailboxFilter
    {
        private const int MAX_MAILBOXES = 5;

        public static IEnumerable<string> FilterNames(IEnumerable<string> names)
        {
            var filter = GetMailboxNamesFromAppConfig();
            var filteredNames = new List<string>();

            foreach (string name in names)
            {
                // With no mailboxes configured every name passes, empty ones included; otherwise a
                // name passes only if it is non-empty and equal, ignoring case, to a configured
                // one. Example: configured Sales, input sales, HR and an empty name gives only
                // sales.
                if (filter.Count == 0 || (name != string.Empty && filter.Contains(name, StringComparer.OrdinalIgnoreCase)))
                {
                    filteredNames.Add(name);
                }
            }

            return filteredNames;
        }

        public static int ConfiguredMailboxCount
        {
            get { return GetMailboxNamesFromAppConfig().Count; }
        }

        private static List<string> GetMailboxNamesFromAppConfig()
        {
            var names = new List<string>();
            var appConfigReaderWriter = new AppConfigReaderWriter();

            string value;
            int index;

            // Keys run from Mailbox1 to Mailbox5; missing or empty keys are skipped, so gaps are
            // allowed and Mailbox1 and Mailbox3 alone give two names.
            for (index = 0; index < MAX_MAILBOXES; ++index)
            {
                if (appConfigReaderWriter.ReadValue(string.Format("Mailbox{0}", index + 1), out value))
                {
                    if (value != string.Empty)
                    {
                        names.Add(value);
                    }
                }
            }

            return names;
        }
    }
}
