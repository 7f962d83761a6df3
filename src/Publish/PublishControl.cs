/*
 * A Grasshopper component that turns the Rhino document sun and an optional day of year and hour
 * into a StreamControl scene description, then packs it through the wired connector and publishes
 * it. SolveInstance rebuilds the pack on every solution. Menu handlers and the Rhino sun,
 * sequencer and connector events only change fields or flags and then schedule a new solution
 * through RhinoExpireSolution. The action field carries state from one solution to the next:
 * OnSync sets SYNC, a publish call sets UPDATE, and the no-connection path sets INIT. Write and
 * Read persist sceneControl with MessagePack, along with the sequencer cache.
 */
using System;
using System.Collections.Generic;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.Render;
using Rhino.DocObjects;
using System.Windows.Forms;
using MessagePack;
using g;
using j;
using Grasshopper.Kernel.Attributes;
using CalleVik.Stream;
using static CalleVik.Utils;
using System.Drawing;
using System.Linq;

namespace CalleVik.Publish
{
    public class PublishControl : GH_Component
    {
        // class fields:
        private readonly string owner = CreateOwner();
        private Parameter.Connector connector;
        /// <summary>
        /// Ten fixed slots passed by ref to CreateLogEntry and emitted as-is on output 0.
        /// </summary>
        private string[] log = new string[10];
        private string receiver;
        private bool setLocation;
        private bool setSynConfig;
        /// <summary>
        /// Survives between solutions so that a sync request or a first connection changes the
        /// action of the next pack only.
        /// </summary>
        private ActionFlag action;
        /// <summary>
        /// The lists at this line and the next two are parallel by index. A scale label at index i
        /// stands for Utils.scaleOption[i]. A weather label's index is the value stored in
        /// sceneControl.Weather, and weatherImage[i] is its menu icon.
        /// </summary>
        private List<string> scaleOption = new() { g.dc.bss(), g.dc.bst(), g.dc.bsu(), g.dc.bsv(), g.dc.bsw(), g.dc.bsx() };
        private List<string> weatherOption = new() { g.dc.bmp(), g.dc.bsy(), g.dc.bsz(), g.dc.bta(), g.dc.btb(), g.dc.btc() };
        private List<System.Drawing.Image> weatherImage = new() { j.bu.baw(), j.bu.ays(), j.bu.ays(), j.bu.ayd(), j.bu.bad(), j.bu.aza() };
        private StreamPack controlStream;
        /// <summary>
        /// Only its Latitude and Longtitude are read, as the fallback when the sun is disabled or
        /// under manual control.
        /// </summary>
        private StreamControl defaultControl = new();
        /// <summary>
        /// The scene state that the menu edits, SolveInstance packs and Write/Read persist.
        /// </summary>
        private StreamControl sceneControl = new();
        private Stream.Util.Sequencer sequencer = new();
        /// <summary>
        /// The starting values 100 and 10 match the default slider values added in AddedToDocument.
        /// </summary>
        private int yearday = 100;
        private double dayhour = 10;
        /// <summary>
        /// Camera captured by the custom view menu item. It is applied to the pack only while
        /// customPreview is checked.
        /// </summary>
        private bool customPreview;
        private float customFOV;
        private float[] customPosition;
        private float[] customForward;
        private float[] customUpward;

