using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace BackEnd.Tests.Support
{
    /// <summary>
    /// Runs the LDAP stand-in (stubs/LdapDirectory) on a free port of 127.0.0.1 over a users file made of
    /// these lines (the first is the naming context; see README), until disposed.
    /// </summary>
    public sealed class LdapDirectoryStandIn : IDisposable
    {
        private readonly Process _process;
        private readonly string _usersFile = Path.GetTempFileName();

        public LdapDirectoryStandIn(params string[] userLines)
        {
            File.WriteAllLines(_usersFile, userLines);
            // Port 0 lets the OS choose a free port. The listener is stopped at once, freeing the
            // port for the child.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // Arguments are the exe path, the port and the users file path, with the paths quoted
            // for spaces.
            _process = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\"", FindExe(), Port, _usersFile))
            {
                UseShellExecute = false, RedirectStandardOutput = true
            });
            // The empty handler plus BeginOutputReadLine drain the redirected stdout, so the child
            // does not block on a full pipe.
            _process.OutputDataReceived += (sender, e) => { };
            _process.BeginOutputReadLine();
            // Up to 101 attempts, 100 ms apart, about ten seconds in all.
            for (int i = 0; ; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port))
                    {
                        return;
                    }
                }
                catch (SocketException)
                {
                    if (i == 100 || _process.HasExited)
                    {
                        // Dispose kills the child and removes the users file before the
                        // constructor throws.
                        Dispose();
                        throw new InvalidOperationException("The LDAP stand-in did not start listening on port " + Port);
                    }
                    Thread.Sleep(100);
                }
            }
        }

        public int Port { get; }

        /// <summary>
        /// "127.0.0.1:port", as the ActiveDirectoryIPAddress setting holds it.
        /// </summary>
        public string Host
        {
            get { return "127.0.0.1:" + Port; }
        }

        private static string FindExe()
        {
            // Walks up from the test folder through each parent until the built exe is found.
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string exe = Path.Combine(dir.FullName, "stubs", "LdapDirectory", "bin", "Debug", "LdapDirectory.exe");
                if (File.Exists(exe))
                {
                    return exe;
                }
            }
            throw new FileNotFoundException("stubs/LdapDirectory/bin/Debug/LdapDirectory.exe not found above the test folder");
        }

        /// <summary>
        /// Stops the stand-in (a second call does nothing).
        /// </summary>
        public void Dispose()
        {
            // The users file's existence marks "not yet disposed", which makes a second call do
            // nothing.
            if (File.Exists(_usersFile))
            {
                if (!_process.HasExited)
                {
                    _process.Kill();
                    _process.WaitForExit();
                }
                _process.Dispose();
                File.Delete(_usersFile);
            }
        }
    }
}
