/*
 * Tests each tool component on its own. Solve builds a fresh document, places one component and
 * sets each input's persistent data: an array becomes a list, and null leaves the input empty. It
 * then runs one synchronous solution, so outputs can be read immediately. Cloud unwraps the single
 * point-cloud output and gives null when nothing was produced. The point-cloud tests use a seeded
 * random cloud so counts repeat, and the paint test builds a textured Rhino object so a referenced
 * mesh can be compared with a plain one.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;
using Rhino.Render;
using Rhino.Geometry;
using CalleVik.Parameter;
using CalleVik.Tools;
using Xunit;

namespace CalleVik.Tests
{
    public class ToolsTests
    {
        static PointCloud RandomCloud(int count)
        {
            // Seed 7 fixes the cloud, so every run sees the same 1000 points in the 0–10 cube.
            var random = new Random(7);
            var cloud = new PointCloud();
            for (int i = 0; i < count; i++)
                cloud.Add(new Point3d(random.NextDouble() * 10, random.NextDouble() * 10, random.NextDouble() * 10), Color.FromArgb(random.Next(256), random.Next(256), random.Next(256)));
            return cloud;
        }

        static T Solve<T>(params object[] inputs) where T : GH_Component, new()
        {
            var doc = TestHost.NewDocument();
            var component = TestHost.Place<T>(doc);
            for (int i = 0; i < inputs.Length; i++)
                if (inputs[i] is object[] many)
                    component.Params.Input[i].SetPersistentData(many);
                else if (inputs[i] != null)
                    component.Params.Input[i].SetPersistentData(inputs[i]);
            doc.NewSolution(false);
            return component;
        }

        static PointCloud Cloud(GH_Component component)
        {
            // SingleOrDefault gives null for an empty output and throws if there is more than one
            // item.
            return ((CalleVikPointCloud)component.Params.Output[0].VolatileData.AllData(true).SingleOrDefault())?.Value;
        }

        static Box Cube(double from, double to) { return new Box(new BoundingBox(new Point3d(from, from, from), new Point3d(to, to, to))); }

        [Fact]
        public void ShuntPassesTheTreeOnlyWhenReleased()
        {
            // false on input 1 holds the tree back, so the output stays empty.
            var held = Solve<Shunt>(new object[] { 1, 2, 3 }, false);
            Assert.True(held.Params.Output[0].VolatileData.IsEmpty);

            var released = Solve<Shunt>(new object[] { 1, 2, 3 }, true);
            Assert.Equal(new object[] { 1, 2, 3 }, released.Params.Output[0].VolatileData.AllData(true).Select(g => g.ScriptVariable()));
        }

        [Fact]
        public void SubsetPointCloudKeepsThePointsInsideTheBox()
        {
            var cloud = RandomCloud(1000);
            var subset = Cloud(Solve<SubsetPointCloud>(cloud, Cube(0, 5)));

            // The cloud lies in the 0–10 cube, so only the upper bound of 5 needs checking.
            var inside = cloud.GetPoints().Count(p => p.X <= 5 && p.Y <= 5 && p.Z <= 5);
            Assert.Equal(inside, subset.Count);
            Assert.All(subset.GetPoints(), p => Assert.True(p.X <= 5 && p.Y <= 5 && p.Z <= 5));
            // Without a box the component produces no cloud.
            Assert.Null(Cloud(Solve<SubsetPointCloud>(cloud, null)));
        }

        [Fact]
        public void ReducePointCloudKeepsPointsByTheSeededThreshold()
        {
            var cloud = RandomCloud(1000);
            // A threshold of 0 keeps every point and 1 keeps none; repeating 0.5 must give the
            // same count, so the choice of points is repeatable.
            Assert.Equal(1000, Cloud(Solve<ReducePointCloud>(cloud, 0.0)).Count);
            Assert.Equal(0, Cloud(Solve<ReducePointCloud>(cloud, 1.0)).Count);
            var half = Cloud(Solve<ReducePointCloud>(cloud, 0.5)).Count;
            Assert.InRange(half, 400, 600);
            Assert.Equal(half, Cloud(Solve<ReducePointCloud>(cloud, 0.5)).Count);

            // 1.5 is outside 0–1, so the component reports exactly one error and produces no
            // cloud.
            var wrong = Solve<ReducePointCloud>(cloud, 1.5);
            Assert.Single(wrong.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            Assert.Null(Cloud(wrong));
        }

        [Fact]
        public void PointCloudToVoxelGivesOnePointPerOccupiedCell()
        {
            var cloud = new PointCloud();
            // 0.1, 0.3, 0.6 and 0.8 fall in cell 0–1 and their +1 copies in cell 1–2, so a unit
            // grid over the 0–2 cube has two occupied cells, centred at 0.5 and 1.5.
            foreach (var p in new[] { 0.1, 0.3, 0.6, 0.8 })
            {
                cloud.Add(new Point3d(p, p, p), Color.FromArgb(100, 0, 0));
                cloud.Add(new Point3d(p + 1, p + 1, p + 1), Color.FromArgb(0, 200, 0));
            }

            var centres = Cloud(Solve<PointCloudToVoxel>(cloud, Cube(0, 2), 1.0)).GetPoints().OrderBy(p => p.X).ToArray();
            Assert.Equal(new[] { new Point3d(0.5, 0.5, 0.5), new Point3d(1.5, 1.5, 1.5) }, centres);

            var averaged = Cloud(Solve<PointCloudToVoxel>(cloud, Cube(0, 2), 1.0, true, true));
            var first = averaged.GetPoints().OrderBy(p => p.X).First();
            // With the two extra true inputs each point becomes the mean of its cell:
            // (0.1+0.3+0.6+0.8)/4 = 0.45.
            Assert.Equal(0.45, first.X, 6);
            Assert.Contains(Color.FromArgb(0, 200, 0).ToArgb(), averaged.GetColors().Select(c => c.ToArgb()));
        }

        [Fact]
        public void PaintVertexColoursReferencedMeshesFromTheirTexture()
        {
            var doc = TestHost.NewDocument();
            var texture = Path.Combine(Path.GetTempPath(), "paint-vertex.png");
            using (var bitmap = new Bitmap(4, 4))
            {
                // Every pixel has one colour, so each vertex gets it whatever its UV.
                using (var graphics = Graphics.FromImage(bitmap)) graphics.Clear(Color.FromArgb(255, 10, 20, 30));
                bitmap.Save(texture);
            }
            var material = new Material();
            material.SetBitmapTexture(texture);
            var materialIndex = Rhino.RhinoDoc.ActiveDoc.Materials.Add(material);
            var mesh = Mesh.CreateFromBox(Cube(0, 1), 1, 1, 1);
            // The material comes from the object itself, and a surface-parameter mapping is set on
            // channel 1.
            var rhinoObject = new RhinoObject(mesh, new ObjectAttributes { MaterialIndex = materialIndex, MaterialSource = ObjectMaterialSource.MaterialFromObject });
            rhinoObject.SetTextureMapping(1, TextureMapping.CreateSurfaceParameterMapping());
            var id = Rhino.RhinoDoc.ActiveDoc.Objects.Add(rhinoObject);
            var plain = Mesh.CreateFromBox(Cube(0, 1), 1, 1, 1);

            var paint = TestHost.Place<PaintVertex>(doc);
            // The same box twice: only the first carries the document object's id, and only that
            // one should come back coloured.
            paint.Params.Input[0].SetPersistentData(new GH_Mesh(mesh) { ReferenceID = id }, plain);
            doc.NewSolution(false);

            var meshes = paint.Params.Output[0].VolatileData.AllData(true).Select(g => ((GH_Mesh)g).Value).ToList();
            Assert.Equal(2, meshes.Count);
            Assert.Equal(mesh.Vertices.Count, meshes[0].VertexColors.Count);
            Assert.All(Enumerable.Range(0, meshes[0].VertexColors.Count), i => Assert.Equal(Color.FromArgb(255, 10, 20, 30).ToArgb(), meshes[0].VertexColors[i].ToArgb()));
            Assert.Equal(0, meshes[1].VertexColors.Count);
        }
    }
}
