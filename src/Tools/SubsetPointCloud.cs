/*
 * Keeps the points of a cloud that lie inside a box and outputs them, with their colours, as a new
 * cloud. The containment test runs in parallel over the points, and each kept point is added under
 * a lock on the result cloud.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using Grasshopper.Kernel;
using Rhino.Geometry;
using CalleVik.Parameter;

namespace CalleVik.Tools
{
    public class SubsetPointCloud : GH_Component
    {
        /// <summary>
        /// Allows up to twice the processor count in parallel tasks, for example 16 on an 8-core
        /// machine.
        /// </summary>
        private ParallelOptions parallelOptions = new ParallelOptions
        {
            MaxDegreeOfParallelism = Environment.ProcessorCount * 2
        };

        public SubsetPointCloud()
          : base("Subset Point Cloud",
                "Subset Point Cloud",
                "Creates a subset point cloud using the input bounding box",
                Utils.CATEGORY,
                Utils.SUBCATEGORY)
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new PointCloudParam(), "Point Cloud", "P", "Point Cloud to subset", GH_ParamAccess.item);
            pManager.AddBoxParameter("Bounding Box", "Bx",
                "Box to use when creating the subset.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new PointCloudParam(), "Point Cloud", "P", "Subset Point Cloud", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            PointCloud pc = new PointCloud();
            Box box = default(Box);

            if (!DA.GetData(0, ref pc)) return;
            if (!DA.GetData(1, ref box)) return;

            PointCloud newPC = new PointCloud();

            // The points are visited in parallel, so the result's order can differ from the input
            // order and between runs.
            Parallel.ForEach(pc, parallelOptions, item =>
            {
                if (box.Contains(item.Location))
                {
                    // Adding to the shared result cloud from several threads at once must be
                    // serialised, so each add takes this lock.
                    lock (newPC)
                    {
                        newPC.Add(item.Location, item.Color);
                    }
                }
            });

            // The result is wrapped in CalleVikPointCloud and set by the output's name.
            DA.SetData("Point Cloud", new CalleVikPointCloud(newPC));
        }

        #region [Icon and GUI]
        protected override System.Drawing.Bitmap Icon => Resources.SubsetPCResized;
        #endregion

        #region [Exposure]
        public override Guid ComponentGuid
        {
            get { return new Guid("E6A21E16-7C2B-489F-8893-67A8CBC08F00"); }
        }
        #endregion
    }

}
