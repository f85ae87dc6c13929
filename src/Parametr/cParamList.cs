using System;
using System.Collections.Generic;
using System.Linq;
using TorsaRen.Command;
using TorsaRen.Data;

namespace TorsaRen.Parametr
{
    public enum eMode { Undefined, Read, Write }

    public enum eParamStatus { ToLoad, Loaded, ToSave, Saved, Error }

    public class cParamList : List<cParametr>
    {
        [Serializable]
        public struct sInfo
        {
            public Version Wersja;
        }

        public sInfo Info;

        struct sParamDef
        {
            public byte Id;
            public Type DataType;
            public bool Calib;

            public sParamDef(byte Id, Type DataType, bool Calib)
            {
                this.Id = Id;
                this.DataType = DataType;
                this.Calib = Calib;
            }
        }

        // Ustawienia sterownika: id (Cmd3 komendy), klasa danych, czy to ustawienie kalibracyjne.
        static readonly sParamDef[] Zestaw =
        {
            new sParamDef(0x01, typeof(data_P_byte), false),    // temperatura zadana CO
            new sParamDef(0x02, typeof(data_P_byte), false),    // temperatura zadana CWU
            new sParamDef(0x03, typeof(data_P_OneByte), false), // tryb pracy
            new sParamDef(0x04, typeof(data_P_short), false),   // czas podawania paliwa [s]
            new sParamDef(0x20, typeof(data_P_short), true),    // korekta czujnika CO
            new sParamDef(0x21, typeof(data_P_byte), true),     // korekta czujnika CWU
        };

        public cParamList(byte[] ids)
        {
            foreach (byte id in ids) Add(new cParametr(id, Zestaw.First(d => d.Id == id).DataType));
        }

        /// <summary>
        /// The ids of the settings that firmware of this version has; calibration settings only with WithCalib.
        /// </summary>
        public static byte[] GetParamZestaw(Version Wersja, bool WithCalib)
        {
            if (Wersja < Dralerix.MinDeviceVersion)
                throw new Exception("Oprogramowanie sterownika w wersji " + Wersja.ToString() + " nie jest obsługiwane.");
            return Zestaw.Where(d => WithCalib || !d.Calib).Select(d => d.Id).ToArray();
        }

        public cParametr this[sCid Cid, eMode Mode]
        {
            get { return Find(p => Mode == eMode.Read ? p.ReadCid.Equals(Cid) : Mode == eMode.Write && p.WriteCid.Equals(Cid)); }
        }

        public int CountByStatus(eParamStatus Status)
        {
            return this.Count(p => p.Status == Status);
        }
    }
}
