/*
 * Holds a single byte value that moves to and from the device as exactly one byte. Default is kept
 * beside it, but neither FromData nor ToData touches it.
 */
using System;
using System.Xml.Serialization;
namespace TorsaRen.Data
{
    [Serializable]
    public class data_P_OneByte : IBaseData, ICloneable
    {
        public byte Value;
        public byte Default;

        public data_P_OneByte() { }
        public data_P_OneByte(byte Value) { this.Value = Value; }

        public void FromData(byte[] Data) // ładuje dane
        {
            // Any other length, including an empty array, throws, and Value keeps its previous
            // contents.
            if (Data.Length != 1) throw new Exception("Błąd !. Długość danych powinna wynosić 1 bajt.");
            Value = Data[0];
        }

        public byte[] ToData() // zapisuje dane
        {
            return new byte[] { this.Value };
        }

        public override string ToString() // zamienia na łańcuch
        {
            return "Wartość: " + Value.ToString();
        }

        public string ValueText { get { return Value.ToString(); } }

        public object Clone()
        {
            return new data_P_OneByte() { Value = this.Value, Default = this.Default };
        }
    }
}
