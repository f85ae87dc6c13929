using System;
using TorsaRen.Command;
using TorsaRen.Data;

namespace TorsaRen.Parametr
{
    /// <summary>
    /// One setting of the controller. BinaryFormatter writes it into the settings file.
    /// </summary>
    [Serializable]
    public class cParametr
    {
        public eParamStatus Status = eParamStatus.ToLoad;
        public IBaseData Data;
        public sCid ReadCid;
        public sCid WriteCid;
        public Type DataType;

        public cParametr(byte Id, Type DataType)
        {
            ReadCid = new sCid(0x02, 0x01, Id);
            WriteCid = new sCid(0x03, 0x01, Id);
            this.DataType = DataType;
        }

        // The controller answers a read and a write alike, with the setting as it holds it.
        public cCommand ReadCMD()
        {
            return new cCommand(eCommandName.CMD_PARAM_READ, ReadCid, DataType, new byte[0]);
        }

        public cCommand WriteCMD()
        {
            return new cCommand(eCommandName.CMD_PARAM_WRITE, WriteCid, DataType, Data.ToData());
        }
    }
}
