/*
 * The caller drives the upload by calling Tick repeatedly. Each call either starts the upload or
 * decodes the receive buffer and reacts to the reply to the current Step. A good reply moves the
 * state through Start, Sending, Finish and Ready. A refusal, or a reply the Step cannot parse,
 * moves it to ErrorBreak, and anything else counts only as waiting. Tick and Break share one lock,
 * and ChangeState is raised while it is held.
 */
using System;
using System.IO;
using System.Linq;
using TorsaRen.Comm;
using TorsaRen.Command;

namespace TorsaRen.Program
{
    /// <summary>
    /// Uploads a firmware image over the link, one step per Tick: CMD_FLASH_START with the image's size,
    /// CMD_FLASH_DATA with each part (its offset, then up to PartSize bytes), CMD_FLASH_END with the sum of
    /// all bytes. Each step waits for the controller's empty reply and is sent again after a timeout.
    /// </summary>
    public class cFlash
    {
        public enum eState { Init, Start, Sending, Finish, Ready, ErrorBreak }

        public class cFlashFile
        {
            public byte[] Data;

            public cFlashFile(string FileName)
            {
                Data = File.ReadAllBytes(FileName);
            }
        }

        public class ChangeStateEventArgs : EventArgs
        {
            public eState State;
        }

        public delegate void ChangeStateDelegate(object sender, ChangeStateEventArgs args);
        public event ChangeStateDelegate ChangeState;

        /// <summary>
        /// E.g. a 600-byte image goes as parts at offsets 0, 256 and 512 (the last 88 bytes long),
        /// each frame's data being 4 offset bytes plus the part.
        /// </summary>
        const int PartSize = 256;
        /// <summary>
        /// Repeat counts resends and is reset per step, so a step is sent at most three times and
        /// its third timeout breaks the upload.
        /// </summary>
        const int MaxRepeat = 3;

        private DralerixCommInterface Comm;
        private cFlashFile FlashFile;
        private cCommand Step;
        private int Offset;
        private int Repeat;
        private DateTime dtSend;
        private eState _State = eState.Init;

        public cFlash(DralerixCommInterface Comm, cFlashFile File)
        {
            this.Comm = Comm;
            this.FlashFile = File;
        }

        public eState State { get { return _State; } }

        private void SetState(eState State)
        {
            _State = State;
            if (ChangeState != null) ChangeState(this, new ChangeStateEventArgs() { State = State });
        }

        public void Tick()
        {
            lock (this)
            {
                switch (_State)
                {
                    // Nothing resets _State from these, so this object cannot run a second upload.
                    case eState.Ready:
                    case eState.ErrorBreak:
                        return;
                    case eState.Init:
                        SetState(eState.Start);
                        // The image length goes as 4 bytes in BitConverter's machine order, e.g.
                        // 600 as 58 02 00 00 on a little-endian machine.
                        SendStep(eCommandName.CMD_FLASH_START, BitConverter.GetBytes(FlashFile.Data.Length));
                        return;
                }

                cFrame rxFrame;
                switch (cFrame.DecodeData(Comm.GetRxBuffor(), out rxFrame))
                {
                    case cFrame.eFrameCheckStatus.Ok:
                        try
                        {
                            Step.ParseRxFrame(rxFrame);
                        }
                        catch
                        {
                            SetState(eState.ErrorBreak);
                            return;
                        }
                        NextStep();
                        break;

                    case cFrame.eFrameCheckStatus.Error_NAK:
                        SetState(eState.ErrorBreak);
                        break;

                    // Empty, incomplete, damaged or login-refusal buffers all just wait, so a
                    // damaged reply is resent only after the timeout.
                    default:
                        if ((DateTime.Now - dtSend).TotalMilliseconds > Comm.DefaultTimeOut)
                        {
                            if (++Repeat >= MaxRepeat) SetState(eState.ErrorBreak);
                            else Send();
                        }
                        break;
                }
            }
        }

        public void Break()
        {
            lock (this)
            {
                if (_State != eState.Ready && _State != eState.ErrorBreak) SetState(eState.ErrorBreak);
            }
        }

        /// <summary>
        /// From Start the first call only switches to Sending, so the first part is sent at Offset
        /// 0, and each later good reply advances it by PartSize.
        /// </summary>
        private void NextStep()
        {
            if (_State == eState.Finish)
            {
                SetState(eState.Ready);
                return;
            }
            if (_State == eState.Sending) Offset += PartSize;
            else SetState(eState.Sending);

            // An empty image sends no CMD_FLASH_DATA and goes straight to CMD_FLASH_END with sum
            // 0.
            if (Offset < FlashFile.Data.Length)
            {
                byte[] part = FlashFile.Data.Skip(Offset).Take(PartSize).ToArray();
                SendStep(eCommandName.CMD_FLASH_DATA, BitConverter.GetBytes(Offset).Concat(part).ToArray());
            }
            else
            {
                SetState(eState.Finish);
                // The sum is a uint that wraps in the default unchecked context; e.g. bytes 1, 2
                // and 255 give 258.
                SendStep(eCommandName.CMD_FLASH_END, BitConverter.GetBytes(FlashFile.Data.Aggregate(0u, (sum, b) => sum + b)));
            }
        }

        private void SendStep(eCommandName Name, byte[] Data)
        {
            Step = cCommand.GetCmd(Name);
            Step.SendData = Data;
            Repeat = 0;
            Send();
        }

        private void Send()
        {
            // Clearing first drops leftover bytes so they are not decoded as this step's reply.
            Comm.BufforClear();
            Comm.Send(Step.BuildSendFrame().BuildSendData());
            // The timeout runs from when Send returns, which for HTTP is after the request's own
            // answer has been put into the buffer.
            dtSend = DateTime.Now;
        }
    }
}
