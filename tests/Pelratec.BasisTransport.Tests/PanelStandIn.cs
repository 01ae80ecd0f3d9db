using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Pelratec.BasisTransport.Tests
{
    /// <summary>
    /// Starts socat with a pseudo-terminal pair and the stand-in panel on its far end; HostPort is
    /// the end that cProtocol opens. The stand-in's log lines are collected in Log.
    /// </summary>
    public sealed class PanelStandIn : IDisposable
    {
        public const string Password = "open sesame";

        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly List<Process> m_Processes = new List<Process>();
        private readonly List<string> m_Log = new List<string>();

        public string HostPort { get { return Path.Combine(m_Dir, "host"); } }

        public string[] Log
        {
            get { lock (m_Log) { return m_Log.ToArray(); } }
        }

        public PanelStandIn(string maxBaud = "57600", params string[] history)
        {
            Directory.CreateDirectory(m_Dir);
            string panelPort = Path.Combine(m_Dir, "panel");
            string historyFile = Path.Combine(m_Dir, "history.txt");
            File.WriteAllLines(historyFile, history);

            Start("socat", string.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={1}", HostPort, panelPort));
            // Waits at most 100 × 50 ms = 5 s for socat to create both links; the loop ends
            // without an error if they never appear.
            for (int i = 0; i < 100 && !(File.Exists(HostPort) && File.Exists(panelPort)); i++)
            {
                Thread.Sleep(50);
            }

            Process panel = Start("mono", string.Format("Panel.StandIn.exe {0} \"{1}\" 7 3 {2} {3} 258", panelPort, Password, historyFile, maxBaud));
            // Output lines arrive on another thread, hence the lock shared with Log; a null Data
            // marks the end of the stream and is skipped.
            panel.OutputDataReceived += (s, e) => { if (e.Data != null) lock (m_Log) m_Log.Add(e.Data); };
            panel.BeginOutputReadLine();
            for (int i = 0; i < 200 && !Log.Contains("ready"); i++)
            {
                Thread.Sleep(50);
            }
        }

        public int Count(string line)
        {
            return Log.Count(l => l == line);
        }

        private Process Start(string file, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            // The child starts without LD_PRELOAD even if the test process has it set;
            // UseShellExecute must be false both for this and for redirecting output.
            info.EnvironmentVariables.Remove("LD_PRELOAD");
            Process p = Process.Start(info);
            m_Processes.Add(p);
            return p;
        }

        public void Dispose()
        {
            foreach (Process p in m_Processes)
            {
                try
                {
                    p.Kill();
                }
                catch (InvalidOperationException)
                {
                    // It ended already, with the other end of the pty.
                }
                p.WaitForExit();
            }
            Directory.Delete(m_Dir, true);
        }
    }
}
