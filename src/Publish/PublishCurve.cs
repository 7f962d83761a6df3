/*
 * A Grasshopper component that turns a tree of curves into polylines, packs them through the
 * connector from its first input and publishes them when the connector has a connection. Each
 * solve flattens the curve tree and converts each valid curve into a point array with a hash, plus
 * a width and ARGB colour for referenced curves. It then hands the list and the current _action
 * flag to CreateStreamPack, and the packs it returns also feed the sequencer. The _action flag,
 * the sync receiver and the auto-match choice are shared state set by menu handlers, sync events
 * and publish results. The sync and push handlers, layer edits and sequencer updates each schedule
 * a re-solve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

using CalleVik.Stream;
using CalleVik.Stream.Util;
using CalleVik.Parameter;
using Utils = CalleVik.Utils;
using ActionFlag = CalleVik.Utils.ActionFlag;
using TypeFlag = CalleVik.Utils.TypeFlag;

using g = CalleVik.Localization.RhsEng;
using j = CalleVik.Resources;

namespace CalleVik.Publish
{
    public class PublishCurve : GH_Component
    {
        public PublishCurve()
        : base(g.PUBLISH__PublishCurve_Name0, g.PUBLISH__PublishCurve_Name0, g.PUBLISH__PublishCurve_Description2, g.ADVANCED__CAT0, g.ADVANCED__PUBLISH_Name1){ }

        /// <summary>
        /// Created once per component instance and passed as the owner to every CreateStreamPack
        /// call.
        /// </summary>
        private readonly string _owner = Utils.CreateOwner();

        /// <summary>
        /// Ten-slot log passed by ref to CreateLogEntry, which may replace the array; output 0
        /// sends whatever it holds at the end of each solve.
        /// </summary>
        private string[] _log = new string[10];

        /// <summary>
        /// Read from input 0 on each solve; OnSync is subscribed only while the connector has a
        /// login.
        /// </summary>
        private Connector _connector;

        /// <summary>
        /// Set by ConnectorSync and handed to PublishStream on the next solve.
        /// </summary>
        private string receiver;
        private bool _autoSync;
        private bool _autoMatch;
        /// <summary>
        /// Sum of polyline points over the last converted list, reset inside ConvertToStream and
        /// reported in the log.
        /// </summary>
        private int totalPoints;
        /// <summary>
        /// Kept across solves and passed by ref to CreateStreamPack, which may change it between
        /// publishes.
        /// </summary>
        private List<int> _sentNames = new List<int>();
        /// <summary>
        /// Mode for the next CreateStreamPack call: UPDATE after a publish or while recording, INIT
        /// without a connection or from the force menu, SYNC from a sync event, PUSH from the
        /// update and auto-match menu items.
        /// </summary>
        private ActionFlag _action;
        /// <summary>
        /// Single pack from the last solve; it is sent to output 1 and handed to the sequencer when
        /// recording starts.
        /// </summary>
        private StreamPack pack;

        private Sequencer _sequencer = new Sequencer();

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new ConnectorParam(),
                          g.PUBLISH__CONNECTOR_Name0,
                          g.ADVANCED__CONNECTOR_Nickname1,
                          g.PUBLISH__CONNECTOR_Description2,
                          GH_ParamAccess.item);
            // Taken as a tree but flattened in SolveInstance, so branch paths are not kept.
            pManager.AddCurveParameter(g.PUBLISH__CURVE_Name1, g.ADVANCED__CONNECTOR_Nickname1, g.PUBLISH__CURVE_Description2, GH_ParamAccess.tree);
            pManager.AddNumberParameter(
                g.PUBLISH__MIN_NODES,
                g.DEFAULT__MIN_Keyword,
                g.PUBLISH__MIN_NODES_Description,
                GH_ParamAccess.item
            );
            pManager.AddNumberParameter(
                g.PUBLISH__MAX_NODES,
                g.DEFAULT__MAX_Keyword,
                g.PUBLISH__MAX_NODES_Description,
                GH_ParamAccess.item
            );
            // Inputs 1 to 3 are optional so the component can solve with only a connector;
            // unconnected min and max inputs then stay at 0.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter(g.PUBLISH__LOG_Name0, g.PUBLISH__LOG_Nickname1, g.PUBLISH__LOG_Name0, GH_ParamAccess.list);
            pManager.AddParameter(new StreamPackParam(),
                          g.PUBLISH__PACK_Name0,
                          g.ADVANCED__CONNECTOR_Nickname1,
                          g.PUBLISH__PACK_Description2,
                          GH_ParamAccess.item);

            pManager.AddParameter(new StreamPackParam(),
                          g.PUBLISH__SEQUENCE_Name0,
                          g.PUBLISH__SEQUENCE_Nickname1,
                          g.PUBLISH__SEQUENCE_Description2,
                          GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Cleared first so that a solve without a login outputs no pack rather than the one
            // from an earlier solve.
            pack = null;

            // A rewired input must leave no sync handler on the connector wired before.
            if (_connector != null) _connector.OnSync -= ConnectorSync;
            // With no connector the method returns before any output is set.
            if (!DA.GetData(0, ref _connector)) return;

            DA.GetDataTree(1, out GH_Structure<GH_Curve> curve_structure);

            double minNodes = 0;
            double maxNodes = 0;
            DA.GetData(2, ref minNodes);
            DA.GetData(3, ref maxNodes);

            // Items come out branch by branch in tree order.
            List<GH_Curve> curves = curve_structure.FlattenData();

            if (_connector != null && _connector.HaveLogin())
            {
                // Removing before adding keeps exactly one subscription when the same connector
                // returns on every solve.
                _connector.OnSync -= ConnectorSync;
                _connector.OnSync += ConnectorSync;

                ObjectTable objectTable = Utils.Doc.Objects;
                LayerTable layerTable = Utils.Doc.Layers;

                List<IStream> list = ConvertToStream(curves, minNodes, maxNodes, objectTable, layerTable);

                // For example 3 converted curves with 12 points in total give an entry built from
                // 3 and 12 between the item and curve texts.
                Utils.CreateLogEntry(ref _log, list.Count + g.DEFAULT__ITEMS + totalPoints + g.PUBLISH__CURVE_Keyword);

                // While recording, any SYNC, INIT or PUSH request is overridden so the recorded
                // packs are produced in update mode.
                if (_sequencer.Recording) _action = ActionFlag.UPDATE;
                // Produces both the list of packs to publish and the single pack for output 1,
                // using _action and the auto flags.
                _connector.CreateStreamPack(ref _sentNames, in list, TypeFlag.CURVE, _owner, _action, out List<StreamPack> packs, out pack, _autoSync, _autoMatch);

                // The sequencer sees every pack built on a logged-in solve, whether or not it is
                // published.
                _sequencer.Tick(packs, pack);

                if (_connector.HaveConnection())
                {
                    _connector.PublishStream(g.PUBLISH__TABLE_Keyword, packs, receiver, OnPublished);
                    // Later solves only update unless a menu or sync event asks for something
                    // else.
                    _action = ActionFlag.UPDATE;
                }
                else
                {
                    // Without a connection the next connected solve starts again in INIT mode.
                    _action = ActionFlag.INIT;
                }

            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, g.PUBLISH__LOGIN_WARNING);
            }

            // The receiver from a sync is used for one publish only, then dropped, so later
            // solves go out without a receiver.
            receiver = null;

            DA.SetDataList(0, _log);
            DA.SetData(1, pack);
            DA.SetData(2, _sequencer.streamPackSequence);
        }

        /// <summary>
        /// Handles Rhino's static layer table event, which fires for layer changes in any open
        /// document; a re-solve picks up layer plot weights and colours.
        /// </summary>
        private void LayerEvent(object sender, LayerTableEventArgs e)
        {
            if (e.EventType == LayerTableEventType.Modified)
            {
                ExpireComponent();
            }
        }

        private void ExpireComponent()
        {
            // Expiring straight from an event or menu handler could land in the middle of a
            // running solution; scheduling it on the component's own document defers the expire
            // until after the current solution finishes.
            OnPingDocument()?.ScheduleSolution(1, ExpireSolutionDelegate);
        }

        private void ExpireSolutionDelegate(GH_Document doc)
        {
            ExpireSolution(false);
        }

        /// <summary>
        /// Ignored while recording, so a sync cannot change the action or receiver during a
        /// recording.
        /// </summary>
        private void ConnectorSync(object sender, SyncEventArgs e)
        {
            if (_sequencer.Recording) return;
            Utils.CreateLogEntry(ref _log, g.PUBLISH__MESSAGE_SYNC);
            receiver = e.Receiver;
            _action = ActionFlag.SYNC;
            ExpireComponent();
        }

        /// <summary>
        /// Called by PublishStream with the outcome; overLimit is checked apart from success, so a
        /// failed send can also show the size error.
        /// </summary>
        private void OnPublished(bool success, bool overLimit, int sent, int bytes, int total)
        {
            if (success)
            {
                // For example sent 3 and total 5 show as the progress header, 3, the divider, 5
                // and the items text.
                Message = g.PUBLISH__PROGRESS_Header + sent + g.DEFAULT__ITEMS_DIVIDER + total + g.DEFAULT__ITEMS;
                Utils.CreateLogEntry(ref _log, g.PUBLISH__SUCCESS_Header + Utils.ConvertToMB(bytes) + g.PUBLISH__SUCCESS_MID + total + g.DEFAULT__SIZE_ENDING);
            }
            else
            {
                Message = g.PUBLISH__FAIL_Header;
                Utils.CreateLogEntry(ref _log, g.PUBLISH__FAIL_Message);
            }
            if (overLimit)
            {
                // The limit comes from the connector's current client config, converted to
                // megabytes for the message.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, g.PUBLISH__EXCEED_SIZE_Message0 + Utils.ConvertToMB(_connector.CurrentClientConfig().PublishLimit) + g.PUBLISH__EXCEED_SIZE_Message1);
            }
        }

        /// <summary>
        /// Converts every valid curve into a StreamCurve. Invalid and null curves are skipped, so
        /// the result can be shorter than the input, or empty. Resets totalPoints to the sum of all
        /// polyline points.
        /// </summary>
        private List<IStream> ConvertToStream(List<GH_Curve> curves, double minNodes, double maxNodes, in ObjectTable objectTable, in LayerTable layerTable)
        {
            List<IStream> list = new List<IStream>();

            // Reset here so the count covers only the curves in this call.
            totalPoints = 0;
            foreach (GH_Curve gh_Curve in curves)
            {
                if (gh_Curve != null && gh_Curve.IsValid)
                {
                    // Document absolute and angle tolerances drive the approximation, and minNodes
                    // and maxNodes go in as ToPolyline's minimum and maximum segment length
                    // arguments.
                    PolylineCurve polyline = gh_Curve.Value.ToPolyline(Utils.Doc.ModelAbsoluteTolerance, Utils.Doc.ModelAngleToleranceRadians, minNodes, maxNodes);
                    totalPoints += polyline.PointCount;

                    StreamCurve thiscurve = new StreamCurve
                    {
                        Size = polyline.PointCount
                    };

                    // A referenced curve is hashed by its Rhino object id; a curve made inside
                    // Grasshopper has none, so the centre of its bounding box is used instead.
                    if (gh_Curve.IsReferencedGeometry)
                    {
                        thiscurve.AddHash(gh_Curve.ReferenceID);
                    }
                    else
                    {
                        thiscurve.AddHash(gh_Curve.Boundingbox.Center);
                    }

                    // Coordinates are flattened in x, y, z order, so 3 points become 9 doubles
                    // {x0, y0, z0, x1, y1, z1, x2, y2, z2}; with no points the Point field is left
                    // unset.
                    var pts = polyline.ToPolyline().ToArray();
                    if (pts.Length > 0)
                    {
                        var pointsList = new List<double>();
                        for (int i = 0; i < pts.Length; i++)
                        {
                            pointsList.AddRange(new[] { pts[i].X, pts[i].Y, pts[i].Z });
                        }
                        thiscurve.Point = pointsList.ToArray();
                    }

                    // Only referenced curves have a Rhino object to read attributes from; other
                    // curves keep the default Width and Color of StreamCurve.
                    if (gh_Curve.IsReferencedGeometry)
                    {
                        RhinoObject rhinoObj = objectTable.Find(gh_Curve.ReferenceID);

                        if (rhinoObj != null && rhinoObj.IsValid)
                        {
                            Layer layer = layerTable.FindIndex(rhinoObj.Attributes.LayerIndex);

                            // Width comes from the layer when the source is the layer and from the
                            // object's own plot weight in every other case.
                            switch (rhinoObj.Attributes.PlotWeightSource)
                            {
                                case (ObjectPlotWeightSource.PlotWeightFromLayer):
                                    thiscurve.Width = (float)layer.PlotWeight;
                                    break;
                                case (ObjectPlotWeightSource.PlotWeightFromObject):
                                    thiscurve.Width = (float)rhinoObj.Attributes.PlotWeight;
                                    break;
                                default:
                                    thiscurve.Width = (float)rhinoObj.Attributes.PlotWeight;
                                    break;
                            }

                            System.Drawing.Color color;
                            // Colour follows the same rule as width: the layer's plot colour for
                            // the layer source, otherwise the object's.
                            switch (rhinoObj.Attributes.PlotColorSource)
                            {
                                case (ObjectPlotColorSource.PlotColorFromLayer):
                                    color = layer.PlotColor;
                                    break;
                                case (ObjectPlotColorSource.PlotColorFromObject):
                                    color = rhinoObj.Attributes.PlotColor;
                                    break;
                                default:
                                    color = rhinoObj.Attributes.PlotColor;
                                    break;
                            }
                            // Stored as alpha, red, green, blue; an opaque pure red gives {255,
                            // 255, 0, 0}.
                            thiscurve.Color = new int[] { color.A, color.R, color.G, color.B };
                        }
                    }

                    // Called after the hash, points, width and colour are set on the curve.
                    thiscurve.CreateNameHash();
                    list.Add(thiscurve);
                }
            }
            return list;
        }

        public override void AddedToDocument(GH_Document document)
        {
            // Restores the auto-match choice kept in the component's values.
            _autoMatch = GetValue(g.PC_SYNC_TAG, false);
            // Subscribes to a static event, so the handler must be detached in RemovedFromDocument
            // to stop a removed component from re-solving.
            Rhino.RhinoDoc.LayerTableEvent += LayerEvent;
            _sequencer.Update += _sequencer_Update;
            Utils.CreateLogEntry(ref _log, g.PUBLISH__MESSAGE_STARTUP);
        }

        /// <summary>
        /// Detaches the handlers added in AddedToDocument and in SolveInstance, so a removed
        /// component stops reacting to layer changes, sequencer updates and sync events.
        /// </summary>
        public override void RemovedFromDocument(GH_Document document)
        {
            // Stores the auto-match choice so AddedToDocument can restore it if the component is
            // added again.
            SetValue(g.PC_SYNC_TAG, _autoMatch);
            Rhino.RhinoDoc.LayerTableEvent -= LayerEvent;
            if (_connector != null) _connector.OnSync -= ConnectorSync;
            _sequencer.Update -= _sequencer_Update;
        }

        /// <summary>
        /// Publish options appear only when CheckCanPush passes; otherwise a single disabled item
        /// is shown.
        /// </summary>
        public override bool AppendMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            Menu_AppendRuntimeMessages(menu);

            if (CheckCanPush())
            {
                Menu_AppendCustomItem(menu, Utils.CreateHeader(g.PUBLISH__TITLE_Name));

                // Both push items are disabled while recording, matching the forced UPDATE in
                // SolveInstance.
                var autoSendMenu = Menu_AppendItem(menu, g.PUBLISH__FORCE_INIT, Menu_PushHandler_FORCE, !_sequencer.Recording);
                autoSendMenu.Image = j.bu.bah();

                var forceSendMenu = Menu_AppendItem(menu, g.PUBLISH__FORCE_UPDATE, Menu_PushHandler_UPDATE, !_sequencer.Recording);
                forceSendMenu.Image = j.bu.bac();

                Menu_AppendSeparator(menu);

                var autoMatchMenu = Menu_AppendItem(menu, g.PUBLISH__AUTOMATCH);
                autoMatchMenu.ToolTipText = g.PUBLISH__AUTOMATCH_TOOLTIP;
                autoMatchMenu.Image = j.bu.bak();
                autoMatchMenu.CheckOnClick = true;
                autoMatchMenu.Checked = _autoMatch;
                // Toggling saves the choice and triggers a PUSH re-solve through
                // AutoMatch_CheckChanged.
                autoMatchMenu.CheckedChanged += AutoMatch_CheckChanged;

                Menu_AppendSeparator(menu);

                // The label switches between the recording and record texts according to the
                // current state.
                var recordCacheMenu = Menu_AppendItem(menu, _sequencer.Recording ? g.PUBLISH__CACHE_RECODING : g.PUBLISH__CACHE_RECORD);
                recordCacheMenu.CheckOnClick = true;
                recordCacheMenu.Image = j.bu.baf();
                recordCacheMenu.Checked = _sequencer.Recording;
                recordCacheMenu.ToolTipText = g.PUBLISH__CACHE_TOOLTIP;

                recordCacheMenu.CheckedChanged += RecordCacheMenu_CheckedChanged;

                // The label includes the number of recorded sequences, and clicking opens the
                // sequence manager.
                Menu_AppendItem(menu, g.PUBLISH__CACHE_BAKE_Header + _sequencer.GetSequenceCount() + g.DEFAULT__SIZE_ENDING, BakeMenu_Handler).Image = j.bu.bax();

            }
            else
            {
                ToolStripItem item = Menu_AppendItem(menu, g.PUBLISH__NO_INPUT);
                item.Enabled = false;
            }
            return true;
        }
        /// <summary>
        /// Needs a wire into input 0 and a connector from a previous solve that has a login.
        /// </summary>
        private bool CheckCanPush()
        {
            return Params.Input[0].SourceCount > 0 && _connector != null && _connector.HaveLogin();
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // The sequencer cache goes in before the base data, and Read takes it back out in the
            // same order.
            _sequencer.WriteCache(writer);

            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            _sequencer.ReadCache(reader);

            return base.Read(reader);
        }

        /// <summary>
        /// Re-solves when the sequencer reports a change so output 2 shows its current sequence.
        /// </summary>
        private void _sequencer_Update(object sender, EventArgs e)
        {
            ExpireComponent();
        }

        protected override System.Drawing.Bitmap Icon => j.bu.azy();

        public override Guid ComponentGuid => new Guid(g.PUBLISH__PublishCurve_Guid);
        /// <summary>
        /// Starts or stops recording with the last solve's pack as the first entry; that pack is
        /// null when the last solve had no login.
        /// </summary>
        private void RecordCacheMenu_CheckedChanged(object sender, EventArgs e)
        {
            _sequencer.Record(((ToolStripMenuItem)sender).Checked, new List<StreamPack> { pack });
        }

        /// <summary>
        /// Schedules a re-solve that builds packs in INIT mode.
        /// </summary>
        private void Menu_PushHandler_FORCE(object sender, EventArgs e)
        {
            _action = ActionFlag.INIT;
            ExpireComponent();
        }
        /// <summary>
        /// Schedules a re-solve that builds packs in PUSH mode.
        /// </summary>
        private void Menu_PushHandler_UPDATE(object sender, EventArgs e)
        {
            _action = ActionFlag.PUSH;
            ExpireComponent();
        }
        private void BakeMenu_Handler(object sender, EventArgs e)
        {
            _sequencer.OpenManager();
        }
        private void AutoMatch_CheckChanged(object sender, EventArgs e)
        {
            // Saved to the component's values at once and restored in AddedToDocument.
            _autoMatch = ((ToolStripMenuItem)sender).Checked;
            SetValue(g.PC_SYNC_TAG, _autoMatch);
            _action = ActionFlag.PUSH;
            ExpireComponent();
        }
    }
}
