/*
 * A cCommand pairs a command's cid and the bytes it sends with the data class that reads its
 * reply. GetCmd makes the version request and the three firmware steps, while cParametr makes
 * setting reads and writes. BuildSendFrame wraps SendData into a cFrame. ParseRxFrame takes a
 * decoded reply, checks its cid and turns its data into RcvData.
 */
using System;
using System.Collections.Generic;
using TorsaRen.Comm;
using TorsaRen.Data;

namespace TorsaRen.Command
{
    public enum eCommandName { CMD_CFG_VERSION, CMD_PARAM_READ, CMD_PARAM_WRITE, CMD_FLASH_START, CMD_FLASH_DATA, CMD_FLASH_END }

    public enum eCommandStatus { Waiting, Ok, ErrorParse, ErrorNAK, ErrorTimeOut }

    /// <summary>
    /// The Cmd1/Cmd2/Cmd3 triple that names a command of the controller; its reply carries the same triple.
    /// </summary>
    [Serializable]
    public struct sCid
    {
        public byte Cmd1;
        public byte Cmd2;
        public byte Cmd3;

        public sCid(byte Cmd1, byte Cmd2, byte Cmd3)
        {
            this.Cmd1 = Cmd1;
            this.Cmd2 = Cmd2;
            this.Cmd3 = Cmd3;
        }
    }

    public class cCommand
    {
        public eCommandName CommandName;
        public sCid Cid;
        public string ID;
        public int TimeOut = 0; // ms, doliczane do czasu oczekiwania na odpowiedź
        public eCommandStatus Status = eCommandStatus.Waiting;
        public IBaseData RcvData;
        public List<cFrame.eNAKError> NAKError;
        public byte[] SendData;
        private Type RcvType; // klasa odpowiedzi, null gdy odpowiedź jest pusta

        public cCommand(eCommandName CommandName, sCid Cid, Type RcvType, byte[] SendData)
        {
            this.CommandName = CommandName;
            this.Cid = Cid;
            this.RcvType = RcvType;
            this.SendData = SendData;
        }

        public byte Cmd1 { get { return Cid.Cmd1; } }
        public byte Cmd2 { get { return Cid.Cmd2; } }
        public byte Cmd3 { get { return Cid.Cmd3; } }

        /// <summary>
        /// Each call returns a new object, so callers can tell commands apart by reference.
        /// CMD_PARAM_READ and CMD_PARAM_WRITE fall to the default and throw; they come from
        /// cParametr.ReadCMD and WriteCMD instead.
        /// </summary>
        public static cCommand GetCmd(eCommandName CommandName)
        {
            switch (CommandName)
            {
                case eCommandName.CMD_CFG_VERSION: return new cCommand(CommandName, new sCid(0x01, 0x01, 0x00), typeof(data_P_string), new byte[0]);
                case eCommandName.CMD_FLASH_START: return new cCommand(CommandName, new sCid(0x10, 0x01, 0x00), null, new byte[0]);
                case eCommandName.CMD_FLASH_DATA: return new cCommand(CommandName, new sCid(0x10, 0x02, 0x00), null, new byte[0]);
                case eCommandName.CMD_FLASH_END: return new cCommand(CommandName, new sCid(0x10, 0x03, 0x00), null, new byte[0]);
                default: throw new Exception("Nieznana komenda: " + CommandName.ToString());
            }
        }

        public cFrame BuildSendFrame()
        {
            return new cFrame(Cmd1, Cmd2, Cmd3, SendData);
        }

        public void ParseRxFrame(cFrame Frame)
        {
            // A reply for another cid throws, and cFlash.Tick catches this and breaks the upload.
            if (Frame.Cmd1 != Cmd1 || Frame.Cmd2 != Cmd2 || Frame.Cmd3 != Cmd3)
                throw new Exception("Odpowiedź dotyczy innej komendy.");
            // RcvData is cleared first, so a command whose reply type is null ends with RcvData
            // null.
            RcvData = null;
            if (RcvType == null) return;
            // Activator.CreateInstance needs a public parameterless constructor on RcvType, as
            // data_P_string has.
            IBaseData data = (IBaseData)Activator.CreateInstance(RcvType);
            data.FromData(Frame.Data);
            RcvData = data;
        }
    }
}
