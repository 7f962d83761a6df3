/*
 * Shared setup for every suite. StartService launches the account service once per process under
 * mono and exports its address through CALLEVIK_SERVICE; Connect relies on that before any
 * ConnectGlobal logs in. NewDocument replaces the Grasshopper canvas document and the active Rhino
 * document together and keeps Utils.Doc in step with them. Settle and ConnectorOf bridge the
 * asynchronous broker traffic by sleeping and then waiting on scheduled solutions. Listener binds
 * its own queue on the topic exchange to capture raw packs. The assembly attribute turns off
 * parallel tests because these globals are shared.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using MessagePack;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using CalleVik.Connection;
using CalleVik.Parameter;
using CalleVik.Stream;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalleVik.Tests
{
    /// <summary>
    /// The test's part of the host: a fresh document per test, the service stand-in on a free local
    /// port (CALLEVIK_SERVICE points at it), a logged-in connector and a listener on the exchange.
    /// </summary>
    static class TestHost
    {
        /// <summary>
        /// It stays null until the first StartService call; after that the process lives until the
        /// app domain exits or unloads.
        /// </summary>
        static Process service;

        public static string StartService()
        {
            // Only the first call launches the process; later calls just return the exported
            // address.
            if (service == null)
            {
                var port = FreePort();
                var dir = AppDomain.CurrentDomain.BaseDirectory;
                // The storage folder name includes the port, so runs on different ports keep
                // separate storage.
                var storage = Path.Combine(Path.GetTempPath(), "callevik-storage-" + port);
                service = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(dir, "CalleVikService.exe")}\" {port} \"{Path.Combine(dir, "accounts.json")}\" \"{storage}\"")
                    { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
                // Reading both redirected streams asynchronously keeps the child from blocking on
                // full pipes.
                service.BeginOutputReadLine();
                service.BeginErrorReadLine();
                // Errors from Kill are swallowed, for example when the process has already exited.
                EventHandler stop = (s, e) => { try { service.Kill(); } catch (Exception) { } };
                AppDomain.CurrentDomain.ProcessExit += stop;
                AppDomain.CurrentDomain.DomainUnload += stop;
                Environment.SetEnvironmentVariable("CALLEVIK_SERVICE", $"http://127.0.0.1:{port}/");
                // Polls up to 100 times at 100 ms (about ten seconds), then carries on even if the
                // port never opened.
                for (int i = 0; i < 100 && !Listening(port); i++) Thread.Sleep(100);
            }
            return Environment.GetEnvironmentVariable("CALLEVIK_SERVICE");
        }

        public static int FreePort()
        {
            // Port 0 lets the OS choose a free port; the listener stops right away so that number
            // can be handed to the service.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static bool Listening(int port)
        {
            // A refused connection surfaces as a SocketException and counts as not yet listening.
            try { using (new TcpClient("127.0.0.1", port)) return true; } catch (SocketException) { return false; }
        }

        public static GH_Document NewDocument()
        {
            var doc = new GH_Document();
            // The canvas document, Rhino document and Utils.Doc are all replaced, so nothing from
            // an earlier test is visible.
            Instances.ActiveCanvas.Document = doc;
            Rhino.RhinoDoc.ActiveDoc = new Rhino.RhinoDoc();
            Utils.Doc = Rhino.RhinoDoc.ActiveDoc;
            return doc;
        }

        public static T Place<T>(GH_Document doc) where T : IGH_DocumentObject, new()
        {
            var component = new T();
            doc.AddObject(component, false);
            return component;
        }

        public static void Toggle(GH_Component component, int input, bool value)
        {
            // The input's first source must be a GH_BooleanToggle, or the cast throws. Both
            // objects are only expired, so callers must schedule a solution themselves.
            var toggle = (GH_BooleanToggle)component.Params.Input[input].Sources[0];
            toggle.Value = value;
            toggle.ExpireSolution(false);
            component.ExpireSolution(false);
        }

        /// <summary>
        /// A ConnectGlobal logged in (guest unless given) and connected to the local RabbitMQ, on
        /// its own sub-topic unless one is given (the topic is then "domain.subtopic").
        /// </summary>
        public static ConnectGlobal Connect(GH_Document doc, string subTopic = null, string user = null, string password = null)
        {
            StartService();
            var connect = new ConnectGlobal();
            connect.SetValue(Lang.Txt.OtherParams[17], subTopic ?? NewTopic());
            if (user != null)
            {
                connect.SetValue(Lang.Txt.UserName, user);
                connect.SetValue(Lang.Txt.Password, password);
            }
            doc.AddObject(connect, false);
            // Turning input 0 on and solving starts the login and the broker connection; the 5 s
            // wait covers the solutions this schedules.
            Toggle(connect, 0, true);
            doc.NewSolution(false);
            doc.WaitForScheduledSolutions(5000);
            return connect;
        }

        /// <summary>
        /// "t" followed by 12 hex digits of a new GUID, so each topic starts with a letter and
        /// collisions are unlikely.
        /// </summary>
        public static string NewTopic() { return "t" + Guid.NewGuid().ToString("N").Substring(0, 12); }

        /// <summary>
        /// The connector output once the solutions that connecting schedules have run (each clears
        /// it while it solves).
        /// </summary>
        public static Connector ConnectorOf(GH_Component connect)
        {
            connect.OnPingDocument()?.WaitForScheduledSolutions(5000);
            // Unwraps the first item of output 0; if the output is still empty, First throws.
            return (Connector)((Grasshopper.Kernel.Types.GH_ObjectWrapper)connect.Params.Output[0].VolatileData.AllData(true).First()).Value;
        }

        /// <summary>
        /// The item of the component's context menu with this text.
        /// </summary>
        public static System.Windows.Forms.ToolStripItem MenuItem(GH_Component component, string text)
        {
            // The drop-down is throwaway: the component fills it, and the first item whose text
            // matches exactly is returned. First throws when no item matches.
            var menu = new System.Windows.Forms.ToolStripDropDown();
            component.AppendMenuItems(menu);
            return menu.Items.Cast<System.Windows.Forms.ToolStripItem>().First(i => i.Text == text);
        }

        public static void Wire(GH_Component from, int output, GH_Component to, int input)
        {
            to.Params.Input[input].AddSource(from.Params.Output[output]);
        }

        public static void Settle(GH_Document doc, int ms = 500)
        {
            // The fixed sleep gives broker deliveries time to arrive; the wait of up to 5 s then
            // covers any solutions they scheduled.
            Thread.Sleep(ms);
            doc.WaitForScheduledSolutions(5000);
        }
    }

    /// <summary>
    /// A queue on the exchange that keeps every pack published under a routing pattern.
    /// </summary>
    sealed class Listener : IDisposable
    {
        readonly IConnection connection;
        readonly IModel channel;
        public readonly BlockingCollection<(string Key, byte[] Body)> Messages = new BlockingCollection<(string, byte[])>();

        public Listener(string pattern = "#")
        {
            connection = new ConnectionFactory { HostName = "127.0.0.1" }.CreateConnection();
            channel = connection.CreateModel();
            channel.ExchangeDeclare("callevik", ExchangeType.Topic);
            // The queue is server-named and auto-acked, and the default pattern "#" matches every
            // routing key.
            var queue = channel.QueueDeclare().QueueName;
            channel.QueueBind(queue, "callevik", pattern);
            var consumer = new EventingBasicConsumer(channel);
            consumer.Received += (s, e) => Messages.Add((e.RoutingKey, e.Body.ToArray()));
            channel.BasicConsume(queue, true, consumer);
        }

        /// <summary>
        /// The next pack whose routing key ends with key, or null after the timeout.
        /// </summary>
        public StreamPack Next(string key, int ms = 5000)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            // Each TryTake waits only for the time left until the deadline, clamped at zero.
            // Messages with other keys are discarded, not kept for later calls.
            while (Messages.TryTake(out var message, Math.Max(0, (int)(end - DateTime.Now).TotalMilliseconds)))
                if (message.Key.EndsWith("." + key))
                    return MessagePackSerializer.Deserialize<StreamPack>(message.Body);
            return null;
        }

        public void Dispose()
        {
            channel.Close();
            connection.Close();
        }
    }
}
