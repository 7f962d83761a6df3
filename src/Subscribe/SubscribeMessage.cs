/*
 * A Grasshopper component that subscribes to a topic through a Connector and shows each raw
 * message as text in a ten-slot log. SolveInstance starts or cancels the consumer according to the
 * toggle input. Operation runs on the consumer thread: it decodes the bytes, adds them to the log
 * under var_lock and schedules a solution. The solution's callback expires the component, so
 * SolveInstance then sends the log to the only output.
 */
namespace CalleVik.Subscribe
{
    using System;
    using System.Drawing;
    using System.Text;
    using System.Windows.Forms;
    using Grasshopper;
    using Grasshopper.Kernel;
    using RabbitMQ.Client.Events;
    using CalleVik.Parameter;

    public class SubscribeMessage : GH_Component
    {
        private Connector par_conn = null;
        /// <summary>
        /// Kept so that turning the toggle off, or removing the component, can cancel its consumer
        /// tags.
        /// </summary>
        private EventingBasicConsumer eve_cons = null;
        private bool par_init = false;
        private string[] var_info = new string[10];
        /// <summary>
        /// Guards var_info, which the consumer thread and the UI thread both change.
        /// </summary>
        private readonly object var_lock = new object ();

        public SubscribeMessage() : base (Lang.Get.name006 (), Lang.Get.name006 (), Lang.Get.description006 (), CalleVik.Utils.CATE, CalleVik.Utils.SUBCATE_SUBSCRIBE)
        {
        }

        protected override void RegisterInputParams (GH_InputParamManager pManager)
        {
            pManager.AddParameter (new ConnectorParam (), Lang.Get.name013 (), Lang.Get.nickname013 (), Lang.Get.owner013 (), GH_ParamAccess.item);
            // The toggle defaults to false, so nothing is subscribed until it is switched on.
            pManager.AddBooleanParameter (CalleVik.Utils.SUBCATE_SUBSCRIBE, Lang.Get.nickname023 (), Lang.Get.description006 (), GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams (GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter (Lang.Get.name031 (), Lang.Get.nickname006 (), Lang.Get.owner024 (), GH_ParamAccess.list);
        }

        protected override void SolveInstance (IGH_DataAccess DA)
        {
            if (!DA.GetData (0, ref par_conn))
                return;
            if (!DA.GetData (1, ref par_init))
                return;
            
            // Direct connections only raise a warning and return, before any subscription or log
            // change.
            if (par_conn.ConnectDirect)
            {
                AddRuntimeMessage (GH_RuntimeMessageLevel.Warning, Lang.Get.message002 ());
                return;
            }

            if (par_init)
            {
                if (par_conn != null && par_conn.HaveConnection ())
                {
                    // The log and Message change only when SubscribeStream returns true.
                    if (par_conn.SubscribeStream (Lang.Get.owner025 (), ref eve_cons, Operation, false))
                    {
                        lock (var_lock)
                            Utils.CreateLogEntry (ref var_info, Lang.Get.message003 () + par_conn.Topic + Lang.Get.message004 ());
                        Message = Lang.Get.message005 () + par_conn.Topic;
                    }
                }
                else
                {
                    lock (var_lock)
                        Utils.CreateLogEntry (ref var_info, Lang.Get.message006 ());
                    Message = Lang.Get.message001 ();
                }
            }
            else
            {
                // Only a running consumer is cancelled; either way a log entry is added and
                // Message shows the stopped state.
                if (par_conn != null && par_conn.HaveConnection () && eve_cons != null && eve_cons.IsRunning)
                {
                    foreach (var tag in eve_cons.ConsumerTags)
                        par_conn.Channel.BasicCancel (tag);
                    lock (var_lock)
                        Utils.CreateLogEntry (ref var_info, Lang.Get.message003 () + par_conn.Topic + Lang.Get.message007 ());
                    Message = Lang.Get.message008 ();
                }
                else
                {
                    lock (var_lock)
                        Utils.CreateLogEntry (ref var_info, Lang.Get.message009 ());
                    Message = Lang.Get.message008 ();
                }
            }

            // Read under the lock so a message arriving on the consumer thread cannot change the
            // log while it is handed to the output.
            lock (var_lock)
                DA.SetDataList (0, var_info);
        }

        /// <summary>
        /// The payload is not deserialized: its bytes are decoded with the system default encoding,
        /// and whatever text results becomes one log entry.
        /// </summary>
        private void Operation(ReadOnlyMemory<byte> memory)
        {
            lock (var_lock)
                Utils.CreateLogEntry (ref var_info, Encoding.Default.GetString(memory.ToArray()));
            Solve ();
        }

        public override void AddedToDocument (GH_Document document)
        {
            Utils.AddToggleInput (Params, Attributes, 1);
        }

        public override void RemovedFromDocument (GH_Document document)
        {
            if (par_conn != null && par_conn.HaveConnection () && eve_cons != null && eve_cons.IsRunning)
            {
                foreach (var tag in eve_cons.ConsumerTags)
                    par_conn.Channel.BasicCancel (tag);
            }
        }

        public override bool AppendMenuItems (ToolStripDropDown menu)
        {
            Menu_AppendRuntimeMessages (menu);
            Menu_AppendCustomItem (menu, Utils.CreateHeader (Lang.Get.name028 ()));
            Menu_AppendItem (menu, Lang.Get.name016 (), Refresh_Click).Image = Resources.Icons.Clear;
            return true;
        }

        private void Solve()
        {
            // When the component is not in a document, OnPingDocument returns null and nothing is
            // scheduled.
            OnPingDocument()?.ScheduleSolution(1, ScheduleCallback);
        }

        protected override Bitmap Icon => Resources.Icons.OnMess;

        public override Guid ComponentGuid => new Guid ("c536af43-73cd-486c-8aef-ac39b9415c94");

        /// <summary>
        /// Replaces the log with an empty ten-slot array but schedules no solution, so the output
        /// shows the cleared log only at the next solve.
        /// </summary>
        private void Refresh_Click(object sender, EventArgs e)
        {
            lock (var_lock)
                var_info = new string[10];
        }

        /// <summary>
        /// Expiring without recomputing lets the scheduled solution recompute this component.
        /// </summary>
        private void ScheduleCallback(GH_Document Source)
        {
            ExpireSolution(false);
        }
    }
}
