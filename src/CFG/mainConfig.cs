/*
 * Holds the connection settings filled in by the example's Main. The HTTP link's LoadCFG reads
 * only Host, Port, User and Password, and the RS232 link's reads only PortName and BaudRate.
 * Static.mainConfig stays null until assigned.
 */
namespace TorsaRen.CFG
{
    public class mainConfig
    {
        public sConnection Connection;

        public struct sConnection
        {
            public enum eConnectionType { HTTP, RS232 }

            public eConnectionType ConnectionType;
            // HTTP
            public string Host;
            public int Port;
            public string User;
            public string Password;
            // RS232
            public string PortName;
            public int BaudRate;
        }
    }

    public static class Static
    {
        public static mainConfig mainConfig;
    }
}
