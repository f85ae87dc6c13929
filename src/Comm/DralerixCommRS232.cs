/*
 * Wraps a SerialPort, which Connect and Disconnect open and close. Received bytes reach the base
 * class's buffer only when GetRxBuffor is called: it moves whatever the driver holds into that
 * buffer through RxAdd, so the bytes are also counted in Statistics.
 */
using System.IO.Ports;
using TorsaRen.CFG;

namespace TorsaRen.Comm
{
    /// <summary>
    /// The serial line. Mono raises no DataReceived, so GetRxBuffor reads what BytesToRead holds.
    /// </summary>
    public class DralerixCommRS232 : DralerixCommInterface
    {
        private SerialPort Port = new SerialPort();

        public override void LoadCFG(mainConfig cfg)
        {
            Port.PortName = cfg.Connection.PortName;
            Port.BaudRate = cfg.Connection.BaudRate;
        }

        public override void Connect() { Port.Open(); }

        public override void Disconnect() { Port.Close(); }

        public override bool IsConnected { get { return Port.IsOpen; } }

        public override int DefaultTimeOut { get { return 1000; } }

        public override bool CanFlash { get { return true; } }

        public override string Information
        {
            get { return "RS232: " + Port.PortName + ", " + Port.BaudRate.ToString() + " bps, ramek w kolejce: " + WaitingFrames.ToString(); }
        }

        protected override void SendData(byte[] Data)
        {
            Port.Write(Data, 0, Data.Length);
        }

        public override byte[] GetRxBuffor()
        {
            int count = Port.IsOpen ? Port.BytesToRead : 0;
            if (count > 0)
            {
                byte[] data = new byte[count];
                // Read may return fewer bytes than BytesToRead reported, so the array is cut to n
                // and no zero padding enters the buffer.
                int n = Port.Read(data, 0, data.Length);
                if (n < data.Length) System.Array.Resize(ref data, n);
                RxAdd(data);
            }
            return base.GetRxBuffor();
        }

        public override void BufforClear()
        {
            // Bytes that arrived but were not yet read are dropped as well, so a late reply to an
            // earlier frame is not decoded as the reply to the next one.
            if (Port.IsOpen) Port.DiscardInBuffer();
            base.BufforClear();
        }
    }
}
