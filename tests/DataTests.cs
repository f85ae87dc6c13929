/*
 * Unit tests for the data_P_* value holders, the enumText lookups and cHelpers base64, all run in
 * memory without a device. Each test feeds bytes through FromData, then checks what ToData, Clone,
 * ToString and the thrown exceptions give back.
 */
using System;
using System.Linq;
using System.Text;
using TorsaRen.Data;
using TorsaRen.Helpers;
using Xunit;

namespace TorsaRen.Tests
{
    public class DataTests
    {
        /// <summary>
        /// Packs each short with BitConverter in machine byte order, so Shorts(600, -5) gives four
        /// bytes, two per value. The assertions expect the data classes to read that same order.
        /// </summary>
        static byte[] Shorts(params short[] v)
        {
            return v.SelectMany(BitConverter.GetBytes).ToArray();
        }

        [Fact]
        public void FromData_ToData_Clone()
        {
            // Default is set by the initializer, not by FromData, so the Clone check shows that
            // Clone keeps a field the byte image does not carry.
            data_P_OneByte one = new data_P_OneByte() { Default = 4 };
            one.FromData(new byte[] { 7 });
            Assert.Equal(new byte[] { 7 }, one.ToData());
            Assert.Equal(4, ((data_P_OneByte)one.Clone()).Default);

            data_P_byte b = new data_P_byte();
            // Four bytes fill value, minimum, maximum and default in that order, as the ToString
            // check shows, but ToData gives back only the value byte.
            b.FromData(new byte[] { 40, 10, 90, 50 });
            Assert.Equal("Wartość: 40, Min: 10, Max: 90, Def: 50", b.Clone().ToString());
            Assert.Equal(new byte[] { 40 }, b.ToData());

            data_P_short s = new data_P_short();
            // Value 600 is above the maximum 500 and ToString expects 500, so a full four-value
            // load clamps. A one-short image then sets only the value, so -300 comes back
            // unclamped from ToData while ValueSafe gives the minimum -5.
            s.FromData(Shorts(600, -5, 500, 100));
            Assert.Equal("Wartość: 500, Min: -5, Max: 500, Def: 100", s.Clone().ToString());
            s.FromData(Shorts(-300));
            Assert.Equal(Shorts(-300), s.ToData());
            Assert.Equal(-5, s.ValueSafe);
            // Setting Value directly stores 700 unchecked, and ValueSafe clamps it to the maximum
            // 500 kept from the earlier four-value load.
            s.Value = 700;
            Assert.Equal(500, s.ValueSafe);

            data_P_string v = new data_P_string();
            v.FromData(Encoding.UTF8.GetBytes("0.0.2.10"));
            Assert.Equal("0.0.2.10", v.Clone().ToString());
            Assert.Equal(Encoding.UTF8.GetBytes("0.0.2.10"), v.ToData());
        }

        [Fact]
        public void FromData_WrongLength_Throws()
        {
            // Each length falls between two forms the test above loads: 3 bytes lies between 1 and
            // 4, and 4 bytes between 2 and 8. Assert.Throws<Exception> passes only for exactly
            // Exception, not for a subclass.
            Assert.Throws<Exception>(() => new data_P_OneByte().FromData(new byte[2]));
            Assert.Throws<Exception>(() => new data_P_byte().FromData(new byte[3]));
            Assert.Throws<Exception>(() => new data_P_short().FromData(new byte[4]));
        }

        [Fact]
        public void Short_XmlRoundTrip()
        {
            // Minimum 1 does not survive the round trip, because the reloaded object has
            // short.MinValue. So only the value is expected to go through GetXMLString.
            data_P_short s = new data_P_short(123) { Minimum = 1 };
            data_P_short back = data_P_short.LoadFromXML(s.GetXMLString());
            Assert.Equal(123, back.Value);
            Assert.Equal(short.MinValue, back.Minimum);
        }

        [Fact]
        public void EnumText_KnownAndUnknown()
        {
            // Values cast from 99 give "---" from the mode, hot-water mode, output and temperature
            // lookups, but null from eAlarmyToString and eStatusToString, so callers must handle
            // both forms.
            Assert.Equal("Tryb ręczny", enumText.eTrybPracyToString(eTrybPracy.TrybReczny));
            Assert.Equal("---", enumText.eTrybPracyToString((eTrybPracy)99));
            Assert.Equal("Lato", enumText.eTrybPRacyCWUToString(eTrybPracyCWU.TRYB_LATO));
            Assert.Equal("---", enumText.eTrybPRacyCWUToString((eTrybPracyCWU)99));
            Assert.Equal("Pusty zasobnik", enumText.eAlarmyToString(eAlarmy.AL_PUSTY_ZASOBNIK));
            Assert.Null(enumText.eAlarmyToString((eAlarmy)99));
            Assert.Equal("zawór 3D", enumText.eOUTPUTSTATE_ToString(eOUTPUT_STATE.OUT_ZAWOR_3D));
            Assert.Equal("---", enumText.eOUTPUTSTATE_ToString((eOUTPUT_STATE)99));
            Assert.Equal("Termostat", enumText.eZadawanieTemp_ToString(eZadawanieTemp.Termostat));
            Assert.Equal("---", enumText.eZadawanieTemp_ToString((eZadawanieTemp)99));
            Assert.Equal("Załączenie/Wyłączenie sterownika", enumText.eStatusToString(eStatus.ST_POWER_ON));
            // The bool argument chooses between two texts for ST_TRYB_AUTO.
            Assert.Equal("Tryb automatyczny", enumText.eStatusToString(eStatus.ST_TRYB_AUTO, true));
            Assert.Equal("Tryb ręczny", enumText.eStatusToString(eStatus.ST_TRYB_AUTO, false));
            Assert.Null(enumText.eStatusToString((eStatus)99));
        }

        [Fact]
        public void Base64_RoundTripAndError()
        {
            // The sample holds Polish diacritics, so the round trip covers a multi-byte text
            // encoding and not ASCII only. Decoding text that is not base64 must throw plain
            // Exception.
            Assert.Equal("Zażółć gęślą jaźń", cHelpers.base64Decode(cHelpers.base64Encode("Zażółć gęślą jaźń")));
            Assert.Throws<Exception>(() => cHelpers.base64Decode("to nie base64!"));
        }
    }
}
