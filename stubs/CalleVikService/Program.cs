// Stand-in for the CalleVik account and storage service, written for this project (not the product's server).
// Serves on 127.0.0.1 what the plug-in's Connector calls: the login (an account's ClientConfig[]), and a
// cloud store of .upfb files kept in a folder per topic (list, chunked upload with thumbnail, share,
// private, rename). Every request is a POST of a JSON object; every answer is JSON {Flag, Message, Data}.
// Usage: mono CalleVikService.exe <port> [accounts.json] [storageFolder]
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace CalleVikService
{
    public static class Program
    {
        static readonly JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        static List<Dictionary<string, object>> accounts;
        static string storage;
        static string baseUrl;

        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: mono CalleVikService.exe <port> [accounts.json] [storageFolder]");
                return 2;
            }
            var accountsFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.json");
            storage = Path.GetFullPath(args.Length > 2 ? args[2] : "storage");
            Directory.CreateDirectory(storage);
            var root = (Dictionary<string, object>)json.DeserializeObject(File.ReadAllText(accountsFile));
            accounts = ((IEnumerable)root["Accounts"]).Cast<Dictionary<string, object>>().ToList();

            baseUrl = $"http://127.0.0.1:{port}/";
            var listener = new HttpListener();
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            Console.WriteLine($"CalleVik service stand-in on {baseUrl} ({accounts.Count} accounts, storage {storage})");

            // One request at a time: the store needs no locking.
            while (true)
            {
                var context = listener.GetContext();
                object answer;
                try
                {
                    answer = Handle(context);
                }
                catch (Exception e)
                {
                    answer = Answer(0, e.Message);
                }
                if (answer == null)
                    continue;
                var bytes = Encoding.UTF8.GetBytes(json.Serialize(answer));
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        static Dictionary<string, object> Answer(int flag, string message, object data = null)
        {
            return new Dictionary<string, object> { { "Flag", flag }, { "Message", message }, { "Data", data } };
        }

        static object Handle(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath.Trim('/');
            Console.WriteLine($"{context.Request.HttpMethod} /{path}");
            if (context.Request.HttpMethod == "GET" && path.StartsWith("file/"))
                return SendFile(context, path.Substring(5));

            Dictionary<string, object> body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = json.DeserializeObject(reader.ReadToEnd()) as Dictionary<string, object> ?? new Dictionary<string, object>();

            if (path == "login")
                return Login(Text(body, "UserName"), Text(body, "Password"));

            // Every storage call carries the signed-in user's name, password and current domain.
            var account = Find(Text(body, "User"), Text(body, "Password"));
            if (account == null)
                return Answer(0, "Unknown user or wrong password.");
            var user = Text(account, "UserName");
            var config = Configs(account).FirstOrDefault(c => Text(c, "Domain") == Text(body, "Domain"));
            if (config == null)
                return Answer(0, "No such domain for this account.");
            var topic = Text(body, "Topic");
            if (!SafeName(topic))
                return Answer(0, "Invalid topic.");
            var folder = Path.Combine(storage, topic);
            var names = body.ContainsKey("Names") && body["Names"] != null ? ((IEnumerable)body["Names"]).Cast<object>().Select(n => FileName(n as string)).ToArray() : new string[0];

            switch (path)
            {
                case "list": return List(folder, topic, user);
                case "upload": return Upload(folder, user, config, body);
                case "share": return SetPrivate(folder, user, names, false);
                case "private": return SetPrivate(folder, user, names, true);
                case "rename": return Rename(folder, user, names);
                default: return Answer(0, "Unknown service path: " + path);
            }
        }

        static string Text(Dictionary<string, object> d, string key) { return d.TryGetValue(key, out object v) && v != null ? v.ToString() : string.Empty; }

        static IEnumerable<Dictionary<string, object>> Configs(Dictionary<string, object> account) { return ((IEnumerable)account["Configs"]).Cast<Dictionary<string, object>>(); }

        static Dictionary<string, object> Find(string user, string password)
        {
            return accounts.FirstOrDefault(a => Text(a, "UserName") == user && Text(a, "Password") == password);
        }

        static object Login(string user, string password)
        {
            var account = Find(user, password);
            if (account == null)
                return Answer(0, "Unknown user or wrong password.");
            var configs = Configs(account).Select(c => new Dictionary<string, object>(c) { ["Service"] = baseUrl, ["Storage"] = baseUrl }).ToArray();
            return Answer(1, $"Welcome {Text(account, "UserName")}: {configs.Length} domain(s).", configs);
        }

        /// <summary>
        /// A file name is one path element; a stored file is "name/data.upfb" under its topic folder,
        /// beside "name/thumb.jpg" and "name/meta.json" (Owner, Private, Date).
        /// </summary>
        static bool SafeName(string name)
        {
            return !string.IsNullOrEmpty(name) && name != "." && name != ".." && name.Length <= 64 && name.IndexOfAny(Path.GetInvalidFileNameChars().Concat(new[] { '/', '\\', ':' }).ToArray()) < 0;
        }

        static string FileName(string name)
        {
            name = name ?? string.Empty;
            var i = name.IndexOf('/');
            return i < 0 ? name : name.Substring(0, i);
        }

        static Dictionary<string, object> Meta(string folder, string name)
        {
            var file = Path.Combine(folder, name, "meta.json");
            return File.Exists(file) ? (Dictionary<string, object>)json.DeserializeObject(File.ReadAllText(file)) : null;
        }

        static void WriteMeta(string folder, string name, Dictionary<string, object> meta)
        {
            File.WriteAllText(Path.Combine(folder, name, "meta.json"), json.Serialize(meta));
        }

        static object List(string folder, string topic, string user)
        {
            var files = new List<Dictionary<string, object>>();
            if (Directory.Exists(folder))
                foreach (var dir in Directory.GetDirectories(folder).OrderBy(d => d, StringComparer.Ordinal))
                {
                    var name = Path.GetFileName(dir);
                    var meta = Meta(folder, name);
                    var owner = meta == null ? null : Text(meta, "Owner");
                    // Another user's private file is not listed; another user's file is read-only.
                    if (meta == null || (bool)meta["Private"] && owner != user)
                        continue;
                    files.Add(new Dictionary<string, object> {
                        { "Name", name + "/data.upfb" }, { "Path", topic },
                        { "Size", (int)new FileInfo(Path.Combine(dir, "data.upfb")).Length }, { "Date", meta["Date"] },
                        { "Private", meta["Private"] }, { "ReadOnly", owner != user } });
                }
            return Answer(1, $"{files.Count} file(s) in {topic}.", files);
        }

        /// <summary>
        /// Chunk Index of Count, Base64 Data; Size is the whole file's length, Thumb (Base64 JPEG) comes
        /// with the last chunk. A file over the domain's SaveLimit is refused at its first chunk.
        /// </summary>
        static object Upload(string folder, string user, Dictionary<string, object> config, Dictionary<string, object> body)
        {
            var name = FileName(Text(body, "Name"));
            if (!SafeName(name))
                return Answer(0, "Invalid file name.");
            int index = Convert.ToInt32(body["Index"]), count = Convert.ToInt32(body["Count"]);
            long size = Convert.ToInt64(body["Size"]), limit = Convert.ToInt64(config["SaveLimit"]);
            if (size > limit)
                return Answer(0, $"File of {size} bytes is over the save limit of {limit} bytes.");
            var meta = Meta(folder, name);
            if (meta != null && Text(meta, "Owner") != user)
                return Answer(0, $"{name} belongs to another user.");

            Directory.CreateDirectory(folder);
            var part = Path.Combine(folder, $".{name}.{user}.part");
            var data = Convert.FromBase64String(Text(body, "Data"));
            using (var stream = new FileStream(part, index == 0 ? FileMode.Create : FileMode.Append))
                stream.Write(data, 0, data.Length);
            if (index < count - 1)
                return Answer(1, $"Chunk {index + 1}/{count} received.");

            if (new FileInfo(part).Length != size)
            {
                File.Delete(part);
                return Answer(0, "Upload incomplete: size mismatch.");
            }
            var dir = Path.Combine(folder, name);
            Directory.CreateDirectory(dir);
            File.Copy(part, Path.Combine(dir, "data.upfb"), true);
            File.Delete(part);
            File.WriteAllBytes(Path.Combine(dir, "thumb.jpg"), Convert.FromBase64String(Text(body, "Thumb")));
            WriteMeta(folder, name, new Dictionary<string, object> {
                { "Owner", user }, { "Private", Text(body, "Private") == "True" }, { "Date", (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds() } });
            return Answer(1, $"{name} saved ({size} bytes).");
        }

        static object SetPrivate(string folder, string user, string[] names, bool isPrivate)
        {
            foreach (var name in names)
            {
                var meta = SafeName(name) ? Meta(folder, name) : null;
                if (meta == null || Text(meta, "Owner") != user)
                    return Answer(0, $"{name}: no such file of yours.");
                meta["Private"] = isPrivate;
                WriteMeta(folder, name, meta);
            }
            return Answer(1, $"{names.Length} file(s) made {(isPrivate ? "private" : "shared")}.");
        }

        static object Rename(string folder, string user, string[] names)
        {
            if (names.Length != 2 || !SafeName(names[1]))
                return Answer(0, "Rename takes [old, new] with a valid new name.");
            var meta = SafeName(names[0]) ? Meta(folder, names[0]) : null;
            if (meta == null || Text(meta, "Owner") != user)
                return Answer(0, $"{names[0]}: no such file of yours.");
            if (Directory.Exists(Path.Combine(folder, names[1])))
                return Answer(0, $"{names[1]} exists already.");
            Directory.Move(Path.Combine(folder, names[0]), Path.Combine(folder, names[1]));
            return Answer(1, $"{names[0]} renamed to {names[1]}.");
        }

        /// <summary>
        /// GET /file/&lt;topic&gt;/&lt;name&gt;/(data.upfb|thumb.jpg): what a viewer loads from a shared file.
        /// </summary>
        static object SendFile(HttpListenerContext context, string path)
        {
            var parts = path.Split('/');
            var ok = parts.Length == 3 && SafeName(parts[0]) && SafeName(parts[1]) && (parts[2] == "data.upfb" || parts[2] == "thumb.jpg");
            var meta = ok ? Meta(Path.Combine(storage, parts[0]), parts[1]) : null;
            if (meta == null || (bool)meta["Private"])
                return Answer(0, "No such shared file.");
            var bytes = File.ReadAllBytes(Path.Combine(storage, parts[0], parts[1], parts[2]));
            context.Response.ContentType = parts[2] == "thumb.jpg" ? "image/jpeg" : "application/octet-stream";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
            return null;
        }
    }
}
