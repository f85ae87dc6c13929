/*
 * Fills the shared Static.mainConfig from the command line and installs a cKolejkaZdarzen as this
 * thread's SynchronizationContext. Run then goes step by step: each asynchronous call on Dralerix
 * or cParamListHandling is followed by ui.Pump, which runs queued events until a flag set by a
 * handler is true or the wait runs out. The steps are the version request, reading all settings,
 * saving and reloading them through a file, writing them back and, only when a further file is
 * given, a firmware upload. The first failed step ends the run, and Main turns the result into
 * exit code 0 or 1.
 */
using System;
using System.Threading;
using TorsaRen.CFG;
using TorsaRen.Command;
using TorsaRen.Parametr;
using TorsaRen.Program;

namespace TorsaRen.Example
{
    /// <summary>
    /// The library's short example: connects to the controller, reads, saves and writes back all its
    /// settings and, given a firmware file, uploads it over RS232.
    /// </summary>
    class Program
    {
        /// <summary>
        /// The settings file sits at index n, which is 5 for http and 3 for rs232, and any argument
        /// after it is taken as the firmware file in both modes; e.g. "rs232 COM3 9600 s.dat
        /// fw.bin" gives n = 3. Too few arguments or an unknown first word print the usage and
        /// return 1.
        /// </summary>
        static int Main(string[] args)
        {
            Static.mainConfig = new mainConfig();
            int n;
            if (args.Length >= 6 && args[0] == "http")
            {
                Static.mainConfig.Connection.ConnectionType = mainConfig.sConnection.eConnectionType.HTTP;
                Static.mainConfig.Connection.Host = args[1];
                // int.Parse throws FormatException for a port, or at 34 a baud rate, that is not a
                // number, and nothing here catches it.
                Static.mainConfig.Connection.Port = int.Parse(args[2]);
                Static.mainConfig.Connection.User = args[3];
                Static.mainConfig.Connection.Password = args[4];
                n = 5;
            }
            else if (args.Length >= 4 && args[0] == "rs232")
            {
                Static.mainConfig.Connection.ConnectionType = mainConfig.sConnection.eConnectionType.RS232;
                Static.mainConfig.Connection.PortName = args[1];
                Static.mainConfig.Connection.BaudRate = int.Parse(args[2]);
                n = 3;
            }
            else
            {
                Console.WriteLine("Użycie: Example.exe http HOST PORT UŻYTKOWNIK HASŁO PLIK_USTAWIEŃ");
                Console.WriteLine("        Example.exe rs232 PORT PRĘDKOŚĆ PLIK_USTAWIEŃ [PLIK_FIRMWARE]");
                return 1;
            }

            cKolejkaZdarzen ui = new cKolejkaZdarzen();
            // From here, callbacks posted to this context wait in its queue and run on this thread
            // only inside ui.Pump.
            SynchronizationContext.SetSynchronizationContext(ui);
            Dralerix dralerix = new Dralerix();
            cParamListHandling plh = new cParamListHandling(dralerix);
            bool ok = Run(dralerix, plh, ui, args[n], args.Length > n + 1 ? args[n + 1] : null);
            // The connection is closed and both objects are disposed whatever Run returned, plh
            // before the Dralerix it was built on.
            dralerix.Disconnect();
            plh.Dispose();
            dralerix.Dispose();
            return ok ? 0 : 1;
        }

        static bool Run(Dralerix dralerix, cParamListHandling plh, cKolejkaZdarzen ui, string settingsFile, string firmwareFile)
        {
            if (!dralerix.Connect())
            {
                Console.WriteLine("Nie udało się otworzyć połączenia.");
                return false;
            }
            cCommand version = cCommand.GetCmd(eCommandName.CMD_CFG_VERSION);
            bool done = false;
            // cCommand defines no equality of its own, so this matches only the very object sent
            // at 65.
            dralerix.CommandCompleted += (s, a) => done |= a.Command == version;
            dralerix.Send(version);
            // The result of Pump is ignored, and the checks below decide whether the request
            // succeeded.
            ui.Pump(() => done, 20000);
            if (dralerix.ConnectionStatus == eConnectionStatus.ErrorLoginPassword)
            {
                Console.WriteLine("Błędny użytkownik lub hasło.");
                return false;
            }
            if (version.Status != eCommandStatus.Ok)
            {
                Console.WriteLine("Sterownik nie odpowiada (" + version.Status + ").");
                return false;
            }
            Console.WriteLine("Wersja sterownika: " + dralerix.DeviceVersion + ", " + dralerix.ConnectionInfo);

            bool error = false;
            plh.OperationCompleted += (s, a) => done = true;
            plh.Error += (s, a) => error = true;
            // done is still true from the version request, so it must be cleared or Pump at 84
            // would return at once.
            done = false;
            plh.ReadAll(true);
            if (!ui.Pump(() => done || error, 30000) || error)
            {
                Console.WriteLine("Błąd odczytu ustawień.");
                return false;
            }
            // A setting whose Data is still null is printed as "-" with its status.
            foreach (cParametr p in plh.ParamList)
                Console.WriteLine("Ustawienie " + p.ReadCid.Cmd3 + ": " + (p.Data == null ? "-" : p.Data.ValueText) + " [" + p.Status + "]");
            Console.WriteLine("Odczytano: " + plh.PercentageOfCompletion + "%");

            plh.SaveToFile(settingsFile);
            Console.WriteLine("Zapisano plik " + settingsFile + ", wersja: " + plh.GetInfoFromFile(settingsFile).Value.Wersja);
            plh.LoadFromFile(settingsFile);
            // This is cleared again because OperationCompleted set done at the end of reading.
            done = false;
            plh.WriteAll(true);
            if (!ui.Pump(() => done || error, 30000) || error)
            {
                Console.WriteLine("Błąd zapisu ustawień.");
                return false;
            }
            Console.WriteLine("Zapisano ustawienia w sterowniku: " + plh.PercentageOfCompletion + "%");
            Console.WriteLine("Ramki wysłane/odebrane: " + dralerix.Statistics.FramesSend + "/" + dralerix.Statistics.FramesRcv
                + ", nadawanie/odbiór: " + dralerix.Statistics.TxSpeed.ToString("0") + "/" + dralerix.Statistics.RxSpeed.ToString("0") + " B/s");

            if (firmwareFile == null) return true;
            cFlash.eState state = cFlash.eState.Init;
            bool exited = false;
            // Each FlashEvent both prints and records its state, so state holds the last one
            // reported.
            dralerix.FlashEvent += (s, a) => Console.WriteLine("Programowanie: " + (state = a.State));
            dralerix.ExitFlashMode += (s, a) => exited = true;
            dralerix.Flash(new cFlash.cFlashFile(firmwareFile));
            // The result of Pump is ignored, so success depends only on the last reported state
            // being Ready; with no event at all, state stays Init and the run fails.
            ui.Pump(() => exited, 120000);
            return state == cFlash.eState.Ready;
        }
    }
}