        public PublishControl() : base(g.dc.btd(), g.dc.btd(), g.dc.bte(), g.dc.bjc(), g.dc.brh()) { }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Only the connector input is required. Inputs 1 and 2 are optional, so when they are
            // unwired the sun's own date and time are used.
            pManager.AddParameter(new Parameter.ConnectorParam(), g.dc.blu(), g.dc.bjz(), g.dc.blv(), GH_ParamAccess.item);
            pManager.AddIntegerParameter(g.dc.btf(), g.dc.btg(), g.dc.btf(), GH_ParamAccess.item);
            pManager.AddNumberParameter(g.dc.bth(), g.dc.bti(), g.dc.bth(), GH_ParamAccess.item);
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Outputs, in order: the log list, the control stream pack, and the sequencer's
            // recorded sequence.
            pManager.AddTextParameter(g.dc.bly(), g.dc.blz(), g.dc.bly(), GH_ParamAccess.list);
            pManager.AddParameter(new Parameter.StreamPackParam(), g.dc.bld(), g.dc.bjz(), g.dc.btj(), GH_ParamAccess.item);
            pManager.AddParameter(new Parameter.StreamPackParam(), g.dc.bro(), g.dc.bke(), g.dc.brp(), GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            # region Component Logic
            // Cleared first, so a run that builds no pack leaves neither the preview block below
            // nor the record menu holding the previous pack.
            controlStream = null;
            // Detach from the connector of the last run before GetData replaces the reference,
            // otherwise a rewired connector would keep raising OnSync here.
            if (connector is not null) connector.OnSync -= OnSync;                  // leave the connector wired before
            // With no connector data, the method returns before any output is set.
            if (!DA.GetData(0, ref connector)) { return; }          // Collect connecter data
            int year = DateTime.Now.Year;
            bool sunDaylightSaving = false;
            // Unwired: take the day of year from the sun's UTC date. Wired: pass the value through
            // Clamp with bounds 1 and 365.
            if (!DA.GetData(1, ref yearday)) { yearday = Utils.Doc.Lights.Sun.GetDateTime(DateTimeKind.Utc).DayOfYear; }       // Get Sun YearDay
            else { yearday = Utils.Clamp(yearday, 1, 365); }
            // Fallback from the sun's UTC time; Minutes / 60f is float division, so 14:45 gives 14
            // + 45/60 = 14.75. A wired value goes through Clamp with bounds 0 and 24.
            if (!DA.GetData(2, ref dayhour)) { dayhour = Utils.Doc.Lights.Sun.GetDateTime(DateTimeKind.Utc).TimeOfDay.Hours + Utils.Doc.Lights.Sun.GetDateTime(DateTimeKind.Utc).TimeOfDay.Minutes / 60f; }            // Get Sun DayHour
            else { dayhour = Clamp((float)dayhour, 0f, 24f); }

            // With the sun off or manual, year stays at the current local year, daylight saving
            // stays false and the location comes from defaultControl. Otherwise all four come from
            // the sun.
            if (!Utils.Doc.Lights.Sun.Enabled || Utils.Doc.Lights.Sun.ManualControl)
            {
                sceneControl.Latitude = defaultControl.Latitude;
                sceneControl.Longtitude = defaultControl.Longtitude;
            }
            else
            {
                year = Utils.Doc.Lights.Sun.GetDateTime(DateTimeKind.Utc).Year;
                sunDaylightSaving = Utils.Doc.Lights.Sun.DaylightSaving;
                sceneControl.Latitude = (float)Utils.Doc.Lights.Sun.Latitude;
                sceneControl.Longtitude = (float)Utils.Doc.Lights.Sun.Longitude;
            }
            // Shifts north by −90 degrees and wraps below zero: North 0 gives 270, North 90 gives
            // 0, North 180 gives 90.
            sceneControl.OriginRotation[2] = (float)Utils.Doc.Lights.Sun.North < 90 ? 270 + (float)Utils.Doc.Lights.Sun.North : (float)Utils.Doc.Lights.Sun.North - 90;
            sceneControl.Year = year;
            sceneControl.TOY = yearday;
            sceneControl.TOD = Convert.ToSingle(dayhour);
            sceneControl.Daylight = sunDaylightSaving;
            // Only a connector that is logged in gets a pack. Otherwise an error message is added
            // and the outputs carry a null pack.
            if (connector is not null && connector.HaveLogin())     // If Connenctor is valid
            {
                // Removing before adding keeps exactly one OnSync subscription, however many times
                // the component solves.
                connector.OnSync -= OnSync;                                                                                                          // deregister sync event
                connector.OnSync += OnSync;                                                                                                          // register sync event
                // While recording, a pending SYNC is overridden. OnSync also ignores requests in
                // this state.
                if (sequencer.Recording) { action = ActionFlag.UPDATE; }                                                                                        // call UPDATE action
                // The pack carries the action: INIT, UPDATE, or SYNC after a sync request.
                connector.CreateSingleStreamPack(sceneControl, TypeFlag.CONTROL, owner, action, out List<StreamPack> packs, out controlStream, setLocation, setSynConfig);          // convert control to control stream
                // Runs every solution with the fresh packs, whether or not a connection exists.
                sequencer.Tick(packs, controlStream);                                                                                                   // tick the sequencer
                if (connector.HaveConnection())        // If connector have connection
                {
                    // The result comes back later through OnPublished. The action switches to
                    // UPDATE right after the call, regardless of that result.
                    connector.PublishStream(g.dc.bpw(), packs, null, OnPublished);        // publish control
                    action = ActionFlag.UPDATE;                                                     // mark next action to UPDATE
                }
                else { action = ActionFlag.INIT; }   // If not have connection action = INIT
            }
            else AddRuntimeMessage(GH_RuntimeMessageLevel.Error, g.dc.bpx());
            // Clear (from the recover item) and the camera fields (from the custom view item) are
            // reset after packing. They then apply only to the solution that follows the menu
            // action.
            sceneControl.Clear = false;
            sceneControl.FOV = 0;
            sceneControl.Position = null;
            sceneControl.Forward = null;
            sceneControl.Upward = null;
            if (customPreview)
            {
                StreamControl tmp = sceneControl.Clone();
                tmp.FOV = customFOV;
                tmp.Position = customPosition;
                tmp.Forward = customForward;
                tmp.Upward = customUpward;
                if (controlStream is not null) controlStream.Create = new List<IStream>{tmp};      // Create Hard Update for control stream
            }
            // Reset every run; OnSync sets it again on the next sync request.
            receiver = null;
            DA.SetDataList(0, log);
            DA.SetData(1, controlStream);
            DA.SetData(2, sequencer.streamPackSequence);
            # endregion
        }
        public override bool AppendMenuItems(ToolStripDropDown menu)
        {
            // Keeps the menu open while the pointer is over it, so several checkable items can be
            // toggled in one visit.
            menu.MouseEnter += (s, e) => { menu.AutoClose = false; };       // Receive Mouse interaction
            menu.MouseLeave += (s, e) => { menu.AutoClose = true; };
            // IsLogin needs a wired source, a connector and a login. Otherwise only one disabled
            // item is shown.
            if (IsLogin())
            {
                Menu_AppendCustomItem(menu, Utils.CreateHeader(g.dc.btk()));
                ToolStripMenuItem itemScale = Menu_AppendItem(menu, g.dc.btl());       // APPEND Display Scale
                itemScale.Image = j.bu.bal();
                itemScale.ToolTipText = g.dc.btm();
                for (int i = 0; i < scaleOption.Count; i++)
                {
                    ToolStripMenuItem item = new(scaleOption[i])
                    {
                        CheckOnClick = true,
                        Checked = Utils.scaleOption[i] == this.sceneControl.Scale,
                        Name = scaleOption[i]
                    };
                    // CheckedChanged also fires on uncheck, and the handler sets the scale from
                    // the item's own name either way. Clicking the checked item therefore sets the
                    // same scale again. IndexOf returns the first match, so scale labels must be
                    // distinct.
                    item.CheckedChanged += (s, e) =>
                    {
                        sceneControl.Scale = Utils.scaleOption[scaleOption.IndexOf(((ToolStripMenuItem)s).Name)];
                        RhinoExpireSolution();
                    };
                    itemScale.DropDownItems.Add(item);
                }
                ToolStripMenuItem itemWeather = Menu_AppendItem(menu, g.dc.btn());
                itemWeather.Image = j.bu.baw();
                itemWeather.ToolTipText = g.dc.bto();
                Menu_AppendSeparator(menu);
                ToolStripMenuItem itemBkColor = Menu_AppendItem(menu, g.dc.btp());
                itemBkColor.Image = j.bu.ayf();
                itemBkColor.ToolTipText = g.dc.btq();
                // One dialog is created per menu opening. AllowAlpha is false because only three
                // RGB bytes are stored.
                Eto.Forms.ColorDialog colorDialog = new() { AllowAlpha = false };
                colorDialog.ColorChanged += (s, e) => { sceneControl.BackgroundColor = new int[] { colorDialog.Color.Rb, colorDialog.Color.Gb, colorDialog.Color.Bb }; RhinoExpireSolution(); };
                // Seeds the dialog from the first three BackgroundColor entries. It closes the
                // menu before showing the modal dialog.
                itemBkColor.Click += (s, e) => { Eto.Drawing.Color c = new(); c.Rb = sceneControl.BackgroundColor[0]; c.Gb = sceneControl.BackgroundColor[1]; c.Bb = sceneControl.BackgroundColor[2]; colorDialog.Color = c; menu.Close(); colorDialog.ShowDialog(Instances.EtoDocumentEditor); };
                ToolStripMenuItem itemBKGBackground = Menu_AppendItem(menu, g.dc.btr());
                itemBKGBackground.CheckOnClick = true;
                itemBKGBackground.Checked = sceneControl.Background;
                itemBKGBackground.Image = j.bu.axy();
                itemBKGBackground.ToolTipText = g.dc.bts();
                itemBKGBackground.CheckedChanged += (s, e) => { sceneControl.Background = itemBKGBackground.Checked; RhinoExpireSolution(); };
                Menu_AppendSeparator(menu);
                for (int i = 0; i < weatherOption.Count; i++)
                {
                    ToolStripMenuItem item = new(weatherOption[i])
                    {
                        CheckOnClick = true,
                        Checked = i == this.sceneControl.Weather,
                        Name = weatherOption[i],
                        Image = weatherImage[i]
                    };
                    item.CheckedChanged += (s, e) =>
                    {
                        // The stored weather value is the label's position in weatherOption, found
                        // by name with IndexOf.
                        sceneControl.Weather = weatherOption.IndexOf(((ToolStripMenuItem)s).Name);
                        RhinoExpireSolution();
                    };
                    itemWeather.DropDownItems.Add(item);
                }
                ToolStripMenuItem itemGrid = Menu_AppendItem(menu, g.dc.btt());
                itemGrid.CheckOnClick = true;
                itemGrid.Checked = sceneControl.Grid;
                itemGrid.Image = j.bu.ayy();
                itemGrid.ToolTipText = g.dc.btu();
                itemGrid.CheckedChanged += (s, e) =>
                {
                    sceneControl.Grid = itemGrid.Checked;
                    RhinoExpireSolution();
                };
                ToolStripMenuItem itemOrigin = Menu_AppendItem(menu, g.dc.btv());
                itemOrigin.CheckOnClick = true;
                itemOrigin.Checked = sceneControl.Origin;
                itemOrigin.Image = j.bu.baa();
                itemOrigin.ToolTipText = g.dc.btw();
                itemOrigin.CheckedChanged += (s, e) =>
                {
                    sceneControl.Origin = itemOrigin.Checked;
                    RhinoExpireSolution();
                };
                ToolStripMenuItem itemLabel = Menu_AppendItem(menu, g.dc.btx());
                itemLabel.CheckOnClick = true;
                itemLabel.Checked = sceneControl.Label;
                itemLabel.Image = j.bu.azc();
                itemLabel.ToolTipText = g.dc.bty();
                itemLabel.CheckedChanged += (s, e) =>
                {
                    sceneControl.Label = itemLabel.Checked;
                    RhinoExpireSolution();
                };
                Menu_AppendSeparator(menu);
                ToolStripMenuItem itemFlyMode = Menu_AppendItem(menu, g.dc.btz());
                itemFlyMode.CheckOnClick = true;
                itemFlyMode.Checked = sceneControl.Fly;
                itemFlyMode.Image = j.bu.ayt();
                itemFlyMode.ToolTipText = g.dc.bua();
                itemFlyMode.CheckedChanged += (s, e) =>
                {
                    sceneControl.Fly = itemFlyMode.Checked;
                    RhinoExpireSolution();
                };
                ToolStripMenuItem itemCustomView = Menu_AppendItem(menu, g.dc.bub());
                itemCustomView.Image = j.bu.baa();
                itemCustomView.ToolTipText = g.dc.buc();
                // Does nothing when no view is active.
                itemCustomView.Click += (s, e) =>
                {
                    if (Utils.Doc.Views.ActiveView is not null)
                    {
                        Point3d cp = Utils.Doc.Views.ActiveView.ActiveViewport.CameraLocation;
                        this.sceneControl.FOV = Utils.LensLengthToFOV(Utils.Doc.Views.ActiveView.ActiveViewport);
                        this.sceneControl.Position = new[] { (float)cp.X, (float)cp.Y, (float)cp.Z };
                        // The forward vector is CameraZ negated, because Rhino's camera Z axis
                        // points from the target back toward the viewer.
                        this.sceneControl.Forward = new[] { (float)Utils.Doc.Views.ActiveView.ActiveViewport.CameraZ.X * -1, (float)Utils.Doc.Views.ActiveView.ActiveViewport.CameraZ.Y * -1, (float)Utils.Doc.Views.ActiveView.ActiveViewport.CameraZ.Z * -1 };
                        this.sceneControl.Upward = new[] { (float)Utils.Doc.Views.ActiveView.ActiveViewport.CameraY.X, (float)Utils.Doc.Views.ActiveView.ActiveViewport.CameraY.Y, (float)Utils.Doc.Views.ActiveView.ActiveViewport.CameraY.Z };
                        // The custom* fields share these arrays. SolveInstance only nulls
                        // sceneControl's references, so the captured camera survives for the
                        // custom preview.
                        customFOV = this.sceneControl.FOV;
                        customPosition = this.sceneControl.Position;
                        customForward = this.sceneControl.Forward;
                        customUpward = this.sceneControl.Upward;
                        // The preview built here is what DrawViewportWires and ClippingBox read.
                        sceneControl.CreatePreview();
                        RhinoExpireSolution();
                    }
                };
                ToolStripMenuItem itemCustomPreview = Menu_AppendItem(menu, g.dc.bud());
                itemCustomPreview.CheckOnClick = true;
                itemCustomPreview.Checked = customPreview;
                itemCustomPreview.Image = j.bu.bak();
                itemCustomPreview.ToolTipText = g.dc.bue();
                itemCustomPreview.CheckedChanged += (s, e) =>
                {
                    customPreview = itemCustomPreview.Checked;
                    RhinoExpireSolution();
                };
                Menu_AppendSeparator(menu);
                ToolStripMenuItem itemCustomRecover = Menu_AppendItem(menu, g.dc.bmp());
                itemCustomRecover.BackColor = Utils.ButtonWarning;
                itemCustomRecover.Image = j.bu.ayk();
                itemCustomRecover.ToolTipText = g.dc.buf();
                itemCustomRecover.Click += (s, e) =>
                {
                    // Consumed by the next solution, which packs it and then resets it to false.
                    sceneControl.Clear = true;
                    RhinoExpireSolution();
                };
                Menu_AppendCustomItem(menu, Utils.CreateHeader(g.dc.bug()));
                ToolStripMenuItem itemSun = Menu_AppendItem(menu, g.dc.buh());
                itemSun.Image = j.bu.bap();
                itemSun.ToolTipText = g.dc.bui();
                itemSun.Click += (s, e) =>
                {
                    menu.Close();
                    // Edits made in the sun dialog come back through Sun.Changed, which schedules
                    // a new solution.
                    Rhino.UI.Dialogs.ShowSunDialog(Utils.Doc.Lights.Sun);
                };
                Menu_AppendSeparator(menu);
                // The label reflects the recording state at the moment the menu was opened.
                ToolStripMenuItem itemRecord = Menu_AppendItem(menu, sequencer.Recording ? g.dc.bsm() : g.dc.bsl());
                itemRecord.CheckOnClick = true;
                itemRecord.Image = j.bu.baf();
                itemRecord.Checked = sequencer.Recording;
                itemRecord.ToolTipText = g.dc.bsn();
                // Starting a recording passes the latest pack, which is null if the last run built
                // none.
                itemRecord.CheckedChanged += (s, e) => { sequencer.Record(itemRecord.Checked, new List<StreamPack> { this.controlStream }); };
                // Shows the current sequence count between two text pieces and opens the sequencer
                // manager on click.
                Menu_AppendItem(menu, g.dc.bso() + sequencer.GetSequenceCount() + g.dc.bok(), (s, e) => { sequencer.OpenManager(); }).Image = j.bu.bax();
            }
            else Menu_AppendItem(menu, g.dc.bqa()).Enabled = false;
            return true;
        }
        private void OnSynchronization(string info) { Message = info; Instances.InvalidateCanvas(); }
        # region Serialization
        public override void AddedToDocument(GH_Document document)
        {
            CreateLogEntry(ref log, g.dc.bqd());
            // All sun reads in SolveInstance go through Utils.Doc, so it must be set before the
            // first solution.
            Utils.Doc = Rhino.RhinoDoc.ActiveDoc;
            Rhino.Render.Sun.Changed += OnRhinoSunChange;       // Register Sun changed event
            AddSliderInput(Params, Attributes, 1, 365, 1, 0, 100);         // Generate default YearDay slider 
            AddSliderInput(Params, Attributes, 2, 24, 0, 1, 10);        // Generate default DayHour slider
            sequencer.Update += OnSequencerChange;          // Register sequencer change event
        }
        public override void RemovedFromDocument(GH_Document document)
        {
            // Mirrors the subscriptions made in AddedToDocument, so a removed component no longer
            // schedules solutions.
            Rhino.Render.Sun.Changed -= OnRhinoSunChange;
            sequencer.Update -= OnSequencerChange;
        }
        private void OnRhinoSunChange(object sender, RenderPropertyChangedEvent e) { RhinoExpireSolution(); }
        /// <summary>
        /// Does not publish by itself. It marks the next pack as SYNC, stores the requester and
        /// schedules a solution.
        /// </summary>
        private void OnSync(object s, Stream.SyncEventArgs e)
        {
            if (sequencer.Recording) { return; }
            CreateLogEntry(ref log, g.dc.bqe());
            receiver = e.Receiver;
            action = ActionFlag.SYNC;
            RhinoExpireSolution();
        }
        /// <summary>
        /// The Message shows sent out of total. The log entry adds the byte count through
        /// ConvertToMB.
        /// </summary>
        private void OnPublished(bool success, bool overLimit, int sent, int bytes, int total)
        {
            if (success)
            {
                Message = g.dc.bqf() + sent + g.dc.boj() + total + g.dc.bqg();
                CreateLogEntry(ref log, g.dc.bqh() + ConvertToMB(bytes) + g.dc.bqi() + sent + g.dc.bqj() + total + g.dc.bok());
            }
            else
            {
                Message = g.dc.bqk();
                CreateLogEntry(ref log, g.dc.bql());
            }
            // Checked independently of success, and reports the connector's configured publish
            // limit.
            if (overLimit) AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, g.dc.bqm() + ConvertToMB(connector.CurrentClientConfig().PublishLimit) + g.dc.bqn());
        }
        public override bool IsPreviewCapable => true;
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (sceneControl.Preview is not null)
            {
                // Draws the mesh made by CreatePreview and places a dot 0.3 units below its
                // bounding-box centre.
                args.Display.DrawMeshShaded(sceneControl.Preview, saveMaterial);        // Draw preview mesh [mesh, material]
                Point3d text_origin = new(sceneControl.Preview.GetBoundingBox(false).Center);
                text_origin.Z -= .3f;
                args.Display.DrawDot(text_origin, g.dc.buj());
            }
        }
        public override BoundingBox ClippingBox
        {
            get
            {
                // Empty when there is no preview. Otherwise the box covers the preview mesh, so it
                // is not clipped in the viewport.
                BoundingBox bb = BoundingBox.Empty;
                if (sceneControl.Preview is not null)
                {
                    bb.Union(sceneControl.Preview.GetBoundingBox(false));
                }
                return bb;
            }
        }
        private bool IsLogin() { return (Params.Input[0].SourceCount > 0 && connector is not null && connector.HaveLogin()); }
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // The whole scene state is stored as one MessagePack byte array under a single key,
            // followed by the sequencer cache.
            writer.SetByteArray(g.dc.buk(), MessagePackSerializer.Serialize(sceneControl));
            sequencer.WriteCache(writer);
            return base.Write(writer);
        }
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            if (reader.ItemExists(g.dc.buk()))
            {
                byte[] raw = reader.GetByteArray(g.dc.buk());
                // Replaces sceneControl only when the stored bytes are non-empty. Otherwise the
                // instance created with the field keeps its defaults.
                if (raw is not null && raw.Length > 0) sceneControl = MessagePackSerializer.Deserialize<StreamControl>(raw);
            }
            sequencer.ReadCache(reader);
            return base.Read(reader);
        }
        /// <summary>
        /// Solutions are scheduled 1 ms ahead instead of expiring at once from inside menu and
        /// event handlers. Nothing happens when the component belongs to no document.
        /// </summary>
        private void RhinoExpireSolution() { OnPingDocument()?.ScheduleSolution(1, ExpireDelegate); }
        protected override System.Drawing.Bitmap Icon => j.bu.ayj();
        public override Guid ComponentGuid => new(g.dc.bul());
        private void OnSequencerChange(object s, EventArgs e) { RhinoExpireSolution(); }
        /// <summary>
        /// Runs just before the scheduled solution. It passes false, because that solution is
        /// already on its way.
        /// </summary>
        private void ExpireDelegate(GH_Document _) { this.ExpireSolution(false); }
        #endregion
    }
}
