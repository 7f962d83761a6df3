/*
 * Builds sound streams from a connector input and trees of file paths, circles and numbers, then
 * hands them to the connector to pack and publish. For every usable path it creates a StreamSound.
 * When the path names an existing .wav or .mp3 file, it also creates a StreamAudio holding that
 * file's bytes. SolveInstance is the one place where packs are built and published. Menu toggles,
 * sync events and sequencer updates only change shared fields (action, receiver, template.Action,
 * enableAutomaticPublish) and then call PublishStart, which schedules a new solve. The sound
 * template and the sequencer cache are stored in the saved document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Drawing;
using Grasshopper.Kernel;
using GH_IO.Serialization;
using Rhino.Geometry;
using MessagePack;
using static CalleVik.Utils;
using CalleVik.Stream;
using CalleVik.Stream.Util;
using CalleVik.Parameter;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using System.Windows.Forms;
using Grasshopper;

namespace CalleVik.Publish
{
    public class PublishSound : GH_Component
    {
        /// <summary>
        /// Replaced from input 0 on every solve. SyncReceive is detached from the previous instance
        /// first, so only the current connector calls back into this component.
        /// </summary>
        private Connector connector;
        /// <summary>
        /// Set by SyncReceive and passed to both PublishStream calls, then cleared at the end of
        /// every solve, so a sync target applies to a single solve.
        /// </summary>
        private string receiver;
        /// <summary>
        /// Computed once per component instance, so every pack this component builds carries the
        /// same owner.
        /// </summary>
        private readonly string streamOwner = CreateOwner();
        /// <summary>
        /// Fixed array of ten entries that CreateLogEntry updates by ref; it is sent to output 0 on
        /// every solve.
        /// </summary>
        private string[] Log = new string[10];
        /// <summary>
        /// enableAutomaticPublish is restored in AddedToDocument and saved on toggle and on
        /// removal; both flags are passed to each CreateStreamPack call.
        /// </summary>
        private bool enableAutomaticPublish, enableCache;
        private Sequencer sequencer = new Sequencer();
        /// <summary>
        /// stream collects the audio streams that CreateStreamSoundPack adds as a side effect.
        /// streamSound holds the sound streams, which the viewport drawing and ClippingBox also
        /// read between solves.
        /// </summary>
        private List<IStream> stream = new List<IStream>(), streamSound = new List<IStream>();
        /// <summary>
        /// Rebuilt on each solve with exactly two packs, audio first then sound; the sequencer's
        /// Record receives the packs of the last solve.
        /// </summary>
        private List<StreamPack> streamPackCache = new List<StreamPack>();
        /// <summary>
        /// Passed by ref to CreateStreamPack and never reset here, so they persist across solves.
        /// </summary>
        private List<int> sentAudioNames = new List<int>(), sentSoundNames = new List<int>();
        /// <summary>
        /// Starts at INIT, becomes UPDATE after a publish over a live connection, and falls back to
        /// INIT when there is no connection; menus and sync overwrite it before scheduling a solve.
        /// </summary>
        private ActionFlag action = ActionFlag.INIT;
        /// <summary>
        /// Only Action is used from this template; it is copied into every StreamSound built, and
        /// the menu toggles its bits.
        /// </summary>
        private StreamSound template = new StreamSound() { Action = 25 };    // set default action
        /// <summary>
        /// The three trees are reassigned from inputs 1–3 on each solve before being flattened.
        /// </summary>
        private GH_Structure<GH_String> paths;
        private GH_Structure<GH_Circle> positions;
        private GH_Structure<GH_Number> minimum;
        /// <summary>
        /// Bit positions passed to Utils.GetByteSetting and SetByteSetting on template.Action; the
        /// six sound menu items use CHECK0 to CHECK5 in order.
        /// </summary>
        enum Property
        {
            CHECK0,
            CHECK1,
            CHECK2,
            CHECK3,
            CHECK4,
            CHECK5
        }
        #region Component Setup
        public PublishSound() : base
        (
            name: ApplicationSetting.SOUNDNAME,
            nickname: ApplicationSetting.SOUNDNICKNAME,
            description: ApplicationSetting.SOUNDDESCRIPTION,
            category: ApplicationSetting.CATEGORYNAME,
            subCategory: ApplicationSetting.PublishName
        ) { }

        /// <summary>
        /// Inputs 1–3 are trees that get flattened, so the i-th path is paired with the i-th circle
        /// and i-th number by flat order, whatever the branch layout.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new ConnectorParam(), ApplicationSetting.CONNECTORPARAMNAME, ApplicationSetting.CONNECTORPARAMNICKNAME, ApplicationSetting.CONNECTORDESCRIPTION, GH_ParamAccess.item);
            pManager.AddTextParameter(ApplicationSetting.SOUNDPATHNAME, ApplicationSetting.SOUNDPATHNICKNAME, ApplicationSetting.SOUNDPATHDESCRIPTIONPARAM, GH_ParamAccess.tree);
            pManager.AddCircleParameter(ApplicationSetting.POSITIONNAME, ApplicationSetting.POSITIONNICKNAME, ApplicationSetting.POSITIONDESCRIPTIONPARAM, GH_ParamAccess.tree);
            pManager.AddNumberParameter(ApplicationSetting.VOLUMENAME, ApplicationSetting.VOLUMENICKNAME, ApplicationSetting.VOLUMEDESCRIPTIONPARAM, GH_ParamAccess.tree);
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        /// <summary>
        /// Outputs: the log list, the two packs built in this solve, and the sequencer's pack
        /// sequence as one item.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter(ApplicationSetting.LOGNAME, ApplicationSetting.LOGNICKNAME, ApplicationSetting.LOGNAME, GH_ParamAccess.list);
            pManager.AddParameter(new StreamPackParam(), ApplicationSetting.PACKAGENICKNAME2, ApplicationSetting.CONNECTORPARAMNICKNAME, ApplicationSetting.PACKAGEDESCRIPTIONOUT2, GH_ParamAccess.list);
            pManager.AddParameter(new StreamPackParam(), ApplicationSetting.PACKAGENICKNAME3, ApplicationSetting.PACKAGENICKNAME, ApplicationSetting.PACKAGEDESCRIPTIONOUT3, GH_ParamAccess.item);
        }
        #endregion
        #region Core
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Cleared before CreateStreamSoundPack appends to it; otherwise audio from earlier
            // solves would be packed again.
            stream = new List<IStream>();
            List<StreamPack> audio, sound;
            // Both packs start empty, so output 1 still gets two entries when there is no login.
            StreamPack pack = new StreamPack(), packSound = new StreamPack();
            streamPackCache = new List<StreamPack>();
            // Must run before GetData overwrites connector, or the old connector would keep
            // raising SyncReceive.
            if (connector != null)
                connector.OnSync -= SyncReceive;
            // With no connector the solve ends here, and no outputs are set.
            if (!DA.GetData(0, ref connector)) return;
            DA.GetDataTree(1, out paths);
            DA.GetDataTree(2, out positions);
            DA.GetDataTree(3, out minimum);
            var iPaths = paths.FlattenData();
            var iPositions = positions.FlattenData();
            var iMinimum = minimum.FlattenData();
            if (connector != null && connector.HaveLogin())
            {
                // Removing before adding keeps exactly one subscription when the same connector
                // arrives on every solve.
                connector.OnSync -= SyncReceive;
                connector.OnSync += SyncReceive;
                // Must run before the audio CreateStreamPack call, because it fills stream with
                // the StreamAudio entries.
                streamSound = CreateStreamSoundPack(iPaths, iPositions, iMinimum);
                CreateLogEntry(ref Log, streamSound.Count.ToString() + ApplicationSetting.LOGMESSAGE_AUDIOGENERATED);
                // While recording, any pending action, including SYNC or PUSH, is sent as UPDATE.
                if (sequencer.Recording)
                    action = ActionFlag.UPDATE;
                connector.CreateStreamPack(ref sentAudioNames, in stream, TypeFlag.AUDIO, streamOwner, action, out audio, out pack, enableCache, enableAutomaticPublish);
                connector.CreateStreamPack(ref sentSoundNames, in streamSound, TypeFlag.SOUND, streamOwner, action, out sound, out packSound, enableCache, enableAutomaticPublish);
                // The sequencer sees both pack lists on every solve, whether or not anything is
                // published.
                sequencer.Tick(audio, pack);
                sequencer.Tick(sound, packSound);
                if (connector.HaveConnection())
                {
                    // OnPublished is passed to each of the two calls.
                    connector.PublishStream(ApplicationSetting.DEFAULT_RECEIVER, audio, receiver, OnPublished);
                    connector.PublishStream(ApplicationSetting.DEFAULT_RECEIVER, sound, receiver, OnPublished);
                    // Later solves publish as UPDATE; when there is no connection, the next solve
                    // uses INIT again.
                    action = ActionFlag.UPDATE;
                }
                else
                {
                    action = ActionFlag.INIT;
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ApplicationSetting.CONNECTORERROR);
            }
            // Cleared after every solve with a connector, connected or not.
            receiver = null;
            streamPackCache.Add(pack);
            streamPackCache.Add(packSound);
            DA.SetDataList(0, Log);
            DA.SetDataList(1, streamPackCache);
            DA.SetData(2, sequencer.streamPackSequence);
        }

        /// <summary>
        /// For each non-empty path: an existing file must end in ".wav" or ".mp3" (string
        /// comparison, so "a.WAV" is skipped with a Remark), its bytes become a StreamAudio, and
        /// the sound refers to it by name. A path that is not an existing file is stored as ss.Path
        /// and not read. Paths that are null, invalid or empty produce nothing, so the result can
        /// be shorter than the input.
        /// </summary>
        private List<IStream> CreateStreamSoundPack(List<GH_String> paths, List<GH_Circle> positions, List<GH_Number> minimum)
        {
            List<IStream> sound = new List<IStream>();
            for (int i = 0; i < paths.Count; i++)
            {
                if (paths[i] != null && paths[i].IsValid && paths[i].Value.Count() > 0)
                {
                    StreamSound ss = new StreamSound();
                    if (File.Exists(paths[i].Value))
                    {
                        if (Path.GetExtension(paths[i].Value) != ".wav" && Path.GetExtension(paths[i].Value) != ".mp3")
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Unsupported audio file type: " + paths[i].Value);
                            continue;
                        }
                        StreamAudio audio = new StreamAudio();
                        // Reads the whole file into memory; I/O exceptions are not caught here.
                        audio.Data = File.ReadAllBytes(paths[i].Value);
                        audio.Path = paths[i].Value;
                        // The name hash is created before audio.Name is copied into ss.Audio.
                        audio.CreateNameHash();
                        stream.Add(audio);
                        ss.Audio = audio.Name;
                    }
                    else
                    {
                        ss.Path = paths[i].Value;
                    }
                    // The full path string is the label that DrawViewportWires shows.
                    ss.Dot = paths[i].Value;
                    // When there are fewer circles than paths, the extra sounds take the else
                    // branch and get no Position.
                    if (i < positions.Count && positions[i].IsValid)
                    {
                        ss.Position = new double[] { positions[i].Value.Center.X, positions[i].Value.Center.Y, positions[i].Value.Center.Z };
                        // The circle's radius sets the outer range, and the centre of the circle's
                        // bounding box is added to the hash.
                        ss.Maximum = (float)positions[i].Value.Radius;
                        ss.AddHash(positions[i].Boundingbox.Center);
                    }
                    else
                    {
                        // With no circle, Maximum keeps the StreamSound's own value divided by
                        // Utils.UnitScale.
                        ss.Maximum *= 1.0f / Utils.UnitScale;    // Convert Unit
                    }
                    if (i < minimum.Count)
                    {
                        // Minimum is the absolute input clamped to Maximum: with Maximum 10, −4
                        // gives 4 and 12 gives 10.
                        ss.Minimum = Math.Abs(minimum[i].Value) >= ss.Maximum ? ss.Maximum : (float)Math.Abs(minimum[i].Value);
                    }
                    else
                    {
                        // With no number, it defaults to half of Maximum: 10 gives 5.
                        ss.Minimum = ss.Maximum * 0.5f;
                    }
                    // The bits are copied when the sound is built, so a menu change only takes
                    // effect in the solve that PublishStart schedules.
                    ss.Action = template.Action;
                    ss.CreateNameHash();
                    sound.Add(ss);
                }
            }
            return sound;
        }

        /// <summary>
        /// The publish, sync, sound bit and sequencer items appear only when ReadyForPublish is
        /// true; otherwise a single disabled error item is shown.
        /// </summary>
        public override bool AppendMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendRuntimeMessages(menu);
            Menu_AppendPreviewItem(menu);
            if (ReadyForPublish())
            {
                Menu_AppendCustomItem(menu, Utils.CreateHeader(ApplicationSetting.GENERALCATEGORY));
                Menu_AppendItem(menu, ApplicationSetting.ADVANCEDPUBLISHNAME, Menu_AppendPublishClicked).Image = Icons.icons[0];
                Menu_AppendItem(menu, ApplicationSetting.ADVANCEDSYNCNAME, Menu_AppendSyncClicked).Image = Icons.icons[5];
                Menu_AppendSeparator(menu);
                var a_p = Menu_AppendItem(menu, ApplicationSetting.AUTOMATICPUBLISHNAME);
                a_p.ToolTipText = ApplicationSetting.AUTOMATICPUBLISHDESCRIPTION;
                a_p.Image = Icons.icons[7];
                a_p.CheckOnClick = true;
                a_p.Checked = enableAutomaticPublish;
                // Saves the flag on the component, sets PUSH and schedules a solve, so toggling
                // either way publishes once.
                a_p.CheckedChanged += (s, e) =>
                {
                    enableAutomaticPublish = a_p.Checked;
                    base.SetValue(ApplicationSetting.KEY_AUTOMATICPUBLISH, enableAutomaticPublish);
                    action = ActionFlag.PUSH;
                    PublishStart();
                };
                Menu_AppendCustomItem(menu, Utils.CreateHeader(ApplicationSetting.SOUNDCATEGORY));
                var a_channel1 = Menu_AppendItem(menu, ApplicationSetting.PROPERTYNAME);
                var a_channel2 = Menu_AppendItem(menu, ApplicationSetting.SOUNDPROPERTYLOOPGROUPNAME);
                a_channel1.ToolTipText = ApplicationSetting.SOUNDPROPERTYLOOPGROUPDESCRIPTION0;
                a_channel1.CheckOnClick = true;
                a_channel1.Image = Icons.icons[10];
                a_channel1.Checked = Utils.GetByteSetting(template.Action, (int)Property.CHECK0);
                a_channel1.CheckedChanged += (s, e) =>
                {
                    // Makes the two loop items exclusive. Setting a_channel2.Checked here raises
                    // its own handler, which clears CHECK1 and schedules a solve as well; then
                    // this handler sets CHECK0.
                    a_channel2.Checked = !a_channel1.Checked && a_channel2.Checked;
                    template.Action = Utils.SetByteSetting(template.Action, (int)Property.CHECK0, a_channel1.Checked);
                    PublishStart();
                };
                a_channel2.ToolTipText = ApplicationSetting.SOUNDPROPERTYLOOPGROUPDESCRIPTION1;
                a_channel2.CheckOnClick = true;
                a_channel2.Image = Icons.icons[9];
                a_channel2.Checked = Utils.GetByteSetting(template.Action, (int)Property.CHECK1);
                a_channel2.CheckedChanged += (s, e) =>
                {
                    a_channel1.Checked = !a_channel2.Checked && a_channel1.Checked;
                    template.Action = Utils.SetByteSetting(template.Action, (int)Property.CHECK1, a_channel2.Checked);
                    PublishStart();
                };
                var a_fade = Menu_AppendItem(menu, ApplicationSetting.SOUNDPROPERTYFADEINGROUPNAME);
                a_fade.ToolTipText = ApplicationSetting.SOUNDPROPERTYFADEINGROUPDESCRIPTION;
                a_fade.CheckOnClick = true;
                a_fade.Image = Icons.icons[9];
                a_fade.Checked = Utils.GetByteSetting(template.Action, (int)Property.CHECK2);
                // Fade in, start, fade out and end are independent bits, each toggled alone and
                // then followed by a scheduled solve.
                a_fade.CheckedChanged += (s, e) =>
                {
                    template.Action = Utils.SetByteSetting(template.Action, (int)Property.CHECK2, a_fade.Checked);
                    PublishStart();
                };
                var a_star = Menu_AppendItem(menu, ApplicationSetting.SOUNDPROPERTYSTRATGROUPNAME);
                a_star.ToolTipText = ApplicationSetting.SOUNDPROPERTYSTRATGROUPDESCRIPTION;
                a_star.CheckOnClick = true;
                a_star.Image = Icons.icons[0];
                a_star.Checked = Utils.GetByteSetting(template.Action, (int)Property.CHECK3);
                a_star.CheckedChanged += (s, e) =>
                {
                    template.Action = Utils.SetByteSetting(template.Action, (int)Property.CHECK3, a_star.Checked);
                    PublishStart();
                };
                var a_fade2 = Menu_AppendItem(menu, ApplicationSetting.SOUNDPROPERTYFADEOUTGROUPNAME);
                a_fade2.ToolTipText = ApplicationSetting.SOUNDPROPERTYFADEOUTGROUPDESCRIPTION;
                a_fade2.CheckOnClick = true;
                a_fade2.Image = Icons.icons[9];
                a_fade2.Checked = Utils.GetByteSetting(template.Action, (int)Property.CHECK4);
                a_fade2.CheckedChanged += (s, e) =>
                {
                    template.Action = Utils.SetByteSetting(template.Action, (int)Property.CHECK4, a_fade2.Checked);
                    PublishStart();
                };
                var a_end = Menu_AppendItem(menu, ApplicationSetting.SOUNDPROPERTYENDGROUPNAME);
                a_end.ToolTipText = ApplicationSetting.SOUNDPROPERTYENDGROUPDESCRIPTION;
                a_end.CheckOnClick = true;
                a_end.Image = Icons.icons[1];
                a_end.Checked = Utils.GetByteSetting(template.Action, (int)Property.CHECK5);
                a_end.CheckedChanged += (s, e) =>
                {
                    template.Action = Utils.SetByteSetting(template.Action, (int)Property.CHECK5, a_end.Checked);
                    PublishStart();
                };
                Menu_AppendSeparator(menu);
                // The label and check state reflect recording at the moment the menu opens.
                var a_seq = Menu_AppendItem(menu, sequencer.Recording ? ApplicationSetting.SEQUENCERSTOP : ApplicationSetting.SEQUENCERSTART);
                a_seq.CheckOnClick = true;
                a_seq.Image = Icons.icons[12];
                a_seq.Checked = sequencer.Recording;
                a_seq.ToolTipText = ApplicationSetting.SEQUENCERDESCRIPTION;
                // Starts or stops recording with the packs from the last solve.
                a_seq.CheckedChanged += (s, e) => sequencer.Record(a_seq.Checked, streamPackCache);
                // Shows the sequencer's count; clicking it opens the sequencer manager.
                Menu_AppendItem(menu, ApplicationSetting.SEQUENCERCOUNT + sequencer.GetSequenceCount() + ApplicationSetting.LOGMESSAGE_SETPARAMS, Menu_AppendRecordings).Image = Icons.icons[16];
            }
            else
            {
                Menu_AppendItem(menu, ApplicationSetting.PUBLISHERROR).Enabled = false;
            }
            return true;
        }

        /// <summary>
        /// For each sound of the last solve, draws the Maximum sphere, the Minimum sphere and the
        /// path label at Position.
        /// </summary>
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            foreach (StreamSound s in streamSound)
            {
                var pt = new Point3d(s.Position[0], s.Position[1], s.Position[2]);
                args.Display.DrawSphere(new Sphere(pt, s.Maximum), Color.Azure);
                args.Display.DrawSphere(new Sphere(pt, s.Minimum), Color.DarkSeaGreen);
                args.Display.DrawDot(pt, s.Dot);
            }
        }

        /// <summary>
        /// Union of the Maximum spheres, so the preview can include the outer spheres; with no
        /// sounds it returns an unmodified new BoundingBox.
        /// </summary>
        public override BoundingBox ClippingBox
        {
            get
            {
                var bbox = new BoundingBox();
                foreach (StreamSound s in streamSound)
                {
                    var pt = new Point3d(s.Position[0], s.Position[1], s.Position[2]);
                    var sp = new Sphere(pt, s.Maximum);
                    bbox.Union(sp.BoundingBox);
                }
                return bbox;
            }
        }

        /// <summary>
        /// Restores the automatic publish flag, subscribes Sequencer_Update exactly once, and
        /// writes the sequencer warning to the log.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            enableAutomaticPublish = base.GetValue(ApplicationSetting.KEY_AUTOMATICPUBLISH, false);
            sequencer.Update -= Sequencer_Update;
            sequencer.Update += Sequencer_Update;
            CreateLogEntry(ref Log, ApplicationSetting.SEQUENCERWARNING);
        }

        /// <summary>
        /// Saves the automatic flag and detaches SyncReceive, so a removed component no longer
        /// reacts to syncs.
        /// </summary>
        public override void RemovedFromDocument(GH_Document document)
        {
            base.SetValue(ApplicationSetting.KEY_AUTOMATICPUBLISH, enableAutomaticPublish);
            if (connector != null)
            {
                connector.OnSync -= SyncReceive;
            }
        }

        /// <summary>
        /// Invoked after clicking sync button mechanically
        /// </summary>
        private void SyncReceive(object s, SyncEventArgs e)
        {
            // Do not sync during setting up sequencer
            if (sequencer.Recording)
                return;
            // The receiver is kept for the PublishStream calls of the solve that PublishStart
            // schedules.
            CreateLogEntry(ref Log, ApplicationSetting.ADVANCEDSYNC);
            receiver = e.Receiver;
            action = ActionFlag.SYNC;
            PublishStart();
        }

        /// <summary>
        /// Callback function for the publish result. Transfer informations Onto log, cost and post action.
        /// </summary>
        private void OnPublished(bool result, bool overLimit, int requested, int publishCost, int serverCost)
        {
            // The response only updates the message and the log; action is not changed here.
            if (result)
            {
                // The component message shows the requested and server values; the log adds the
                // publish cost converted with Utils.ConvertToMB.
                Message = ApplicationSetting.BEFOREMESSAGEMASS + requested.ToString() + ApplicationSetting.MASSUNIT + serverCost.ToString() + ApplicationSetting.AFTERMASSUNIT;
                CreateLogEntry(ref Log, ApplicationSetting.POSTRESPONSELOG + Utils.ConvertToMB(publishCost) + ApplicationSetting.POSTRESPONSECOUNT + requested.ToString() + ApplicationSetting.POSTRESPONSESERVER + serverCost.ToString() + ApplicationSetting.LOGMESSAGE_SETPARAMS);
            }
            else
            {
                Message = ApplicationSetting.POSTRESPONSEERROR;
                CreateLogEntry(ref Log, ApplicationSetting.POSTRESPONSEINVALID);
            }
            // Checked separately from result, so an over-limit warning can appear on success as
            // well as on failure; the limit is read from the connector's current config.
            if (overLimit)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, ApplicationSetting.OVERLIMITERROR + Utils.ConvertToMB(connector.CurrentClientConfig().PublishLimit) + ApplicationSetting.OVERLIMITERRORCONTENT);
        }

        /// <summary>
        /// Check if component ready.
        /// </summary>
        private bool ReadyForPublish()
        {
            // Needs a wire on input 0 and a connector with a login, which exists only after a
            // solve has stored one.
            return Params.Input[0].SourceCount > 0 && connector != null && connector.HaveLogin();
        }
        /// <summary>
        /// Invoked before document save
        /// Write sticky data into document
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {
            // The template is stored as MessagePack under a fixed key that Read looks up; the
            // sequencer writes its cache to the same writer.
            writer.SetByteArray("callevik.event.sound.template", MessagePackSerializer.Serialize(template));
            sequencer.WriteCache(writer);
            return base.Write(writer);
        }
        /// <summary>
        /// Invoked on document load
        /// Read sticky data from document
        /// </summary>
        public override bool Read(GH_IReader reader)
        {
            // A missing key, empty bytes or a null result leave the current template, with its
            // default Action, in place.
            if (reader.ItemExists("callevik.event.sound.template"))
            {
                var data = reader.GetByteArray("callevik.event.sound.template");
                if (data != null && data.Length > 0)
                {
                    var temp = MessagePackSerializer.Deserialize<StreamSound>(data);
                    if (temp != null)
                        template = temp;
                }
            }
            sequencer.ReadCache(reader);
            return base.Read(reader);
        }

        /// <summary>
        /// Schedule a solve
        /// </summary>
        private void PublishStart()
        {
            // Asks the document for a solution after 1 ms; when the component is not in a
            // document, nothing is scheduled.
            OnPingDocument()?.ScheduleSolution(1, ScheduleCallBack);
        }

        /// <summary>
        /// Set an icon for the component
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return CalleVik.Properties.Resources.event_sound;
            }
        }

        public override Guid ComponentGuid
        {
            get
            {
                return new Guid(ApplicationSetting.EVENTSOUNDID);
            }
        }
        #endregion
        #region UI
        private void Menu_AppendPublishClicked(object sender, EventArgs e)
        {
            // The publish item sends UPDATE, while the sync item below sends PUSH.
            action = ActionFlag.UPDATE;
            PublishStart();
        }
        private void Menu_AppendSyncClicked(object sender, EventArgs e)
        {
            action = ActionFlag.PUSH;
            PublishStart();
        }
        /// <summary>
        /// Sequencer management
        /// </summary>
        private void Menu_AppendRecordings(object sender, EventArgs e)
        {
            sequencer.OpenManager();
        }
        /// <summary>
        /// Post Action progress
        /// </summary>
        private void Sequencer_Update(object sender, EventArgs e)
        {
            // Each sequencer update triggers a scheduled solve.
            PublishStart();
        }

        private void ScheduleCallBack(GH_Document d)
        {
            // Expires without starting a solution itself, because the scheduled solution that
            // calls this callback runs afterwards.
            ExpireSolution(false);
        }
        #endregion
    }
}
