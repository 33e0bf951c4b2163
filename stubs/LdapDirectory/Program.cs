// Stand-in for the Active Directory domain controller: a small LDAPv3 responder on 127.0.0.1 that
// Mono's System.DirectoryServices (DirectoryEntry, DirectorySearcher) talks to.
//
// Usage: mono LdapDirectory.exe <port> <users file>
//
// Users file (UTF-8, read again for every connection; blank lines and lines starting with '#' skipped):
//   the first other line is the naming context, e.g.    DC=example,DC=local
//   every further line is one entry, tab-separated:      name<TAB>password<TAB>attribute=value<TAB>...
//   e.g. alice<TAB>Secret1<TAB>objectClass=user<TAB>objectCategory=person<TAB>mail=alice@example.local
// An entry's DN is CN=<name>,<naming context>; it has sAMAccountName=<name>, cn=<name> and the listed
// attributes (repeat an attribute for more values). The naming context itself is an entry too.
//
// Answers: bind (anonymous; or an entry's name as name, DN, userPrincipalName, NETBIOS\name or
// name@dns.domain with its password, else 49 invalidCredentials), search of base "" or "rootDSE"
// (defaultNamingContext) and of base/one-level/subtree under the naming context with and,
// equality and presence filters, returning the requested attributes (all for none or "*"), and unbind.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace LdapDirectory
{
    internal class Entry
    {
        public string Dn;
        public string Password;
        public Dictionary<string, List<string>> Attrs = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        public void Add(string name, string value)
        {
            List<string> values;
            if (!Attrs.TryGetValue(name, out values))
            {
                Attrs[name] = values = new List<string>();
            }
            values.Add(value);
        }

        public bool Has(string name, string value)
        {
            List<string> values;
            return Attrs.TryGetValue(name, out values) && values.Any(v => string.Equals(v, value, StringComparison.OrdinalIgnoreCase));
        }
    }

    internal struct Tlv
    {
        public int Tag;
        public int Start;
        public int Length;
        public int End { get { return Start + Length; } }
    }

    public static class Program
    {
        private static string _usersFile;

        public static void Main(string[] args)
        {
            _usersFile = args[1];
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("LDAP stand-in listening on 127.0.0.1:" + args[0] + " with " + _usersFile);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private static List<Entry> Load(out string namingContext)
        {
            namingContext = null;
            List<Entry> entries = new List<Entry>();
            foreach (string line in File.ReadAllLines(_usersFile))
            {
                if (line.Trim().Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                if (namingContext == null)
                {
                    namingContext = line.Trim();
                    Entry root = new Entry { Dn = namingContext };
                    root.Add("objectClass", "top");
                    root.Add("objectClass", "domainDNS");
                    entries.Add(root);
                    continue;
                }
                string[] cols = line.Split('\t');
                Entry entry = new Entry { Dn = "CN=" + cols[0] + "," + namingContext, Password = cols.Length > 1 ? cols[1] : string.Empty };
                entry.Add("cn", cols[0]);
                entry.Add("sAMAccountName", cols[0]);
                foreach (string col in cols.Skip(2))
                {
                    int eq = col.IndexOf('=');
                    entry.Add(col.Substring(0, eq), col.Substring(eq + 1));
                }
                entries.Add(entry);
            }
            return entries;
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    byte[] message;
                    while ((message = ReadMessage(stream)) != null)
                    {
                        string namingContext;
                        List<Entry> entries = Load(out namingContext);
                        int pos = 0;
                        Tlv envelope = Read(message, ref pos);
                        pos = envelope.Start;
                        int id = (int)Integer(message, Read(message, ref pos));
                        Tlv op = Read(message, ref pos);
                        if (op.Tag == 0x42)
                        {
                            Console.WriteLine("unbind");
                            return;
                        }
                        if (op.Tag == 0x60)
                        {
                            Bind(stream, id, message, op, entries, namingContext);
                        }
                        else if (op.Tag == 0x63)
                        {
                            Search(stream, id, message, op, entries, namingContext);
                        }
                        else
                        {
                            // The request gets no reply; an LDAP server answers every request
                            // except abandon and unbind.
                            Console.WriteLine("ignored operation 0x" + op.Tag.ToString("x2"));
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private static void Bind(Stream stream, int id, byte[] msg, Tlv op, List<Entry> entries, string namingContext)
        {
            // The version is skipped, and the authentication element is read as a simple password
            // whatever its tag; a domain controller also accepts SASL binds, which are not handled
            // here.
            int pos = op.Start;
            Read(msg, ref pos);
            string name = Text(msg, Read(msg, ref pos));
            string password = Text(msg, Read(msg, ref pos));
            string[] dcs = namingContext.Split(',').Select(p => p.Substring(p.IndexOf('=') + 1)).ToArray();
            string dns = string.Join(".", dcs);
            // An empty name succeeds whatever the password; RFC 4513 has servers refuse, by
            // default, an empty name that comes with a non-empty password.
            bool ok = name.Length == 0 || entries.Any(e => e.Password == password && e.Attrs.ContainsKey("sAMAccountName") && NameMatches(e, name, dcs[0], dns));
            Console.WriteLine("bind '" + name + "' -> " + (ok ? 0 : 49));
            Send(stream, id, 0x61, Result(ok ? 0 : 49, ok ? string.Empty : "80090308: LdapErr: DSID-0C09042A, comment: AcceptSecurityContext error, data 52e, v3839"));
        }

        private static bool NameMatches(Entry e, string name, string netbios, string dns)
        {
            string sam = e.Attrs["sAMAccountName"][0];
            Func<string, string, bool> same = (a, b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
            return same(name, sam) || same(name, e.Dn) || e.Has("userPrincipalName", name)
                || same(name, netbios + "\\" + sam) || same(name, sam + "@" + dns);
        }

        private static void Search(Stream stream, int id, byte[] msg, Tlv op, List<Entry> entries, string namingContext)
        {
            int pos = op.Start;
            string baseDn = Text(msg, Read(msg, ref pos));
            int scope = (int)Integer(msg, Read(msg, ref pos));
            // derefAliases, sizeLimit, timeLimit and typesOnly are read past and ignored; an LDAP
            // server honours them, so every matching entry comes back here with its values.
            Read(msg, ref pos);
            Read(msg, ref pos);
            Read(msg, ref pos);
            Read(msg, ref pos);
            Tlv filter = Read(msg, ref pos);
            Tlv attrList = Read(msg, ref pos);
            List<string> wanted = new List<string>();
            for (int p = attrList.Start; p < attrList.End;)
            {
                wanted.Add(Text(msg, Read(msg, ref p)));
            }

            List<Entry> candidates;
            if (baseDn.Length == 0 || string.Equals(baseDn, "rootDSE", StringComparison.OrdinalIgnoreCase))
            {
                // Only objectClass and defaultNamingContext are returned; a domain controller's
                // root DSE also lists namingContexts, the supported LDAP versions, controls and
                // more.
                Entry rootDse = new Entry { Dn = string.Empty };
                rootDse.Add("objectClass", "top");
                rootDse.Add("defaultNamingContext", namingContext);
                candidates = scope == 0 ? new List<Entry> { rootDse } : new List<Entry>();
            }
            else
            {
                candidates = entries.Where(e => InScope(e.Dn, baseDn, scope)).ToList();
                if (!entries.Any(e => SameDn(e.Dn, baseDn)))
                {
                    Console.WriteLine("search '" + baseDn + "' -> 32 no such object");
                    Send(stream, id, 0x65, Result(32, "no such object"));
                    return;
                }
            }

            // The whole answer goes out in one write: Mono's client reads the first entry and carries on,
            // and a SearchResultDone arriving later races with its finalizers.
            MemoryStream reply = new MemoryStream();
            int count = 0;
            foreach (Entry entry in candidates.Where(e => Matches(e, msg, filter)))
            {
                List<byte[]> attrs = new List<byte[]>();
                foreach (KeyValuePair<string, List<string>> attr in entry.Attrs)
                {
                    if (wanted.Count == 0 || wanted.Contains("*") || wanted.Contains(attr.Key, StringComparer.OrdinalIgnoreCase))
                    {
                        attrs.Add(Make(0x30, Str(attr.Key), Make(0x31, attr.Value.Select(Str).ToArray())));
                    }
                }
                Send(reply, id, 0x64, Str(entry.Dn), Make(0x30, attrs.ToArray()));
                count++;
            }
            Console.WriteLine("search '" + baseDn + "' scope " + scope + " attrs [" + string.Join(",", wanted) + "] -> " + count + " entries");
            Send(reply, id, 0x65, Result(0, string.Empty));
            reply.WriteTo(stream);
        }

        private static bool SameDn(string a, string b)
        {
            return string.Equals(a.Replace(" ", string.Empty), b.Replace(" ", string.Empty), StringComparison.OrdinalIgnoreCase);
        }

        private static bool InScope(string dn, string baseDn, int scope)
        {
            if (SameDn(dn, baseDn))
            {
                return scope != 1;
            }
            int comma = dn.IndexOf(',');
            string parent = comma < 0 ? string.Empty : dn.Substring(comma + 1);
            return scope == 1 ? SameDn(parent, baseDn) : scope == 2 && (SameDn(parent, baseDn) || (parent.Length > 0 && InScope(parent, baseDn, 2)));
        }

        private static bool Matches(Entry entry, byte[] msg, Tlv filter)
        {
            int pos = filter.Start;
            switch (filter.Tag)
            {
                case 0xA0:
                    bool all = true;
                    while (pos < filter.End)
                    {
                        all &= Matches(entry, msg, Read(msg, ref pos));
                    }
                    return all;
                case 0xA3:
                    string name = Text(msg, Read(msg, ref pos));
                    return entry.Has(name, Text(msg, Read(msg, ref pos)));
                case 0x87:
                    string present = Text(msg, filter);
                    return entry.Attrs.ContainsKey(present) || string.Equals(present, "objectClass", StringComparison.OrdinalIgnoreCase);
                // Substring, or, not, ordering, approximate and extensible filters all count as no
                // match here; an LDAP server evaluates them.
                default:
                    Console.WriteLine("unsupported filter 0x" + filter.Tag.ToString("x2"));
                    return false;
            }
        }

        // BER reading: one element at pos (tag, definite length), pos moves past it.
        private static Tlv Read(byte[] buf, ref int pos)
        {
            Tlv tlv = new Tlv { Tag = buf[pos++] };
            int len = buf[pos++];
            if (len > 0x7F)
            {
                int n = len & 0x7F;
                len = 0;
                while (n-- > 0)
                {
                    len = (len << 8) | buf[pos++];
                }
            }
            tlv.Start = pos;
            tlv.Length = len;
            pos += len;
            return tlv;
        }

        private static long Integer(byte[] buf, Tlv tlv)
        {
            long value = tlv.Length > 0 && buf[tlv.Start] >= 0x80 ? -1 : 0;
            for (int i = tlv.Start; i < tlv.End; i++)
            {
                value = (value << 8) | buf[i];
            }
            return value;
        }

        private static string Text(byte[] buf, Tlv tlv)
        {
            return Encoding.UTF8.GetString(buf, tlv.Start, tlv.Length);
        }

        private static byte[] ReadMessage(Stream stream)
        {
            byte[] head = new byte[6];
            if (!Fill(stream, head, 0, 2))
            {
                return null;
            }
            int lenBytes = head[1] > 0x7F ? head[1] & 0x7F : 0;
            Fill(stream, head, 2, lenBytes);
            int pos = 0;
            int len = head[1] > 0x7F ? Read(head, ref pos).Length : head[1];
            byte[] message = new byte[2 + lenBytes + len];
            Array.Copy(head, message, 2 + lenBytes);
            Fill(stream, message, 2 + lenBytes, len);
            return message;
        }

        private static bool Fill(Stream stream, byte[] buf, int offset, int count)
        {
            while (count > 0)
            {
                int n = stream.Read(buf, offset, count);
                if (n <= 0)
                {
                    return false;
                }
                offset += n;
                count -= n;
            }
            return true;
        }

        // BER writing.
        private static byte[] Make(int tag, params byte[][] parts)
        {
            int len = parts.Sum(p => p.Length);
            List<byte> bytes = new List<byte> { (byte)tag };
            if (len < 0x80)
            {
                bytes.Add((byte)len);
            }
            else
            {
                byte[] lenBytes = BitConverter.GetBytes(len).Reverse().SkipWhile(b => b == 0).ToArray();
                bytes.Add((byte)(0x80 | lenBytes.Length));
                bytes.AddRange(lenBytes);
            }
            foreach (byte[] part in parts)
            {
                bytes.AddRange(part);
            }
            return bytes.ToArray();
        }

        private static byte[] Str(string s)
        {
            return Make(0x04, Encoding.UTF8.GetBytes(s));
        }

        private static byte[] Int(int tag, int value)
        {
            byte[] bytes = BitConverter.GetBytes(value).Reverse().ToArray();
            int skip = 0;
            while (skip < 3 && ((bytes[skip] == 0 && bytes[skip + 1] < 0x80) || (bytes[skip] == 0xFF && bytes[skip + 1] >= 0x80)))
            {
                skip++;
            }
            return Make(tag, bytes.Skip(skip).ToArray());
        }

        private static byte[][] Result(int code, string message)
        {
            return new[] { Int(0x0A, code), Str(string.Empty), Str(message) };
        }

        private static void Send(Stream stream, int id, int tag, params byte[][] parts)
        {
            byte[] reply = Make(0x30, Int(0x02, id), Make(tag, parts));
            stream.Write(reply, 0, reply.Length);
        }
    }
}
