using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TorsaRen.Comm
{
    /// <summary>
    /// A frame of the controller: start byte (STX, or NAK for a refusal whose data are the error codes),
    /// Cmd1, Cmd2, Cmd3, data length (2 bytes, LSB first), data, CRC16 of all bytes before it (2 bytes, LSB first).
    /// </summary>
    public class cFrame
    {
        public const byte STX = 0x02;
        public const byte NAK = 0x15;
        // Łącze HTTP wkłada ten tekst do bufora, gdy sterownik odmówi logowania (HTTP 401).
        public static readonly byte[] WrongUserPassword = Encoding.ASCII.GetBytes("HTTP 401");

        public enum eFrameCheckStatus { Ok, Error_NAK, Error_WrongUserPassword, Error_Empty, Error_Incomplete, Error_Damaged }

        public enum eNAKError { NAK_NIEZNANA_KOMENDA = 1, NAK_BLEDNE_DANE = 2, NAK_POZA_ZAKRESEM = 3 }

        public byte Cmd1;
        public byte Cmd2;
        public byte Cmd3;
        public byte[] Data;
        // A frame with error codes is sent as a NAK.
        public List<eNAKError> NAK_Errors = new List<eNAKError>();

        public cFrame(byte Cmd1, byte Cmd2, byte Cmd3, byte[] Data)
        {
            this.Cmd1 = Cmd1;
            this.Cmd2 = Cmd2;
            this.Cmd3 = Cmd3;
            this.Data = Data ?? new byte[0];
        }

        public byte[] BuildSendData()
        {
            byte[] data = NAK_Errors.Count > 0 ? NAK_Errors.Select(e => (byte)e).ToArray() : Data;
            List<byte> frame = new List<byte>() { NAK_Errors.Count > 0 ? NAK : STX, Cmd1, Cmd2, Cmd3 };
            frame.AddRange(BitConverter.GetBytes((ushort)data.Length));
            frame.AddRange(data);
            frame.AddRange(BitConverter.GetBytes(CRC16(frame.ToArray(), frame.Count)));
            return frame.ToArray();
        }

        /// <summary>
        /// Decodes the frame at the start of Data; bytes after it are ignored.
        /// </summary>
        public static eFrameCheckStatus DecodeData(byte[] Data, out cFrame Frame)
        {
            Frame = null;
            if (Data == null || Data.Length == 0) return eFrameCheckStatus.Error_Empty;
            if (Data.Take(WrongUserPassword.Length).SequenceEqual(WrongUserPassword)) return eFrameCheckStatus.Error_WrongUserPassword;
            if (Data[0] != STX && Data[0] != NAK) return eFrameCheckStatus.Error_Damaged;
            if (Data.Length < 6) return eFrameCheckStatus.Error_Incomplete;
            int len = BitConverter.ToUInt16(Data, 4);
            if (Data.Length < len + 8) return eFrameCheckStatus.Error_Incomplete;
            if (BitConverter.ToUInt16(Data, len + 6) != CRC16(Data, len + 6)) return eFrameCheckStatus.Error_Damaged;

            Frame = new cFrame(Data[1], Data[2], Data[3], Data.Skip(6).Take(len).ToArray());
            if (Data[0] == STX) return eFrameCheckStatus.Ok;
            Frame.NAK_Errors = Frame.Data.Select(b => (eNAKError)b).ToList();
            return eFrameCheckStatus.Error_NAK;
        }

        // CRC-16/MODBUS
        private static ushort CRC16(byte[] Data, int Length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < Length; i++)
            {
                crc ^= Data[i];
                for (int b = 0; b < 8; b++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }
    }
}
