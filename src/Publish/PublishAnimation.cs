/*
 * Turns each branch of planes or planar surfaces into a camera path (positions, forward and up
 * vectors, field of view and content scale per frame) and publishes the results through a
 * connector while a sequencer can record them. SolveInstance reads the inputs and calls
 * CreateStream once per branch. When the connector reports a login, it subscribes to OnSync, asks
 * the connector for packs, ticks the sequencer and publishes if connected. The action field is
 * shared state: menu handlers, OnSync and the publish branch set it, and the next solve hands it
 * to CreateStreamPack. Document, connector and sequencer events all come back through
 * ExpireSolutionThreadSafe, and Write/Read persist the option template and the sequencer cache.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Rhino;
using Rhino.Geometry;
using Rhino.Render;

using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

using GH_IO.Serialization;

using MessagePack;

using CalleVik.Parameter;
using CalleVik.Stream;
using CalleVik.Stream.Util;

namespace CalleVik.Publish
{
    public class PublishAnimation : GH_Component
    {
        // Internal
        private readonly string owner = Utils.CreateOwner();
        /// <summary>
        /// Fixed at ten entries, passed by reference to Utils.CreateLogEntry at each event and sent
        /// whole to output 0 on every solve.
        /// </summary>
        private string[] log = new string[10];

        // Data
        private Connector connector = null;
        /// <summary>
        /// Ticked on every logged-in solve. While Recording, it forces the UPDATE action and makes
        /// OnSync ignore syncs. Its streamPackSequence is output 2.
        /// </summary>
        private Sequencer sequencer = new Sequencer();
        /// <summary>
        /// Set only by OnSync, used by the next PublishStream call, then cleared at the end of
        /// every solve, so a sync target applies to one publish only.
        /// </summary>
        private string receiver = null;
        /// <summary>
        /// Rebuilt on every solve. The preview and the clipping box read it and cast each entry to
        /// StreamAnimation, the only type CreateStream returns.
        /// </summary>
        private List<IStream> stream = new List<IStream>();
        /// <summary>
        /// Passed by reference to CreateStreamPack and kept across solves, so it survives between
        /// publishes.
        /// </summary>
        private List<int> sentNames = new List<int>();

        // Flag
        private Utils.ActionFlag action;

        // Option
        private bool autoPublish = false;
        private bool animationPreview = false;
        /// <summary>
        /// Template whose Title, Action and Duration are copied into each new StreamAnimation. The
        /// menu edits it, and Write serializes it whole.
        /// </summary>
        private StreamAnimation option = new StreamAnimation();

        // Output
        private StreamPack pack = null;

        /// <summary>
        /// The GH_Component base constructor takes name, nickname, description, category and
        /// subcategory in that order.
        /// </summary>
        public PublishAnimation()
            : base(g.dc.bre(), g.dc.brf(), g.dc.brg(), g.dc.bjc(), g.dc.brh())
        {
        }

        /// <summary>
        /// SolveInstance reads inputs by index, so this order must hold: 0 connector (item), 1
        /// geometry (tree), 2 numbers (tree), 3 stream packs (tree).
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new ConnectorParam(), g.dc.blu(), g.dc.bjz(),
                g.dc.blv(), GH_ParamAccess.item);
            pManager.AddGeometryParameter(g.dc.bri(), g.dc.bkh(),
                g.dc.brj(), GH_ParamAccess.tree);
            // The default of 25 matches the 25 that CreateStream uses when a branch has no number.
            pManager.AddNumberParameter(g.dc.brk(), g.dc.blz(),
                g.dc.brl(), GH_ParamAccess.tree, 25);
            pManager.AddParameter(new StreamPackParam(), g.dc.bld(), g.dc.bjz(),
                g.dc.brm(), GH_ParamAccess.tree);

            // Only geometry and content are optional. A missing connector or number input makes
            // SolveInstance return before any output is set.
            Params.Input[1].Optional = true;
            Params.Input[3].Optional = true;
        }

        /// <summary>
        /// Output order 0 log, 1 current pack, 2 sequence is what SolveInstance writes by index.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter(g.dc.bly(), g.dc.blz(), g.dc.bly(),
                GH_ParamAccess.list);
            
            // OK this will be current packing
            pManager.AddParameter(new StreamPackParam(), g.dc.bld(), g.dc.bjz(),
                g.dc.brn(), GH_ParamAccess.list);

            // Packing collection (or sequences, as we'll call it)
            pManager.AddParameter(new StreamPackParam(), g.dc.bro(), g.dc.bke(),
                g.dc.brp(), GH_ParamAccess.item);
        }

        /// <summary>
        /// Runs the per-branch build, then the connector work. Per frame, action carries whatever
        /// the previous solve, menu or sync left and is reset after a publish attempt.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Reset an empty stream pack
            pack = null;

            // Renew an empty list
            stream = new List<IStream>();

            // Empty structures
            GH_Structure<IGH_GeometricGoo> streamPoint = new GH_Structure<IGH_GeometricGoo>();
            GH_Structure<GH_Number> fov = new GH_Structure<GH_Number>();
            GH_Structure<StreamPack> contentTree = new GH_Structure<StreamPack>();

            // A rewired input must leave no sync handler on the connector wired before.
            if (connector != null) connector.OnSync -= OnSync;
            // Get input connector
            if (!DA.GetData(0, ref connector)) return;
            // The result is ignored because the input is optional. An empty tree has zero
            // branches, so no stream is built.
            DA.GetDataTree(1, out streamPoint);
            if (!DA.GetDataTree(2, out fov)) return;
            DA.GetDataTree(3, out contentTree);

            // Create a stream for each branch of streamPoint and fov
            for (int i = 0; i < streamPoint.Branches.Count; i++)
            {
                // Content is matched by branch index. With 3 geometry branches and 1 content
                // branch, branches 1 and 2 get null content.
                StreamPack content = contentTree.Branches.ElementAtOrDefault(i)?.FirstOrDefault();
                // A missing branch yields null, and CreateStream then falls back to a lens length
                // of 25.
                var currentFOV = fov.Branches.ElementAtOrDefault(i);
                var newStream = CreateStream(streamPoint.Branches[i], currentFOV, content);
                // A null result means the branch had too few usable frames, so it is dropped and
                // the stream count logged below excludes it.
                if (newStream != null) stream.Add(newStream);
            }

            // Log amount of stream
            Utils.CreateLogEntry(ref log, $"{stream.Count}{g.dc.brq()}");

            // Stream animation logic
            if (connector != null && connector.HaveLogin())
            {
                // Removing before adding keeps exactly one OnSync subscription on the
                // connector, however many times the solution runs. Without the removal, every
                // solve would attach another handler and each sync would fire once per past solve.
                connector.OnSync -= OnSync;
                // Subscribing here, not in AddedToDocument, is needed because the connector
                // instance only arrives through input 0.
                connector.OnSync += OnSync;

                // Choose if we need to override item
                if (sequencer.Recording)
                    action = Utils.ActionFlag.UPDATE;

                // Overwrite packing to fit Stream Manager
                connector.CreateStreamPack(ref sentNames, in stream, Utils.TypeFlag.ANIMATION,
                    owner, action, out List<StreamPack> packs, out pack,
                        animationPreview, autoPublish);

                // Write to sequencer
                sequencer.Tick(packs, pack);

                // Publish animation
                if (connector.HaveConnection())
                {
                    // If we have any receiver, publish it.
                    connector.PublishStream(g.dc.brr(), packs, receiver, OnPublished);

                    // UPDATE flag will keep previous stream data.
                    action = Utils.ActionFlag.UPDATE;
                }
                else
                {
                    // INIT flag will overwrite previous stream data.
                    action = Utils.ActionFlag.INIT;
                }
            }
            else
            {
                // Without a login, no pack is built, so output 1 gets the null set at the start of
                // the solve.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, g.dc.bpx());
            }

            // Restore receiver
            receiver = null;

            // Output
            DA.SetDataList(0, log);
            // Null unless the connector branch ran this solve.
            DA.SetData(1, pack);
            // Sent on every solve, even without a login, so earlier recordings stay visible.
            DA.SetData(2, sequencer.streamPackSequence);
        }

        /// <summary>
        /// Restores autoPublish from the component's value table (default false) and hooks events
        /// that trigger re-solves.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            // Loading backup data
            autoPublish = base.GetValue(g.dc.brs(), false);

            // Hook into call back events
            RhinoDoc.DocumentPropertiesChanged += DocumentPropertiesChanged;
            // Undone in RemovedFromDocument so a removed component stops re-solving.
            sequencer.Update += OnSequencerUpdate;

            // Log
            Utils.CreateLogEntry(ref log, g.dc.bqd());
        }

        /// <summary>
        /// Mirrors AddedToDocument: stores autoPublish and drops all three subscriptions.
        /// </summary>
        public override void RemovedFromDocument(GH_Document document)
        {
            // Saving backup data
            base.SetValue(g.dc.brs(), autoPublish);

            // Unsubscribe
            RhinoDoc.DocumentPropertiesChanged -= DocumentPropertiesChanged;
            // The connector may never have been assigned if input 0 was never read.
            if (connector != null) connector.OnSync -= OnSync;
            sequencer.Update -= OnSequencerUpdate;
        }

        /// <summary>
        /// Any change to document properties schedules a new solution rather than solving inside
        /// the event.
        /// </summary>
        private void DocumentPropertiesChanged(object sender, DocumentEventArgs e)
        {
            ExpireSolutionThreadSafe();
        }

        /// <summary>
        /// Ignored while recording, so a sync cannot overwrite a recorded sequence. Otherwise it
        /// stores the receiver and the SYNC action for the next solve, which publishes to that
        /// receiver and then resets action to UPDATE or INIT.
        /// </summary>
        private void OnSync(object sender, SyncEventArgs e)
        {
            if (sequencer.Recording) return;
            Utils.CreateLogEntry(ref log, g.dc.bqe());
            receiver = e.Receiver;
            action = Utils.ActionFlag.SYNC;
            ExpireSolutionThreadSafe();
        }

        /// <summary>
        /// Publish callback. success sets the component message with sent and total counts;
        /// overLimit is checked separately and adds an error naming the client's PublishLimit.
        /// </summary>
        private void OnPublished(bool success, bool overLimit, int sent, int bytes, int total)
        {
            if (success)
            {
                Message = $"{g.dc.bqf()}{sent}{g.dc.boj()}{total}{g.dc.brt()}";
                Utils.CreateLogEntry(ref log, $"{g.dc.bqh()}{Utils.ConvertToMB(bytes)}{g.dc.bqi()}{sent}{g.dc.bqj()}{total}{g.dc.bok()}");
            }
            else
            {
                Message = g.dc.bqk();
                Utils.CreateLogEntry(ref log, g.dc.bru());
            }

            // Independent of success, so a failed publish can also report the limit.
            if (overLimit)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, 
                    $"{g.dc.bqm()}{Utils.ConvertToMB(connector.CurrentClientConfig().PublishLimit)}{g.dc.bqn()}");
            }
        }

        /// <summary>
        /// Builds parallel flat float arrays. Each accepted frame adds 3 floats to position,
        /// forward, upward and contentScale, and 1 to fieldOfView. Four planes give 12 position
        /// floats and 4 FOV values.
        /// </summary>
        private IStream CreateStream(List<IGH_GeometricGoo> inputPoint, List<GH_Number> fov, StreamPack inputContent)
        {
            StreamAnimation newStreamAnimation = null;

            // Validation check, an animation needs at least three frames
            if (inputPoint == null || inputPoint.Count < 3)
            {
                // Fewer than three items returns null before any geometry is read.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, g.dc.brv());
                return newStreamAnimation;
            }

            // Frame data
            List<float> position = new List<float>();
            List<float> forward = new List<float>();
            List<float> upward = new List<float>();
            List<float> fieldOfView = new List<float>();
            List<float> contentScale = new List<float>();

            // The index walks input items, not accepted frames, so FOV lookup below follows the
            // input position even when items are skipped.
            for (int i = 0; i < inputPoint.Count; i++)
            {
                // Null items are skipped without a message.
                if (inputPoint[i] == null) continue;

                // Get plane based on shape's object type.
                Plane geoPlane;

                // Exact type comparison, so only GH_Surface and GH_Plane qualify. Any other goo,
                // subclasses included, gets the message below and is skipped.
                if (inputPoint[i].GetType() == typeof(GH_Surface))
                {
                    // Process surfaces
                    inputPoint[i].CastTo(out Surface surface);
                    // Only planar surfaces make a frame. A curved surface is skipped, so no
                    // orientation, lens or scale entry goes in without its position.
                    if (surface.TryGetPlane(out geoPlane))
                    {
                        // For surfaces, position is the area centroid, while orientation comes
                        // from the fitted plane.
                        Point3d centroid = AreaMassProperties.Compute(surface).Centroid;
                        position.AddRange(new float[3]
                        {
                            (float)centroid.X,
                            (float)centroid.Y,
                            (float)centroid.Z
                        });
                    }
                    else continue;
                }
                else if (inputPoint[i].GetType() == typeof(GH_Plane))
                {
                    // Process detail/plane or frame
                    inputPoint[i].CastTo(out geoPlane);
                    // For planes, position is the plane origin.
                    position.AddRange(new float[3]
                    {
                        (float)geoPlane.Origin.X,
                        (float)geoPlane.Origin.Y,
                        (float)geoPlane.Origin.Z
                    });
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, g.dc.brw());
                    continue;
                }

                // Compose orientation data
                forward.AddRange(new float[3]
                {
                    (float)geoPlane.Normal.X,
                    (float)geoPlane.Normal.Y,
                    (float)geoPlane.Normal.Z
                });

                // Forward is the plane normal and upward is its Y axis, so a plane's Z axis is the
                // viewing direction.
                upward.AddRange(new float[3]
                {
                    (float)geoPlane.YAxis.X,
                    (float)geoPlane.YAxis.Y,
                    (float)geoPlane.YAxis.Z
                });

                // Locate an useful FOV, falling back to the last one
                GH_Number f = null;
                // An empty or null FOV list leaves f null and the default applies.
                if (fov != null && fov.Count > 0)
                {
                    // Uses the i-th number, or the last one when the list is shorter. With numbers
                    // [20, 35] and four frames, the lens lengths are 20, 35, 35, 35.
                    f = (fov.ElementAtOrDefault(i) != null && i < fov.Count) ? fov[i] : fov.LastOrDefault();
                }
                // Every frame gets one value: the lens length, or 25 when none is found, converted
                // with the fixed 24f argument.
                fieldOfView.Add(Utils.LensLengthToFOV((f != null) ? (float)f.Value : 25f, 24f));

                // Compose content scale
                contentScale.AddRange(new float[3] { 1f, 1f, 1f });
            }

            // Complete, at least three positions are needed
            if (position.Count >= 9)
            {
                // Reached when position holds at least 9 floats, that is three frames. Skipped
                // items can leave three or more inputs short of that.
                newStreamAnimation = new StreamAnimation()
                {
                    Title = option.Title,
                    Position = position.ToArray(),
                    Forward = forward.ToArray(),
                    Upward = upward.ToArray(),
                    FOV = fieldOfView.ToArray(),
                    Action = option.Action,
                    Duration = option.Duration,
                    ContentScale = contentScale.ToArray(),
                    Content = inputContent?.Owner,
                    Size = 1
                };
                // Called only after every field, Content included, has been assigned.
                newStreamAnimation.CreateNameHash();
            }
            else
            {
                // Fewer than three usable frames yields a warning and a null result.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, g.dc.brx());
            }

            return newStreamAnimation;
        }

        /// <summary>
        /// Standard runtime-message and preview items always appear. Publishing and animation
        /// controls appear only when CheckBeforePublish holds.
        /// </summary>
        public override bool AppendMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendRuntimeMessages(menu);
            Menu_AppendPreviewItem(menu);
            if (CheckBeforePublish())
            {
                Menu_AppendCustomItem(menu, Utils.CreateHeader(g.dc.bmn()));

                var publishAllMenu = Menu_AppendItem(menu, g.dc.bry(), (s, e) =>
                {
                    // UPDATE is handed to CreateStreamPack on the scheduled solve.
                    action = Utils.ActionFlag.UPDATE;
                    ExpireSolutionThreadSafe();
                });
                publishAllMenu.Image = j.bu.bah();

                var publishNewMenu = Menu_AppendItem(menu, g.dc.brz(), (s, e) =>
                {
                    // PUSH is handed to CreateStreamPack on the scheduled solve.
                    action = Utils.ActionFlag.PUSH;
                    ExpireSolutionThreadSafe();
                });
                publishNewMenu.Image = j.bu.bac();

                Menu_AppendSeparator(menu);

                var publishAutoMenu = Menu_AppendItem(menu, g.dc.bsa());
                publishAutoMenu.ToolTipText = g.dc.bsb();
                publishAutoMenu.Image = j.bu.bak();
                publishAutoMenu.CheckOnClick = true;
                publishAutoMenu.Checked = autoPublish;
                // Toggling auto-publish stores the flag in the value table at once and forces a
                // PUSH solve.
                publishAutoMenu.CheckedChanged += (s, e) =>
                {
                    autoPublish = publishAutoMenu.Checked;
                    base.SetValue(g.dc.brs(), autoPublish);
                    action = Utils.ActionFlag.PUSH;
                    ExpireSolutionThreadSafe();
                };
                
                // Open animation panel, show different value for animation option
                Menu_AppendCustomItem(menu, Utils.CreateHeader(g.dc.bsc()));

                var title = Menu_AppendTextItem(menu, option.Title, null, null, false);
                title.ToolTipText = g.dc.bsd();
                title.TextBoxTextAlign = HorizontalAlignment.Center;
                // Titles are limited to 32 characters.
                title.MaxLength = 32;
                title.LostFocus += new EventHandler((s, e) =>
                {
                    // Clearing the box and leaving it restores the current title. Only Enter
                    // commits a new one.
                    if (title.Text.Length == 0)
                    {
                        title.Text = option.Title;
                    }
                });
                title.KeyDown += new System.Windows.Forms.KeyEventHandler((s, e) =>
                {
                    if (e.KeyCode == Keys.Enter)
                    {
                        if (title.Text.Length > 0)
                        {
                            // An empty text on Enter keeps the old title but still re-solves.
                            option.Title = title.Text;
                        }
                        ExpireSolutionThreadSafe();
                        menu.Close();
                    }
                });
                Menu_AppendCustomItem(menu, Utils.CreateHeader(g.dc.bse()));

                // Duration edits are committed only on Enter. Leaving the box only rewrites its
                // text.
                var duration = Menu_AppendTextItem(menu, option.Duration.ToString(), null, null, false);
                duration.ToolTipText = g.dc.bsf();
                duration.TextBoxTextAlign = HorizontalAlignment.Center;
                duration.LostFocus += new EventHandler((s, e) =>
                {
                    bool parseSuccess;
                    float value;
                    parseSuccess = float.TryParse(duration.Text, out value);
                    // A parsed value is clamped to 0.01..10, so "25" shows as 10. Unparsable text
                    // reverts to the current duration.
                    duration.Text = (parseSuccess) ? Utils.Clamp(value, 0.01f, 10f).ToString() : option.Duration.ToString();
                    duration.ForeColor = Color.Black;
                });
                duration.KeyDown += new KeyEventHandler((s, e) =>
                {
                    bool parseSuccess;
                    float value;
                    parseSuccess = float.TryParse(duration.Text, out value);
                    // The text turns orange while it does not parse as a float.
                    duration.ForeColor = (parseSuccess) ? Color.Black : Color.Orange;

                    if (e.KeyCode == Keys.Enter)
                    {
                        // Enter with unparsable text keeps the previous duration.
                        option.Duration = (parseSuccess) ? Utils.Clamp(value, 0.01f, 10f) : option.Duration;
                        ExpireSolutionThreadSafe();
                        menu.Close();
                    }
                });
                Menu_AppendCustomItem(menu, Utils.CreateHeader(g.dc.bsg()));

                var animPos = Menu_AppendItem(menu, g.dc.bpg());
                animPos.CheckOnClick = true;
                animPos.Image = j.bu.azs();
                // option.Action is a byte of flags. Each of the four items reads and writes the
                // flag at its playAction index.
                animPos.Checked = Utils.GetByteSetting(option.Action, (byte)playAction.animPos);
                animPos.ToolTipText = g.dc.bsh();
                animPos.CheckedChanged += (s, e) =>
                {
                    option.Action = Utils.SetByteSetting(option.Action, (byte)playAction.animPos, animPos.Checked);
                    ExpireSolutionThreadSafe();
                };

                var animFOV = Menu_AppendItem(menu, g.dc.bph());
                animFOV.CheckOnClick = true;
                animFOV.Image = j.bu.bah();
                animFOV.Checked = Utils.GetByteSetting(option.Action, (byte)playAction.animFOV);
                animFOV.ToolTipText = g.dc.bsi();
                animFOV.CheckedChanged += (s, e) =>
                {
                    option.Action = Utils.SetByteSetting(option.Action, (byte)playAction.animFOV, animFOV.Checked);
                    ExpireSolutionThreadSafe();
                };

                var animScale = Menu_AppendItem(menu, g.dc.bpi());
                animScale.CheckOnClick = true;
                animScale.Image = j.bu.baj();
                animScale.Checked = Utils.GetByteSetting(option.Action, (byte)playAction.animScale);
                animScale.ToolTipText = g.dc.bsj();
                animScale.CheckedChanged += (s, e) =>
                {
                    option.Action = Utils.SetByteSetting(option.Action, (byte)playAction.animScale, animScale.Checked);
                    ExpireSolutionThreadSafe();
                };

                var autoFocus = Menu_AppendItem(menu, g.dc.bpj());
                autoFocus.CheckOnClick = true;
                autoFocus.Image = j.bu.axz();
                autoFocus.Checked = Utils.GetByteSetting(option.Action, (byte)playAction.autoFocus);
                autoFocus.ToolTipText = g.dc.bsk();
                autoFocus.CheckedChanged += (s, e) =>
                {
                    option.Action = Utils.SetByteSetting(option.Action, (byte)playAction.autoFocus, autoFocus.Checked);
                    ExpireSolutionThreadSafe();
                };

                Menu_AppendSeparator(menu);

                // The label, like the check state, reflects whether the sequencer is recording
                // when the menu opens.
                var sequencerRecordingMenu = Menu_AppendItem(menu, (sequencer.Recording ? g.dc.bsm() : g.dc.bsl()));
                sequencerRecordingMenu.CheckOnClick = true;
                sequencerRecordingMenu.Image = j.bu.baf();
                sequencerRecordingMenu.Checked = sequencer.Recording;
                sequencerRecordingMenu.ToolTipText = g.dc.bsn();
                sequencerRecordingMenu.CheckedChanged += (s, e) =>
                {
                    // Passes the last built pack, which is null if the previous solve had no
                    // login.
                    sequencer.Record(sequencerRecordingMenu.Checked, new List<StreamPack>() { pack });
                };

                // The label embeds the sequence count at the time the menu opens.
                Menu_AppendItem(menu, $"{g.dc.bso()}{sequencer.GetSequenceCount()}{g.dc.bok()}", (s, e) =>
                {
                    sequencer.OpenManager();
                }).Image = j.bu.bax();
            }
            else
            {
                // Shown disabled when input 0 is unwired or the connector has no login.
                Menu_AppendItem(menu, g.dc.bsp()).Enabled = false;
            }
            return true;
        }

        public override bool IsPreviewCapable
        {
            get { return true; }
        }

        /// <summary>
        /// Each stream draws an orange arrow from every position along its forward vector, and a
        /// degree-3 interpolated curve through its positions. Each stream holds at least three
        /// positions.
        /// </summary>
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (stream.Count > 0)
            {
                foreach (var item in stream)
                {
                    List<Point3d> extractPoint = new List<Point3d>();
                    // Steps by 3 because positions are stored as flat x, y, z triples.
                    for (int i = 0; i < ((StreamAnimation)item).Position.Length; i += 3)
                    {
                        Point3d xPoint = new Point3f(
                            ((StreamAnimation)item).Position[i],
                            ((StreamAnimation)item).Position[i + 1],
                            ((StreamAnimation)item).Position[i + 2]);

                        extractPoint.Add(xPoint);
                        args.Display.DrawArrow(
                            new Line(xPoint, (xPoint + new Vector3d(
                                ((StreamAnimation)item).Forward[i],
                                ((StreamAnimation)item).Forward[i + 1],
                                ((StreamAnimation)item).Forward[i + 2]))),
                            System.Drawing.Color.Orange);
                    }

                    args.Display.DrawCurve(Curve.CreateInterpolatedCurve(extractPoint, 3), System.Drawing.Color.Orange);
                }
            }
        }

        /// <summary>
        /// Union of every frame position across all streams, BoundingBox.Empty when there are none.
        /// </summary>
        public override BoundingBox ClippingBox
        {
            get
            {
                BoundingBox preBox = BoundingBox.Empty;
                if (stream.Count > 0)
                {
                    foreach (var item in stream)
                    {
                        if (item != null && ((StreamAnimation)item).Position != null)
                        {
                            for (int i = 0; i < ((StreamAnimation)item).Position.Length; i += 3)
                            {
                                preBox.Union(new Point3f(
                                    ((StreamAnimation)item).Position[i],
                                    ((StreamAnimation)item).Position[i + 1],
                                    ((StreamAnimation)item).Position[i + 2]));
                            }
                        }
                    }
                }

                return preBox;
            }
        }

        /// <summary>
        /// Requires input 0 to have a wire, a connector read, and a login.
        /// </summary>
        private bool CheckBeforePublish()
        {
            return Params.Input[0].SourceCount > 0 && connector != null && connector.HaveLogin();
        }

        public override bool Write(GH_IWriter writer)
        {
            // The option template is stored as MessagePack bytes, then the sequencer writes its
            // own cache to the same writer.
            writer.SetByteArray(g.dc.bsq(), MessagePackSerializer.Serialize(option));
            sequencer.WriteCache(writer);
            return base.Write(writer);
        }

        /// <summary>
        /// A missing or empty buffer keeps the current option template. The sequencer cache is read
        /// either way.
        /// </summary>
        public override bool Read(GH_IReader reader)
        {
            if (reader.ItemExists(g.dc.bsq()))
            {
                byte[] buffer = reader.GetByteArray(g.dc.bsq());
                if (buffer != null && buffer.Length > 0)
                {
                    option = MessagePackSerializer.Deserialize<StreamAnimation>(buffer);
                }
            }
            sequencer.ReadCache(reader);
            return base.Read(reader);
        }

        /// <summary>
        /// Schedules a solution on the owning document 1 ms later, with a callback that only marks
        /// this component expired so the scheduled solution recomputes it. Does nothing when the
        /// component has no document.
        /// </summary>
        private void ExpireSolutionThreadSafe()
        {
            OnPingDocument()?.ScheduleSolution(1, ExpireDelegate);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return j.bu.axw(); }
        }

        public override Guid ComponentGuid
        {
            // Fixed identity for this component type, parsed from a string on each access.
            get { return new Guid(g.dc.bsr()); }
        }

        /// <summary>
        /// Any sequencer change schedules a re-solve so output 2 stays current.
        /// </summary>
        private void OnSequencerUpdate(object sender,
            EventArgs e)
        {
            ExpireSolutionThreadSafe();
        }

        private void ExpireDelegate(GH_Document doc)
        {
            ExpireSolution(false);
        }

        /// <summary>
        /// Indices of the flags inside the option.Action byte, read and written by the four
        /// animation menu items.
        /// </summary>
        private enum playAction : int
        {
            animPos = 0x00,
            animFOV = 0x01,
            animScale = 0x02,
            autoFocus = 0x03,
        }
    }
}
