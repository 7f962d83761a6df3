/*
 * Publishes the Rhino document's used render materials through a connector wired to the single
 * input, with each material sent alongside a texture stream. A run starts when something expires
 * the component. A material table change, a sync from the connector or a menu request sets
 * _actionFlag and schedules a new solution, while a sequencer update only schedules one.
 * SolveInstance turns the materials into StreamMaterial and StreamTexture objects via
 * CreateStreamMaterial, hands them to the connector to build stream packs, publishes if connected
 * and reports the result through OnPublished. Texture hashes from the previous pass decide which
 * images are re-encoded, and textureCache supplies the unchanged ones, so state carries from one
 * solution to the next.
 */
using CalleVik.Stream;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace CalleVik.Publish
{
    public class PublishMaterial : Grasshopper.Kernel.GH_Component
    {
        /// <summary>
        /// Connector from input 0. It is kept between solutions so its OnSync handler can be
        /// detached when the wire changes or the component is removed.
        /// </summary>
        private Parameter.Connector conn;
        /// <summary>
        /// Created once per component instance and passed to every CreateStreamPack call.
        /// </summary>
        private readonly string owner = Utils.CreateOwner();
        /// <summary>
        /// Receiver named by the last sync event. It is used by one publish, then reset to null at
        /// the end of SolveInstance.
        /// </summary>
        private string receiver;
        /// <summary>
        /// Log lines written through Utils.CreateLogEntry and sent to output 0. The array holds ten
        /// entries.
        /// </summary>
        private string[] logEntries = new String[10];
        private bool _reuseSource;
        /// <summary>
        /// Persisted with the component through GetValue/SetValue and toggled from the context
        /// menu.
        /// </summary>
        private bool _isPublic;
        /// <summary>
        /// Total JPEG bytes encoded by GetTexture during the current CreateStreamMaterial pass. It
        /// is reset to zero at the start of that pass.
        /// </summary>
        private long _size;
        /// <summary>
        /// Chooses how the next solution sends data. Event handlers and menu items set it before
        /// expiring the component, and SolveInstance moves it to UPDATE or INIT after each run.
        /// </summary>
        private Utils.ActionFlag _actionFlag;
        /// <summary>
        /// Passed by reference to CreateStreamPack, so its contents can change from run to run.
        /// </summary>
        private List<int> _sentNames = new List<int>();
        /// <summary>
        /// Texture hashes from the previous pass. A material whose textureName is found here reuses
        /// its cached texture instead of reading image files again.
        /// </summary>
        private List<int> _previousTextureNames = new List<int>();
        private List<int> _currentTextureNames = new List<int>();

        /// <summary>
        /// Last texture stream built for each material Id string. Entries are overwritten when
        /// textures are re-encoded and are never removed here.
        /// </summary>
        private Dictionary<string, StreamTexture> textureCache = new Dictionary<string, StreamTexture>();

        /// <summary>
        /// Pack produced by the latest solution. It is also handed to the sequencer when recording
        /// starts.
        /// </summary>
        private StreamPack streamPack;
        Stream.Util.Sequencer sequencer = new Stream.Util.Sequencer();

        public PublishMaterial() : base(g.dc.buz(), g.dc.buz(), g.dc.brh(), g.dc.bjc(), g.dc.brh()) { }

        protected override void RegisterInputParams(Grasshopper.Kernel.GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Parameter.ConnectorParam(), g.dc.blu(), g.dc.bjz(),
                g.dc.blv(), Grasshopper.Kernel.GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(Grasshopper.Kernel.GH_Component.GH_OutputParamManager pManager)
        {
            // Output indices match the SetData calls in SolveInstance: 0 is the log lines, 1 is
            // this run's pack and 2 is the sequencer's pack sequence.
            pManager.AddTextParameter(g.dc.bly(), g.dc.blz(),
                g.dc.bly(), Grasshopper.Kernel.GH_ParamAccess.list);
            pManager.AddParameter(new Parameter.StreamPackParam(), g.dc.bld(),
                g.dc.bjz(), g.dc.brn(), Grasshopper.Kernel.GH_ParamAccess.item);
            pManager.AddParameter(new Parameter.StreamPackParam(), g.dc.bro(),
                g.dc.bke(), g.dc.brp(), Grasshopper.Kernel.GH_ParamAccess.item);
        }

        /// <summary>
        /// If input 0 yields no connector, this returns before any output is set.
        /// </summary>
        protected override void SolveInstance(Grasshopper.Kernel.IGH_DataAccess DA)
        {
            streamPack = null;

            // A rewired input must leave no sync handler on the connector wired before.
            if (conn != null) conn.OnSync -= OnSync;
            if (!DA.GetData(0, ref conn)) return;
            if (conn != null && conn.HaveLogin())
            {
                // Removing before adding keeps exactly one subscription, even when the same
                // connector stays wired.
                conn.OnSync -= OnSync;
                conn.OnSync += OnSync;

                List<StreamPack> streamPacks;
                List<IStream> streams = CreateStreamMaterial(Utils.Doc);
                // The logged size counts only images re-encoded in this pass, because cached
                // textures add nothing to _size.
                Utils.CreateLogEntry(ref logEntries, streams.Count.ToString() + g.dc.but() + Utils.ConvertToMB(_size) + g.dc.bva());
                // While the sequencer records, every solution is sent as an update, whatever flag
                // the triggering event set.
                if (sequencer.Recording) _actionFlag = Utils.ActionFlag.UPDATE;
                conn.CreateStreamPack(ref _sentNames, streams, Utils.TypeFlag.MATERIAL, owner, _actionFlag, out streamPacks, out streamPack, _reuseSource, _isPublic);
                sequencer.Tick(streamPacks, streamPack);

                // After a publish the next run defaults to UPDATE. Without a connection INIT is
                // kept, which makes the next CreateStreamMaterial forget old texture hashes and
                // re-encode every texture.
                if (conn.HaveConnection())
                {
                    conn.PublishStream(g.dc.bvb(), streamPacks, receiver, OnPublished);
                    _actionFlag = Utils.ActionFlag.UPDATE;
                }
                else
                {
                    _actionFlag = Utils.ActionFlag.INIT;
                }
            }
            else AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Blank, g.dc.bpx());

            // Rebuilds Create so it holds only entries whose exact type is StreamMaterial, each
            // followed by the cached texture for its Id when one exists. For example, material A,
            // texture A and material B, with only A cached, become A, cached texture A, B.
            if (streamPack != null && streamPack.Create != null)
            {
                List<IStream> streams = new List<IStream>();
                foreach (IStream stream in streamPack.Create)
                {
                    if (stream.GetType() == typeof(StreamMaterial))
                    {
                        string key = ((StreamMaterial)stream).Id;
                        streams.Add(stream);
                        if (textureCache.ContainsKey(key))
                            streams.Add(textureCache[key]);
                    }
                }
                streamPack.Create = streams;
            }

            // Clearing here limits a sync's receiver to the publish it triggered.
            receiver = null;
            DA.SetDataList(0, logEntries);
            DA.SetData(1, streamPack);
            DA.SetData(2, sequencer.streamPackSequence);
        }
        public override void AddedToDocument(Grasshopper.Kernel.GH_Document document)
        {
            // Restores the stored public flag, defaulting to false.
            _isPublic = base.GetValue(g.dc.brs(), false);

            Rhino.RhinoDoc.MaterialTableEvent += MaterialTableEventHandler;
            sequencer.Update += sequencer_Update;
        }
        public override void RemovedFromDocument(Grasshopper.Kernel.GH_Document document)
        {
            base.SetValue(g.dc.brs(), _isPublic);

            // Detaches the handlers attached in AddedToDocument and SolveInstance, so a removed
            // component stops reacting to events.
            Rhino.RhinoDoc.MaterialTableEvent -= MaterialTableEventHandler;
            sequencer.Update -= sequencer_Update;
            if (conn != null)
                conn.OnSync -= OnSync;
        }

        private void sequencer_Update(object sender, EventArgs e)
        {
            ExpireComponent();
        }
        /// <summary>
        /// Ignored while the sequencer records. Otherwise it stores the receiver and sets SYNC, so
        /// the next pass resends all textures.
        /// </summary>
        private void OnSync(object sender, Stream.SyncEventArgs e)
        {
            if (sequencer.Recording) return;

            Utils.CreateLogEntry(ref logEntries, g.dc.bqe());
            receiver = e.Receiver;
            _actionFlag = Utils.ActionFlag.SYNC;

            ExpireComponent();
        }
        private void MaterialTableEventHandler(object sender, Rhino.DocObjects.Tables.MaterialTableEventArgs e)
        {
            // Any material table change triggers an incremental run.
            _actionFlag = Utils.ActionFlag.UPDATE;
            ExpireComponent();
        }
        /// <summary>
        /// overLimit reports that the size limit was exceeded. bytes is a byte count, shown in
        /// MB.
        /// </summary>
        private void OnPublished(bool success, bool overLimit, int sent, int bytes, int total)
        {
            if (success)
            {
                Message = g.dc.bqf() + sent.ToString() + g.dc.boj() + 
                    total.ToString() + g.dc.bvc();
                Utils.CreateLogEntry(ref logEntries, g.dc.bqh() + Utils.ConvertToMB(bytes) + g.dc.bqi() + total.ToString() + g.dc.bok());
            }
            else
            {
                Message = g.dc.bqk();
                Utils.CreateLogEntry(ref logEntries, g.dc.bql());
            }

            // Checked separately from success, so the error can appear alongside either message.
            // The limit shown comes from the connector's current config, not from the bytes
            // argument.
            if (overLimit)
                AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error,
                    g.dc.bqm() + Utils.ConvertToMB(conn.CurrentClientConfig().PublishLimit) + g.dc.bqn());
        }

        /// <summary>
        /// Returns the streams in table order, each material followed by its texture stream when
        /// one is produced.
        /// </summary>
        private List<IStream> CreateStreamMaterial(in Rhino.RhinoDoc doc)
        {
            // Moves the last pass's hashes into the previous list before this pass records new
            // ones.
            _previousTextureNames = new List<int>(_currentTextureNames);
            _currentTextureNames.Clear();

            List<IStream> streams = new List<IStream>();

            Rhino.Render.RenderMaterialTable materials = doc.RenderMaterials;
            _size = 0;

            // SYNC, PUSH and INIT start with an empty previous list, so every texture counts as
            // changed and is read from disk again.
            if (_actionFlag == Utils.ActionFlag.SYNC || _actionFlag == Utils.ActionFlag.PUSH || _actionFlag == Utils.ActionFlag.INIT)
                _previousTextureNames.Clear();

            foreach (Rhino.Render.RenderMaterial material in materials)
            {
                // Materials that no object uses are left out entirely, with neither a material nor
                // a texture stream.
                if (material.UseCount() == 0) continue;

                Rhino.DocObjects.PhysicallyBasedMaterial tempMaterial = material.ConvertToPhysicallyBased(Rhino.Render.RenderTexture.TextureGeneration.Disallow); ;
                StreamMaterial SLMaterial = new StreamMaterial();

                // dataName is a running hash in which each field folds in as hash*Prime + field
                // hash. A change to any listed field, or to a texture file's write time, therefore
                // gives the material a new Name. The int arithmetic may overflow and wraps in C#'s
                // default unchecked context.
                int dataName = Utils.PrimeInit;

                SLMaterial.Id = material.Id.ToString();
                dataName = dataName*Utils.Prime + SLMaterial.Id.GetHashCode();

                // BaseColor channels are used as they come, unlike the emission and transmission
                // colors below.
                SLMaterial.Diffuse = new float[4] { tempMaterial.BaseColor.R, tempMaterial.BaseColor.G, tempMaterial.BaseColor.B, tempMaterial.BaseColor.A };
                foreach (float val in SLMaterial.Diffuse)
                    dataName = dataName*Utils.Prime + val.GetHashCode();

                // Emission RGB is scaled from 0–255 to 0–1, so 128 becomes about 0.502. The fourth
                // value is Emission.L, unscaled.
                SLMaterial.Emission = new float[4] { tempMaterial.Material.EmissionColor.R / 255f, tempMaterial.Material.EmissionColor.G / 255f, tempMaterial.Material.EmissionColor.B / 255f, tempMaterial.Emission.L };
                foreach (float val in SLMaterial.Emission)
                    dataName = dataName*Utils.Prime + val.GetHashCode();

                SLMaterial.Transparency = (float)tempMaterial.Material.Transparency;
                dataName = dataName*Utils.Prime + SLMaterial.Transparency.GetHashCode();

                SLMaterial.Reflection = (float)tempMaterial.Material.Reflectivity;
                dataName = dataName*Utils.Prime + SLMaterial.Reflection.GetHashCode();

                SLMaterial.Glossiness = (float)tempMaterial.Material.Shine;
                dataName = dataName*Utils.Prime + SLMaterial.Glossiness.GetHashCode();

                SLMaterial.ReflectionGlossiness = (float)tempMaterial.Material.ReflectionGlossiness;
                dataName = dataName*Utils.Prime + SLMaterial.ReflectionGlossiness.GetHashCode();

                SLMaterial.TransmissionColor = new float[] { tempMaterial.Material.TransparentColor.R / 255f, tempMaterial.Material.TransparentColor.G / 255f, tempMaterial.Material.TransparentColor.B / 255f };
                foreach (float val in SLMaterial.TransmissionColor)
                    dataName = dataName*Utils.Prime + val.GetHashCode();

                SLMaterial.IOR = (float)tempMaterial.Material.IndexOfRefraction;
                dataName = dataName*Utils.Prime + SLMaterial.IOR.GetHashCode();


                // Texture
                StreamTexture SLTexture = new StreamTexture();

                // textureName starts from the same seed and Id as dataName but folds in only
                // texture file write times. It therefore changes when an image file is saved
                // again, not when scales or colors change.
                int textureName = Utils.PrimeInit;

                Rhino.DocObjects.Texture diffuseTexture = null;
                Rhino.DocObjects.Texture alphaTexture = null;
                Rhino.DocObjects.Texture bumpTexture = null;

                SLTexture.Id = SLMaterial.Id;
                textureName = textureName*Utils.Prime + SLTexture.Id.GetHashCode();

                Rhino.DocObjects.Texture[] textures = tempMaterial.GetTextures();
                if (textures.Length > 0)
                {
                    foreach (Rhino.DocObjects.Texture texture in textures)
                    {
                        // Invalid textures add no flag bit, no scale and nothing to either hash.
                        if (texture.IsValid)
                        {
                            texture.GetAlphaBlendValues(out double amount, out double u, out double v, out double w, out double turbulense);
                            // Write time in Unix milliseconds. The cast to int keeps only the low
                            // 32 bits in an unchecked context.
                            int lastWriteUnixMs = (int)new DateTimeOffset(System.IO.File.GetLastWriteTimeUtc(texture.FileReference.FullPath)).ToUnixTimeMilliseconds();

                            // Bits in Texture are 1 for diffuse, 2 for transparency and 4 for
                            // bump. Other texture types set no bit and add nothing to the hashes.
                            // If a material has two textures of one type, both write times are
                            // hashed, but the later texture supplies the image and scale.
                            switch (texture.TextureType)
                            {                                
                                case Rhino.DocObjects.TextureType.Diffuse:
                                    SLMaterial.Texture |= 0b00000001;

                                    SLMaterial.TextureDiffuseScale = (float)amount;
                                    SLTexture.DiffuseScale = (float)amount;
                                    diffuseTexture = texture;
                                    dataName = dataName*Utils.Prime + SLMaterial.TextureDiffuseScale.GetHashCode();

                                    // Texture.
                                    dataName = dataName*Utils.Prime + lastWriteUnixMs;
                                    textureName = textureName*Utils.Prime + lastWriteUnixMs;
                                    break;
                                case Rhino.DocObjects.TextureType.Bump:
                                    SLMaterial.Texture |= 0b00000100;

                                    SLMaterial.TextureBumpScale = (float)amount;
                                    SLTexture.BumpScale = (float)amount;
                                    bumpTexture = texture;
                                    dataName = dataName*Utils.Prime + SLMaterial.TextureBumpScale.GetHashCode();

                                    // Texture.
                                    dataName = dataName*Utils.Prime + lastWriteUnixMs;
                                    textureName = textureName*Utils.Prime + lastWriteUnixMs;
                                    break;
                                case Rhino.DocObjects.TextureType.Transparency:
                                    SLMaterial.Texture |= 0b00000010;

                                    SLMaterial.TextureAlphaScale = (float)amount;
                                    SLTexture.AlphaScale = (float)amount;
                                    alphaTexture = texture;
                                    dataName = dataName*Utils.Prime + SLMaterial.TextureAlphaScale.GetHashCode();

                                    // Texture.
                                    dataName = dataName*Utils.Prime + lastWriteUnixMs;
                                    textureName = textureName*Utils.Prime + lastWriteUnixMs;
                                    break;
                            }
                        }
                    }
                }

                // A material stream counts as size 1, while a texture stream takes PackSize from
                // the connector config.
                SLMaterial.Size = 1;
                SLMaterial.Name = dataName;
                streams.Add(SLMaterial);

                // For example, if material A's diffuse file was saved again, it gets a new
                // textureName, is re-encoded and replaces A's cache entry. Material B, with
                // unchanged files, finds its hash in the previous list and appends its cached
                // texture without reading from disk.
                _currentTextureNames.Add(textureName);
                if (!_previousTextureNames.Contains(textureName))
                {
                    // A material with no valid textures still gets a texture stream, with its
                    // image fields left unassigned.
                    if (diffuseTexture != null)
                        SLTexture.Diffuse = GetTexture(diffuseTexture);

                    if (alphaTexture != null)
                        SLTexture.Alpha = GetTexture(alphaTexture);

                    if (bumpTexture != null)
                        SLTexture.Bump = GetTexture(bumpTexture);

                    SLTexture.Size = conn.CurrentClientConfig().PackSize;
                    SLTexture.Name = textureName;
                    textureCache[SLMaterial.Id] = SLTexture;
                    streams.Add(SLTexture);
                }
                // The cached texture stays in the list, so the connector's update does not expire it.
                else if (textureCache.ContainsKey(SLMaterial.Id)) streams.Add(textureCache[SLMaterial.Id]);
            }

            return streams;
        }
        /// <summary>
        /// Re-encodes the image file as JPEG whatever its source format and adds the encoded length
        /// to _size. Returns null for a null texture, an unset or missing file, or a load or encode
        /// exception; each case other than a null texture adds a warning.
        /// </summary>
        private byte[] GetTexture(Rhino.DocObjects.Texture texture)
        {
            byte[] texBytes = null;

            if (texture != null)
            {
                using (Rhino.FileIO.FileReference refr = texture.FileReference)
                {
                    if (refr.IsSet && System.IO.File.Exists(refr.FullPath))
                    {
                        try
                        {
                            // Passing true applies the image's embedded color management while
                            // loading.
                            Image img = Image.FromFile(refr.FullPath, true);
                            using (MemoryStream m = new MemoryStream())
                            {
                                img.Save(m, System.Drawing.Imaging.ImageFormat.Jpeg);
                                _size += m.Length;
                                texBytes = m.ToArray();
                            }

                            img.Dispose();
                        }
                        catch (Exception ex) { AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Warning, refr.FullPath + ": " + ex.Message); }
                    }
                    else
                    {
                        AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Warning, g.dc.bvd());
                        Utils.CreateLogEntry(ref logEntries, g.dc.bve() + refr.FullPath);
                    }
                }
            }

            return texBytes;
        }
        public override bool AppendMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendRuntimeMessages(menu);

            // Publishing items appear only when CanRun holds. Otherwise a single disabled item is
            // shown.
            if (CanRun())
            {
                Menu_AppendCustomItem(menu, Utils.CreateHeader(g.dc.bmn()));
                Menu_AppendItem(menu, g.dc.bry(), OnPublishRequest, Properties.Resources.Menu_Requested.ToBitmap());
                Menu_AppendItem(menu, g.dc.brz(), OnPushRequest, Properties.Resources.Menu_Overwrite.ToBitmap());
                Menu_AppendSeparator(menu);

                ToolStripMenuItem publicToggle = Menu_AppendItem(menu, g.dc.bsa());
                publicToggle.ToolTipText = g.dc.bsb();
                publicToggle.Image = Properties.Resources.Menu_ReuseSource.ToBitmap();
                publicToggle.CheckOnClick = true;
                publicToggle.Checked = _isPublic;
                // Toggling public forces a PUSH, so the next pass resends all textures with the
                // new setting.
                publicToggle.CheckedChanged += delegate { _isPublic = publicToggle.Checked; base.SetValue(g.dc.brs(), _isPublic); _actionFlag = Utils.ActionFlag.PUSH; ExpireComponent(); };
                Menu_AppendSeparator(menu);

                ToolStripMenuItem sequenceToggle = Menu_AppendItem(menu, sequencer.Recording ? g.dc.bsm() : g.dc.bsl());
                sequenceToggle.CheckOnClick = true;
                sequenceToggle.Image = Properties.Resources.Publish_Sequence.ToBitmap();
                sequenceToggle.Checked = sequencer.Recording;
                sequenceToggle.ToolTipText = g.dc.bsn();
                // Recording starts from the latest solution's pack, which is null if that solution
                // built none.
                sequenceToggle.CheckedChanged += delegate { sequencer.Record(sequenceToggle.Checked, new List<StreamPack> { this.streamPack }); };
                Menu_AppendItem(menu, g.dc.bso() + sequencer.GetSequenceCount() + g.dc.bok(), new EventHandler(OnOpenManager), Properties.Resources.Button_AssembleManager.ToBitmap());
            }
            else
            {
                Menu_AppendItem(menu, g.dc.bvf()).Enabled = false;
            }

            return true;
        }
        private bool CanRun()
        {
            // Needs a wired source as well as a logged-in connector.
            return Params.Input[0].SourceCount > 0 && conn != null && conn.HaveLogin();
        }
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // The sequencer cache is written before the base data and read back in the same order.
            sequencer.WriteCache(writer);
            return base.Write(writer);
        }
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            sequencer.ReadCache(reader);
            return base.Read(reader);
        }

        /// <summary>
        /// A publish request sends an incremental update, while the push request below forces a
        /// full resend through PUSH.
        /// </summary>
        private void OnPublishRequest(object sender, EventArgs e)
        {
            _actionFlag = Utils.ActionFlag.UPDATE;
            ExpireComponent();
        }
        private void OnPushRequest(object sender, EventArgs e)
        {
            _actionFlag = Utils.ActionFlag.PUSH;
            ExpireComponent();
        }
        private void OnOpenManager(object sender, EventArgs e)
        {
            sequencer.OpenManager();
        }

        /// <summary>
        /// The callback expires this component just before the solution scheduled 1 ms ahead runs.
        /// When the component is in no document, OnPingDocument gives null and nothing is
        /// scheduled.
        /// </summary>
        private void ExpireComponent()
        {
            OnPingDocument()?.ScheduleSolution(1, ScheduleCallback);
        }
        private void ScheduleCallback(Grasshopper.Kernel.GH_Document a)
        {
            // Passing false marks the component expired without starting a solution, since the
            // scheduled one follows.
            ExpireSolution(false);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Publish_Material;
        public override Guid ComponentGuid => new Guid(g.dc.bvg());
    }
}
