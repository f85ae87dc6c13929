// Stand-in for the boiler controller, a device that is not rebuilt here. It answers the library's frames
// over HTTP on 127.0.0.1 (Basic login) and/or on a serial line (one end of a socat pty pair): the firmware
// version, reads and writes of the settings of the library's table, and a firmware upload, which it writes
// to a file. It prints each frame it takes and what it answered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using TorsaRen.Comm;
using TorsaRen.Command;
using TorsaRen.Data;
using TorsaRen.Helpers;
using TorsaRen.Parametr;

namespace TorsaRen.Stub
{
    class Program
    {
        static string Wersja = "0.0.2.0", User = "admin", Password = "admin", FlashOut = "firmware.bin";
        static cParamList Lista = new cParamList(cParamList.GetParamZestaw(Dralerix.MinDeviceVersion, true));
        static Dictionary<byte, int[]> Wartosci = new Dictionary<byte, int[]>(); // id: wartość, min, max, domyślna
        static byte[] Obraz;
        static int Odebrano;
        static object Blokada = new object();

        static int Main(string[] args)
        {
            int port = 0;
            string serial = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--http": port = int.Parse(args[i + 1]); break;
                    case "--user": User = args[i + 1]; break;
                    case "--password": Password = args[i + 1]; break;
                    case "--serial": serial = args[i + 1]; break;
                    case "--version": Wersja = args[i + 1]; break;
                    case "--flash-out": FlashOut = args[i + 1]; break;
                }
            }
            if (port == 0 && serial == null)
            {
                Console.Error.WriteLine("Użycie: DeviceStub.exe [--http PORT --user U --password P] [--serial PLIK] [--version W] [--flash-out PLIK]");
                return 1;
            }
            foreach (cParametr p in Lista)
            {
                byte id = p.ReadCid.Cmd3;
                if (p.DataType == typeof(data_P_short)) Wartosci[id] = new int[] { 100 * id, -500, 5000, 100 };
                else if (p.DataType == typeof(data_P_byte)) Wartosci[id] = new int[] { 40 + id, 10, 90, 50 };
                else Wartosci[id] = new int[] { id, 0, 255, 0 };
            }

