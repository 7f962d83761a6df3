/*
 * A Grasshopper component that turns the planar surfaces and planes from its geometry input into
 * camera view streams; when that input is empty, it uses the Rhino document's named views instead,
 * and it publishes the streams through a connector. SolveInstance builds the StreamView list with
 * CreateView, packs it through the connector, passes the packs to the sequencer, and publishes
 * them when a connection exists. OnPublished then reports the result in Message and the log. State
 * kept between solutions (actionFlag, receiver, trackedViewName, duration, sentNames) is changed
 * by the context menu, connector sync events and the sequencer, and each of these re-runs the
 * solution through ScheduleUpdate. The same streams list feeds the canvas preview and its clipping
 * box.
 */
namespace CalleVik.Publish
{
    using CalleVik.Parameter;
    using CalleVik.Stream;
    using CalleVik.Stream.Util;
    using Grasshopper;
    using Grasshopper.Kernel;
    using Grasshopper.Kernel.Data;
    using Grasshopper.Kernel.Types;
    using Rhino;
    using Rhino.DocObjects;
    using Rhino.DocObjects.Tables;
    using Rhino.Geometry;
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using GH_IO.Serialization;

    public class PublishView : GH_Component
    {
        private Connector         connector;
        /// <summary>
        /// Set only by OnConnectorSync and passed to PublishStream, then cleared at the end of
        /// SolveInstance, so only the solution that follows a sync targets it.
        /// </summary>
        private string            receiver;
        private StreamPack        streamPack;
        /// <summary>
        /// Set to UPDATE after a publish with a connection and to INIT without one, to UPDATE or
        /// PUSH from the menu, and to SYNC by a connector sync; recording forces UPDATE.
        /// </summary>
        private Utils.ActionFlag  actionFlag;
        private NamedViewTable    namedViews;
        /// <summary>
        /// Chosen in the menu and matched against view titles, which only takes effect in the
        /// named-view branch.
        /// </summary>
        private string            trackedViewName;
        private readonly string   owner = Utils.CreateOwner();
        /// <summary>
        /// Fixed ten-slot buffer that Utils.CreateLogEntry fills by reference; it is sent whole to
        /// output 0.
        /// </summary>
        private string[]          log = new string[10];
        private Sequencer         sequencer = new Sequencer();
        /// <summary>
        /// Flattened geometry from the last solve, kept so the menu can disable named-view tracking
        /// while geometry is wired.
        /// </summary>
        private List<IGH_GeometricGoo> geometryInput = new List<IGH_GeometricGoo>();
        /// <summary>
        /// -1 means no tracked geometry; it is reset before the optional input 3 is read, so an
        /// unconnected input leaves it at -1.
        /// </summary>
        private int               trackIndex = -1;
        /// <summary>
        /// Loaded on AddedToDocument, edited in the menu (clamped to 0..10) and copied into every
        /// view by CreateView.
        /// </summary>
        private float             duration = 0.3f;
        private List<IStream>     streams = new List<IStream>();
        /// <summary>
        /// Passed by reference to CreateStreamPack and kept across solutions.
        /// </summary>
        private List<int>         sentNames = new List<int>();

        private enum SyncType
        {
            NONE,
            PUSH,
        };

