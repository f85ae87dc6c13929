/*
 * Drives communication with the controller from one background worker thread. Callers queue
 * commands with Send or SendNow. On each pass, holding WorkLock, the loop sends the first queued
 * command, then polls the interface's receive buffer until a frame decodes or the timeout runs
 * out, so only one command is in flight at a time. Connect and Disconnect build and close the
 * interface chosen from Static.mainConfig, and the loop reconnects after a lost link and ticks
 * cFlash while firmware is written. Results, log lines and state changes are posted as events to
 * the SynchronizationContext captured at construction.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using System.Threading;
using TorsaRen.CFG;
using TorsaRen.Comm;
using TorsaRen.Command;
using TorsaRen.Program;
using TorsaRen.Data;

namespace TorsaRen
{
    public class Dralerix:IDisposable
    {
        /// <summary>
        /// Lowest device firmware version, parsed from its four-part string once when the type is
        /// first used.
        /// </summary>
        public static Version MinDeviceVersion = new Version("0.0.1.85");

        /// <summary>
        /// Current transport, built by Connect from the configured connection type. It is null
        /// until the first Connect and replaced on each later Connect.
        /// </summary>
        private DralerixCommInterface CommInterface;
        private Thread thMain;
        /// <summary>
        /// Cleared by Dispose to end the worker loop; volatile so the worker thread sees the
        /// change.
        /// </summary>
        private volatile bool thWork = true;
        /// <summary>
        /// True when the next command may be sent; false while a reply to _CurrentCmd is awaited.
        /// </summary>
        private volatile bool AllowSend = true;
        /// <summary>
        /// Time of the last send, from which the reply timeout is measured.
        /// </summary>
        private DateTime dtTimeOut = DateTime.MinValue;
        private DateTime dtSpeedCalc = DateTime.Now;
        /// <summary>
        /// Count of consecutive reply timeouts. Each one adds 500 ms to the next wait, and the
        /// third fails the command and marks the link as lost.
        /// </summary>
        private int _TimeOutC = 1;
        /// <summary>
        /// Backing field for _Connect. It becomes true once a valid frame or NAK has been received
        /// since the link was last lost.
        /// </summary>
        private bool __Connect;
        private Version _DeviceVersion;
        /// <summary>
        /// Command that has been sent and is awaiting its reply; at most one at a time.
        /// </summary>
        private cCommand _CurrentCmd;
        private cCommandList _CommandList = new cCommandList();
        private cFlash _Flash;
        /// <summary>
        /// Earliest time the flash state machine may be ticked, 200 ms after Flash starts.
        /// </summary>
        private DateTime dtFlashWait = DateTime.MinValue;
        /// <summary>
        /// Start of the 5 second wait before the worker may reconnect.
        /// </summary>
        private DateTime _ReconnectDelay = DateTime.Now;
        /// <summary>
        /// Set when a decoded reply reports a wrong user or password; read by ConnectionStatus.
        /// </summary>
        private bool WrongHTTPUserPassword;
        /// <summary>
        /// Context captured from the constructing thread; all events are posted to it.
        /// </summary>
        private SynchronizationContext syncContext;
        /// <summary>
        /// Makes the worker's passes mutually exclusive with Connect, Disconnect and Flash.
        /// </summary>
        private object WorkLock = new object();
        /// <summary>
        /// True while the link should be kept open. Connect sets it and Disconnect clears it.
        /// </summary>
        private volatile bool _Reconnect;

        public Dralerix()
        {
            // Connect reads the connection type and settings from Static.mainConfig. The worker
            // starts at once but does nothing useful until Connect has built an interface.
            if (Static.mainConfig == null) throw new Exception("Static.mainConfig musi być zainicjowany !");
            // Must run on the thread whose context should receive the events, for example the UI
            // thread.
            syncContext = SynchronizationContext.Current;
            thMain = new Thread(new ThreadStart(MainThread));
            thMain.Start();
        }

        /// <summary>
        /// Setting this acts only on a change. Going from false to true posts Connected. Going from
        /// true to false clears the device version, restarts the reconnect delay, fails the pending
        /// command as a timeout and posts Disconnected.
        /// </summary>
        private bool _Connect
        {
            get { return __Connect; }
            set
            {
                if (value && !__Connect)
                {
                    PostCallback(Connected, EventArgs.Empty);
                    _LogAdd(eLogType.Info, "Nawiązano połaczenie ze sterownikiem.");
                }
                if (!value && __Connect)
                {
                    _DeviceVersion = null;
                    _ReconnectDelay = DateTime.Now;
                    EndCurrentCmd();
                    PostCallback(Disconnected, EventArgs.Empty);
                    _LogAdd(eLogType.Info, "Utracono połączenie ze sterownikiem.");
                }
                __Connect = value;
            }
        }

        public cCommandList CommandList { get { return _CommandList; } }

        /// <summary>
        /// Taken from the current interface, so it is only available after Connect has built one.
        /// </summary>
        public cStatistics Statistics { get { return CommInterface.Statistics; } }

        public Version DeviceVersion { get { return _DeviceVersion; } }

        public bool FlashPosible { get { return CommInterface.CanFlash; } }

        #region Programowanie sterownika
        /// <summary>
        /// The queue is emptied, a command still awaiting its reply completes as ErrorTimeOut, and the
        /// Send methods stop queuing while a flash is running; sending resumes only after the flash
        /// ends in Ready or ErrorBreak.
        /// </summary>
        public void Flash(cFlash.cFlashFile FF)
        {
            lock (WorkLock)
            {
                if (CommInterface != null)
                {
                    _TimeOutC = 1;
                    // Dropped queued commands get no CommandCompleted event, unlike the in-flight
                    // one.
                    _CommandList.Clear();
                    EndCurrentCmd();
                    AllowSend = true;
                    // cFlash works on the same interface as the command loop. MainThread ticks it
                    // on each pass once dtFlashWait has passed.
                    _Flash = new cFlash(CommInterface, FF);
                    _Flash.ChangeState += new cFlash.ChangeStateDelegate(_Flash_ChangeState);
                    dtFlashWait = DateTime.Now.AddMilliseconds(200);
                    PostCallback(EnterFlashMode, EventArgs.Empty);
                    return;
                }
                _LogAdd(eLogType.Error, "Brak interfejsu komunikacyjnego !");
            }
        }

        /// <summary>
        /// Only asks cFlash to break. The flash ends, and ExitFlashMode is posted, when MainThread
        /// next sees the state Ready or ErrorBreak.
        /// </summary>
        public void FlashExit()
        {
            if (_Flash != null) _Flash.Break();
        }

        /// <summary>
        /// Runs on whichever thread raises cFlash's ChangeState, and forwards the event to the
        /// captured context as FlashEvent.
        /// </summary>
        private void _Flash_ChangeState(object sender, cFlash.ChangeStateEventArgs args)
        {
            PostCallback(FlashEvent, args);
        }
        #endregion

        #region Wątek główny
        /// <summary>
        /// Each pass holds WorkLock while it handles reconnect, flash and one step of the
        /// send-then-wait cycle. It then sleeps 1 ms outside the lock.
        /// </summary>
        private void MainThread()
        {
            while (thWork)
            {
                // Connect, Disconnect and Flash, called from the UI thread, wait for the end of a pass.
                lock (WorkLock)
                {
                    // Reconnects at most once every 5 seconds, only after Connect has built an
                    // interface at least once, and not after the user's Disconnect.
                    if (_Reconnect && CommInterface != null && !CommInterface.IsConnected && _ReconnectDelay.AddSeconds(5) < DateTime.Now)
                    {
                        _ReconnectDelay = DateTime.Now;
                        _LogAdd(eLogType.Warring, "Reconnect (5 sec)");
                        // Disconnect clears _Reconnect and Connect sets it again. Both take
                        // WorkLock, which this thread already holds, and Monitor locks are
                        // reentrant.
                        Disconnect();
                        Thread.Sleep(100);
                        Connect();
                    }

                    if (_Flash != null && dtFlashWait < DateTime.Now)
                    {
                        _Flash.Tick();
                        // The flash ends on Ready or ErrorBreak. The handler is detached, Send
                        // queues commands again, and the link is marked lost, so the next reply
                        // posts Connected. DeviceVersion stays null until a version command
                        // completes again.
                        if (_Flash.State == cFlash.eState.Ready || _Flash.State == cFlash.eState.ErrorBreak)
                        {
                            _Flash.ChangeState -= new cFlash.ChangeStateDelegate(_Flash_ChangeState);
                            _Flash = null;
                            _Connect = false;
                            PostCallback(ExitFlashMode, EventArgs.Empty);
                        }
                    }

                    if (CommInterface != null && CommInterface.IsConnected)
                    {
                        if (AllowSend)
                        {
                            // A command is taken from the queue only when none is pending. After a
                            // timeout _CurrentCmd is kept, so the same command is sent again.
                            if (_CurrentCmd == null && _CommandList.Count > 0) _CurrentCmd = _CommandList.GetFirstAndRemove();

                            if (_CurrentCmd != null)
                            {
                                try
                                {
                                    // Stale bytes are cleared before sending, so only the reply to
                                    // this command is decoded.
                                    CommInterface.BufforClear();
                                    // Tells the interface how many commands are still queued
                                    // behind this one.
                                    CommInterface.SetNumberOfWaitingFrames = _CommandList.Count;
                                    CommInterface.Send(_CurrentCmd.BuildSendFrame().BuildSendData());
                                    _LogAdd(eLogType.DataSend, "CmdCount: " + _CommandList.Count.ToString());
                                    _LogAdd(eLogType.DataSend, "SND: " + BitConverter.ToString(_CurrentCmd.BuildSendFrame().BuildSendData()));
                                    // From here the else branch polls for the reply, and dtTimeOut
                                    // marks when the wait began.
                                    AllowSend = false;
                                    dtTimeOut = DateTime.Now;
                                }
                                catch (Exception ex)
                                {
                                    // A failed send leaves AllowSend true and _CurrentCmd set, so
                                    // the same command is tried again on the next pass.
                                    _LogAdd(eLogType.Error, "Błąd podczas wysyłania: " + ex.ToString());
                                }
                            }
                        }
                        else
                        {
                            cFrame rxFrame;
                            // Decodes whatever has arrived so far. Any status other than the three
                            // handled below, such as an incomplete frame, goes to the timeout
                            // check.
                            cFrame.eFrameCheckStatus frameStatus = cFrame.DecodeData(CommInterface.GetRxBuffor(), out rxFrame);
                            // Cleared on every poll, so ConnectionStatus reports
                            // ErrorLoginPassword only until a later pass polls again.
                            WrongHTTPUserPassword = false;

                            switch (frameStatus)
                            {
                                case cFrame.eFrameCheckStatus.Error_WrongUserPassword:
                                    WrongHTTPUserPassword = true;
                                    Disconnect();
                                    // Disconnect cleared _Reconnect. Setting it back lets the
                                    // worker retry once the 5 second delay has passed.
                                    _Reconnect = true;
                                    break;

                                case cFrame.eFrameCheckStatus.Ok:
                                    // Any decoded reply proves the link works and resets the
                                    // timeout counter.
                                    _Connect = true;
                                    _TimeOutC = 0;
                                    _LogAdd(eLogType.DataRcv, "RCV: " + BitConverter.ToString(CommInterface.GetRxBuffor()));
                                    try
                                    {
                                        // A parse exception still completes the command, as
                                        // ErrorParse, so one bad reply does not hold up the queue.
                                        _CurrentCmd.ParseRxFrame(rxFrame);
                                        _CurrentCmd.Status = eCommandStatus.Ok;
                                    }
                                    catch
                                    {
                                        _CurrentCmd.Status = eCommandStatus.ErrorParse;
                                    }
                                    // The command is cleared and AllowSend set after its
                                    // completion is posted, so the next pass sends the next queued
                                    // command.
                                    _CommandCompleted(_CurrentCmd);
                                    _CurrentCmd = null;
                                    AllowSend = true;
                                    break;

                                // A NAK is a valid reply: the link counts as up, the device's
                                // error list is copied to the command, and the command completes
                                // as ErrorNAK with no received data.
                                case cFrame.eFrameCheckStatus.Error_NAK:
                                    _Connect = true;
                                    _TimeOutC = 0;
                                    _LogAdd(eLogType.DataRcv, "RCV: " + BitConverter.ToString(CommInterface.GetRxBuffor()));
                                    _LogAdd(eLogType.Error, "NAK");
                                    for (int i = 0; i < rxFrame.NAK_Errors.Count; i++)
                                    {
                                        _LogAdd(eLogType.Error, "NAK " + i.ToString() + ". " + rxFrame.NAK_Errors[i].ToString());
                                    }
                                    _CurrentCmd.NAKError = rxFrame.NAK_Errors;
                                    _CurrentCmd.RcvData = null;
                                    _CurrentCmd.Status = eCommandStatus.ErrorNAK;
                                    _CommandCompleted(_CurrentCmd);
                                    _CurrentCmd = null;
                                    AllowSend = true;
                                    break;

                                default:
                                    // The wait grows by 500 ms per earlier timeout, plus the
                                    // command's own allowance. For example, DefaultTimeOut 1000,
                                    // _TimeOutC 1 and a command TimeOut of 200 give 1700 ms.
                                    int timeOut = CommInterface.DefaultTimeOut + 500 * _TimeOutC;
                                    if (_CurrentCmd != null) timeOut += _CurrentCmd.TimeOut;

                                    if ((DateTime.Now - dtTimeOut).TotalMilliseconds > timeOut)
                                    {
                                        _TimeOutC++;
                                        // Counting from zero, the first two timeouts resend the
                                        // command with longer waits. The third fails it as
                                        // ErrorTimeOut and sets _Connect false, which posts
                                        // Disconnected.
                                        if (_TimeOutC >= 3)
                                        {
                                            EndCurrentCmd();
                                            _Connect = false;
                                            _TimeOutC = 0;
                                        }
                                        else
                                        {
                                            _LogAdd(eLogType.Warring, "TimeOut [" + _TimeOutC + "]!, FrameStatus: " + frameStatus.ToString() + ", Frame: " + BitConverter.ToString(CommInterface.GetRxBuffor()));
                                        }
                                        // Re-enables sending: either the kept command is resent
                                        // or, after the third timeout, the next one is taken from
                                        // the queue.
                                        AllowSend = true;
                                    }
                                    break;
                            }
                        }

                        // Speeds are recalculated about once a second, and only while the
                        // interface reports it is connected.
                        if (dtSpeedCalc.AddSeconds(1) < DateTime.Now)
                        {
                            dtSpeedCalc = DateTime.Now;
                            Statistics.Calc();
                        }
                    }
                }
                // Sleeping outside the lock keeps the loop from spinning and lets Connect,
                // Disconnect and Flash take WorkLock.
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Fails the pending command, if any, as ErrorTimeOut with no received data and posts its
        /// completion. With none pending, it only clears _CurrentCmd.
        /// </summary>
        private void EndCurrentCmd()
        {
            if (_CurrentCmd != null)
            {
                _LogAdd(eLogType.Warring, "TimeOut !, Frame: " + BitConverter.ToString(CommInterface.GetRxBuffor()));
                _CurrentCmd.RcvData = null;
                _CurrentCmd.Status = eCommandStatus.ErrorTimeOut;
                _CommandCompleted(_CurrentCmd);
            }
            _CurrentCmd = null;
        }
        #endregion

        #region Połączenie
        /// <summary>
        /// Builds a fresh interface of the configured type, loads its settings and opens it,
        /// returning false if any step throws. _Reconnect is set first, so after a failed attempt
        /// the worker keeps retrying every 5 seconds while the interface reports it is not
        /// connected.
        /// </summary>
        public bool Connect()
        {
            lock (WorkLock)
            {
                // Restarts the 5 second wait so the worker does not retry at once.
                _ReconnectDelay = DateTime.Now;
                _Reconnect = true;
                try
                {
                    // The interface in use is closed before it is replaced.
                    if (CommInterface != null) CommInterface.Disconnect();
                    if (Static.mainConfig.Connection.ConnectionType == mainConfig.sConnection.eConnectionType.HTTP)
                        CommInterface = new DralerixCommHTTP();
                    else if (Static.mainConfig.Connection.ConnectionType == mainConfig.sConnection.eConnectionType.RS232)
                        CommInterface = new DralerixCommRS232();
                    else
                        throw new Exception("Brak interfejsu: " + Static.mainConfig.Connection.ConnectionType.ToString());

                    CommInterface.LoadCFG(Static.mainConfig);
                    CommInterface.Connect();
                    _LogAdd(eLogType.Info, "Połączenie zostało otwarte.");
                    // Commands queued for the previous link are dropped without completion events,
                    // and the pending command is forgotten the same way.
                    _CommandList.Clear();
                    AllowSend = true;
                    _CurrentCmd = null;
                    _TimeOutC = 0;
                    return true;
                }
                catch (Exception ex)
                {
                    _LogAdd(eLogType.Error, "Nie udało się nawiązać połączenia ze sterownikiem. Błąd: " + ex.ToString());
                    return false;
                }
            }
        }

        /// <summary>
        /// Closes the link and fails the pending command as a timeout; queued commands stay in the
        /// list. Errors while closing are logged, not thrown.
        /// </summary>
        public void Disconnect()
        {
            lock (WorkLock)
            {
                // The link stays closed until the next Connect.
                _Reconnect = false;
                try
                {
                    EndCurrentCmd();
                    if (CommInterface != null) CommInterface.Disconnect();
                    // Posts Disconnected only if the link had counted as connected.
                    _Connect = false;
                    _LogAdd(eLogType.Info, "Połączenie zostało zamknięte.");
                }
                catch (Exception ex)
                {
                    _LogAdd(eLogType.Error, "Wystąpił błąd podczas zamykania połączenia. " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Checked in priority order: a login error wins over flash mode, which wins over a live
        /// link. Ok needs both an open interface and at least one received reply.
        /// </summary>
        public eConnectionStatus ConnectionStatus
        {
            get
            {
                if (WrongHTTPUserPassword) return eConnectionStatus.ErrorLoginPassword;
                if (_Flash != null) return eConnectionStatus.FlashMode;
                if (CommInterface != null && CommInterface.IsConnected && _Connect) return eConnectionStatus.Ok;
                return eConnectionStatus.NotConnect;
            }
        }

        public string ConnectionInfo
        {
            get
            {
                if (CommInterface != null) return CommInterface.Information;
                return "<Brak interfejsu>";
            }
        }
        #endregion

        #region Wysyłanie komend
        /// <summary>
        /// While a flash runs the command is ignored; otherwise it goes to the end of the queue.
        /// </summary>
        public void Send(cCommand Command)
        {
            if (_Flash == null) _CommandList.Add(Command);
        }

        /// <summary>
        /// With IfNotExist true, the command is queued only when IsTxFrame returns false for its
        /// Cmd1, Cmd2 and Cmd3. With false, it is always queued, flash mode aside.
        /// </summary>
        public void Send(cCommand Command, bool IfNotExist)
        {
            if (_Flash == null)
            {
                if (IfNotExist && !_CommandList.IsTxFrame(Command.Cmd1, Command.Cmd2, Command.Cmd3))
                {
                    Send(Command);
                    return;
                }
                if (!IfNotExist) Send(Command);
            }
        }

        /// <summary>
        /// The ID is set on the command object itself, so it comes back in
        /// CommandCompletedEventArgs.Command.
        /// </summary>
        public void Send(cCommand Command, bool IfNotExist, string ID)
        {
            Command.ID = ID;
            Send(Command, IfNotExist);
        }

        /// <summary>
        /// Puts the command at the front of the queue, so it goes out right after the command
        /// already in flight.
        /// </summary>
        public void SendNow(cCommand Command)
        {
            if (_Flash == null) _CommandList.Insert(0, Command);
        }

        public void SendNow(cCommand Command, string ID)
        {
            Command.ID = ID;
            SendNow(Command);
        }
        #endregion

        #region Zdarzenia
        /// <summary>
        /// A null handler means there are no subscribers, and nothing is posted. Post is
        /// asynchronous, so the worker never waits for a handler to finish.
        /// </summary>
        protected void PostCallback<A>(GenericEventHandler<A> handler, A args)
        {
            if (handler == null) return;
            syncContext.Post(new SendOrPostCallback(state => handler(this, args)), null);
        }

        public event GenericEventHandler<LogEventArgs> LogAdd;

        /// <summary>
        /// The timestamp is taken here, when the entry is created on the worker thread, not when
        /// the handler runs.
        /// </summary>
        private void _LogAdd(eLogType LogType, string LogText)
        {
            LogEventArgs args = new LogEventArgs();
            args.LogText = LogText;
            args.LogType = LogType;
            PostCallback(LogAdd, args);
        }

        public event GenericEventHandler<CommandCompletedEventArgs> CommandCompleted;

        private void _CommandCompleted(cCommand Command)
        {
            if (Command.CommandName == eCommandName.CMD_CFG_VERSION && Command.Status == eCommandStatus.Ok && Command.RcvData != null)
            {
                _DeviceVersion = new Version(((data_P_string)Command.RcvData).Value);
            }
            CommandCompletedEventArgs args = new CommandCompletedEventArgs();
            args.Command = Command;
            PostCallback(CommandCompleted, args);
        }

        public event GenericEventHandler<cFlash.ChangeStateEventArgs> FlashEvent;
        public event GenericEventHandler<EventArgs> Connected;
        public event GenericEventHandler<EventArgs> Disconnected;
        public event GenericEventHandler<EventArgs> EnterFlashMode;
        public event GenericEventHandler<EventArgs> ExitFlashMode;
        #endregion

        /// <summary>
        /// Stops the loop and waits up to 2 seconds for the current pass to finish, aborting the
        /// thread if it has not. Then closes the interface.
        /// </summary>
        public void Dispose()
        {
            thWork = false;
            if (thMain != null && thMain.IsAlive && !thMain.Join(2000)) thMain.Abort();
            if (CommInterface != null) CommInterface.Disconnect();
        }

        #region Statystyki komunikacji
        /// <summary>
        /// Byte and frame counters for the link, with transmit and receive speeds computed over a
        /// one-second window.
        /// </summary>
        public class cStatistics
        {
            public long FramesSend = 0;
            public long FramesRcv = 0;

            public void BytesSend(long Bytes)
            {
                _Send.AddBytes(Bytes);
            }

            public void BytesRcv(long Bytes)
            {
                _Rcv.AddBytes(Bytes);
            }

            /// <summary>
            /// Called by MainThread about once a second; TxSpeed and RxSpeed change only here.
            /// </summary>
            public void Calc()
            {
                _Send.Calc();
                _Rcv.Calc();
            }

            public double TxSpeed { get { return _Send.Speed; } }
            public double RxSpeed { get { return _Rcv.Speed; } }

            #region cSpeedCalc
            /// <summary>
            /// Keeps timestamped byte samples and turns those younger than one second into a
            /// bytes-per-second rate.
            /// </summary>
            class cSpeedCalc
            {
                class cSpeed : IComparable
                {
                    public long Bytes;
                    public DateTime Time = DateTime.Now;

                    public cSpeed(long Bytes)
                    {
                        this.Bytes = Bytes;
                    }

                    /// <summary>
                    /// Orders samples by the time they were added, so sorting puts the oldest
                    /// first.
                    /// </summary>
                    public int CompareTo(object obj)
                    {
                        return this.Time.CompareTo(((cSpeed)obj).Time);
                    }
                }

                private List<cSpeed> _list = new List<cSpeed>();
                private long Sum;
                private double _Speed;

                /// <summary>
                /// Drops samples at least one second old, sums the rest and divides by the time
                /// since the oldest remaining sample. For example, 300 bytes added 0.5 s ago and
                /// 100 bytes added 0.2 s ago give 400 / 0.5 = 800 bytes per second.
                /// </summary>
                public void Calc()
                {
                    long sum = 0;
                    // Walking backwards keeps the indices of items not yet visited valid while
                    // removing.
                    for (int i = _list.Count - 1; i >= 0; i--)
                    {
                        if (_list[i].Time.AddSeconds(1) <= DateTime.Now) _list.Remove(_list[i]);
                        else sum += _list[i].Bytes;
                    }
                    this.Sum = sum;

                    // obliczenia
                    if (_list.Count > 0)
                    {
                        _list.Sort();
                        TimeSpan time = DateTime.Now - _list[0].Time; // czas w sekundach
                        // Avoids dividing by a zero span when the oldest sample was added at this
                        // same instant.
                        if (time.TotalSeconds > 0)
                        {
                            this._Speed = this.Sum / time.TotalSeconds;
                        }
                        else
                        {
                            this._Speed = 0;
                        }
                    }
                    else
                    {
                        this._Speed = 0;
                    }
                }

                /// <summary>
                /// Each call adds one sample stamped with the current time; it shows in Speed after
                /// the next Calc.
                /// </summary>
                public void AddBytes(long Bytes)
                {
                    _list.Add(new cSpeed(Bytes));
                }

                public double Speed { get { return this._Speed; } }
            }
            #endregion

            private cSpeedCalc _Send = new cSpeedCalc();
            private cSpeedCalc _Rcv = new cSpeedCalc();
        }
        #endregion

        public class LogEventArgs : EventArgs
        {
            public eLogType LogType;
            public DateTime datetime = DateTime.Now;
            public string LogText = "";
        }

        /// <summary>
        /// Carries the finished command, whose Status, RcvData and NAKError describe the outcome.
        /// </summary>
        public class CommandCompletedEventArgs : EventArgs
        {
            public cCommand Command;
        }

        /// <summary>
        /// Handler shape for every event here, with the Dralerix instance as sender.
        /// </summary>
        public delegate void GenericEventHandler<A>(object sender, A args);
    }
}
