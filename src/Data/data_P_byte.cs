/*
 * Holds a byte setting together with its allowed range and default. FromData reads all four from a
 * 4-byte block, while ToData writes back only Value as one byte. Minimum, Maximum and Default are
 * excluded from XML serialization, so only Value round-trips through XmlSerializer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
namespace TorsaRen.Data
{
    [Serializable]
    public class data_P_byte : IBaseData, ICloneable
    {
        public byte Value;
        [XmlIgnore()]
        public byte Minimum = byte.MinValue;
        [XmlIgnore()]
        public byte Maximum = byte.MaxValue;
        [XmlIgnore()]
        public byte Default;

        public data_P_byte() { }
        public data_P_byte(byte Value) { this.Value = Value; }

        public void FromData(byte[] Data) // ładuje dane
        {
            if (Data.Length != 4) throw new Exception("Błąd !. Długość danych powinna wynosić 4 bajty.");
            // The block layout is Value, Minimum, Maximum, Default. For example, {20, 0, 100, 50}
            // gives Value 20, range 0 to 100 and default 50.
            Value = Data[0];
            Minimum = Data[1];
            Maximum = Data[2];
            Default = Data[3];
        }

        public byte[] ToData() // zapisuje dane
        {
            return new byte[] { this.Value };
        }

        public override string ToString() // zamienia na łańcuch
        {
            return "Wartość: " + Value.ToString() + ", Min: " + Minimum.ToString() + ", Max: " +
                              Maximum.ToString() + ", Def: " + Default.ToString();
        }

        public string ValueText { get { return Value.ToString(); } }

        public object Clone()
        {
            return new data_P_byte() { Value = this.Value, Minimum = this.Minimum, Maximum = this.Maximum, Default = this.Default };
        }
    }
}
