/*
 * Grasshopper component that meshes the flattened geometry input into mesh streams and publishes
 * them through the wired connector. Each solve rebuilds the streams in CreateStream, wraps them
 * into packs with connector.CreateStreamPack, hands the packs to the sequencer and, when the
 * connector has a connection, sends them with OnPublished as the result callback. Rhino layer,
 * material and texture events, connector syncs, sequencer updates and menu toggles do not publish
 * by themselves. They set fields such as action, receiver or the stream flags and call
 * SetSequenceTimer, which schedules a new solve. The action field carries over between solves, so
 * a value set by a handler is what the next SolveInstance sends, unless recording overrides it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using Rhino.Render;

namespace CalleVik.Publish
{
    public class PublishMesh : GH_Component
    {
        /// <summary>
        /// Created once per component instance and passed as the owner of every stream pack this
        /// component builds.
        /// </summary>
        private readonly string owner = Utils.CreateOwner();

        /// <summary>
        /// Fixed ten-slot log filled through Utils.CreateLogEntry and sent whole to the first
        /// output on every solve, whether or not a login exists.
        /// </summary>
        private string[] log = new string[10];

        // Parameters
        private Parameter.Connector connector = null;
        /// <summary>
        /// Receiver named by the last sync event. It is used for one publish and then set back to
        /// null at the end of SolveInstance.
        /// </summary>
        private string receiver = null;
        /// <summary>
        /// Per-stream flags copied onto every StreamMesh in CreateStream and changed only from the
        /// context menu. When collision and render are both off, no streams are built at all.
        /// </summary>
        private bool collision = true;
        private bool render = true;
        private bool rigidBody = false;
        private bool gravity = false;
        private bool mask = false;
        /// <summary>
        /// When on, sync events are ignored and the Init, Push, React and Bake menu items are not
        /// shown.
        /// </summary>
        private bool reactMode = false;
        /// <summary>
        /// Kept in the component's values under renderKey when toggled or removed from a
        /// document, and read back when it is added.
        /// </summary>
        private bool baking = false;
        /// <summary>
        /// Face count of the meshes built by the last CreateStream call. It is reset at the start
        /// of that call and written into the log after it.
        /// </summary>
        private int totalFaces = 0;
        /// <summary>
        /// Records pack sequences across solves. While it is recording, every solve sends UPDATE,
        /// and its cache is saved and loaded with the component in Write and Read.
        /// </summary>
        private Stream.Util.Sequencer sequencer = new Stream.Util.Sequencer();
        /// <summary>
        /// Reused across solves: filled from the third input, or reset to Rhino's default meshing
        /// parameters with SimplePlanes when that input has no data.
        /// </summary>
        private GH_MeshingParameters meshParam = new GH_MeshingParameters();
        /// <summary>
        /// Passed by reference to CreateStreamPack, which keeps sent names here from one solve to
        /// the next.
        /// </summary>
        private List<int> sentNames = new List<int>();
        /// <summary>
        /// Single pack from the latest solve, sent to the second output. It is set back to null at
        /// the start of each solve, so a solve without a login outputs no earlier pack.
        /// </summary>
        private Stream.StreamPack currentStreamPack = null;

        // Flags
        private Utils.ActionFlag action;


        public PublishMesh() : base(
            g.PublishMesh.name,
            g.PublishMesh.name,
            g.PublishMesh.description,
            g.category.main,
            g.folder.second)
        {
        }
        /// <summary>
        /// Only the connector at index 0 is required. Geometry (tree access) and meshing parameters
        /// are optional, so the component still solves when they are unwired.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Parameter.ConnectorParam(), g.InputConnector.name, g.InputConnector.nickname, g.InputConnector.description, GH_ParamAccess.item);

            pManager.AddGeometryParameter(g.InputGeoms.name, g.InputGeoms.nickname, g.InputGeoms.description, GH_ParamAccess.tree);
            pManager.AddGenericParameter(g.InputMeshEnvData.name, g.InputMeshEnvData.nickname, g.InputMeshEnvData.description, GH_ParamAccess.item);

            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Outputs in order: the log list, the current pack, and the sequencer's recorded pack
            // sequence.
            pManager.AddTextParameter(g.LogMessages.name, g.LogMessages.nickname, g.LogMessages.name, GH_ParamAccess.list);
            pManager.AddParameter(new Parameter.StreamPackParam(), g.OutputStreamPacket.name, g.InputConnector.nickname, g.OutputStreamPacket.description, GH_ParamAccess.list);
            pManager.AddParameter(new Parameter.StreamPackParam(), g.OutputMultiframeStream.name, g.OutputMultiframeStream.nickname, g.OutputMultiframeStream.description, GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            currentStreamPack = null;

            // A rewired input must leave no sync handler on the connector wired before.
            if (connector != null)
                connector.OnSync -= OnSync;
            // Without a connector the method returns here, so no outputs are set and the sync
            // handler stays detached.
            if (!DA.GetData(0, ref connector))
                return;

            GH_Structure<IGH_GeometricGoo> geometries;
            DA.GetDataTree(1, out geometries);
            // When the input has data, meshParam takes that value. Otherwise it gets the defaults
            // with SimplePlanes switched on.
            if (!DA.GetData(2, ref meshParam))
            {
                meshParam.Value = MeshingParameters.Default;
                meshParam.Value.SimplePlanes = true;
            }


            // The tree structure is dropped, and items are meshed in flat order.
            List<IGH_GeometricGoo> goos = geometries.FlattenData();
            if (connector != null && (connector.HaveLogin()))
            {
                // Removing before adding keeps exactly one OnSync subscription, even when the same
                // connector arrives again on every solve.
                connector.OnSync -= OnSync;
                connector.OnSync += OnSync;
                ObjectTable objectTable = Utils.Doc.Objects;
                MaterialTable materialTable = Utils.Doc.Materials;
                LayerTable layerTable = Utils.Doc.Layers;


                // CreateStream has to run before the log entry, because it is what sets
                // totalFaces.
                List<Stream.IStream> streams = CreateStream(goos, meshParam, objectTable, materialTable, layerTable);
                // The int and string parts concatenate as count, label, face total, label. For
                // example, 3 meshes with 36 faces give "3", the count label, "36", then the face
                // label.
                Utils.CreateLogEntry(ref log, streams.Count + g.printMesh.count + totalFaces + g.printMesh.face);

                List<Stream.StreamPack> packs;
                // While recording, packs are always built as UPDATE, whatever a handler or menu
                // item set before.
                if (sequencer.Recording)
                    action = Utils.ActionFlag.UPDATE;


                // Returns the full pack list used for publishing and the single currentStreamPack
                // used for output 1. action, reactMode and baking decide how the packs are built.
                connector.CreateStreamPack(ref sentNames, in streams, Utils.TypeFlag.MESH, owner, action, out packs, out currentStreamPack, reactMode, baking);
                // The sequencer sees each logged-in solve's packs, whether or not a connection
                // exists.
                sequencer.Tick(packs, currentStreamPack);

                // After a send, the next solve defaults to UPDATE. Without a connection action
                // goes to INIT, so the next connected solve sends INIT unless a handler changes
                // it.
                if (connector.HaveConnection())
                {
                    // receiver is non-null only in the solve that follows a sync. OnPublished is
                    // called with the outcome of this publish.
                    connector.PublishStream(g.log.publish, packs, receiver, OnPublished);
                    action = Utils.ActionFlag.UPDATE;
                }
                else
                    action = Utils.ActionFlag.INIT;
            }
            else
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, g.Alert.requiredConnector);

            // A sync target applies to one solve only, so later publishes go out without a
            // receiver.
            receiver = null;

            DA.SetDataList(0, log);
            DA.SetData(1, currentStreamPack);
            // Output 2 is the sequencer's whole recorded sequence, not only this solve's pack.
            DA.SetData(2, sequencer.streamPackSequence);
        }
        /// <summary>
        /// Restores the bake setting and hooks Rhino document events and the sequencer, and each of
        /// these handlers only schedules a new solve. Every subscription here is undone in
        /// RemovedFromDocument.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            baking = GetValue(g.PublishMesh.renderKey, false);
            RhinoDoc.LayerTableEvent += OnLayerTable;
            RhinoDoc.TextureMappingEvent += OnTextureMapping;
            RhinoDoc.MaterialTableEvent += OnMaterialTable;
            sequencer.Update += LinkUpdateSender;

            Utils.CreateLogEntry(ref log, g.log.push);
        }
        /// <summary>
        /// Saves the bake setting and detaches every handler added in AddedToDocument, plus the
        /// connector's sync handler, so a removed component stops reacting to events.
        /// </summary>
        public override void RemovedFromDocument(GH_Document document)
        {
            SetValue(g.PublishMesh.renderKey, baking);
            RhinoDoc.LayerTableEvent -= OnLayerTable;
            RhinoDoc.TextureMappingEvent -= OnTextureMapping;
            RhinoDoc.MaterialTableEvent -= OnMaterialTable;
            sequencer.Update -= LinkUpdateSender;

            if (connector != null)
                connector.OnSync -= OnSync;
        }
        /// <summary>
        /// Sync requests are dropped while recording or in react mode. Otherwise the sender's
        /// receiver is kept, and the next solve sends SYNC to it.
        /// </summary>
        private void OnSync(object sender, Stream.SyncEventArgs e)
        {
            if (sequencer.Recording)
                return;

            if (!reactMode)
            {
                Utils.CreateLogEntry(ref log, g.log.sync);
                receiver = e.Receiver;
                action = Utils.ActionFlag.SYNC;
                SetSequenceTimer();
            }
        }
        /// <summary>
        /// Layer colour feeds stream colour in CreateStream. Only Modified events schedule a solve,
        /// so added or deleted layers do not.
        /// </summary>
        private void OnLayerTable(object sender, LayerTableEventArgs e)
        {
            if (e.EventType == LayerTableEventType.Modified)
                SetSequenceTimer();
        }
        /// <summary>
        /// Any texture-mapping event schedules a solve, because mappings set the UV coordinates of
        /// referenced meshes.
        /// </summary>
        private void OnTextureMapping(object sender, RhinoDoc.TextureMappingEventArgs e)
        {
            SetSequenceTimer();
        }
        /// <summary>
        /// Only Modified events schedule a solve. Material id and diffuse colour are read from this
        /// table in CreateStream.
        /// </summary>
        private void OnMaterialTable(object sender, MaterialTableEventArgs e)
        {
            if (e.EventType == MaterialTableEventType.Modified)
                SetSequenceTimer();
        }
        /// <summary>
        /// Callback from PublishStream. The sent and total values go into the component
        /// message and the log. A partial push warns the user with the client's publish limit.
        /// </summary>
        private void OnPublished(bool success, bool overLimit, int sent, int bytes, int total)
        {
            // Success
            if (success)
            {
                // With sent 120 and total 200, the message shows 120 and 200 between the sent and
                // face labels.
                Message = g.printMesh.sent + sent.ToString() + g.printMesh.face1 + total.ToString() + g.printMesh.face2;
                Utils.CreateLogEntry(ref log, g.log.publishSize + Utils.ConvertToMB(bytes) + g.log.publishSize2 + sent.ToString() + g.log.publishSize3 + total.ToString() + g.log.publishSize4);
            }
            else
            {
                // Fail
                Message = g.log.inactive;
                Utils.CreateLogEntry(ref log, g.log.publishFail);
            }

            // Alert user...
            if (overLimit)
            {
                // The limit comes from the connector's current client config and is shown in MB,
                // like the size in the log entry.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, g.PublishMesh.partialPushAlert1 + Utils.ConvertToMB(connector.CurrentClientConfig().PublishLimit) + g.PublishMesh.partialPushAlert2);
            }
        }
        /// <summary>
        /// Builds one StreamMesh for each valid goo. If both collision and render are off, the
        /// result is empty. An item of an unsupported type is skipped with an error.
        /// </summary>
        private List<Stream.IStream> CreateStream(List<IGH_GeometricGoo> geometries, in GH_MeshingParameters meshParam, in ObjectTable objectTable, in MaterialTable materialTable, in LayerTable layerTable)
        {
            List<Stream.IStream> streamList = new List<Stream.IStream>();
            // Reset on every call so totalFaces covers only this solve's meshes.
            totalFaces = 0;
            // Assigned only for referenced geometry whose Rhino object is found.
            ObjectAttributes attributes;
            foreach (var geom in geometries)
            {
                // With both flags off, the loop ends at the first item and the list stays empty.
                if (!collision && !render)
                    break;
                // Create stream create from goo type
                if (geom != null && geom.IsValid)
                {
                    Stream.StreamMesh stream = new Stream.StreamMesh();
                    // Referenced geometry is hashed by its Rhino object id. Geometry that lives
                    // only in Grasshopper is hashed by the centre of its bounding box.
                    if (geom.IsReferencedGeometry)
                        stream.AddHash(geom.ReferenceID);
                    else
                        stream.AddHash(geom.Boundingbox.Center);
                    Mesh mesh = new Mesh();

                    // These are exact type checks, so a subclass of these goo types falls through
                    // to the unsupported branch.
                    if (geom.GetType() == typeof(GH_Brep))
                    {
                        geom.CastTo(out Brep brep);
                        // A brep can mesh into several pieces, and Append merges them into one
                        // mesh.
                        mesh.Append(Mesh.CreateFromBrep(brep, meshParam.Value));
                    }
                    else if (geom.GetType() == typeof(GH_Mesh))
                        geom.CastTo(out mesh);
                    else if (geom.GetType() == typeof(GH_Box))
                    {
                        geom.CastTo(out Box box);
                        // With one division per side the box becomes six quad faces, so each box
                        // adds 6 to totalFaces.
                        mesh.Append(Mesh.CreateFromBox(box, 1, 1, 1));
                    }
                    else if (geom.GetType() == typeof(GH_Surface))
                    {
                        geom.CastTo(out Surface surface);
                        mesh.Append(Mesh.CreateFromSurface(surface, meshParam.Value));
                    }
                    else if (geom.GetType() == typeof(GH_Plane))
                    {
                        // A plane has no extent and does not cast to a mesh, so it is skipped
                        // with the unsupported-type error.
                        if (!geom.CastTo(out mesh))
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, g.PublishMesh.render1);
                            continue;
                        }
                    }
                    else
                    {
                        // UnSupported Type
                        // Invalid
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, g.PublishMesh.render1);
                        continue;
                    }
                    // Faces are counted here, before the referenced-object lookup below, which can
                    // still skip the item.
                    totalFaces += mesh.Faces.Count;


                    // Set flag
                    stream.Collision = collision;
                    stream.Render = render;
                    stream.RigidBody = rigidBody;
                    stream.Gravity = gravity;
                    stream.Mask = mask;

                    // Grab ObjectData ... visual things!
                    if (geom.IsReferencedGeometry)
                    {
                        // Colour, material and texture mapping come only from the Rhino object
                        // behind referenced geometry. An id with no valid object skips the item
                        // with an error.
                        var obj = objectTable.Find(geom.ReferenceID);
                        if (obj != null && obj.IsValid)
                        {
                            attributes = obj.Attributes;
                            Layer layer = layerTable.FindIndex(attributes.LayerIndex);
                            // DefaultMaterial stays in use when no material index is found, and in
                            // that case it is also the source for ColorFromMaterial.
                            Material material = Material.DefaultMaterial;

                            // get material...
                            int matIndex = -1;
                            if (attributes.MaterialSource == ObjectMaterialSource.MaterialFromObject || attributes.MaterialSource == ObjectMaterialSource.MaterialFromParent)
                            {
                                matIndex = obj.GetMaterial(true).Index;
                            }
                            else
                            {
                                matIndex = obj.GetMaterial(true).Index;
                            }

                            // A negative index means no material. A material that is found but
                            // invalid is reported by name, and MaterialId is left unset.
                            if (matIndex >= 0)
                            {
                                material = materialTable.FindIndex(matIndex);
                                if (material.IsValid)
                                    stream.MaterialId = material.RenderMaterialInstanceId.ToString();
                                else
                                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, g.PublishMesh.render2 + material.Name + g.printMesh.ignore);
                            }

                            // Starts as the empty colour, which stays if ColorSource matches none
                            // of the cases. ColorFromParent takes the object colour, the same as
                            // ColorFromObject.
                            System.Drawing.Color color = new System.Drawing.Color();
                            switch (attributes.ColorSource)
                            {
                                case ObjectColorSource.ColorFromLayer:
                                    color = layer.Color;
                                    break;
                                case ObjectColorSource.ColorFromObject:
                                    color = attributes.ObjectColor;
                                    break;
                                case ObjectColorSource.ColorFromMaterial:
                                    color = material.DiffuseColor;
                                    break;
                                case ObjectColorSource.ColorFromParent:
                                    color = attributes.ObjectColor;
                                    break;
                            }
                            // Packed in A, R, G, B order, so opaque red becomes [255, 255, 0, 0].
                            stream.Color = [color.A, color.R, color.G, color.B];

                            // Texture coordinates are computed from each channel's mapping and
                            // transform, taken from the Rhino object.
                            if (obj.HasTextureMapping())
                            {
                                foreach (var face in obj.GetTextureChannels())
                                {
                                    TextureMapping map = obj.GetTextureMapping(face, out Transform transform);
                                    mesh.SetTextureCoordinates(map, transform, false);
                                }
                            }
                        }
                        else
                        {
                            // Attributes are invalid...
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, g.PublishMesh.render3);
                            continue;
                        }

                    }

                    // Check vertex coloring...
                    if (mesh.VertexColors.Count > 0)
                    {
                        // Four ints per vertex in A, R, G, B order, so a mesh with 3 coloured
                        // vertices yields 12 values. Without vertex colours, a stream that got no
                        // object colour (any non-referenced item) falls back to opaque white.
                        List<int> vColor = new List<int>();
                        for (int i = 0; i < mesh.VertexColors.Count; i++)
                            vColor.AddRange([mesh.VertexColors[i].A, mesh.VertexColors[i].R, mesh.VertexColors[i].G, mesh.VertexColors[i].B]);
                        stream.VertexColor = vColor.ToArray();
                    }
                    else if (stream.Color == null) stream.Color = [255, 255, 255, 255];

                    // Add vertices, normals, vertex color
                    stream.Size = mesh.Vertices.Count;
                    // Vertices and normals flatten to three floats per vertex and UVs to two, with
                    // Size holding the vertex count. Faces are written as triangles, so a quad
                    // becomes two triangles with six indices.
                    stream.Vertice = mesh.Vertices.ToFloatArray();
                    stream.Uv = mesh.TextureCoordinates.ToFloatArray();
                    stream.Normal = mesh.Normals.ToFloatArray();

                    // Add mesh faces
                    stream.Face = mesh.Faces.ToIntArray(true);

                    // Create unique name for future use
                    stream.CreateNameHash();
                    streamList.Add(stream);
                }
            }

            // Order follows the flattened input, minus the skipped items.
            return streamList;
        }
        /// <summary>
        /// Rebuilds the menu on every open from the current fields, so checked states mirror the
        /// flags. Each toggle writes its flag and schedules a solve so the change is published.
        /// </summary>
        public override bool AppendMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendRuntimeMessages(menu);

            if (IsConnected())
            {
                // INIT
                if (!reactMode)
                {
                    Menu_AppendCustomItem(menu, Utils.CreateHeader(g.log.init));
                    // Init and Push are disabled while recording, because recording forces UPDATE
                    // in SolveInstance.
                    ToolStripMenuItem init = Menu_AppendItem(menu, "&Init (Ctrl + I)", LinkInitSender, sequencer.Recording == false);
                    init.Image = Icon_16x16.INIT;

                    Menu_AppendItem(menu, "&Push (Ctrl + P)", LinkPushSender, sequencer.Recording == false).Image = Icon_16x16.PUSH;
                    Menu_AppendSeparator(menu);

                    ToolStripMenuItem react = Menu_AppendItem(menu, g.printMesh.react);
                    react.ToolTipText = g.printMesh.reactDescription;
                    react.Image = Icon_16x16.REACT;
                    react.CheckOnClick = true;
                    react.Checked = reactMode;
                    react.CheckedChanged += (a, b) =>
                    {
                        reactMode = react.Checked;
                        SetSequenceTimer();
                    };
                    ToolStripMenuItem bake = Menu_AppendItem(menu, g.printMesh.bake);
                    bake.ToolTipText = g.printMesh.bakeDescription;
                    bake.Image = Icon_16x16.BAKE;
                    bake.CheckOnClick = true;
                    bake.Checked = baking;
                    // Bake also saves itself to the component values and makes the next solve send
                    // PUSH.
                    bake.CheckedChanged += (a, b) =>
                    {
                        baking = bake.Checked;
                        SetValue(g.PublishMesh.renderKey, baking);
                        action = Utils.ActionFlag.PUSH;
                        SetSequenceTimer();
                    };
                }

                // Prop
                Menu_AppendCustomItem(menu, Utils.CreateHeader(g.printMesh.prop));

                // Mesh Attrribute
                ToolStripMenuItem cull = Menu_AppendItem(menu, g.printMesh.cull);
                cull.ToolTipText = g.printMesh.cullDescription;
                cull.CheckOnClick = true;
                cull.Image = Icon_16x16.CULL;
                // The cull item's check state mirrors and sets the render flag.
                cull.Checked = render;
                cull.CheckedChanged += (a, b) =>
                {
                    render = cull.Checked;
                    SetSequenceTimer();
                };

                ToolStripMenuItem collide = Menu_AppendItem(menu, g.printMesh.collide);
                collide.ToolTipText = g.printMesh.collideDescription;
                collide.CheckOnClick = true;
                collide.Image = Icon_16x16.COLLIDE;
                collide.Checked = collision;
                collide.CheckedChanged += (a, b) =>
                {
                    collision = collide.Checked;
                    SetSequenceTimer();
                };


                ToolStripMenuItem body = Menu_AppendItem(menu, g.printMesh.rigidBody);
                body.ToolTipText = g.printMesh.rigidBodyDescription;
                body.CheckOnClick = true;
                body.Image = Icon_16x16.RIGID_BODY;
                body.Checked = rigidBody;
                body.CheckedChanged += (a, b) =>
                {
                    rigidBody = body.Checked;
                    SetSequenceTimer();
                };

                ToolStripMenuItem gra = Menu_AppendItem(menu, g.printMesh.gravity);
                gra.ToolTipText = g.printMesh.gravityDescription;
                gra.CheckOnClick = true;
                gra.Image = Icon_16x16.GRAVITY;
                gra.Checked = gravity;
                gra.CheckedChanged += (a, b) =>
                {
                    gravity = gra.Checked;
                    SetSequenceTimer();
                };

                ToolStripMenuItem msk = Menu_AppendItem(menu, g.printMesh.mask);
                msk.ToolTipText = g.printMesh.maskDescription;
                msk.CheckOnClick = true;
                msk.Image = Icon_16x16.MASK;
                msk.Checked = mask;
                msk.CheckedChanged += (a, b) =>
                {
                    mask = msk.Checked;
                    SetSequenceTimer();
                };


                // Manual
                Menu_AppendSeparator(menu);
                // The label shows what a click will do. Toggling starts or stops recording, seeded
                // with the latest pack, which can be null.
                ToolStripMenuItem record = Menu_AppendItem(menu, sequencer.Recording ? g.printMesh.recordOff : g.printMesh.recordOn);
                record.CheckOnClick = true;
                record.Image = Icon_16x16.RECORD;
                record.Checked = sequencer.Recording;
                record.ToolTipText = g.printMesh.recordOnDescription;
                record.CheckedChanged += (a, b) =>
                {
                    sequencer.Record(record.Checked, [currentStreamPack]);
                };


                // The label includes the recorded sequence count as it was when the menu opened.
                Menu_AppendItem(menu, g.printMesh.viewSequence + sequencer.GetSequenceCount() + g.printMesh.ignore, LinkViewSequence).Image = Icon_16x16.RECORD_VIEW;
            }
            else
                Menu_AppendItem(menu, g.printMesh.inactive).Enabled = false;
            return true;
        }

        /// <summary>
        /// Needs a wired source and a logged-in connector from the last solve. A connector kept
        /// from before the input was unwired does not count.
        /// </summary>
        private bool IsConnected()
        {
            return (Params.Input[0].SourceCount > 0 && connector != null && connector.HaveLogin());
        }
        /// <summary>
        /// The sequencer cache is written before the base state, and Read consumes it in the same
        /// order.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            sequencer.WriteCache(writer);
            return base.Write(writer);
        }
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            sequencer.ReadCache(reader);
            return base.Read(reader);
        }
        /// <summary>
        /// Every event and menu path ends here. OnSequence then expires the component so that
        /// SolveInstance runs again.
        /// </summary>
        private void SetSequenceTimer()
        {
            // request a recomputation after 1ms has passed, or merge this request into an existing one
            OnPingDocument()?.ScheduleSolution(1, OnSequence);
        }
        protected override System.Drawing.Bitmap Icon => Icon_24x24.PUBLISH_MESH;
        public override Guid ComponentGuid => new Guid(g.PublishMesh.id);

        /// <summary>
        /// Sequencer updates schedule a solve without changing action.
        /// </summary>
        private void LinkUpdateSender(object sender, EventArgs eventArgs)
        {
            SetSequenceTimer();
        }
        /// <summary>
        /// action is set before scheduling, so the scheduled solve sends INIT.
        /// </summary>
        private void LinkInitSender(object sender, EventArgs eventArgs)
        {
            action = Utils.ActionFlag.INIT;
            SetSequenceTimer();
        }
        /// <summary>
        /// action is set before scheduling, so the scheduled solve sends PUSH.
        /// </summary>
        private void LinkPushSender(object sender, EventArgs eventArgs)
        {
            action = Utils.ActionFlag.PUSH;
            SetSequenceTimer();
        }
        private void LinkViewSequence(object sender, EventArgs eventArgs)
        {
            sequencer.OpenManager();
        }
        /// <summary>
        /// Expires without recomputing at once; the scheduled solution runs SolveInstance.
        /// </summary>
        private void OnSequence(GH_Document doc)
        {
            ExpireSolution(false);
        }
    }
}
