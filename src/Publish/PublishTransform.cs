/*
 * A Grasshopper component that pairs incoming stream packs with transform matrices and publishes
 * the result through a connector. On each solve it reads the connector, the transforms and the
 * packs, and builds one StreamTransform for each non-null pack. It hands these to the connector to
 * assemble and publish a stream pack, and passes the result to a sequencer that can record a
 * sequence. Sync events, publish callbacks and context-menu edits do not solve the component
 * directly; they set fields such as lastAction, lastReceiver, duration and action, then schedule a
 * fresh solve. The duration, the action flags and the sequencer cache are persisted with the
 * document.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using CalleVik.Parameter;
using CalleVik.Properties;
using CalleVik.Stream;
using CalleVik.Stream.Util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using static CalleVik.Properties.Strings;
using static CalleVik.Utils;

namespace CalleVik.Publish
{
    /// <summary> This classs for Publish Transform component </summary>

    public class PublishTransform : GH_Component
    {
        /// <summary>
        /// Created once per component instance and passed as the owner on every CreateStreamPack
        /// call, so it stays the same for the lifetime of this object.
        /// </summary>
        readonly string owner = CreateOwner();

        //Settings
        float duration;
        /// <summary>
        /// Bit flags for the stream action. Bits 7, 6 and 5 start set; the menu toggles use the
        /// Setting values as bit positions.
        /// </summary>
        byte action = 0b11100000;
        /// <summary>
        /// Read in SolveInstance and OnSync, but no menu item sets it; the viewport-reset menu item
        /// changes a bit in action instead.
        /// </summary>
        bool ViewportReset;

        //Input
        Connector connector;

        //Output
        ActionFlag lastAction;
        /// <summary>
        /// Fixed ten-slot buffer passed by ref to CreateLogEntry and emitted as the first output on
        /// every solve.
        /// </summary>
        private string[] loglist = new string[10];
        /// <summary>
        /// Set by a sync event and cleared at the end of the next solve, so a receiver targets one
        /// publish only.
        /// </summary>
        private string lastReceiver;
        /// <summary>
        /// Reset to null at the start of each solve, so it stays null when that solve exits early
        /// or has no login.
        /// </summary>
        private StreamPack pack;

        //Tools
        private Sequencer sequencer = new Sequencer();
        /// <summary>
        /// Passed by ref to CreateStreamPack and kept between solves, so the connector can update
        /// it across publishes.
        /// </summary>
        private List<int> sentNames = new List<int>();
        private List<IStream> streams = new List<IStream>();
        /// <summary>
        /// Scale by 1 about the origin, which is an identity matrix; it is used when a pack has no
        /// matching transform.
        /// </summary>
        GH_Transform identity = new GH_Transform(Rhino.Geometry.Transform.Scale(Rhino.Geometry.Point3d.Origin, 1));

        /// <summary>
        /// NONE is not used by any menu item; the other members are passed as bit indices to
        /// GetByteSetting and SetByteSetting.
        /// </summary>
        private enum Setting
        {
            NONE = 0,
            TRANSFORM = 1,
            CAMERA = 2,
            LIGHT = 3,
            VIEWPORTRESET = 4,
            MATERIAL = 5,
            METADATA = 6,
            DYNAMICDATA = 7,
        }

        #region Constructor
        public PublishTransform() : base(creatortransforschrittablockblockname, creatortransforschrittablockblockname, inFPUTPAYLOADhelp, PUBTABnor, PUBTABpub)
        {
        }
        #endregion
        #region Input and output

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new ConnectorParam(), misconnector_name, insCONnickname, miscconhel_help, GH_ParamAccess.item);
            pManager.AddTransformParameter(INMATRIX, 0.ToString(), INMATHEL, GH_ParamAccess.list);
            pManager.AddParameter(new StreamPackParam(), uniCntnameIn2, insCPnickname, outCPhelp2, GH_ParamAccess.list);

            // Input 1 is optional, so packs still publish with identity matrices when no
            // transforms are wired.
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter(miscReceiverCus_name, miscReceiverCus_nickname, miscReceiverCus_name, GH_ParamAccess.list);
            pManager.AddParameter(new StreamPackParam(), uniCntnameIn2, insCONnickname, outCPhelp, GH_ParamAccess.item);
            pManager.AddParameter(new StreamPackParam(), IORECNAME, IORECnickname, IORECHEL, GH_ParamAccess.item);
        }
        #endregion
        #region Core
        /// <summary>
        /// Reads inputs, builds streams, publishes, and writes the log, pack and sequence outputs;
        /// an early return leaves the outputs unset for this solve.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<GH_Transform> transTreeGoo = new GH_Structure<GH_Transform>();
            GH_Structure<StreamPack> packTreeGoo = new GH_Structure<StreamPack>();
            pack = null;

            if (connector != null)
            {
                // Detaches from the previous connector before re-reading input 0, so a replaced or
                // removed connector no longer calls OnSync.
                connector.OnSync -= OnSync;
            }
            if (!DA.GetData(0, ref connector))
            {
                return;
            }

            DA.GetDataTree(1, out transTreeGoo);

            // Without a pack tree there is nothing to publish, so the solve stops here.
            if (!DA.GetDataTree(2, out packTreeGoo))
            {
                return;
            }

            streams = new List<IStream>();

            List<StreamPack> inPacks;
            // Both trees are flattened, so transforms and packs are paired by position in the flat
            // lists, whatever their branch structure.
            List<GH_Transform> matsGoo = transTreeGoo.FlattenData();
            List<StreamPack> packs = packTreeGoo.FlattenData();

            if (connector != null && connector.HaveLogin())
            {
                connector.OnSync -= OnSync;
                // Removing before adding keeps exactly one OnSync subscription when this block
                // runs on the same connector again.
                connector.OnSync += OnSync;


                // Index i walks the packs; the transform comes from the same index. With packs [A,
                // null, C] and one transform M0, A gets M0, the null is skipped, and C gets
                // identity because index 2 is past the end.
                for (int i = 0; i < packs.Count; i++)
                {
                    if (packs[i] != null)
                    {
                        GH_Transform targetGoo = identity;

                        if (matsGoo.ElementAtOrDefault(i) != null)
                        {
                            targetGoo = matsGoo[i];
                        }

                        streams.Add(CreateStreamTransform(targetGoo, packs[i]));
                    }
                }

                if (sequencer.Recording)
                {
                    // While the sequencer records, each solve is sent as an UPDATE, whatever a
                    // menu action or sync event set before.
                    lastAction = ActionFlag.UPDATE;
                }

                // duration > 0 is passed as a flag; inPacks and pack come back from the connector
                // and feed both the sequencer and the publish call.
                connector.CreateStreamPack(ref sentNames, in streams, TypeFlag.TRANSFORM, owner, lastAction, out inPacks, out pack, ViewportReset, duration > 0);
                sequencer.Tick(inPacks, pack);

                if (connector.HaveConnection())
                {
                    connector.PublishStream(PUBTABstream, inPacks, lastReceiver, OnPublished);

                    // After a publish the next solve defaults to UPDATE; without a connection it
                    // falls back to INIT, so the first publish after reconnecting is sent as INIT.
                    lastAction = ActionFlag.UPDATE;
                }
                else
                {
                    lastAction = ActionFlag.INIT;
                }
            }
            else
            {
                // With no connector or no login, no streams are built and only a remark is shown;
                // the outputs still carry the previous log and a null pack.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, connectorremarkname);
            }

            lastReceiver = null;

            DA.SetDataList(0, loglist);
            DA.SetData(1, pack);
            DA.SetData(2, sequencer.streamPackSequence);
        }
        #endregion

        #region Class func
        /// <summary>
        /// Builds one transform stream from a matrix and the pack it targets, using the current
        /// duration and action bits.
        /// </summary>
        private IStream CreateStreamTransform(GH_Transform goo, StreamPack target)
        {
            StreamTransform transform = new StreamTransform
            {
                Matrix = goo.Value.ToFloatArray(true),
                Content = target.Owner,
                Duration = duration,
                Action = action
            };
            // Called once the fields are set, so the hash is produced from a fully built object.
            transform.GenerateNameHash();
            return transform;
        }
        #endregion

        #region Inherit methods
        public override void AddedToDocument(GH_Document document)
        {
            // Restores the stored duration and action when the component is placed, defaulting to
            // 0 and the same bit pattern as the field initializer.
            duration = (float)GetValue(durationkeyname, 0d);
            action = (byte)(int)GetValue(piweiname, 0b11100000);
            sequencer.Update -= Sequencer_Update;
            // The unsubscribe-then-subscribe pattern stops Sequencer_Update from being attached
            // twice if the component is added again.
            sequencer.Update += Sequencer_Update;
            CreateLogEntry(ref loglist, github_change_logname);
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            // Detaches from the connector so a removed component no longer reacts to sync events.
            if (connector != null)
            {
                connector.OnSync -= OnSync;
            }
        }
        #endregion

        #region Private methods

        private void Sequencer_Update(object sender, EventArgs e)
        {
            UpdateVisual();
        }

        /// <summary>
        /// Schedules a solve 1 ms later instead of expiring now, so calls from events or menu
        /// handlers do not expire the component during a running solution; it does nothing when the
        /// component is not in a document.
        /// </summary>
        private void UpdateVisual()
        {
            OnPingDocument()?.ScheduleSolution(1, UpdateVisual);
        }

        private void UpdateVisual(GH_Document _)
        {
            // Runs as the schedule callback and expires this component with false, so the
            // scheduled solution recomputes it.
            ExpireSolution(false);
        }

        private void OnSync(object sender, SyncEventArgs e)
        {
            // Sync events are ignored while recording and when ViewportReset is set; otherwise the
            // receiver and SYNC action are stored for the next solve.
            if (sequencer.Recording) return;
            if (!ViewportReset)
            {
                CreateLogEntry(ref loglist, github_logdreaton);
                lastReceiver = e.Receiver;
                lastAction = ActionFlag.SYNC;
                UpdateVisual();
            }
        }

        /// <summary>
        /// Callback from PublishStream. On success sent of total packs went out,
        /// bytes in all; overLimit adds a warning that shows the client's publish limit
        /// in MB.
        /// </summary>
        private void OnPublished(bool success, bool overLimit, int sent, int bytes, int total)
        {
            // On success the component message shows sent and total; the log entry also includes
            // the byte count converted to MB.
            if (success)
            {
                Message = biaotuo_name + sent.ToString() + onlyin_connector + total.ToString() + specs_unit;
                CreateLogEntry(ref loglist, greenhouse_basename + ConvertToMB(bytes) + biaotuo_logname + sent.ToString() + biaotuo_nottnickname + total.ToString() + only_connector);
            }
            else
            {
                Message = brickm_name;
                CreateLogEntry(ref loglist, biaotuo_packcnname);
            }

            if (overLimit)
            {
                // The limit comes from the connector's current client config at callback time, not
                // from the values passed in.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, degree_payload + ConvertToMB(connector.CurrentClientConfig().PublishLimit) + protec_unitname);
            }
        }
        #endregion

        #region MenuItems
        public override bool AppendMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            Menu_AppendRuntimeMessages(menu);

            // Publish and settings items appear only when a connector is wired and logged in;
            // otherwise a single disabled item is shown.
            if (IsMenuValid())
            {
                Menu_AppendCustomItem(menu, CreateHeader(shortnick_name));
                GH_DocumentObject.Menu_AppendItem(menu, putationschrittablockname, (s, e) =>
                {
                    lastAction = ActionFlag.UPDATE;
                    UpdateVisual();
                }, !sequencer.Recording).Image = Resources.ShortNickname_import;
                GH_DocumentObject.Menu_AppendItem(menu, btnpublishname, (s, e) =>
                {
                    lastAction = ActionFlag.PUSH;
                    UpdateVisual();
                }, !sequencer.Recording).Image = Resources.ShortNickname_import;

                Menu_AppendCustomItem(menu, CreateHeader(publist_basename));
                ToolStripTextBox tsDurationBox = GH_DocumentObject.Menu_AppendTextItem(menu, duration.ToString(), null, null, false);
                tsDurationBox.ToolTipText = buttonApp_basename;
                tsDurationBox.TextBoxTextAlign = HorizontalAlignment.Center;
                // Losing focus only rewrites the text: a number is clamped into 0 to 10 (12 shows
                // as 10), and unparsable text reverts to the current duration. The field itself is
                // not changed.
                tsDurationBox.LostFocus += (s, e) =>
                {
                    bool valid = float.TryParse(tsDurationBox.Text, out float res);
                    tsDurationBox.Text = valid ? Clamp(res, 0f, 10f).ToString() : duration.ToString();
                    tsDurationBox.ForeColor = Color.Black;
                };
                tsDurationBox.KeyDown += (s, e) =>
                {
                    bool valid = float.TryParse(tsDurationBox.Text, out float res);
                    // Orange marks text that does not parse as a float while typing.
                    tsDurationBox.ForeColor = valid ? Color.Black : Color.Orange;
                    if (e.KeyCode == System.Windows.Forms.Keys.Return)
                    {
                        // Return stores the parsed value clamped to 0 to 10, as focus loss shows it.
                        duration = valid ? Clamp(res, 0f, 10f) : duration;
                        SetValue(durationkeyname, duration);
                        UpdateVisual();
                        menu.Close();
                    }
                };

                Menu_AppendCustomItem(menu, CreateHeader(github_basename));
                var tsToggleViewportReset = GH_DocumentObject.Menu_AppendItem(menu, github_actionesname);
                tsToggleViewportReset.CheckOnClick = true;
                tsToggleViewportReset.Image = Resources.loaderCache;
                tsToggleViewportReset.Checked = GetByteSetting(action, (int)Setting.VIEWPORTRESET);
                tsToggleViewportReset.ToolTipText = MakebiaotuoNan_github;
                tsToggleViewportReset.CheckedChanged += (s, e) =>
                {
                    // Each toggle flips its own bit and then persists the whole action byte, so
                    // every toggle saves the other bits as they are.
                    action = SetByteSetting(action, (int)Setting.VIEWPORTRESET, tsToggleViewportReset.Checked);
                    SetValue(piweiname, action);
                    UpdateVisual();
                };
                Menu_AppendCustomItem(menu, CreateHeader(lastData_report));
                var tsToggleXform = GH_DocumentObject.Menu_AppendItem(menu, rss_basename);
                tsToggleXform.CheckOnClick = true;
                tsToggleXform.Image = Resources.PublishTransform;
                tsToggleXform.Checked = GetByteSetting(action, (int)Setting.TRANSFORM);
                tsToggleXform.ToolTipText = canvaspreview_name;
                tsToggleXform.CheckedChanged += (s, e) =>
                {
                    action = SetByteSetting(action, (int)Setting.TRANSFORM, tsToggleXform.Checked);
                    SetValue(piweiname, action);
                    UpdateVisual();
                };

                var tsTogglePanCamera = GH_DocumentObject.Menu_AppendItem(menu, pan_camera_basename);
                tsTogglePanCamera.CheckOnClick = true;
                tsTogglePanCamera.Image = Resources.PublishBake;
                tsTogglePanCamera.Checked = GetByteSetting(action, (int)Setting.CAMERA);
                tsTogglePanCamera.ToolTipText = pan_camera_buttonix;
                tsTogglePanCamera.CheckedChanged += (s, e) =>
                {
                    action = SetByteSetting(action, (int)Setting.CAMERA, tsTogglePanCamera.Checked);
                    SetValue(piweiname, action);
                    UpdateVisual();
                };

                var tsToggleLight = GH_DocumentObject.Menu_AppendItem(menu, pan_light_basename);
                tsToggleLight.CheckOnClick = true;
                tsToggleLight.Image = Resources.PublishBake;
                tsToggleLight.Checked = GetByteSetting(action, (int)Setting.LIGHT);
                tsToggleLight.ToolTipText = pan_light_buttonix;
                tsToggleLight.CheckedChanged += (s, e) =>
                {
                    action = SetByteSetting(action, (int)Setting.LIGHT, tsToggleLight.Checked);
                    SetValue(piweiname, action);
                    UpdateVisual();
                };
                var tsToggleMaterial = GH_DocumentObject.Menu_AppendItem(menu, pan_material_basename);
                tsToggleMaterial.CheckOnClick = true;
                tsToggleMaterial.Image = Resources.PublishMesh;
                tsToggleMaterial.Checked = GetByteSetting(action, (int)Setting.MATERIAL);

                tsToggleMaterial.ToolTipText = pan_material_buttonix;
                tsToggleMaterial.CheckedChanged += (s, e) =>
                {
                    action = SetByteSetting(action, (int)Setting.MATERIAL, tsToggleMaterial.Checked);
                    SetValue(piweiname, action);
                    UpdateVisual();
                };


                Menu_AppendCustomItem(menu, CreateHeader(GH_basename));

                var tsToggleMetaData = GH_DocumentObject.Menu_AppendItem(menu, ad_basename);
                tsToggleMetaData.CheckOnClick = true;
                tsToggleMetaData.Image = Resources.PublishMesh;
                tsToggleMetaData.Checked = GetByteSetting(action, (int)Setting.METADATA);
                tsToggleMetaData.ToolTipText = buildingbackwards_name;
                tsToggleMetaData.CheckedChanged += (s, e) =>
                {
                    action = SetByteSetting(action, (int)Setting.METADATA, tsToggleMetaData.Checked);
                    SetValue(piweiname, action);
                    UpdateVisual();
                };

                var tsToggleDynamicData = GH_DocumentObject.Menu_AppendItem(menu, ad_dynamic_name);
                tsToggleDynamicData.CheckOnClick = true;
                tsToggleDynamicData.Image = Resources.PublishText;
                tsToggleDynamicData.Checked = GetByteSetting(action, (int)Setting.DYNAMICDATA);
                tsToggleDynamicData.ToolTipText = tsToggleDynamicData_name;
                tsToggleDynamicData.CheckedChanged += (s, e) =>
                {
                    action = SetByteSetting(action, (int)Setting.DYNAMICDATA, tsToggleDynamicData.Checked);
                    SetValue(piweiname, action);
                    UpdateVisual();
                };


                Menu_AppendSeparator(menu);
                // The item text shows the recording state when the menu is built; checking it
                // starts or stops recording.
                var tsToggleDiffusionMode = GH_DocumentObject.Menu_AppendItem(menu, sequencer.Recording ? cn_tsToggleDiffusionMode_on : cn_tsToggleDiffusionMode_off);
                tsToggleDiffusionMode.CheckOnClick = true;
                tsToggleDiffusionMode.Image = Resources.SequenceAlong;
                tsToggleDiffusionMode.Checked = sequencer.Recording;
                tsToggleDiffusionMode.ToolTipText = cn_tsToggleDiffusionMode;
                tsToggleDiffusionMode.CheckedChanged += (s, e) =>
                {
                    // The current pack is passed even if it is null, for example after a solve
                    // without login.
                    sequencer.Record(tsToggleDiffusionMode.Checked, new List<StreamPack>() { pack });
                };

                // The label includes the sequence count from when the menu was built.
                GH_DocumentObject.Menu_AppendItem(menu, hello_cn + sequencer.GetSequenceCount() + only_connector, (s, e) =>
                {
                    sequencer.OpenManager();
                }).Image = Resources.ShortNickname_import;
            }
            else
            {
                GH_DocumentObject.Menu_AppendItem(menu, github_firstcn).Enabled = false;
            }

            return true;
        }

        private bool IsMenuValid()
        {
            // Input 0 must have a source, and the connector from the last solve must be present
            // and logged in.
            return Params.Input[0].SourceCount > 0 && connector != null && connector.HaveLogin();
        }
        #endregion

        #region Save load
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // The sequencer cache is written before the base data, and Read reads it back in the
            // same order.
            sequencer.WriteCache(writer);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            sequencer.ReadCache(reader);
            return base.Read(reader);
        }
        #endregion

        #region Appearence
        protected override Bitmap Icon
        {
            get
            {
                return Resources.PublishTransform;
            }
        }



        public override Guid ComponentGuid
        {
            get
            {
                // Grasshopper matches saved components by this GUID, so it must stay the same
                // across builds for documents to load this component.
                return new Guid(creatortransforschrittablockblockname_sale);
            }
        }
        #endregion
    }
}
