/*
 * A Grasshopper component that subscribes to a stream and turns each received parameter value into
 * its own output, named by the stream's Nick. Operation runs on the consumer thread. It
 * deserializes a MessagePack StreamPack, merges it into var_pack through SortStream and adds
 * generic outputs for Nicks it has not seen yet. It also unregisters outputs whose Nick no longer
 * appears, keeping the log outputs, and then schedules a solution. SolveInstance writes the log to
 * output 0 and each parameter's Boolean, Integer or Float value to the output found by Nick.
 * Refresh removes every output after the log, and var_lock guards the state shared with the
 * consumer thread.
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
    using Grasshopper.Kernel.Parameters;
    using MessagePack;
    using RabbitMQ.Client.Events;
    using CalleVik.Parameter;
    using CalleVik.Stream;

    /// <summary>
    /// Implementing IGH_VariableParameterComponent lets Operation add and remove outputs at
    /// runtime, while the Can… members below stop users from doing so.
    /// </summary>
    public class SubscribeParameter : GH_Component, IGH_VariableParameterComponent, IDisposable
    {
        private Connector par_conn = null;
        private EventingBasicConsumer eve_cons = null;
        private bool par_init = false;
        /// <summary>
        /// Passed by ref to Utils.CreateLogEntry and written to output 0.
        /// </summary>
        private string[] var_info = new string[10];
        /// <summary>
        /// Stored packs as SortStream leaves them; they decide which outputs exist and what values
        /// the outputs carry.
        /// </summary>
        private List<StreamPack> var_pack = new List<StreamPack> ();
        private DataTree<object> var_data = new DataTree<object> ();
        /// <summary>
        /// Guards var_pack, var_info and the outputs, which the consumer thread and the UI thread
        /// both change.
        /// </summary>
        private readonly object var_lock = new object ();

        public SubscribeParameter() : base (Lang.Get.name030 (), Lang.Get.name030 (), Lang.Get.description013 (), CalleVik.Utils.CATE, CalleVik.Utils.SUBCATE_SUBSCRIBE)
        {
        }

        protected override void RegisterInputParams (GH_InputParamManager pManager)
        {
            pManager.AddParameter (new ConnectorParam (), Lang.Get.name013 (), Lang.Get.nickname013 (), Lang.Get.owner013 (), GH_ParamAccess.item);
            pManager.AddBooleanParameter (CalleVik.Utils.SUBCATE_SUBSCRIBE, Lang.Get.nickname023 (), Lang.Get.owner023 (), GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams (GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter (Lang.Get.name010 (), Lang.Get.nickname010 (), Lang.Get.owner010 (), GH_ParamAccess.list);
            // The log output's nickname is locked because Operation keeps outputs by nickname, and
            // this one must keep matching nickname010.
            pManager[0].MutableNickName = false;
        }

        protected override void SolveInstance (IGH_DataAccess DA)
        {
            if (!DA.GetData (0, ref par_conn))
                return;
            if (!DA.GetData (1, ref par_init))
                return;
            
            // Direct connections only raise a warning and return, before any subscription.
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
                    if (par_conn.SubscribeStream (Lang.Get.owner018 (), ref eve_cons, Operation, true))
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
                // Only a running consumer is cancelled, but both branches clear the stored packs;
                // the dynamic outputs themselves stay registered until a message or Refresh
                // removes them.
                if (par_conn != null && par_conn.HaveConnection () && eve_cons != null && eve_cons.IsRunning)
                {
                    foreach (var tag in eve_cons.ConsumerTags)
                        par_conn.Channel.BasicCancel (tag);
                    lock (var_lock)
                    {
                        var_pack.Clear ();
                        var_data.Clear ();
                        Utils.CreateLogEntry (ref var_info, Lang.Get.message003 () + par_conn.Topic + Lang.Get.message007 ());
                    }
                    Message = Lang.Get.message008 ();
                }
                else
                {
                    lock (var_lock)
                    {
                        var_pack.Clear ();
                        var_data.Clear ();
                        Utils.CreateLogEntry (ref var_info, Lang.Get.message009 ());
                    }
                    Message = Lang.Get.message008 ();
                }
            }

            lock (var_lock)
            {
                DA.SetDataList (0, var_info);

                // Each value is routed to the output whose name equals the stream's Nick. A Type
                // that is none of the three flags writes nothing, so that output stays empty.
                foreach (StreamPack streamPack in var_pack)
                {
                    if (streamPack.Create == null)
                        continue;
                    for (int i = 0; i < streamPack.Create.Count; i++)
                    {
                        StreamParameter parameter = (StreamParameter)streamPack.Create[i];
                        switch((Utils.ParameterFlag)parameter.Type)
                        {
                            case Utils.ParameterFlag.BOOLEAN:
                                DA.SetData(parameter.Nick, parameter.Boolean);
                                break;
                            case Utils.ParameterFlag.INTEGER:
                                DA.SetData(parameter.Nick, parameter.Integer);
                                break;
                            case Utils.ParameterFlag.FLOAT:
                                DA.SetData(parameter.Nick, parameter.Float);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the consumer thread and edits Params directly; any error is written to the log.
        /// </summary>
        private void Operation(ReadOnlyMemory<byte> memory)
        {
            try
            {
                // A payload that fails to deserialize, or any later error, is caught below and
                // written to the log.
                StreamPack streamPack = MessagePackSerializer.Deserialize<StreamPack> (memory);

                lock (var_lock)
                {
                    if (streamPack.Create != null)
                    {
                        Utils.CreateLogEntry (ref var_info, Lang.Get.message015 () + streamPack.Create.Count.ToString() + Lang.Get.message016 () + streamPack.Nick);
                    }

                    par_conn.SortStream (ref var_pack, streamPack);

                    // Outputs collects every Nick across all stored packs, not just the new one,
                    // so the stale check below looks at the full set.
                    List<string> Outputs = new List<string>();
                    List<IGH_Param> Destorys = new List<IGH_Param>();
                    foreach(StreamPack newstreamPack in var_pack)
                    {
                        if (newstreamPack.Create == null)
                            continue;
                        foreach(StreamParameter streamParameter in newstreamPack.Create)
                        {
                            Outputs.Add(streamParameter.Nick);
                            // An output is added only when none carries that nickname, so repeated
                            // Nicks never duplicate outputs. For example, suppose the stored packs
                            // name "a" and "b" and the existing outputs are the log, "a" and "c".
                            // Then "b" is added, "c" is removed and the log stays.
                            if(!Params.Output.Exists(i => i.NickName == streamParameter.Nick))
                            {
                                // CreateParameter ignores its index, and RegisterOutputParam
                                // appends the new output at the end.
                                IGH_Param param = CreateParameter(GH_ParameterSide.Output, newstreamPack.Create.Count + 2);
                                param.NickName = streamParameter.Nick;
                                param.MutableNickName = false;
                                Params.RegisterOutputParam(param);
                            }
                        }
                    }

                    // Stale outputs are gathered into a separate list first, because unregistering
                    // them while enumerating Params.Output would change the collection under the
                    // loop.
                    foreach(IGH_Param param in Params.Output)
                    {
                        // Outputs named nickname010 or nickname014 are kept even when no stream
                        // names them.
                        if (!Outputs.Contains(param.NickName) && param.NickName != Lang.Get.nickname010() && param.NickName != Lang.Get.nickname014())
                        {
                            Destorys.Add(param);
                        }
                    }

                    foreach(IGH_Param param in Destorys)
                    {
                        Params.UnregisterOutputParameter(param);
                    }

                    // After the layout changes, VariableParameterMaintenance gives every stream
                    // output its name and item access, which the by-name SetData calls in
                    // SolveInstance need.
                    Params.OnParametersChanged();
                    VariableParameterMaintenance ();
                }

                Solve ();
            }
            catch (Exception ex)
            {
                lock (var_lock)
                    Utils.CreateLogEntry (ref var_info, ex.Message);
                Solve ();
            }
        }

        /// <summary>
        /// Builds a tree with one branch per pack index; a pack with a null Create keeps its number
        /// but adds nothing. Values of any other Type are skipped.
        /// </summary>
        private DataTree<object> Construct()
        {
            DataTree<object> data = new DataTree<object> ();
            int count = 0;
            foreach(StreamPack streamPack in var_pack)
            {
                GH_Path path = new GH_Path (count);
                count ++;
                if (streamPack.Create == null)
                    continue;
                foreach(StreamParameter stream in streamPack.Create)
                {
                    switch((Utils.ParameterFlag)stream.Type)
                    {
                        case Utils.ParameterFlag.BOOLEAN:
                            data.Add(stream.Boolean, path);
                            break;
                        case Utils.ParameterFlag.INTEGER:
                            data.Add(stream.Integer, path);
                            break;
                        case Utils.ParameterFlag.FLOAT:
                            data.Add(stream.Float, path);
                            break;
                    }
                }
            }
            return data;
        }

        private void Solve ()
        {
            // When the component is not in a document, OnPingDocument returns null and nothing is
            // scheduled.
            OnPingDocument ()?.ScheduleSolution (1, ScheduleCallback);
        }

        public override bool AppendMenuItems (ToolStripDropDown menu)
        {
            Menu_AppendRuntimeMessages (menu);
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
        /// Clears the stored packs and unregisters every output from index 1 onward, leaving only
        /// the log output at index 0; the consumer keeps running, so later messages add outputs
        /// again.
        /// </summary>
        private void Refresh_Click (object sender, EventArgs e)
        {
            lock (var_lock)
            {
                var_pack.Clear ();
                var_data.Clear ();
                List<IGH_Param> temp = new List<IGH_Param> ();
                // The outputs are copied into a list first so that unregistering them does not
                // disturb the loop over Params.Output.
                for (int i = 1; i < Params.Output.Count; i++)
                {
                    temp.Add (Params.Output[i]);
                }
                foreach (IGH_Param param in temp)
                {
                    Params.UnregisterOutputParameter (param);
                }
                Params.OnParametersChanged ();
                // var_pack is already empty here, so this call changes no output.
                VariableParameterMaintenance ();
                Utils.CreateLogEntry (ref var_info, Lang.Get.message012 ());
            }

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

        /// <summary>
        /// Returning false for both sides keeps users from adding or removing parameters by hand;
        /// outputs change only through Operation and Refresh.
        /// </summary>
        public bool CanInsertParameter (GH_ParameterSide side, int index)
        {
            return false;
        }

        public bool CanRemoveParameter (GH_ParameterSide side, int index)
        {
            return false;
        }

        /// <summary>
        /// Always returns a generic object parameter, whatever side and index are asked for.
        /// </summary>
        public IGH_Param CreateParameter (GH_ParameterSide side, int index)
        {
            return new Param_GenericObject ();
        }

        public bool DestroyParameter (GH_ParameterSide side, int index)
        {
            return true;
        }

        /// <summary>
        /// For each stream in the stored packs, finds the output whose nickname equals its Nick,
        /// then sets Name and NickName to that Nick and Access to item. This expects such an output
        /// to exist already, which Operation's add loop provides before it calls this method.
        /// </summary>
        public void VariableParameterMaintenance ()
        {
            foreach (StreamPack streamPack in var_pack)
            {
                if (streamPack.Create == null)
                    continue;
                for (int i = 0; i < streamPack.Create.Count; i++)
                {
                    StreamParameter stream = (StreamParameter)streamPack.Create[i];
                    string name = stream.Nick;
                    IGH_Param param = Params.Output.Find (delegate (IGH_Param p)
                    {
                        return p.NickName == name;
                    });
                    param.Name = name;
                    param.NickName = param.Name;
                    param.Access = GH_ParamAccess.item;
                }
            }
        }

        /// <summary>
        /// Clears the component's data and then the data held by each of its parameters.
        /// </summary>
        public void Dispose ()
        {
            ClearData ();
            foreach (IGH_Param param in Params)
            {
                param.ClearData ();
            }
        }

        protected override Bitmap Icon => Resources.Icons.OnPara;

        public override Guid ComponentGuid => new Guid ("43114402-f10c-4230-ab44-35e7400fc3ca");

        /// <summary>
        /// Expiring without recomputing lets the scheduled solution recompute this component and
        /// its new outputs.
        /// </summary>
        private void ScheduleCallback(GH_Document Source)
        {
            ExpireSolution(false);
        }
    }
}
