using System.Collections.Generic;
using TorsaRen.CFG;

namespace TorsaRen.Comm
{
    /// <summary>
    /// The link to the controller. Dralerix's worker thread sends a frame, then reads the receive buffer
    /// until it holds the whole reply.
    /// </summary>
    public abstract class DralerixCommInterface
    {
        private List<byte> RxBuffor = new List<byte>();
        private bool RxFrameCounted;
        protected int WaitingFrames;

        public Dralerix.cStatistics Statistics = new Dralerix.cStatistics();

        public abstract void LoadCFG(mainConfig cfg);
        public abstract void Connect();
        public abstract void Disconnect();
        public abstract bool IsConnected { get; }
        public abstract int DefaultTimeOut { get; } // ms
        public abstract bool CanFlash { get; }
        public abstract string Information { get; }
        protected abstract void SendData(byte[] Data);

        public int SetNumberOfWaitingFrames { set { WaitingFrames = value; } }

        public void Send(byte[] Data)
        {
            SendData(Data);
            Statistics.FramesSend++;
            Statistics.BytesSend(Data.Length);
        }

        /// <summary>
        /// All bytes received since BufforClear.
        /// </summary>
        public virtual byte[] GetRxBuffor()
        {
            return RxBuffor.ToArray();
        }

        public virtual void BufforClear()
        {
            RxBuffor.Clear();
            RxFrameCounted = false;
        }

        protected void RxAdd(byte[] Data)
        {
            RxBuffor.AddRange(Data);
            Statistics.BytesRcv(Data.Length);
            // A reply is counted once, when its last byte arrives.
            cFrame frame;
            cFrame.eFrameCheckStatus status = cFrame.DecodeData(RxBuffor.ToArray(), out frame);
            if (!RxFrameCounted && (status == cFrame.eFrameCheckStatus.Ok || status == cFrame.eFrameCheckStatus.Error_NAK))
            {
                RxFrameCounted = true;
                Statistics.FramesRcv++;
            }
        }
    }
}
