using System;
using System.Drawing;

using Grasshopper.Kernel;
using CalleVik.Parameter;
using Rhino.Geometry;

namespace CalleVik.Tools
{
    public class ReducePointCloud : GH_Component
    {
        public ReducePointCloud()
          : base("Redoce Point Cloud",
                "Redoce PC",
                "Redoce a PointCloud randomly, based on a Threshold value",
                Utils.CATEGORY,
                Utils.SUBCATEGORY)
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new PointCloudParam(), "Point Cloud", "P", "Point Cloud Object", GH_ParamAccess.item);

            pManager[pManager.AddNumberParameter("Threshold", "T", "Should be a value from 0 (no reduction) to 1 (maximum possible reduction)", GH_ParamAccess.item, 0.5)].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new PointCloudParam(), "Point Cloud", "P", "Reduced Point Cloud Object", GH_ParamAccess.item);
        }

        /// <summary>
        /// Drops each point with probability equal to the threshold, so a threshold of 0 keeps every
        /// point and 0.5 keeps roughly half of them.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            PointCloud pointCloud = new PointCloud();
            double threshold = 0.5;
            // A fixed seed makes the same input and threshold always keep the same points, so
            // results stay stable across recomputes.
            int seed = 2;

            // 1. Try to get the input data
            if (!DA.GetData("Point Cloud", ref pointCloud)) return;
            DA.GetData("Threshold", ref threshold);

            // 2. Try to valide the input data
            if (threshold < 0 || threshold > 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "CHECK THE plugIn manual FIRST!!!");
                return;
            }

            // 3. some GH specific thinks to do first
            PointCloud pc = new PointCloud();
            System.Random rand = new System.Random(seed);

            // 4. Go through Point Cloud and reduce the points as well as color of it
            for (int i = 0; i < pointCloud.Count; i++)
            {
                // Each point gets one draw in index order, so kept points keep their original
                // order and their colours.
                if (rand.NextDouble() >= threshold)
                {
                    var currentP = pointCloud[i];

                    pc.Add(currentP.Location, currentP.Color);
                }
            }
            DA.SetData(0, new CalleVikPointCloud(pc));
        }

        #region [Icon and GUI]
        protected override System.Drawing.Bitmap Icon => Resources.PCReducer_resized;
        #endregion

        #region [Exposure]
        public override Guid ComponentGuid
        {
            get { return new Guid("40C4FAFC-3A1C-405F-9C42-C2EDC0E35208"); }
        }
        #endregion
    }
}
