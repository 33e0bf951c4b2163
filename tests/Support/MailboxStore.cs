using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace BackEnd.Tests.Support
{
    /// <summary>
    /// A mailbox store of the Exchange stand-in (README "The mailbox store") in a temp folder, built item by item.
    /// </summary>
    internal sealed class MailboxStore : IDisposable
    {
        public const string User = "svc@example.local", Password = "Store-Pass1";
        private static readonly string[] WellKnown = { "Deleted Items", "Drafts", "Journal", "Junk Email", "Notes", "Outbox", "Tasks" };

        /// <summary>A store with the given mailboxes, empty until items are written.</summary>
        public MailboxStore(params string[] mailboxes)
        {
            Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "BackEnd.Tests.store-" + Guid.NewGuid().ToString("N"))).FullName;
            File.WriteAllText(Path.Combine(Root, "account.txt"), User + "\n" + Password + "\n");
            foreach (string mailbox in mailboxes)
            {
                Directory.CreateDirectory(Path.Combine(Root, mailbox, "Top of Information Store"));
            }
        }

        public string Root { get; private set; }

        public string Url
        {
            get { return "file://" + Root; }
        }

        /// <summary>
        /// Writes an item below "Top of Information Store" of the mailbox: its lines and its attachment files (a null
        /// content makes a FIFO, see <see cref="Gate"/>); "Sent"/"Received" given as days back ("-10") are dated from now.
        /// </summary>
        public string Item(string mailbox, string folder, string name, string lines, params KeyValuePair<string, byte[]>[] files)
        {
            foreach (string wellKnown in WellKnown)
            {
                Directory.CreateDirectory(Path.Combine(Root, mailbox, "Top of Information Store", wellKnown));
            }
            string dir = Directory.CreateDirectory(Path.Combine(Root, mailbox, "Top of Information Store", folder, name + ".item")).FullName;
            lines = string.Join("\n", lines.Split('\n').Select(l => l.StartsWith("Sent: -") || l.StartsWith("Received: -")
                ? l.Split(':')[0] + ": " + DateTime.Now.AddDays(double.Parse(l.Split(':')[1])).ToString("yyyy-MM-dd HH:mm") : l));
            File.WriteAllText(Path.Combine(dir, "item.txt"), lines + "\n");
            foreach (KeyValuePair<string, byte[]> file in files)
            {
                if (file.Value == null && mkfifo(Path.Combine(dir, file.Key), 0x1B6) != 0)
                {
                    throw new IOException("mkfifo " + file.Key);
                }
                else if (file.Value != null)
                {
                    File.WriteAllBytes(Path.Combine(dir, file.Key), file.Value);
                }
            }
            return dir;
        }

        public static KeyValuePair<string, byte[]> F(string name, byte[] content)
        {
            return new KeyValuePair<string, byte[]>(name, content);
        }

        public static KeyValuePair<string, byte[]> F(string name, string content)
        {
            return F(name, Encoding.ASCII.GetBytes(content));
        }

        /// <summary>
        /// The item's file attachments by name (Name= or the file name) with their stored bytes.
        /// </summary>
        public static Dictionary<string, byte[]> Attachments(string itemDir)
        {
            return File.ReadAllLines(Path.Combine(itemDir, "item.txt")).Where(l => l.StartsWith("Attachment:")).Select(l => l.Substring(11).Split('|'))
                .ToDictionary(p => p.Skip(1).Where(o => o.Trim().StartsWith("Name=")).Select(o => o.Trim().Substring(5)).FirstOrDefault() ?? p[0].Trim(),
                    p => File.ReadAllBytes(Path.Combine(itemDir, p[0].Trim())));
        }

        /// <summary>
        /// The decoded NXOpt tag of the item (the JSON the codec stand-in wrote), or null.
        /// </summary>
        public static string Tag(string itemDir)
        {
            return File.ReadAllLines(Path.Combine(itemDir, "item.txt")).Where(l => l.StartsWith("Property:") && l.Contains("| NXOpt |"))
                .Select(l => Encoding.UTF8.GetString(Convert.FromBase64String(l.Split('|')[2].Trim()))).SingleOrDefault();
        }

        /// <summary>
        /// Holds the scan at a FIFO attachment (its open waits for a writer): once the log, from the given length on,
        /// shows the scan is about to read it, runs the action, then lets it read. Mono's File.Copy copies a FIFO's
        /// size, 0 bytes, so the engine then calls that attachment corrupt.
        /// </summary>
        public static void Gate(string fifo, long logFrom, Action whileHeld)
        {
            string line = "Processing attachment: " + Path.GetFileName(fifo);
            for (int i = 0; !ReadLog(logFrom).Contains(line); i++)
            {
                if (i == 200)
                {
                    throw new TimeoutException(line);
                }
                Thread.Sleep(50);
            }
            whileHeld();
            close(open(fifo, 1));
        }

        public static long LogLength()
        {
            return File.Exists(Log) ? new FileInfo(Log).Length : 0;
        }

        private static readonly string Log = Path.Combine(global::SharedCS.NXLogger.GetLogPath(), "ExchangeOptimiser.log");

        public static string ReadLog(long from)
        {
            using (FileStream log = new FileStream(Log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                log.Position = from;
                return new StreamReader(log).ReadToEnd();
            }
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int mkfifo(string path, uint mode);

        // Not FileStream: Mono's in-process share check would refuse the scan's read of a FIFO open for writing.
        [DllImport("libc", SetLastError = true)]
        private static extern int open(string path, int flags);

        [DllImport("libc")]
        private static extern int close(int fd);
    }
}
