/*
 * Holds a text value and is the reply type of CMD_CFG_VERSION. FromData decodes the whole reply
 * data as UTF-8 and ToData encodes it back. Clone gives a new object with the same string, and
 * Serializable lets it be written with a cParametr.
 */
using System;
using System.Text;
namespace TorsaRen.Data
{
    [Serializable]
    public class data_P_string : IBaseData, ICloneable
    {
        public string Value = "";

        public data_P_string() { }
        public data_P_string(string Value) { this.Value = Value; }

        public void FromData(byte[] Data) // ładuje dane
        {
            Value = Encoding.UTF8.GetString(Data);
        }

        public byte[] ToData() // zapisuje dane
        {
            return Encoding.UTF8.GetBytes(Value);
        }

        public override string ToString() // zamienia na łańcuch
        {
            return Value;
        }

        public string ValueText { get { return Value; } }

        public object Clone()
        {
            return new data_P_string(Value);
        }
    }
}
