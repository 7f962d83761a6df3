/*
 * Defines three plain data holders with no logic: a record of client connection and limit
 * settings, a record of file metadata, and a generic result wrapper that pairs an integer flag and
 * a message with a typed payload. Every property simply reads or writes its backing field, so no
 * value is checked or normalized when it is assigned.
 */
using System.IO;

namespace CalleVik.Service
{
    /// <summary>
    /// Settings are not validated. Unset strings and the Regex array stay null, and every numeric
    /// limit stays zero until a caller assigns it.
    /// </summary>
    public class ClientConfig
    {
        string url;
        bool encrypt;
        int port;
        /// <summary>
        /// Kept apart from port, so the MQTT connection and the main port can be set to different
        /// values.
        /// </summary>
        int mqtt_port;
        string host;
        string hostName;
        string exchange;
        string user;
        string password;
        string nick;
        string domain;
        string domainName;
        Utils.RoleFlag role;
        int expire;
        int streamSize;
        int packSize;
        int publishLimit;
        int saveLimit;
        string[] regex;
        string service;
        string storage;

        public string Url { get => url; set => url = value; }
        public bool Encrypt { get => encrypt; set => encrypt = value; }
        public int Port { get => port; set => port = value; }
        public int MQTTPort { get => mqtt_port; set => mqtt_port = value; }
        public string Host { get => host; set => host = value; }
        public string HostName { get => hostName; set => hostName = value; }
        public string Exchange { get => exchange; set => exchange = value; }
        public string User { get => user; set => user = value; }
        public string Password { get => password; set => password = value; }
        public string Nick { get => nick; set => nick = value; }
        public string Domain { get => domain; set => domain = value; }
        public string DomainName { get => domainName; set => domainName = value; }
        public Utils.RoleFlag Role { get => role; set => role = value; }
        public int Expire { get => expire; set => expire = value; }
        public int StreamSize { get => streamSize; set => streamSize = value; }
        public int PackSize { get => packSize; set => packSize = value; }
        public int PublishLimit { get => publishLimit; set => publishLimit = value; }
        public int SaveLimit { get => saveLimit; set => saveLimit = value; }
        public string[] Regex { get => regex; set => regex = value; }
        public string Service { get => service; set => service = value; }
        public string Storage { get => storage; set => storage = value; }

    }
    /// <summary>
    /// Name and Path start as empty strings rather than null, so they can be read before
    /// assignment. Size and Date are plain ints that default to zero.
    /// </summary>
    public class FileDescription
    {
        string name = string.Empty;
        string path = string.Empty;
        int size;
        int date;
        /// <summary>
        /// The underscore prefixes are needed because private and readonly are C# keywords and
        /// cannot be used as bare field names.
        /// </summary>
        bool _private;
        bool _readOnly;

        public string Name { get => name; set => name = value; }
        public string Path { get => path; set => path = value; }
        public int Size { get => size; set => size = value; }
        public int Date { get => date; set => date = value; }
        public bool Private { get => _private; set => _private = value; }
        public bool ReadOnly { get => _readOnly; set => _readOnly = value; }
    }
    /// <summary>
    /// Generic result envelope. Data keeps the default of T, which is null for reference types,
    /// until it is set, whatever Flag holds.
    /// </summary>
    public class Return<T>
    {
        int flag;
        string message;
        T data;

        public int Flag { get => flag; set => flag = value; }
        public string Message { get => message; set => message = value; }
        public T Data { get => data; set => data = value; }
    }

}