        public PublishView() : base(g.dc.can(), g.dc.can(), g.dc.cao(), g.dc.bjc(), g.dc.brh()) { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Input order is relied on by index: 0 connector, 1 geometry tree, 2 lens lengths
            // (default 25), 3 tracked index; CanPublish reads input 0 too.
            pManager.AddParameter(new ConnectorParam(), g.dc.blu(), g.dc.bjz(), g.dc.blv(), GH_ParamAccess.item);
            pManager.AddGeometryParameter(g.dc.cap(), g.dc.caq(), g.dc.car(), GH_ParamAccess.tree);
            pManager.AddNumberParameter(g.dc.brk(), g.dc.blz(), g.dc.cas(), GH_ParamAccess.list, 25);
            pManager.AddIntegerParameter(g.dc.bpt(), g.dc.bpu(), g.dc.cat(), GH_ParamAccess.item);

            // Input 2 has a default value and input 0 is required, so only the geometry and the
            // track index may be left unwired.
            pManager[1].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Output order matches the SetData calls at the end of SolveInstance: log, current
            // pack, sequencer sequence.
            pManager.AddTextParameter(g.dc.bly(), g.dc.blz(), g.dc.bly(), GH_ParamAccess.list);
            pManager.AddParameter(new StreamPackParam(), g.dc.bld(), g.dc.bjz(), g.dc.brn(), GH_ParamAccess.list);
            pManager.AddParameter(new StreamPackParam(), g.dc.bro(), g.dc.bke(), g.dc.brp(), GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Reset per solve; the early returns below leave outputs unset.
            streamPack = null;
            List<StreamPack> packs = new List<StreamPack>();
            GH_Structure<IGH_GeometricGoo> geometryTree = new GH_Structure<IGH_GeometricGoo>();
            List<GH_Number> lensLengths = new List<GH_Number>();
            trackIndex = -1;

            // Must run before GetData overwrites the field, or the old connector's handler could
            // never be removed.
            if (connector != null) { connector.OnSync -= this.OnConnectorSync; }
            if ( !DA.GetData(0, ref connector) ) { return; }
            DA.GetDataTree(1, out geometryTree);
            geometryInput = geometryTree.FlattenData();
            // With the default of 25 this normally succeeds; an empty list stops the solve.
            if (!DA.GetDataList(2, lensLengths)) { return; }
            DA.GetData(3, ref trackIndex);

            streams = new List<IStream>();

            if ( !geometryTree.IsEmpty )
            {
                List<IGH_GeometricGoo> geometry = geometryTree.FlattenData();
                // Only an index inside the flattened list tracks a view; e.g. 5 with three items
                // tracks nothing.
                bool isTrack = trackIndex > -1 && trackIndex < geometry.Count;

                for (int i = 0; i < geometry.Count; ++i)
                {
                    // Skipped items still use up their index i, so lens lookup and view names stay
                    // aligned with input position.
                    if (geometry[i] == null) { continue; }
                    Plane plane;
                    Point3d origin = new Point3d();
                    // Exact type comparison, so anything other than GH_Surface or GH_Plane falls
                    // to the error branch.
                    if ( geometry[i].GetType() == typeof(GH_Surface) )
                    {
                        Surface surface;
                        geometry[i].CastTo(out surface);
                        // A non-planar surface gives the same error as a wrong input type and
                        // no view.
                        if ( surface.TryGetPlane(out plane) )
                        {
                            // The plane gives the orientation; the surface centroid replaces its
                            // origin as the camera position.
                            AreaMassProperties massProperties = AreaMassProperties.Compute(surface);
                            origin = massProperties.Centroid;
                        }
                        else
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, g.dc.brw());
                            continue;
                        }
                    }
                    else if ( geometry[i].GetType() == typeof(GH_Plane) ) 
                    {
                        geometry[i].CastTo(out plane);
                        origin = plane.Origin;
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, g.dc.brw());
                        continue;
                    }

                    // A lens is taken by position; if i is past the list or that item is null, the
                    // last item is used. E.g. lenses [35, 50] with three geometries gives 35, 50,
                    // 50.
                    GH_Number lens = null;
                    if (lensLengths != null && lensLengths.Count > 0)
                    {
                        lens = lensLengths.ElementAtOrDefault(i) != null && i < lensLengths.Count ? lensLengths[i] : lensLengths.LastOrDefault();
                    }
                    // With no usable lens value the focal length falls back to 25.
                    float fov = Utils.LensLengthToFOV(lens != null ? (float)lens.Value : 25f, 24f);
                    // The forward direction is the plane normal and up is its Y axis, without
                    // inversion; the title is a prefix plus the input index.
                    StreamView view = CreateView(
                        origin,
                        plane.Normal,
                        plane.YAxis,
                        fov,
                        g.dc.cau() + i.ToString(),
                        false
                    );
                    // CreateNameHash runs again because CreateView already built the hash before
                    // the action was set to Track.
                    if (isTrack && trackIndex == i) { view.Action = ActionType.Track; view.CreateNameHash(); }
                    // Adds the geometry's bounding-box centre to the view's hash.
                    view.AddHash( geometry[i].Boundingbox.Center );
                    streams.Add(view);
                }
            }
            else if (Utils.Doc != null)
            {
                // Cached so the context menu can list the same named views.
                namedViews = Utils.Doc.NamedViews;
                foreach (ViewInfo namedView in namedViews)
                {
                    // The angles are half-angles in radians; e.g. a half vertical angle of 22.5°
                    // gives a 45° field of view.
                    namedView.Viewport.GetCameraAngles(out double halfDiagonal, out double halfVertical, out double halfHorizontal);
                    float kfov = (float)(RhinoMath.ToDegrees(halfVertical) * 2f); // Camera angle.

                    // Rhino's CameraZ points back toward the camera, away from the viewing
                    // direction, so invf true negates it to get the forward vector.
                    StreamView view = CreateView(
                        namedView.Viewport.CameraLocation,
                        namedView.Viewport.CameraZ,
                        namedView.Viewport.CameraY,
                        kfov,
                        namedView.Name,
                        true
                    );
                    // Tracking matches the view title, which here is the named view's name.
                    if (trackedViewName != null && trackedViewName == view.Title) { view.Action = ActionType.Track; view.CreateNameHash(); }
                    view.AddHash(namedView.NamedViewId);
                    // Only named views get a preview mesh here, so geometry-derived views are
                    // neither drawn nor included in the clipping box by this code.
                    view.CreatePreview();
                    streams.Add(view);
                }
            }
            // Logs how many views were built, even when nothing is published.
            Utils.CreateLogEntry( ref log, streams.Count.ToString() + g.dc.cav() );
            
