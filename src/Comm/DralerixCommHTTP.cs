using System.IO;
using System.Net;
using TorsaRen.CFG;
using TorsaRen.Helpers;

namespace TorsaRen.Comm
{
    /// <summary>
    /// Sends each frame in the body of a POST to the controller's HTTP server and puts the body of its
    /// answer into the receive buffer.
    /// </summary>
    public class DralerixCommHTTP : DralerixCommInterface
    {
        private string Host;
        private int Port;
        private string Login;
        private bool _Connected;

        public override void LoadCFG(mainConfig cfg)
        {
            Host = cfg.Connection.Host;
            Port = cfg.Connection.Port;
            Login = cHelpers.base64Encode(cfg.Connection.User + ":" + cfg.Connection.Password);
        }

        // HTTP has no lasting connection: the link counts as open until a request cannot reach the host.
        public override void Connect() { _Connected = true; }

        public override void Disconnect() { _Connected = false; }

        public override bool IsConnected { get { return _Connected; } }

        public override int DefaultTimeOut { get { return 2000; } }

        public override bool CanFlash { get { return false; } }

        public override string Information
        {
            get { return "HTTP: " + Host + ":" + Port.ToString() + ", ramek w kolejce: " + WaitingFrames.ToString(); }
        }

        protected override void SendData(byte[] Data)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://" + Host + ":" + Port.ToString() + "/");
            request.Method = "POST";
            request.ContentType = "application/octet-stream";
            request.Headers[HttpRequestHeader.Authorization] = "Basic " + Login;
            request.Timeout = DefaultTimeOut;
            try
            {
                using (Stream rq = request.GetRequestStream()) rq.Write(Data, 0, Data.Length);
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (MemoryStream body = new MemoryStream())
                {
                    response.GetResponseStream().CopyTo(body);
                    RxAdd(body.ToArray());
                }
            }
            catch (WebException ex)
            {
                HttpWebResponse response = ex.Response as HttpWebResponse;
                if (response == null)
                {
                    _Connected = false;
                    throw;
                }
                // Any other answer of the server leaves the buffer empty, so Dralerix waits and sends again.
                if (response.StatusCode == HttpStatusCode.Unauthorized) RxAdd(cFrame.WrongUserPassword);
                response.Close();
            }
        }
    }
}
