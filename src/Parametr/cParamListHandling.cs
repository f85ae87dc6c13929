/*
 * Reads or writes a controller's whole parameter set over a shared Dralerix command channel, and
 * saves or loads such a set as a password-protected zip of BinaryFormatter entries. ReadAll and
 * WriteAll only request the configuration version. The CommandCompleted handler turns the version
 * into a list of parameter ids, sends one command per parameter, and moves each parameter's status
 * until all of them are finished. Mode, ParamList and _WithCalib are shared between those calls
 * and the handler. Events are posted to the SynchronizationContext captured at construction, and
 * Dispose unhooks the handler.
 */
using System.Threading;
using System.Runtime.CompilerServices;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Web;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.Zip;
using TorsaRen.Command;
using TorsaRen.Helpers;

namespace TorsaRen.Parametr
{
    public class cParamListHandling : IDisposable
    {
        /// <summary>
        /// Every event is posted to this context. PostCallback calls Post on it without a null
        /// check, so the object must be created on a thread that has a context.
        /// </summary>
        SynchronizationContext syncContext;

        public delegate void GenericEventHandler<A>(object sender, A args);

        /// <summary>
        /// Subscribes to the channel's completions straight away; only Dispose removes the
        /// subscription.
        /// </summary>
        public cParamListHandling(TorsaRen.Dralerix dralerix)
        {
            syncContext = SynchronizationContext.Current;
            this.dralerix = dralerix;
            this.dralerix.CommandCompleted += new TorsaRen.Dralerix.GenericEventHandler<TorsaRen.Dralerix.CommandCompletedEventArgs>(dralerix_CommandCompleted);
        }

        private TorsaRen.Dralerix dralerix;
        public cParamList ParamList = null;

        /// <summary>
        /// Decides what a reply means: in Read mode replies carry data, in Write mode they confirm
        /// a save.
        /// </summary>
        public eMode Mode = eMode.Undefined;

        bool _WithCalib = false;

