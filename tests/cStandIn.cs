/*
 * Per-test fixture. The constructor must finish first: it optionally sets up socat, starts
 * DeviceStub.exe under mono, waits until the process prints a line starting with "Gotowy", then
 * makes Ui the thread's SynchronizationContext. Http and Rs232 build connection configs, and Open
 * passes one through Static.mainConfig to a new, connected Dralerix. SendAndWait and Signal then
 * act on that link and process, and Dispose takes everything down.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TorsaRen.CFG;
using TorsaRen.Command;
using TorsaRen.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorsaRen.Tests
{
    /// <summary>
    /// Starts the controller's stand-in (stubs/DeviceStub) on a free HTTP port and, with serial, on one end
    /// of a socat pty pair; a Dralerix built by Open talks to it on the UI queue installed here.
    /// </summary>
    class cStandIn : IDisposable
    {
        public const string User = "admin", Password = "tajne";
        /// <summary>
        /// Chosen by FreePort for each instance and handed to the device with --http.
        /// </summary>
        public readonly int HttpPort = FreePort();
        /// <summary>
        /// A fresh directory per instance holds fw.bin, the two pty links and any files the tests
        /// write; Dispose deletes it recursively.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "standin_" + Guid.NewGuid().ToString("N"));
        public readonly cKolejkaZdarzen Ui = new cKolejkaZdarzen();
        public Process Device;
        private Process Socat;
        private Dralerix Link;

        public cStandIn(string Version = "0.0.2.10", bool Serial = false)
        {
            Directory.CreateDirectory(Dir);
            string args = "--http " + HttpPort + " --user " + User + " --password " + Password + " --version " + Version + " --flash-out " + Path.Combine(Dir, "fw.bin");
            if (Serial)
            {
                // socat joins two ptys linked as Dir/stub, used by the device, and Dir/lib, used
                // by the library. raw and echo=0 keep the bytes unchanged.
                Socat = Process.Start(new ProcessStartInfo("socat", "pty,link=" + Path.Combine(Dir, "stub") + ",raw,echo=0 pty,link=" + SerialPort + ",raw,echo=0") { UseShellExecute = false });
                // Polls up to 100 × 50 ms = 5 s for the library's link to appear, and continues
                // silently if it never does.
                for (int i = 0; i < 100 && !File.Exists(SerialPort); i++) Thread.Sleep(50);
                args += " --serial " + Path.Combine(Dir, "stub");
            }
            ManualResetEvent ready = new ManualResetEvent(false);
            Device = new Process() { StartInfo = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeviceStub.exe") + " " + args) { UseShellExecute = false, RedirectStandardOutput = true } };
            // Null Data marks the end of the output stream, so it is skipped; ready is set on the
            // first line starting with "Gotowy".
            Device.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("Gotowy")) ready.Set(); };
            Device.Start();
            Device.BeginOutputReadLine();
            // Up to 20 s for the device to start; otherwise the constructor fails the test.
            Assert.True(ready.WaitOne(20000), "the stand-in did not start");
            // Installed on the test thread only after the device is ready. Work posted through the
            // current SynchronizationContext then goes to Ui, which the tests drain with Pump.
            SynchronizationContext.SetSynchronizationContext(Ui);
        }

        public string SerialPort { get { return Path.Combine(Dir, "lib"); } }

        public static int FreePort()
        {
            // Port 0 lets the operating system pick a free loopback port. The listener is stopped
            // at once and only the number is kept.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Defaults to the password the device was started with; pass another one to test a refused
        /// login.
        /// </summary>
        public static mainConfig Http(int Port, string Password = Password)
        {
            mainConfig cfg = new mainConfig();
            cfg.Connection.ConnectionType = mainConfig.sConnection.eConnectionType.HTTP;
            cfg.Connection.Host = "127.0.0.1";
            cfg.Connection.Port = Port;
            cfg.Connection.User = User;
            cfg.Connection.Password = Password;
            return cfg;
        }

        public mainConfig Rs232()
        {
            mainConfig cfg = new mainConfig();
            cfg.Connection.ConnectionType = mainConfig.sConnection.eConnectionType.RS232;
            cfg.Connection.PortName = SerialPort;
            cfg.Connection.BaudRate = 115200;
            return cfg;
        }

        public Dralerix Open(mainConfig cfg)
        {
            // The config travels through the static Static.mainConfig and is set before the
            // Dralerix is created. The latest Open's link is the one SendAndWait and Dispose use.
            Static.mainConfig = cfg;
            Link = new Dralerix();
            Assert.True(Link.Connect());
            return Link;
        }

        public cCommand SendAndWait(cCommand Command, int Ms = 10000)
        {
            bool done = false;
            // Matching by reference means other commands completing meanwhile do not end the wait,
            // and |= keeps done true once seen.
            Dralerix.GenericEventHandler<Dralerix.CommandCompletedEventArgs> h = (s, a) => done |= a.Command == Command;
            Link.CommandCompleted += h;
            Link.Send(Command);
            Assert.True(Ui.Pump(() => done, Ms), "no completion of " + Command.CommandName);
            Link.CommandCompleted -= h;
            return Command;
        }

        public void Signal(string Name)
        {
            // Sends the named signal with the kill program, for example STOP to freeze the device,
            // and waits for kill to exit.
            Process.Start("kill", "-" + Name + " " + Device.Id).WaitForExit();
        }

        public void Dispose()
        {
            // The link is disconnected and disposed before the processes are killed and Dir, with
            // its pty links and fw.bin, is removed.
            if (Link != null)
            {
                Link.Disconnect();
                Link.Dispose();
            }
            Device.Kill();
            if (Socat != null) Socat.Kill();
            Directory.Delete(Dir, true);
        }
    }
}