            // Without a login the views are still built and the outputs still set, but nothing is
            // packed or published.
            if (connector != null && connector.HaveLogin()) 
            {
                // Removing before adding keeps exactly one subscription across repeated solves.
                connector.OnSync -= this.OnConnectorSync;
                connector.OnSync += this.OnConnectorSync;

                if ( sequencer.Recording ) { actionFlag = Utils.ActionFlag.UPDATE; }

                // Create a stream package.
                connector.CreateStreamPack( ref sentNames, in streams, Utils.TypeFlag.VIEW, owner, actionFlag, out packs, out streamPack, false, false );
                
                // The sequencer receives every solve's packs, including those built while offline.
                sequencer.Tick( packs, streamPack );
                if (connector.HaveConnection())
                {
                    // receiver is null unless this solve was triggered by a sync; OnPublished
                    // reports the result asynchronously.
                    connector.PublishStream( g.dc.brr(), packs, receiver, this.OnPublished );
                    actionFlag = Utils.ActionFlag.UPDATE; // Can now update older stream.
                }
                else { actionFlag = Utils.ActionFlag.INIT; }
            }
            else { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, g.dc.bpx()); }
                
            receiver = null;
            DA.SetDataList(0, log);
            DA.SetData(1, streamPack);
            DA.SetData(2, sequencer.streamPackSequence);
        }

        public override void AddedToDocument(GH_Document document)
        {
            // Restores the duration saved by the menu's SetValue, defaulting to 0.3.
            duration = (float)GetValue( g.dc.bzr(), 0.3 );
            RhinoDoc.DocumentPropertiesChanged += this.OnDocumentPropertiesChanged;
            // Removing before adding stops a component that is added again from subscribing twice.
            sequencer.Update -= this.OnSequencerUpdate;
            sequencer.Update += this.OnSequencerUpdate;
            Utils.CreateLogEntry( ref log, g.dc.bqd() );
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            // Only the document and connector handlers are dropped; the sequencer subscription
            // stays.
            RhinoDoc.DocumentPropertiesChanged -= this.OnDocumentPropertiesChanged;
            if (connector != null)
            {
                connector.OnSync -= this.OnConnectorSync;
            }
        }

        private void OnDocumentPropertiesChanged(object sender, Rhino.DocumentEventArgs e) { ScheduleUpdate(); }

        /// <summary>
        /// Syncs are ignored while recording; otherwise the sync's receiver and the SYNC flag are
        /// stored for the next solve.
        /// </summary>
        private void OnConnectorSync(object sender, SyncEventArgs e)
        {
            if (sequencer.Recording) 
            { 
                return; 
            }
            Utils.CreateLogEntry( ref log, g.dc.bqe() );
            receiver = e.Receiver;
            actionFlag = Utils.ActionFlag.SYNC;
            ScheduleUpdate();
        }

        /// <summary>
        /// overLimit is checked independently, so a successful publish can still raise the
        /// size-limit warning.
        /// </summary>
        private void OnPublished(bool success, bool overLimit, int sent, int bytes, int total)
        {
            if ( success ) 
            {
                Message = g.dc.bqf() + sent.ToString() + g.dc.boj() + total.ToString() + g.dc.caw();
                Utils.CreateLogEntry(ref log, g.dc.bqh() + Utils.ConvertToMB(bytes) + g.dc.bqi() + sent.ToString() + g.dc.bqj() + total.ToString() + g.dc.bok());
            }
            else 
            { 
                Message = g.dc.bqk();
                Utils.CreateLogEntry(ref log, g.dc.bru()); 
            }
            if ( overLimit ) 
            { 
                AddRuntimeMessage(
                    GH_RuntimeMessageLevel.Warning, 
                    g.dc.bqm() + Utils.ConvertToMB( connector.CurrentClientConfig().PublishLimit) + g.dc.bqn()
                ); 
            }
        }

        /// <summary>
        /// Converts the double vectors to float arrays, negates the forward vector when invf is
        /// set, and builds the name hash last so it sees every field set above.
        /// </summary>
        private StreamView CreateView(
            Point3d p, Vector3d pdir, Vector3d pup, float fov, string n, bool invf = false)
        {
            StreamView view = new StreamView();
            view.Title = n;
            view.Position = new float[] { (float)p.X, (float)p.Y, (float)p.Z };
            view.Forward = invf ? new float[] { (float)-pdir.X, (float)-pdir.Y, (float)-pdir.Z } :
                new float[] { (float)pdir.X, (float)pdir.Y, (float)pdir.Z };
            view.Upward = new float[] { (float)pup.X, (float)pup.Y, (float)pup.Z };
            view.FOV = fov;
            view.Duration = duration;
            view.Size = 1;
            view.CreateNameHash();
            return view;
        }

        public override bool AppendMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendRuntimeMessages(menu);
            Menu_AppendPreviewItem(menu);

            // Publishing controls appear only when CanPublish holds; otherwise a single disabled
            // item is shown.
            if (CanPublish())
            {
                Menu_AppendCustomItem( menu, Utils.CreateHeader(g.dc.bmn()) );
                Menu_AppendItem(menu, g.dc.bry(), delegate (object s, EventArgs e)
                {
                    // Re-solves so that the next publish carries the UPDATE action.
                    actionFlag = Utils.ActionFlag.UPDATE;
                    ScheduleUpdate();
                }).Image = j.bu.bah();
                Menu_AppendItem(menu, g.dc.brz(), delegate (object s, EventArgs e)
                {
                    actionFlag = Utils.ActionFlag.PUSH;
                    ScheduleUpdate();
                }).Image = j.bu.bac();

                Menu_AppendCustomItem( menu, Utils.CreateHeader(g.dc.cax()) );
                ToolStripTextBox toolStripTextBox = Menu_AppendTextItem(menu, duration.ToString(), null, null, false);
                toolStripTextBox.ToolTipText      = g.dc.bxy();
                toolStripTextBox.TextBoxTextAlign = HorizontalAlignment.Center;
                toolStripTextBox.LostFocus += delegate (object o, EventArgs e)
                {
                    // Only normalizes the displayed text (e.g. 15 shows as 10, bad text reverts);
                    // duration itself changes only on Return.
                    bool result = float.TryParse(toolStripTextBox.Text, out float f);
                    toolStripTextBox.Text = result ? Utils.Clamp(f, 0f, 10f).ToString() : duration.ToString();
                    toolStripTextBox.ForeColor = Color.Black;
                };
                toolStripTextBox.KeyDown += delegate (object o, KeyEventArgs e)
                {
                    bool isValid = float.TryParse(toolStripTextBox.Text, out float f);
                    // Orange marks text that does not parse while typing.
                    toolStripTextBox.ForeColor = isValid ? Color.Black : Color.Orange;
                    if (e.KeyCode != Keys.Return) { return; }
                    // Clamped to 0..10, so -1 becomes 0; invalid text keeps the old duration.
                    duration = isValid ? Utils.Clamp(f, 0f, 10f) : duration; // Setting the duration.
                    // Stored on the component so AddedToDocument can reload it.
                    SetValue(g.dc.bzr(), duration); // Saving duration to component.
                    ScheduleUpdate();
                    menu.Close();
                };

                Menu_AppendCustomItem( menu, Utils.CreateHeader(g.dc.cay()) );
                // Refreshed so the list reflects the document's current named views.
                if (Utils.Doc != null) { namedViews = Utils.Doc.NamedViews; }
                if (namedViews != null && namedViews.Count > 0)
                {
                    foreach (ViewInfo namedView in namedViews)
                    {
                        ToolStripMenuItem viewMenu = Menu_AppendItem(menu, namedView.Name);
                        // Named-view tracking only applies when no geometry is wired and no track
                        // index is set, matching SolveInstance's branches.
                        viewMenu.Enabled    = geometryInput.Count == 0 && trackIndex == -1;
                        viewMenu.CheckOnClick = true;
                        viewMenu.Checked    = trackedViewName != null && trackedViewName == namedView.Name; 
                        viewMenu.ToolTipText = g.dc.caz();
                        // Each handler captures its own namedView; checking one view overwrites
                        // trackedViewName without unchecking other items.
                        viewMenu.CheckedChanged += delegate 
                        { 
                            if(viewMenu.Checked) 
                            { 
                                trackedViewName = namedView.Name; 
                                Message = g.dc.cku() + trackedViewName; 
                            }
                            else 
                            { 
                                trackedViewName = null;
                                Message = g.dc.ckv(); 
                            }
                            ScheduleUpdate();
                        };
                    }
                }
                else { Menu_AppendItem(menu, g.dc.cba()).Enabled = false; }

                Menu_AppendSeparator(menu);
                ToolStripMenuItem toolStripMenuItem = Menu_AppendItem(menu, sequencer.Recording ? g.dc.bsm() : g.dc.bsl());
                toolStripMenuItem.CheckOnClick = true;
                toolStripMenuItem.Image        = j.bu.baf();
                toolStripMenuItem.Checked      = sequencer.Recording;
                toolStripMenuItem.ToolTipText  = g.dc.bsn();
                toolStripMenuItem.CheckedChanged += delegate
                {
                    // Starts or stops recording with the current pack, which is null if the last
                    // solve built none.
                    sequencer.Record( toolStripMenuItem.Checked, new List<StreamPack>{ streamPack } );
                };

                // Open Sequence Manager.
                Menu_AppendItem(menu, g.dc.bso() + sequencer.GetSequenceCount() + g.dc.bok(), delegate ( object s, EventArgs e ) 
                { 
                    sequencer.OpenManager(); 
                }).Image = j.bu.bax(); // Sequence manager button.

            }
            else
            {
                Menu_AppendItem(menu, g.dc.cbb()).Enabled = false;
            }

            return true;
        }

        // Everything below will draw in the preview of GH Canvas.
        public override bool IsPreviewCapable
        {
            get { return true; }
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            // Only views with a preview mesh are drawn, each labelled by a dot 0.3 units below its
            // mesh centre.
            foreach (StreamView view in streams)
            {
                if (view.Preview != null)
                {
                    args.Display.DrawMeshShaded(view.Preview, Utils.saveMaterial);
                    Point3d origin = new Point3d( view.Preview.GetBoundingBox(false).Center );
                    origin.Z -= 0.3f;
                    args.Display.DrawDot(origin, view.Title);
                }
            }
        }

        public override BoundingBox ClippingBox
        {
            get
            {
                // Starts empty and grows with every preview mesh.
                BoundingBox prev = new BoundingBox();
                foreach (StreamView view in streams)
                {
                    if (view.Preview != null) 
                    {
                        prev.Union(view.Preview.GetBoundingBox(false));
                    }
                }
                return prev;
            }
        }

        /// <summary>
        /// Requires input 0 to be wired and the connector from the last solve to be logged in.
        /// </summary>
        private bool CanPublish() { return Params.Input[0].SourceCount > 0 && connector != null && connector.HaveLogin(); }
        
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // The sequencer cache is written before the base data, and Read consumes it in the
            // same order.
            sequencer.WriteCache(writer);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            sequencer.ReadCache(reader);
            return base.Read(reader);
        }

        private void ScheduleUpdate() 
        { 
            // Queues a solution after 1 ms; if the component is in no document nothing happens.
            OnPingDocument()?.ScheduleSolution(1, this.OnScheduled);
        }

        protected override Bitmap Icon
        {
            get
            {
                return j.bu.bai();
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid(g.dc.cbc()); }
        }

        private void OnSequencerUpdate(object sender, EventArgs e) { ScheduleUpdate(); }

        /// <summary>
        /// Expires this component so the queued solution recomputes it.
        /// </summary>
        private void OnScheduled(GH_Document document) { ExpireSolution(false); }
    }
}