        /// <summary>
        /// A time-based tag that is stamped on every command this instance sends. The handler
        /// ignores any completion without it, so other users of the same Dralerix are not mixed in.
        /// </summary>
        string IDT = "PLH_" + DateTime.Now.ToString("yyyyMMddHHmmssfffff");
        void dralerix_CommandCompleted(object sender, TorsaRen.Dralerix.CommandCompletedEventArgs args)
        {
            if (args.Command.ID == IDT)
            {
                if (args.Command.CommandName == eCommandName.CMD_CFG_VERSION)
                {
                    Version vrs = null;
                    byte[] CidList = new byte[0];
                    // If the version text does not parse or no id list can be built for it, only
                    // Error is raised and no parameter command is sent.
                    try
                    {
                        vrs = new Version(args.Command.RcvData.ToString());
                        CidList = cParamList.GetParamZestaw(vrs, _WithCalib);
                    }
                    catch
                    {
                        PostCallback(_Error, EventArgs.Empty);
                        return;
                    }
                    // Read builds a fresh list from the controller's ids. It marks each parameter
                    // ToLoad with its Data cleared before sending that parameter's read command,
                    // so progress counts start from zero.
                    if (Mode == eMode.Read)
                    {
                        ParamList = new cParamList(CidList);
                        ParamList.Info.Wersja = vrs;
                        for (int i = 0; i < ParamList.Count; i++)
                        {
                            ParamList[i].Status = eParamStatus.ToLoad;
                            ParamList[i].Data = null;
                            var cmd = ParamList[i].ReadCMD();
                            cmd.ID = IDT;
                            dralerix.SendNow(cmd);
                        }
                        PostCallback(_ParamChanged, EventArgs.Empty);
                    }
                    // Write reuses the existing ParamList, which must already be filled by a read
                    // or a file load. Parameters without Data become Error. Those whose write id
                    // is in the controller's list are sent, and the rest are marked Saved without
                    // sending anything.
                    if (Mode == eMode.Write)
                    {
                        for (int i = 0; i < ParamList.Count; i++)
                        {
                            if (ParamList[i].Data == null)
                            {
                                ParamList[i].Status = eParamStatus.Error;
                                continue;
                            }
                            if (Check(CidList, ParamList[i].WriteCid.Cmd3))
                            {
                                ParamList[i].Status = eParamStatus.ToSave;
                                dralerix.SendNow(ParamList[i].WriteCMD(), IDT);
                            }
                            else
                            {
                                ParamList[i].Status = eParamStatus.Saved;
                            }
                        }
                        PostCallback(_ParamChanged, EventArgs.Empty);
                    }
                }
                // A parameter reply is matched by its command id together with Mode, because a
                // parameter has separate read and write ids. A non-Ok status clears Data and marks
                // the parameter Error in either mode.
                if (ParamList != null)
                {
                    var cid = ParamList[args.Command.Cid, Mode];
                    if (cid != null)
                    {
                        if (args.Command.Status == eCommandStatus.Ok)
                        {
                            if (Mode == eMode.Read)
                            {
                                cid.Data = args.Command.RcvData;
                                cid.Status = eParamStatus.Loaded;
                            }
                            if (Mode == eMode.Write)
                            {
                                cid.Status = eParamStatus.Saved;
                            }
                        }
                        else
                        {
                            cid.Data = null;
                            cid.Status = eParamStatus.Error;
                        }
                        PostCallback(_ParamChanged, EventArgs.Empty);

                        // The operation ends once every parameter is finished. For example, 10
                        // parameters with 7 Loaded and 3 Error give 10 = 7 + 3, so
                        // OperationCompleted is raised.
                        if (((Mode == eMode.Read) && (ParamList.Count == (ParamList.CountByStatus(eParamStatus.Loaded) + ParamList.CountByStatus(eParamStatus.Error)))))
                        {
                            PostCallback(_OperationCompleted, EventArgs.Empty);
                        }

                        if (((Mode == eMode.Write) && (ParamList.Count == (ParamList.CountByStatus(eParamStatus.Saved) + ParamList.CountByStatus(eParamStatus.Error)))))
                        {
                            PostCallback(_OperationCompleted, EventArgs.Empty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clearing ParamList keeps progress at 0 until the version reply builds the new list.
        /// </summary>
        public void ReadAll(bool WithCalib)
        {
            ParamList = null;
            this.Mode = eMode.Read;
            _WithCalib = WithCalib;
            this.dralerix.SendNow(cCommand.GetCmd(eCommandName.CMD_CFG_VERSION), IDT);
        }

        /// <summary>
        /// Unlike ReadAll, keeps ParamList, because its Data is what gets written.
        /// </summary>
        public void WriteAll(bool WithCalib)
        {
            Mode = eMode.Write;
            _WithCalib = WithCalib;
            this.dralerix.SendNow(cCommand.GetCmd(eCommandName.CMD_CFG_VERSION), IDT);
        }

        /// <summary>
        /// Linear search for the byte d; an empty array gives false.
        /// </summary>
        bool Check(byte[] data, byte d)
        {
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] == d)
                { return true; }

            }
            return false;
        }

        public double PercentageOfCompletion
        {
            get
            {
                // ReadAll empties the list until the controller's version arrives.
                if (ParamList == null) return 0;
                // Finished parameters over all parameters, times 100. For example, 40 parameters
                // with 30 Loaded and 2 Error give 32 / 40 * 100 = 80. An empty list gives 0/0,
                // which is NaN in double arithmetic.
                switch (this.Mode)
                {
                    case eMode.Read:
                        return ((double)(ParamList.CountByStatus(eParamStatus.Error) + ParamList.CountByStatus(eParamStatus.Loaded)) / ParamList.Count) * 100d;
                     case eMode.Write:
                        return ((double)(ParamList.CountByStatus(eParamStatus.Error) + ParamList.CountByStatus(eParamStatus.Saved)) / ParamList.Count) * 100d;
                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// The same password is used for writing and reading, so files made by SaveToFile open in
        /// GetInfoFromFile and LoadFromStream.
        /// </summary>
        string zipPassword = "123";
        /// <summary>
        /// Returns the header of a settings file without loading its parameters. The result is null
        /// if no entry is named info or if any step throws, since the catch swallows every error.
        /// </summary>
        public cParamList.sInfo? GetInfoFromFile(string file)
        {
            cParamList.sInfo? ret = null;
            BinaryFormatter bin = new BinaryFormatter();
            // Restricts the types the formatter may build, as described on cParamFileBinder.
            bin.Binder = new cParamFileBinder();
            ZipInputStream _inputStream = null;
            try
            {
                _inputStream = new ZipInputStream(File.OpenRead(file));
                _inputStream.Password = zipPassword;
                ZipEntry entry;
                while ((entry = _inputStream.GetNextEntry()) != null)
                {
                    // Each entry is copied in 2048-byte chunks into memory and rewound, so
                    // deserialization starts at the entry's first byte. The name is matched after
                    // the folder part is dropped.
                    MemoryStream _memStream = new MemoryStream();
                    Byte[] _data = new Byte[2048];
                    int size = _inputStream.Read(_data, 0, _data.Length);
                    while (size > 0)
                    {
                        _memStream.Write(_data, 0, size);
                        size = _inputStream.Read(_data, 0, _data.Length);
                    }
                    _memStream.Position = 0;
                    if (Path.GetFileName(entry.Name) == "info")
                    {
                        ret = (cParamList.sInfo)bin.Deserialize(_memStream);
                        break;
                    }
                }
            }
            catch
            {
            }
            finally
            {
                if (_inputStream != null) _inputStream.Dispose();
            }
            return ret;
        }

        /// <summary>
        /// Replaces ParamList with the file's contents. The entry named info fills Info, and every
        /// other entry is read as one cParametr. An entry that fails to deserialize is skipped
        /// without notice.
        /// </summary>
        public void LoadFromStream(Stream stream)
        {
            ParamList = new cParamList(new byte[0]);
            ParamList.Clear();
            BinaryFormatter bin = new BinaryFormatter();
            bin.Binder = new cParamFileBinder();
            ZipInputStream _inputStream = null;
            try
            {
                _inputStream = new ZipInputStream(stream);
                _inputStream.Password = zipPassword;
                ZipEntry entry; 
                while ((entry = _inputStream.GetNextEntry()) != null)
                {
                    MemoryStream _memStream = new MemoryStream();
                    Byte[] _data = new Byte[2048];
                    int size = _inputStream.Read(_data, 0, _data.Length);
                    while (size > 0)
                    {
                        _memStream.Write(_data, 0, size);
                        size = _inputStream.Read(_data, 0, _data.Length);
                    }
                    _memStream.Position = 0;
                    if (Path.GetFileName(entry.Name) == "info")
                    {
                        ParamList.Info = (cParamList.sInfo)bin.Deserialize(_memStream);
                    }
                    else
                    {
                        try
                        {
                            cParametr prm = (cParametr)bin.Deserialize(_memStream);
                            // cCommand later creates a DataType as an IBaseData, so a setting of any other type is skipped.
                            if (typeof(TorsaRen.Data.IBaseData).IsAssignableFrom(prm.DataType)) ParamList.Add(prm);
                        }
                        catch
                        {
                        }
                    }
                }
                if (ParamList.Info.Wersja == null)
                {
                    ParamList.Info.Wersja = new Version("0.0.0.0");
                }
            }
            catch
            {
                // No exception leaves this method. A null ParamList is how a failed load shows.
                ParamList = null;
            }
            finally
            {
                if (_inputStream != null) _inputStream.Dispose();
            }
        }

        public void LoadFromFile(string file)
        {
            LoadFromStream(File.OpenRead(file));
        }

        /// <summary>
        /// Writes info first, then one entry per parameter in list order. The loader relies only on
        /// the name info, so the param_ names are not read back. ParamList must be non-null, and
        /// exceptions propagate after the stream is disposed.
        /// </summary>
        public void SaveToFile(string file)
        {
            var outputStream = new ZipOutputStream(File.Create(file));
            try
            {
                outputStream.Password = zipPassword;

                outputStream.PutNextEntry(new ZipEntry("info"));
                MemoryStream buff = new MemoryStream();
                BinaryFormatter bin = new BinaryFormatter();
                bin.Serialize(buff, ParamList.Info);
                var b2 = buff.ToArray();
                outputStream.Write(b2, 0, b2.Length);

                for (int i = 0; i < ParamList.Count; i++)
                {
                    outputStream.PutNextEntry(new ZipEntry("param_"+i.ToString()+".param"));
                    buff = new MemoryStream();
                    bin.Serialize(buff, ParamList[i]);
                    b2 = buff.ToArray();
                    outputStream.Write(b2, 0, b2.Length);
                }
                // Finish writes the zip's closing directory; without it the archive cannot be
                // listed.
                outputStream.Finish();
            }
            finally
            {
                outputStream.Dispose();
            }
        }

        /// <summary>
        /// A settings file is read with BinaryFormatter, which may build only this library's types, Version
        /// and the holder that stands for a Type; any other class named in the file stops the read.
        /// </summary>
        class cParamFileBinder : SerializationBinder
        {
            /// <summary>
            /// The assembly name stored in the file is ignored. The type name is looked up first in
            /// cParametr's assembly and then in the assembly that holds Version, and an unknown
            /// name also throws.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type t = typeof(cParametr).Assembly.GetType(typeName) ?? typeof(Version).Assembly.GetType(typeName);
                if (t != null && (t.Assembly == typeof(cParametr).Assembly || t == typeof(Version) || t.FullName == "System.UnitySerializationHolder")) return t;
                throw new SerializationException("Niedozwolony typ w pliku: " + typeName);
            }
        }

        /// <summary>
        /// Does nothing when there are no subscribers. The delegate is taken at call time and run
        /// later on the captured context, not inside the channel's completion callback.
        /// </summary>
        protected void PostCallback<A>(GenericEventHandler<A> handler, A args)
        {
            if (handler == null) { return; }
            this.syncContext.Post(state => handler(this, args), null);
        }

        /// <summary>
        /// Synchronized accessors lock the instance, so subscriptions made from several threads do
        /// not overwrite each other.
        /// </summary>
        public event GenericEventHandler<EventArgs> ParamChanged 
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this._ParamChanged += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this._ParamChanged -= value; }
        }

        GenericEventHandler<EventArgs> _ParamChanged;
        public event GenericEventHandler<EventArgs> OperationCompleted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this._OperationCompleted += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this._OperationCompleted -= value; }
        }

        GenericEventHandler<EventArgs> _OperationCompleted;
        public event GenericEventHandler<EventArgs> Error
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this._Error += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this._Error -= value; }
        }
        GenericEventHandler<EventArgs> _Error;

        /// <summary>
        /// A new delegate with the same target and method compares equal, so this removes the one
        /// added in the constructor. Without it the channel keeps calling this object.
        /// </summary>
        public void Dispose()
        {
            dralerix.CommandCompleted -= new TorsaRen.Dralerix.GenericEventHandler<TorsaRen.Dralerix.CommandCompletedEventArgs>(dralerix_CommandCompleted);
        }
    }
}
