/*
 * Members of these enumerations take the values 0, 1, 2 and so on in declaration order, so
 * inserting or moving one renumbers every later member; e.g. AL_USZK_CZ_CO is 2.
 */
namespace TorsaRen
{
    public enum eTrybPracy { TrybReczny, TrybAutomatyczny }

    public enum eTrybPracyCWU { TRYB_ZIMA, TRYB_LATO, TRYB_AUTO_LATO_TEMP, TRYB_AUTO_LATO_PROG, TRYB_OFF }

    public enum eAlarmy
    {
        AL_TERMIK_CO, AL_TEMP_CO_90_DEG, AL_USZK_CZ_CO, AL_USZK_CZ_SPALIN, AL_USZK_CZ_CWU, AL_USZK_CZ_POWR,
        AL_USZK_CZ_WEW, AL_USZK_CZ_ZEW, AL_USZK_CZ_POD, AL_MAX_TEMP_POD, AL_WYGASZENIE_KOTLA, AL_ZABRUDZENIE_KOTLA,
        AL_BLAD_PAMIECI_EEPROM, AL_WYSOKA_TEMP_SPALIN, AL_KONFLIKT_ADRESOW_IP, AL_ALARM_ZEWNETRZNY, AL_PUSTY_ZASOBNIK,
        AL_NIE_ZESZLA_KRANCOWKA, AL_NIE_OSIAGNIETO_KRAN, AL_USZK_CZ_PODLOG, AL_WYSOKA_TEMP_PODAJNIKA
    }

    public enum eOUTPUT_STATE
    {
        OUT_DMUCHAWA, OUT_PODAJNIK, OUT_POMPA_CO, OUT_POMPA_CWU, OUT_POMPA_MIESZ, OUT_POMPA_OBIEG, OUT_POMPA_Z1, OUT_ZAWOR_3D
    }

    public enum eZadawanieTemp { CO, Pogodowy, Pokojowy, Termostat }

    public enum eStatus { ST_TRYB_AUTO, ST_POWER_ON }

    public enum eLogType { Info, Warring, Error, DataSend, DataRcv }

    /// <summary>
    /// Dralerix.ConnectionStatus gives one of these, and the example checks ErrorLoginPassword
    /// after the version request.
    /// </summary>
    public enum eConnectionStatus { Ok, NotConnect, FlashMode, ErrorLoginPassword }
}
