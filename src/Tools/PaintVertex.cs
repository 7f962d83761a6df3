/*
 * Colours mesh vertices from a material's bitmap texture. For each input that refers to a Rhino
 * object, it looks up the object's material, takes that material's bitmap texture and texture
 * mapping, loads the image file from disk and writes vertex colours onto the mesh. Inputs that do
 * not refer to an object, or have no usable material or texture, pass through unpainted. Static
 * Rhino document events for texture mapping and material changes schedule a recompute while the
 * component is in a document.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.DocObjects.Tables;
using Grasshopper.Kernel.Types;
using Rhino.Render;
using Rhino;
using Rhino.DocObjects;

namespace CalleVik.Tools
{
    /// <summary>
    /// Sets the vertex colour of a mesh face by using the macthing bitmap in a matching texture
    /// </summary>
    public class PaintVertex : GH_Component
    {
        public PaintVertex()
          : base(
              "Paint A Mesh Vertex By Texture",
              "Paint A Mesh Vertex By Texture",
              "Sets the vertex colour of a mesh vertices by using the matching bitmap in a matching texture",
              Utils.CATEGORY,
              Utils.SUBCATEGORY)
        {
        }

        #region create grasshopper input parameter
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "m", "Mesh", GH_ParamAccess.list);
        }
        #endregion

        #region create grasshopper output parameter
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "m", "Colour set of Mesh Objects", GH_ParamAccess.list);
        }
        #endregion

        #region override the method solveinstance
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //Variable

            var input = new List<IGH_GeometricGoo>();
            var output = new List<Mesh>();

            if (!DA.GetDataList(0, input))
            {
                return;
            }

            foreach (var item in input)
            {
                if (item is not null)
                {
                    // Inputs are read as geometric goo rather than meshes so that
                    // IsReferencedGeometry and ReferenceID stay available after the cast.
                    item.CastTo<Mesh>(out Mesh mesh);

                    if (item.IsReferencedGeometry)
                    {
                        // Sets the shared static Utils.Doc to the active document. Its object and
                        // material tables are used here, and it is passed to
                        // CreateVertexColorsFromBitmap.
                        Utils.Doc = RhinoDoc.ActiveDoc;
                        var objectTable = Utils.Doc.Objects;
                        var matTable = Utils.Doc.Materials;
                        var rObject = objectTable.Find(item.ReferenceID);
                        int matIndex = -1;

                        // Takes the object's render material with GetMaterial(true), or -1 when
                        // the object is not found.
                        matIndex = rObject?.GetMaterial(true).Index ?? -1;
                        
                        // get material and search for diffuse texture
                        Material rMat = matTable.FindIndex(matIndex);

                        if (rObject is not null && rMat is not null && rMat.IsValid && rMat.GetBitmapTexture() is Texture tex)
                        {
                            if(tex is not null && tex.IsValid)
                            {
                               int[] channels = rObject.GetTextureChannels();
                               // Uses the mapping on the object's first texture channel when the
                               // object has mappings, and a surface parameter mapping otherwise.
                               TextureMapping textureMapping= rObject.HasTextureMapping()? rObject.GetTextureMapping(channels[0]) : TextureMapping.CreateSurfaceParameterMapping();

                               // get texture file from path on hd
                               string path = tex.FileReference.FullPath;

                                if (path is not null)
                                {
                                    // The image is read from disk on every solution, and the using
                                    // block disposes it after painting.
                                    using (var bitmap = System.Drawing.Image.FromFile(path))
                                    if (bitmap is not null)
                                    {
                                        // Colours are written onto the mesh from the cast, using
                                        // the mapping and its UVW transform.
                                        mesh.CreateVertexColorsFromBitmap(Utils.Doc, textureMapping, textureMapping.UvwTransform, (Bitmap)bitmap);
                                    }
                                }
                            }
                        }
                    }

                    // Added whether or not painting happened, so the output list matches the
                    // non-null inputs one to one.
                    output.Add(mesh);
                }
            }

            DA.SetDataList(0, output);
        }
        #endregion

        #region handle documents watcher
        /// <summary>
        /// These RhinoDoc events are static, so the handlers are attached when the component enters
        /// a document.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            RhinoDoc.TextureMappingEvent += HandleTextureMappingEvents;
            RhinoDoc.MaterialTableEvent += HandleMaterialTableEvents;
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            // Without detaching, the static events would keep scheduling solutions for a component
            // that has been removed.
            RhinoDoc.TextureMappingEvent -= HandleTextureMappingEvents;
            RhinoDoc.MaterialTableEvent -= HandleMaterialTableEvents;
        }

        private void HandleTextureMappingEvents(object sender, RhinoDoc.TextureMappingEventArgs e)
        {
            UpdateSolution();
        }

        private void HandleMaterialTableEvents(object sender, MaterialTableEventArgs e)
        {
            // Only Modified events trigger a recompute, while other material table events are
            // ignored.
            if (e.EventType == MaterialTableEventType.Modified)
            {
                UpdateSolution();
            }
        }

        private void UpdateSolution()
        {
            // The delay is 1 ms. The callback only expires this component, and the scheduled
            // solution then recomputes it.
            OnPingDocument()?.ScheduleSolution(1, new GH_Document.GH_ScheduleDelegate(ScheduleCallback));
        }

        private void ScheduleCallback(GH_Document doc)
        {
            ExpireSolution(false);
        }
        #endregion

        #region [Icon and guid register]
        protected override Bitmap Icon => Resources.PaintVertexColors_24;

        public override Guid ComponentGuid
        {
            get { return new Guid("789B5390-18B4-49C5-9E79-EBB4C86B5725"); }
        }
        #endregion
    }
}
