/*
 * Maps the controller's enum values to the Polish texts shown to the user, with one static switch
 * method per enum type. Values without a case fall back to "---", except in eAlarmyToString and
 * eStatusToString, which return null, so their callers have to handle a missing text.
 */
namespace TorsaRen
{
    public class enumText
    {
        /// <summary>
        /// Only the manual and automatic modes have texts. Any other value, including an undefined
        /// integer cast to the enum, gives "---".
        /// </summary>
        public static string eTrybPracyToString(eTrybPracy tp)
        {
            switch (tp)
            {
                case eTrybPracy.TrybReczny: return "Tryb ręczny";
                case eTrybPracy.TrybAutomatyczny: return "Tryb automatyczny";
                default: return "---";
            }
        }

        /// <summary>
        /// Five hot-water modes are named: TRYB_ZIMA is shown as the normal mode and TRYB_OFF as
        /// inactive. Anything else gives "---".
        /// </summary>
        public static string eTrybPRacyCWUToString(eTrybPracyCWU tp)
        {
            switch (tp)
            {
                case eTrybPracyCWU.TRYB_ZIMA: return "Normalny";
                case eTrybPracyCWU.TRYB_LATO: return "Lato";
                case eTrybPracyCWU.TRYB_AUTO_LATO_TEMP: return "AutoLato - temp.zewn";
                case eTrybPracyCWU.TRYB_AUTO_LATO_PROG: return "AutoLato - programator";
                case eTrybPracyCWU.TRYB_OFF: return "Nieaktywna";
                default: return "---";
            }
        }

        /// <summary>
        /// Returns a description for each listed alarm code and null for any other value, so null
        /// marks an alarm with no description.
        /// </summary>
        public static string eAlarmyToString(eAlarmy tp)
        {
            switch (tp)
            {
                case eAlarmy.AL_TERMIK_CO: return "Zadziałał termik CO";
                case eAlarmy.AL_TEMP_CO_90_DEG: return "Temp.CO powyżej 90 deg";
                case eAlarmy.AL_USZK_CZ_CO: return "Uszkodzony czujnik CO";
                case eAlarmy.AL_USZK_CZ_SPALIN: return "Uszkodzony czujnik Spalin";
                case eAlarmy.AL_USZK_CZ_CWU: return "Uszkodzony czujnik CWU";
                case eAlarmy.AL_USZK_CZ_POWR: return "Uszkodzony czujnik powrotu";
                case eAlarmy.AL_USZK_CZ_WEW: return "Uszkodzony czujnik wewnętrzny";
                case eAlarmy.AL_USZK_CZ_ZEW: return "Uszkodzony czujnik zewnętrzny";
                case eAlarmy.AL_USZK_CZ_POD: return "Uszkodzony czujnik podajnika";
                case eAlarmy.AL_MAX_TEMP_POD: return "Zaplon paliwa w podajniku";
                case eAlarmy.AL_WYGASZENIE_KOTLA: return "Kocioł wygaszony";
                case eAlarmy.AL_ZABRUDZENIE_KOTLA: return "Kocioł zabrudzony";
                case eAlarmy.AL_BLAD_PAMIECI_EEPROM: return "Błąd w pamięci EEPROM";
                case eAlarmy.AL_WYSOKA_TEMP_SPALIN: return "Wysoka tempertura spalin";
                case eAlarmy.AL_KONFLIKT_ADRESOW_IP: return "Konflikt adresów IP";
                case eAlarmy.AL_ALARM_ZEWNETRZNY: return "Alarm zewnętrzny";
                case eAlarmy.AL_PUSTY_ZASOBNIK: return "Pusty zasobnik";

                case eAlarmy.AL_NIE_ZESZLA_KRANCOWKA: return "Krancówka nie zeszła podczas rozruchu.";
                case eAlarmy.AL_NIE_OSIAGNIETO_KRAN: return "Krancówka nie została osiągnięta w wymaganym czasie.";
                case eAlarmy.AL_USZK_CZ_PODLOG: return "Uszkodzony czujnik podłogówki.";
                case eAlarmy.AL_WYSOKA_TEMP_PODAJNIKA: return "Wysoka temperatura podajnika.";
                // Null here, rather than the "---" used by the mode, output and temperature
                // mappings.
                default: return null;
            }
        }

        /// <summary>
        /// Names each listed controller output in lower case; unlisted outputs give "---".
        /// </summary>
        public static string eOUTPUTSTATE_ToString(eOUTPUT_STATE s)
        {
            switch (s)
            {
                case eOUTPUT_STATE.OUT_DMUCHAWA: return "dmuchawa";
                case eOUTPUT_STATE.OUT_PODAJNIK: return "podajnik";
                case eOUTPUT_STATE.OUT_POMPA_CO: return "pompa CO";
                case eOUTPUT_STATE.OUT_POMPA_CWU: return "pompa CWU";
                case eOUTPUT_STATE.OUT_POMPA_MIESZ: return "pompa mieszająca";
                case eOUTPUT_STATE.OUT_POMPA_OBIEG: return "pompa obiegowa";
                case eOUTPUT_STATE.OUT_POMPA_Z1: return "pompa Z1";
                case eOUTPUT_STATE.OUT_ZAWOR_3D: return "zawór 3D";
                default: return "---";
            }
        }

        /// <summary>
        /// Texts for the four ways the set temperature can be chosen; other values give "---".
        /// </summary>
        public static string eZadawanieTemp_ToString(eZadawanieTemp s)
        {
            switch (s)
            {
                case eZadawanieTemp.CO: return "CO";
                case eZadawanieTemp.Pogodowy: return "Prog. pogodowy";
                case eZadawanieTemp.Pokojowy: return "Prog. pokojowy";
                case eZadawanieTemp.Termostat: return "Termostat";
                default: return "---";
            }
        }

        /// <summary>
        /// Without a state flag the combined label is returned. For example, ST_POWER_ON gives the
        /// text naming both switching on and switching off.
        /// </summary>
        public static string eStatusToString(eStatus s) { return eStatusToString(s, null); }
        /// <summary>
        /// The nullable flag picks the text: null gives the combined label, true the on or
        /// automatic form, and false the off or manual form. For example, ST_TRYB_AUTO with false
        /// gives "Tryb ręczny". Only ST_TRYB_AUTO and ST_POWER_ON are handled.
        /// </summary>
        public static string eStatusToString(eStatus s, bool? b)
        {
            switch (s)
            {
                case eStatus.ST_TRYB_AUTO:
                    if (b == null) return "Tryb ręczny/automatyczny";
                    else if (b == true) return "Tryb automatyczny";
                    else return "Tryb ręczny";

                case eStatus.ST_POWER_ON:
                    if (b == null) return "Załączenie/Wyłączenie sterownika";
                    else if (b == true) return "Załączenie sterownika";
                    else return "Wyłączenie sterownika";

                // Any other status returns null, whatever the flag.
                default: return null;
            }
        }

    }
}