            HttpListener http = null;
            if (port != 0)
            {
                http = new HttpListener();
                http.Prefixes.Add("http://127.0.0.1:" + port + "/");
                http.Start();
                Console.WriteLine("HTTP: 127.0.0.1:" + port + ", użytkownik " + User);
            }
            Thread rs = null;
            if (serial != null)
            {
                FileStream rx = new FileStream(serial, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
                FileStream tx = new FileStream(serial, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
                rs = new Thread(() => SerialLoop(rx, tx)) { IsBackground = true };
                rs.Start();
                Console.WriteLine("RS232: " + serial);
            }
            Console.WriteLine("Gotowy, wersja " + Wersja);

            while (http != null)
            {
                HttpListenerContext ctx = http.GetContext();
                if (ctx.Request.Headers["Authorization"] != "Basic " + cHelpers.base64Encode(User + ":" + Password))
                {
                    Console.WriteLine("HTTP: błędny login -> 401");
                    ctx.Response.StatusCode = 401;
                    ctx.Response.Close();
                    continue;
                }
                MemoryStream body = new MemoryStream();
                ctx.Request.InputStream.CopyTo(body);
                byte[] answer = Answer(body.ToArray()) ?? new byte[0];
                ctx.Response.ContentType = "application/octet-stream";
                ctx.Response.OutputStream.Write(answer, 0, answer.Length);
                ctx.Response.Close();
            }
            rs.Join();
            return 0;
        }

        static void SerialLoop(FileStream rx, FileStream tx)
        {
            List<byte> buffor = new List<byte>();
            byte[] data = new byte[4096];
            int n;
            while ((n = rx.Read(data, 0, data.Length)) > 0)
            {
                buffor.AddRange(data.Take(n));
                cFrame frame;
                cFrame.eFrameCheckStatus status = cFrame.DecodeData(buffor.ToArray(), out frame);
                if (status == cFrame.eFrameCheckStatus.Error_Incomplete) continue;
                byte[] answer = Answer(buffor.ToArray());
                buffor.Clear();
                if (answer == null) continue;
                tx.Write(answer, 0, answer.Length);
                tx.Flush();
            }
        }

        // A damaged frame gets no answer, as on the real line.
        static byte[] Answer(byte[] rx)
        {
            cFrame frame;
            if (cFrame.DecodeData(rx, out frame) != cFrame.eFrameCheckStatus.Ok)
            {
                Console.WriteLine("RX: " + BitConverter.ToString(rx) + " -> uszkodzona ramka, brak odpowiedzi");
                return null;
            }
            cFrame answer;
            string opis;
            lock (Blokada) answer = Handle(frame, out opis);
            Console.WriteLine("RX: " + BitConverter.ToString(rx) + " -> " + opis);
            return answer.BuildSendData();
        }

        static cFrame Handle(cFrame f, out string opis)
        {
            sCid cid = new sCid(f.Cmd1, f.Cmd2, f.Cmd3);
            cParametr p;
            if (cid.Equals(cCommand.GetCmd(eCommandName.CMD_CFG_VERSION).Cid))
            {
                opis = "wersja " + Wersja;
                return Reply(f, Encoding.UTF8.GetBytes(Wersja));
            }
            if ((p = Lista[cid, eMode.Read]) != null)
            {
                opis = "odczyt ustawienia " + f.Cmd3 + ": " + string.Join(" ", Wartosci[f.Cmd3]);
                return Reply(f, Layout(p));
            }
            if ((p = Lista[cid, eMode.Write]) != null)
            {
                int[] w = Wartosci[f.Cmd3];
                bool isShort = p.DataType == typeof(data_P_short);
                if (f.Data.Length != (isShort ? 2 : 1)) return Nak(f, cFrame.eNAKError.NAK_BLEDNE_DANE, out opis);
                int value = isShort ? BitConverter.ToInt16(f.Data, 0) : f.Data[0];
                if (value < w[1] || value > w[2]) return Nak(f, cFrame.eNAKError.NAK_POZA_ZAKRESEM, out opis);
                w[0] = value;
                opis = "zapis ustawienia " + f.Cmd3 + " = " + value;
                return Reply(f, Layout(p));
            }
            if (cid.Equals(cCommand.GetCmd(eCommandName.CMD_FLASH_START).Cid) && f.Data.Length == 4)
            {
                Obraz = new byte[BitConverter.ToInt32(f.Data, 0)];
                Odebrano = 0;
                opis = "programowanie: start, " + Obraz.Length + " bajtów";
                return Reply(f, null);
            }
            if (cid.Equals(cCommand.GetCmd(eCommandName.CMD_FLASH_DATA).Cid) && Obraz != null && f.Data.Length > 4)
            {
                int offset = BitConverter.ToInt32(f.Data, 0);
                if (offset + f.Data.Length - 4 > Obraz.Length) return Nak(f, cFrame.eNAKError.NAK_POZA_ZAKRESEM, out opis);
                Array.Copy(f.Data, 4, Obraz, offset, f.Data.Length - 4);
                Odebrano = Math.Max(Odebrano, offset + f.Data.Length - 4);
                opis = "programowanie: dane od " + offset;
                return Reply(f, null);
            }
            if (cid.Equals(cCommand.GetCmd(eCommandName.CMD_FLASH_END).Cid) && Obraz != null && f.Data.Length == 4)
            {
                if (Odebrano != Obraz.Length || BitConverter.ToUInt32(f.Data, 0) != Obraz.Aggregate(0u, (sum, b) => sum + b))
                    return Nak(f, cFrame.eNAKError.NAK_BLEDNE_DANE, out opis);
                File.WriteAllBytes(FlashOut, Obraz);
                Obraz = null;
                opis = "programowanie: koniec, obraz zapisany do " + FlashOut;
                return Reply(f, null);
            }
            return Nak(f, cFrame.eNAKError.NAK_NIEZNANA_KOMENDA, out opis);
        }

        // The layout that the setting's data class reads: data_P_OneByte the value alone, data_P_byte
        // value, minimum, maximum and default in a byte each, data_P_short the same in two bytes each.
        static byte[] Layout(cParametr p)
        {
            int[] w = Wartosci[p.ReadCid.Cmd3];
            if (p.DataType == typeof(data_P_OneByte)) return new byte[] { (byte)w[0] };
            if (p.DataType == typeof(data_P_short)) return w.SelectMany(v => BitConverter.GetBytes((short)v)).ToArray();
            return w.Select(v => (byte)v).ToArray();
        }

        static cFrame Reply(cFrame f, byte[] data)
        {
            return new cFrame(f.Cmd1, f.Cmd2, f.Cmd3, data);
        }

        static cFrame Nak(cFrame f, cFrame.eNAKError error, out string opis)
        {
            opis = "NAK " + error.ToString();
            cFrame nak = Reply(f, null);
            nak.NAK_Errors.Add(error);
            return nak;
        }
    }
}
