using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace CalleVik.Parameter
{
    /// <summary>
    /// The Connector's calls to the CalleVik service: the login, which gives the account's
    /// ClientConfig[], and the cloud store of the current topic. Each call POSTs a JSON object and
    /// reads a JSON Service.Return {Flag (1 done, 0 refused), Message, Data}. The login goes to the
    /// address in the environment variable CALLEVIK_SERVICE (else Lang.Txt.ServiceURL); the other
    /// calls go to the config's Storage (list, upload) or Service (share, private, rename) address.
    /// </summary>
    public partial class Connector
    {
        const int ChunkSize = 256 * 1024;
        static readonly JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        // The password of the signed-in account, sent with every storage call.
        string loginPassword;
        List<Service.FileDescription> fileList = new List<Service.FileDescription>();

        /// <summary>
        /// The files of the current topic, as of the last GetFileList.
        /// </summary>
        public List<Service.FileDescription> FileList => fileList;

        static string ServiceAddress()
        {
            var address = Environment.GetEnvironmentVariable("CALLEVIK_SERVICE");
            return string.IsNullOrEmpty(address) ? Lang.Txt.ServiceURL : address;
        }

        /// <summary>
        /// Logs in with UserName and Password. On success the configs and the user are set, then
        /// log gets the service's message with level 1 and OnLogin is raised; otherwise both are
        /// cleared and log gets the reason with level 0.
        /// </summary>
        public void GetClientConfig(Action<string, int> log)
        {
            var answer = Post<Service.ClientConfig[]>(ServiceAddress(), Program.S.ClientConfig.LoginPath,
                new Dictionary<string, object> { { "UserName", UserName }, { "Password", Password } });
            if (answer.Flag == 1 && answer.Data != null && answer.Data.Length > 0)
            {
                clientConfig = answer.Data;
                currentUser = UserName;
                loginPassword = Password;
                log?.Invoke(answer.Message, 1);
                OnLogin?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                clientConfig = new Service.ClientConfig[0];
                currentUser = null;
                loginPassword = null;
                fileList = new List<Service.FileDescription>();
                log?.Invoke(answer.Message, 0);
            }
        }

        /// <summary>
        /// Fetches the file list of Topic into FileList, then calls done with the service's message.
        /// </summary>
        public void GetFileList(Action<string> done = null)
        {
            fileList = ListFiles(Topic, out string message);
            done?.Invoke(message);
        }

        /// <summary>
        /// The file list of any topic, leaving FileList as it is.
        /// </summary>
        public async Task<List<Service.FileDescription>> SearchFileList(Action<string> status, string topic)
        {
            string message = null;
            var files = await Task.Run(() => ListFiles(topic, out message));
            status?.Invoke(message);
            return files;
        }

        List<Service.FileDescription> ListFiles(string topic, out string message)
        {
            if (!HaveLogin())
            {
                message = Lang.Txt.Login;
                return new List<Service.FileDescription>();
            }
            var answer = Post<Service.FileDescription[]>(CurrentClientConfig().Storage, Program.S.ClientConfig.ListPath, Request(topic));
            message = answer.Message;
            return answer.Flag == 1 && answer.Data != null ? answer.Data.ToList() : new List<Service.FileDescription>();
        }

        /// <summary>
        /// Calls a Service path (share, private: names are the files; rename: [old, new]) on the
        /// files of Topic. arg is not used by the service (callers pass null).
        /// </summary>
        public async Task<bool> SetService(string servicePath, object arg, string[] names, Action<string> status)
        {
            if (!HaveLogin())
            {
                status?.Invoke(Lang.Txt.Login);
                return false;
            }
            var body = Request(Topic);
            body["Names"] = names;
            var address = CurrentClientConfig().Service;
            var answer = await Task.Run(() => Post<object>(address, servicePath, body));
            status?.Invoke(answer.Message);
            return answer.Flag == 1;
        }

        /// <summary>
        /// Uploads data as fileName to Topic in chunks of ChunkSize bytes; the last chunk carries
        /// the JPEG thumbnail. status gets the service's message after each chunk. The service
        /// refuses a file over the config's SaveLimit.
        /// </summary>
        public async Task<bool> UploadChunkService(string uploadPath, string fileName, bool isPrivate, byte[] data, byte[] jpegThumb, Action<string> status)
        {
            if (!HaveLogin())
            {
                status?.Invoke(Lang.Txt.Login);
                return false;
            }
            var address = CurrentClientConfig().Storage;
            int count = Math.Max(1, (data.Length + ChunkSize - 1) / ChunkSize);
            for (int i = 0; i < count; i++)
            {
                var body = Request(Topic);
                body["Name"] = fileName;
                body["Private"] = isPrivate;
                body["Size"] = data.Length;
                body["Index"] = i;
                body["Count"] = count;
                body["Data"] = Convert.ToBase64String(data, i * ChunkSize, Math.Min(ChunkSize, data.Length - i * ChunkSize));
                if (i == count - 1)
                    body["Thumb"] = Convert.ToBase64String(jpegThumb ?? new byte[0]);
                var answer = await Task.Run(() => Post<object>(address, uploadPath, body));
                status?.Invoke(answer.Message);
                if (answer.Flag != 1)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The fields every storage call carries: the account, the current domain and the topic.
        /// </summary>
        Dictionary<string, object> Request(string topic)
        {
            return new Dictionary<string, object> { { "User", currentUser }, { "Password", loginPassword }, { "Domain", CurrentClientConfig().Domain }, { "Topic", topic } };
        }

        /// <summary>
        /// POSTs body as JSON to address + path and reads the answer. A failed call (no service, bad
        /// address, timeout) comes back as Flag 0 with the error's message.
        /// </summary>
        static Service.Return<T> Post<T>(string address, string path, Dictionary<string, object> body)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create((address ?? string.Empty).TrimEnd('/') + "/" + path);
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Timeout = 10000;
                request.Proxy = null;
                var bytes = Encoding.UTF8.GetBytes(serializer.Serialize(body));
                request.ContentLength = bytes.Length;
                using (var stream = request.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    return serializer.Deserialize<Service.Return<T>>(reader.ReadToEnd()) ?? new Service.Return<T> { Message = path };
            }
            catch (Exception e)
            {
                return new Service.Return<T> { Flag = 0, Message = e.Message };
            }
        }
    }
}
