/*
 * Holds one signed 16-bit setting together with its lower bound, upper bound and default. FromData
 * fills it from a 2- or 8-byte buffer, while ToData writes back only the 2 bytes of Value. Only
 * Value goes into XML through the cSerializeXML base; the other three fields are left out.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TorsaRen.Helpers;

namespace TorsaRen.Data
{
    [Serializable]
    public class data_P_short : cSerializeXML<data_P_short>, IBaseData, ICloneable
    {
        /// <summary>
        /// After LoadFromXML, Default is 0 and the bounds span the full Int16 range, because only
        /// this field is read back.
        /// </summary>
        public Int16 Value;
        [System.Xml.Serialization.XmlIgnore]
        public Int16 Default;
        [System.Xml.Serialization.XmlIgnore]
        public Int16 Minimum = Int16.MinValue;
        [System.Xml.Serialization.XmlIgnore]
        public Int16 Maximum = Int16.MaxValue;

        public data_P_short() { }

        public data_P_short(Int16 Value)
        {
            this.Value = Value;
        }

        [System.Xml.Serialization.XmlIgnore]
        public Int16 ValueSafe
        {
            // Clamps a copy and leaves Value unchanged. With Value 500, Minimum 0 and Maximum 100
            // it returns 100. The minimum is tested last, so it wins if Minimum exceeds Maximum.
            get
            {
                Int16 tmpVal = Value;
                if (tmpVal > Maximum)
                {
                    tmpVal = Maximum;
                }
                if (tmpVal < Minimum)
                {
                    tmpVal = Minimum;
                }
                return tmpVal;
            }

        }


        /// <summary>
        /// An 8-byte buffer holds Value, Minimum, Maximum and Default at offsets 0, 2, 4 and 6 in
        /// BitConverter's host byte order, and Value is then clamped. A 2-byte buffer sets Value
        /// alone, unclamped, and keeps the current bounds.
        /// </summary>
        public void FromData(byte[] Data)
        {
            if (Data.Length == 8)
            { 
                Value = BitConverter.ToInt16(Data, 0);
                Minimum = BitConverter.ToInt16(Data, 2);
                Maximum = BitConverter.ToInt16(Data,4);
                Default = BitConverter.ToInt16(Data, 6);
                if (Value < Minimum)
                { Value = Minimum; }
                if (Value > Maximum)
                {
                    Value = Maximum;
                }
            }
            else if (Data.Length == 2)
            {
                Value = BitConverter.ToInt16(Data, 0);
            }
            else
            {
                throw new Exception("Błąd !. Długość danych powinna wynosić 2 lub 8 bajtów.");
            }
        }

        /// <summary>
        /// Writes Value alone, so passing this output to FromData takes the 2-byte branch.
        /// </summary>
        public byte[] ToData()
        {
            return BitConverter.GetBytes(Value);
        }

        public override string ToString()
        {
            return "Wartość: " + Value.ToString() + ", Min: " + Minimum.ToString() + ", Max: " + Maximum.ToString() + ", Def: " + Default.ToString();
        }

        public string ValueText
        {
            get
            {
                return Value.ToString();
            }
        }

        #region ICloneable Members

        public object Clone()
        {
            return new data_P_short() { Value = this.Value, Minimum = this.Minimum, Maximum = this.Maximum, Default = this.Default };
        }

        #endregion
    }
}
