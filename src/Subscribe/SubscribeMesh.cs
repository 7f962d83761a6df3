/*
 * A Grasshopper component that subscribes to a stream through a Connector input and outputs the
 * meshes it receives as a tree, along with a ten-slot text log. The toggle input starts or cancels
 * the consumer. Each message arrives on the consumer thread in Operation, which deserializes a
 * MessagePack StreamPack, builds its meshes, merges the pack into var_pack through SortStream and
 * rebuilds var_mesh from every stored pack. Operation then schedules a solution whose callback
 * expires the component, so SolveInstance hands var_info and var_mesh to the outputs. var_lock
 * guards the state that both threads touch.
 */
namespace CalleVik.Subscribe
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using Grasshopper;
    using Grasshopper.Kernel;
    using Grasshopper.Kernel.Data;
    using Grasshopper.Kernel.Types;
    using MessagePack;
    using RabbitMQ.Client.Events;
    using Rhino.Geometry;
    using CalleVik.Parameter;
    using CalleVik.Stream;

    public class SubscribeMesh : GH_Component
    {
        /// <summary>
        /// Read from input 0 on every solve; the consumer callback also reads its Session and calls
        /// its SortStream.
        /// </summary>
        private Connector par_conn = null;
        /// <summary>
        /// Filled in by SubscribeStream and kept so that switching the toggle off, or removing the
        /// component, can cancel its consumer tags.
        /// </summary>
        private EventingBasicConsumer eve_cons = null;
        /// <summary>
        /// Comes from input 1, which defaults to true; in Operation it decides whether packs from
        /// this connector's own session are dropped.
        /// </summary>
        private bool par_shar = false;
        /// <summary>
        /// Comes from the toggle on input 2: true subscribes, and false cancels the consumer and
        /// clears the stored data.
        /// </summary>
        private bool par_init = false;
        private readonly string owner = Utils.CreateOwner ();
        /// <summary>
        /// Passed by ref to Utils.CreateLogEntry and sent to output 0 as-is; it starts as ten null
        /// entries.
        /// </summary>
        private string[] var_info = new string[10];
        /// <summary>
        /// Stored packs in the order SortStream leaves them; Construct turns each one into one
        /// branch.
        /// </summary>
        private List<StreamPack> var_pack = new List<StreamPack>();
        private DataTree<Mesh> var_mesh = new DataTree<Mesh>();
        /// <summary>
        /// Guards var_pack, var_mesh and var_info, which the consumer thread and the UI thread both
        /// change.
        /// </summary>
        private readonly object var_lock = new object ();

        public SubscribeMesh() : base (Lang.Get.name004 (), Lang.Get.name004 (), Lang.Get.description004 (), CalleVik.Utils.CATE, CalleVik.Utils.SUBCATE_SUBSCRIBE)
        {
        }

        protected override void RegisterInputParams (GH_InputParamManager pManager)
        {
            pManager.AddParameter (new ConnectorParam (), Lang.Get.name013 (), Lang.Get.nickname013 (), Lang.Get.owner013 (), GH_ParamAccess.item);
            pManager.AddBooleanParameter (Lang.Get.name008 (), Lang.Get.nickname008 (), Lang.Get.owner008 (), GH_ParamAccess.item, true);
            pManager.AddBooleanParameter (CalleVik.Utils.SUBCATE_SUBSCRIBE, Lang.Get.nickname023 (), Lang.Get.owner023 (), GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams (GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter (Lang.Get.name010 (), Lang.Get.nickname010 (), Lang.Get.name010 (), GH_ParamAccess.list);
            pManager.AddMeshParameter (Lang.Get.owner006 (), Lang.Get.nickname006 (), Lang.Get.owner006 (), GH_ParamAccess.tree);
        }

        protected override void SolveInstance (IGH_DataAccess DA)
        {
            // When any GetData call fails, the solve stops and the outputs stay unset.
            if (!DA.GetData (0, ref par_conn))
                return;
            if (!DA.GetData (1, ref par_shar))
                return;
            if (!DA.GetData (2, ref par_init))
                return;
            
            // Direct connections only raise a warning and return, before any subscription or log
            // entry.
            if (par_conn.ConnectDirect)
            {
                AddRuntimeMessage (GH_RuntimeMessageLevel.Warning, Lang.Get.message002 ());
                return;
            }

            if (par_init)
            {
                if (par_conn != null && par_conn.HaveConnection ())
                {
                    // Operation is the per-message callback; the log and Message change only when
                    // SubscribeStream returns true, and a false result leaves both untouched.
                    if (par_conn.SubscribeStream (Lang.Get.owner012 (), ref eve_cons, Operation, true))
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
                // Only a running consumer is cancelled, but both branches clear the packs and
                // meshes so that the mesh output becomes empty.
                if (par_conn != null && par_conn.HaveConnection () && eve_cons != null && eve_cons.IsRunning)
                {
                    foreach (var tag in eve_cons.ConsumerTags)
                        par_conn.Channel.BasicCancel (tag);
                    lock (var_lock)
                    {
                        var_pack.Clear ();
                        var_mesh.Clear ();
                        Utils.CreateLogEntry (ref var_info, Lang.Get.message003 () + par_conn.Topic + Lang.Get.message007 ());
                    }
                    Message = Lang.Get.message008 ();
                }
                else
                {
                    lock (var_lock)
                    {
                        var_pack.Clear ();
                        var_mesh.Clear ();
                        Utils.CreateLogEntry (ref var_info, Lang.Get.message009 ());
                    }
                    Message = Lang.Get.message008 ();
                }
            }

            // Read under the lock so the consumer thread cannot write the log or replace var_mesh
            // while they are handed to the outputs.
            lock (var_lock)
            {
                DA.SetDataList (0, var_info);
                DA.SetDataTree (1, var_mesh);
            }
        }

        private void Operation(ReadOnlyMemory<byte> memory)
        {
            try
            {
                // A payload that fails to deserialize, or any later error, drops the message and
                // is written to the log.
                StreamPack streamPack = MessagePackSerializer.Deserialize<StreamPack> (memory);

                // A pack from another session is always accepted. A pack from this session is
                // accepted only when input 1 is false or the pack sets Share. For example, with
                // input 1 true and Share false, the pack is dropped with no log entry and no new
                // solve.
                if (streamPack.Session != par_conn.Session || !par_shar || streamPack.Share)
                {
                    if (streamPack.Create != null)
                    {
                        // Every stream is cast to StreamMesh and told to build its geometry in the
                        // pack's Unit; a failed cast lands in the catch below.
                        foreach (IStream stream in streamPack.Create)
                        {
                            ((StreamMesh)stream).Create (streamPack.Unit);
                        }
                        lock (var_lock)
                            Utils.CreateLogEntry (ref var_info, Lang.Get.message013 () + streamPack.Create.Count.ToString () + Lang.Get.message014 () + streamPack.Nick);
                    }
                    
                    lock (var_lock)
                    {
                        // The whole tree is rebuilt from every stored pack after the merge instead
                        // of being patched.
                        par_conn.SortStream (ref var_pack, streamPack);

                        var_mesh = new DataTree<Mesh>(Construct ());
                    }

                    Solve ();
                }
            }
            catch (Exception ex)
            {
                lock (var_lock)
                    Utils.CreateLogEntry (ref var_info, ex.Message);
                Solve ();
            }
        }

        private void Solve()
        {
            // When the component is not in a document, OnPingDocument returns null and nothing is
            // scheduled; otherwise the callback runs before a solution that is 1 ms away.
            OnPingDocument()?.ScheduleSolution(1, ScheduleCallback);
        }

        /// <summary>
        /// Branch numbers follow pack positions, and the caller holds var_lock. For example, with
        /// three packs where the second has a null Create, meshes go to {0} and {2} and nothing
        /// goes to {1}.
        /// </summary>
        private DataTree<Mesh> Construct()
        {
            DataTree<Mesh> mesh = new DataTree<Mesh>();
            int count = 0;
            foreach (StreamPack streamPack in var_pack)
            {
                GH_Path path = new GH_Path(count);
                count++;
                // A pack whose Create is null keeps its branch number but adds no mesh.
                if (streamPack.Create == null)
                    continue;
                foreach (StreamMesh stream in streamPack.Create)
                {
                    mesh.Add(stream.Geometry, path);
                }
            }
            return mesh;
        }

        public override bool AppendMenuItems (ToolStripDropDown menu)
        {
            Menu_AppendRuntimeMessages (menu);
            Menu_AppendPreviewItem (menu);
            Menu_AppendCustomItem (menu, Utils.CreateHeader (Lang.Get.name028 ()));
            Menu_AppendItem (menu, Lang.Get.name029 (), Sync_Click).Image = Resources.Icons.OnParamMenu;
            Menu_AppendItem (menu, Lang.Get.name021 (), Refresh_Click).Image = Resources.Icons.Refresh;
            return true;
        }

        private void Sync_Click (object sender, EventArgs e)
        {
            if (par_conn != null)
                par_conn.Sync ();
        }

        /// <summary>
        /// Clears the stored meshes and schedules a fresh solve; the consumer keeps running, so
        /// later messages fill the tree again.
        /// </summary>
        private void Refresh_Click (object sender, EventArgs e)
        {
            lock (var_lock)
            {
                var_pack.Clear ();
                var_mesh.Clear ();
                Utils.CreateLogEntry (ref var_info, Lang.Get.message012 ());
            }

            Solve ();
        }

        public override void AddedToDocument (GH_Document document)
        {
            Utils.AddToggleInput (Params, Attributes, 2);
        }

        /// <summary>
        /// Cancels the consumer when the component leaves the document; the stored packs and log
        /// are left as they are.
        /// </summary>
        public override void RemovedFromDocument (GH_Document document)
        {
            if (par_conn != null && par_conn.HaveConnection () && eve_cons != null && eve_cons.IsRunning)
            {
                foreach (var tag in eve_cons.ConsumerTags)
                    par_conn.Channel.BasicCancel (tag);
            }
        }

        protected override Bitmap Icon => Resources.Icons.OnMesh;

        public override Guid ComponentGuid => new Guid ("B24AB19F-BF22-484C-971F-A57367CA879F");

        /// <summary>
        /// Expiring without recomputing lets the already scheduled solution recompute this
        /// component.
        /// </summary>
        private void ScheduleCallback(GH_Document Source)
        {
            ExpireSolution(false);
        }
    }
}
