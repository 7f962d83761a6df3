/*
 * Builds curves from stream packs that arrive from a message broker and outputs them as a
 * Grasshopper curve tree, with a text log beside it. SolveInstance reads the Start toggle. When
 * Start is true it subscribes through the Connector and registers SynchronousConsumer as the
 * delivery callback. When it is false it cancels any running consumer and clears the received
 * data. SynchronousConsumer runs on the client's thread: it builds curves, updates receivedPacks
 * and pTree under packLock, then schedules a new solution. SolveInstance then copies the log and
 * the tree to the outputs under the same lock.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;

using Rhino.Geometry;

using MessagePack;
using RabbitMQ.Client.Events;

using CalleVik;
using CalleVik.Parameter;
using CalleVik.Stream;

namespace CalleVik.Subscribe
{
    /// <summary>
    /// Subscribe component. When starting the component, it setup it's own channel and subscribes to the defined exchange / topic / plugin / clinet
    /// and pulls for incoming stream packs.
    /// </summary>
    public class SubscribeCurve : GH_Component
    {
        #region private fields
        private Connector connector;
        private EventingBasicConsumer consumer;
        private bool cleanBool;
        private bool startBool;

        /// <summary>
        /// A fixed array of ten slots that is passed by ref to Utils.CreateLogEntry on every event
        /// and sent out whole as the Logger list.
        /// </summary>
        private string[] logs = new string[10];
        /// <summary>
        /// The order of this list sets the branch numbers in SortDataTree, since each pack gets the
        /// branch of its position.
        /// </summary>
        private List<StreamPack> receivedPacks = new List<StreamPack>();
        /// <summary>
        /// The consumer thread replaces this tree wholesale rather than editing it, and
        /// SolveInstance reads it only under packLock.
        /// </summary>
        private DataTree<Polyline> pTree = new DataTree<Polyline>();
        /// <summary>
        /// Guards receivedPacks, pTree and logs, which the consumer thread and the UI thread both
        /// change.
        /// </summary>
        private readonly object packLock = new object();

        #endregion

        public SubscribeCurve()
          : base("Subscribe Curve",
                "Subscribe Curve",
                "Create output curve from stream pack.",
                Utils.CATEGORY,
                "Start")
        {
        }

        #region register parameters
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new ConnectorParam(),
                "Connector", "C",
                " ",
                GH_ParamAccess.item);
            pManager.AddBooleanParameter("Clean", "CLN",
                "True -> Creates a new curve when new stream package is sent and update index reference.",
                GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Start", "R",
                "Create output curve from stream pack.",
                GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Logger", "L",
                "Logger",
                GH_ParamAccess.list);

            pManager.AddCurveParameter("Curves", "C",
                "Curves",
                GH_ParamAccess.tree);
        }

        #endregion

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // 1. Try to access the input
            if (!DA.GetData(0, ref connector)) return;
            if (!DA.GetData(1, ref cleanBool)) return;
            if (!DA.GetData(2, ref startBool)) return;

            // Returns before any subscribing or clean-up and before the outputs are set, so this
            // solution outputs nothing.
            if (connector.ConnectDirect == true)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Subscriber components doesn't work with Direct connection type!");
                return;
            }

            // 2. Subscriber Workflow
            if (startBool == true) // true -> get data from a broker
            {
                if (connector != null && connector.HaveConnection())
                {
                    // Passes the consumer field by ref so the connector can store the consumer it
                    // creates. SynchronousConsumer becomes the callback for each delivery. The log
                    // entry and the topic message are written only when this call returns true.
                    if (connector.SubscribeStream(" ", ref consumer, SynchronousConsumer, true))
                    {
                        lock (packLock)
                            Utils.CreateLogEntry(ref logs, "Subscriber to topic: " + connector.Topic + " ... New Connection is General Grasshopper Clients/ Streams!");

                        Message = "Topic: " + connector.Topic;
                    }
                }
                else
                {
                    lock (packLock)
                        Utils.CreateLogEntry(ref logs, "Subscriber connector not set.Please define connector first!");
                    Message = "Connection not set";
                }
            }
            else if (connector != null && connector.HaveConnection() && consumer != null && consumer.IsRunning)
            {
                foreach (var tag in consumer.ConsumerTags)
                {
                    connector.Channel.BasicCancel(tag);
                }
                lock (packLock)
                {
                    receivedPacks.Clear();
                    pTree.Clear();

                    Utils.CreateLogEntry(ref logs, "Subscriber to topic: " + connector.Topic + " ... Connection closed.");
                }

                Message = "Connection closed";
            }
            else
            {
                lock (packLock)
                {
                    receivedPacks.Clear();
                    pTree.Clear();
                    Utils.CreateLogEntry(ref logs, "Exchance not linked");
                }
                Message = "Connection closed";
            }

            // The consumer thread may be replacing pTree or writing to logs at the same moment, so
            // both are read under the lock.
            lock (packLock)
            {
                DA.SetDataList(0, logs);

                DA.SetDataTree(1, pTree);
            }

        }


        /// <summary>
        /// Runs on the message client's thread for each delivery. It deserialises a StreamPack,
        /// builds its curves, merges the pack into the received list and schedules a recompute. Any
        /// exception ends that message and is written to the log.
        /// </summary>
        private void SynchronousConsumer(ReadOnlyMemory<byte> message)
        {
            try
            {
                StreamPack pack = MessagePackSerializer.Deserialize<StreamPack>(message);

                // With Clean true, packs whose Session equals the connector's own Session are
                // skipped. With Clean false, every pack goes through. For example, with Clean true
                // and connector session S, a pack from S is ignored and a pack from T is
                // processed.
                if (pack.Session != connector.Session || cleanBool == false)
                {
                    if (pack.Create != null)
                    {
                        // Each item is cast to StreamCurve and built with the pack's unit before
                        // the lock is taken, so its Geometry exists when SortDataTree reads it.
                        foreach (var i in pack.Create)
                        {
                            ((StreamCurve)i).Create(pack.Unit);
                        }
                        lock (packLock)
                            Utils.CreateLogEntry(ref logs, "Received" + pack.Create.Count.ToString() + " new curve(s) from " + pack.Nick);
                    }

                    lock (packLock)
                    {
                        // 2. Sort the item into the pTree
                        connector.SortStream(ref receivedPacks, pack);

                        // The whole tree is rebuilt from every received pack on each message, then
                        // copied into a new DataTree that replaces the field.
                        pTree = new DataTree<Polyline>(SortDataTree());
                    }

                    // Called outside the lock, so the scheduled solution can take packLock without
                    // waiting on this thread.
                    UpdateSolution();
                }

            }
            catch (Exception ex)
            {
                lock (packLock)
                    Utils.CreateLogEntry(ref logs, ex.Message);
                // A solution is scheduled after a failure too, so the Logger output shows the
                // exception message.
                UpdateSolution();
            }
        }

        private void UpdateSolution()
        {
            // Schedules a solution 1 ms ahead. Its callback expires this component without
            // solving, so the scheduled solution recomputes it. Nothing happens when the component
            // is not in a document.
            OnPingDocument()?.ScheduleSolution(1, ScheduleCallback);
        }

        /// <summary>
        /// Gives each pack one branch numbered by its list position. Packs A with 2 curves, B with
        /// no Create list and C with 1 curve give branch {0} with 2 polylines, no {1}, and {2} with
        /// 1 polyline.
        /// </summary>
        private DataTree<Polyline> SortDataTree()
        {
            DataTree<Polyline> dataTree = new DataTree<Polyline>();

            int index = 0;

            foreach (var item in receivedPacks)
            {
                GH_Path path = new GH_Path(index); index++;

                // A pack without curves keeps its branch number but adds nothing.
                if (item.Create == null)
                    continue;

                foreach (StreamCurve poly in item.Create)
                {
                    dataTree.Add(poly.Geometry, path);
                }
            }

            return dataTree;
        }

        #region override methods
        public override bool AppendMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendRuntimeMessages(menu);
            Menu_AppendPreviewItem(menu);

            Menu_AppendCustomItem(menu, Utils.CreateHeader("Connector Settings"));
            Menu_AppendItem(menu, "Force Sync Connection Settings(IP and Port)", SyncClick).Image = Resources.TriggerInput_24x24;
            Menu_AppendItem(menu, "Clear Received Data", ClearDataClick).Image = Resources.purgeGeometry;

            return true;
        }
        private void SyncClick(object sender, EventArgs e)
        {
            if (connector != null)
            {
                connector.Sync();
            }
        }
        private void ClearDataClick(object sender, EventArgs e)
        {
            lock (packLock)
            {
                // Clears under the same lock the consumer uses, then schedules a solution so the
                // outputs empty out.
                receivedPacks.Clear();
                pTree.Clear();

                Utils.CreateLogEntry(ref logs, "Cleared incmoing pack");
            }
            UpdateSolution();
        }

        #endregion
        #region GH_OnComponentEvents

        public override void AddedToDocument(GH_Document document)
        {
            // Index 2 is the Start input.
            Utils.AddToggleInput(Params, Attributes, 2);
        }
        public override void RemovedFromDocument(GH_Document document)
        {
            // Stops deliveries to a component that has left the document. The received data is
            // left as it is.
            if (connector != null && connector.HaveConnection() && consumer != null && consumer.IsRunning)
            {
                foreach (var tag in consumer.ConsumerTags)
                {
                    connector.Channel.BasicCancel(tag);
                }
            }
        }
        #endregion
        #region ScheduleCallback
        private void ScheduleCallback(GH_Document doc)
        {
            ExpireSolution(false);
        }
        #endregion
        #region [Icon and Guid]
        protected override Bitmap Icon => Resources.SubscribeCurveV2;
        public override Guid ComponentGuid
        {
            get { return new Guid("ABA728DC-4DE7-417E-BDB4-7BC16CDC2ECF"); }
        }
        #endregion
    }
}
