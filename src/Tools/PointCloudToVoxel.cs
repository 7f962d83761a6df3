/*
 * Reduces a point cloud to one point per occupied voxel of a grid inside a box.
 * CreateVoxelPointCloud buckets each point inside the bounds by its integer cell index and keeps,
 * per cell, a position, colour sums and a point count. It then emits one point per cell. That
 * point sits at the cell centre or at the average position, and takes the first point's colour or
 * the average colour, depending on the two flags. Points outside the bounds are dropped.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Grasshopper.Kernel;
using Rhino.Geometry;
using CalleVik.Parameter;

namespace CalleVik.Tools
{
    public class PointCloudToVoxel : GH_Component
    {
        public PointCloudToVoxel()
          : base("Point Cloud To Voxel",
                "Point Cloud To Voxel",
                "Make a voxel oIndex grid from a given point cloud and a voxel size",
                Utils.CATEGORY,
                Utils.SUBCATEGORY)
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new PointCloudParam(), "Point Cloud", "P",
                "Points of Point Cloud", GH_ParamAccess.item);
            pManager.AddBoxParameter("Voxel Grid", "P",
                "The Bounding Box with a Grid voxelised by a specified voxel size", GH_ParamAccess.item);
            pManager.AddNumberParameter("Voed Size", "S",
                "The Size of the Voxel per axis", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Along Average", "A",
                "Would You like to calculate the colour as arithmetic average while creating the Voxel Point Cloud? True = Yes; False = No", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Duplicate Counter", "DC",
                "Would You like to count how many duplicate a Voxel represents and return a average colour per Voxel? CAUTION = If the Average Axis input is active, this option must be active!!! GH may crush otherwise!!!, True = Yes; False = No", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new PointCloudParam(), "Point Cloud",
                "P", "Points of Point Cloud", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            PointCloud pointCloud = new PointCloud();
            Box bBox = default(Box);
            double cellSize = 0;
            bool averagePos = false;
            bool averageCol = false;

            // try to get the input data
            if (!DA.GetData<PointCloud>(0, ref pointCloud)) return;
            if (!DA.GetData<Box>(1, ref bBox)) return;
            if (!DA.GetData(2, ref cellSize)) return;
            // Both flags are optional reads, so they stay false when nothing is connected.
            DA.GetData(3, ref averagePos);
            DA.GetData(4, ref averageCol);

            // The box is reduced to its world-axis bounding box, so the grid cells are always
            // aligned to the world axes.
            PointCloud voxelPointCloud = CreateVoxelPointCloud(pointCloud, bBox.BoundingBox, cellSize, averagePos, averageCol);

            DA.SetData(0, voxelPointCloud);
        }

        /// <summary>
        /// The dictionary maps a cell index to (position sum, R sum, G sum, B sum, count). Without
        /// the flags, the first three kinds of value keep the first point's data.
        /// </summary>
        public PointCloud CreateVoxelPointCloud(PointCloud pointCloud, BoundingBox bbox, double cellSize, bool averagePos = false, bool averageCol = false)
        {
            // Step 1: Create a dictionary to store every Voxel with his information as a Value
            Dictionary<(int, int, int), (Point3d, int, int, int, int)> pointInformation = new Dictionary<(int, int, int), (Point3d, int, int, int, int)>();
            PointCloud voxelPointCloud;

            foreach (var item in pointCloud)
            {
                Point3d point = item.Location;

                // Only points inside the bounds are counted, which also keeps each offset from Min
                // non-negative, so the int cast acts as a floor.
                if (bbox.Contains(point))
                {
                    // Step 2: Decide which index (x,y,z) the Voxel has
                    int indX = (int)((point.X - bbox.Min.X) / cellSize);
                    int indY = (int)((point.Y - bbox.Min.Y) / cellSize);
                    int indZ = (int)((point.Z - bbox.Min.Z) / cellSize);

                    // create voxel index as key
                    (int, int, int) voIndex = (indX, indY, indZ);

                    if (!pointInformation.ContainsKey(voIndex))
                    {
                        // Voxel not exist yet, created now
                        pointInformation[voIndex] = (point, item.Color.R, item.Color.G, item.Color.B, 1);
                    }
                    else
                    {
                        // Voxel already exist, add to it
                        var data = pointInformation[voIndex];

                        // The position is summed only when averaging, so without the flag Item1
                        // stays the first point.
                        if (averagePos == true)
                        {
                            data.Item1 += point;
                        }

                        if (averageCol == true)
                        {
                            data.Item2 += item.Color.R;
                            data.Item3 += item.Color.G;
                            data.Item4 += item.Color.B;
                        }

                        // The count grows on every added point whatever the flags, so the averages
                        // below divide by the true number of points.
                        data.Item5++;

                        // save THE DICTIONARY
                        pointInformation[voIndex] = data;
                    }
                }
            }

            // Step 2: Create a voxel grid Point Cloud
            voxelPointCloud = new PointCloud();

            // Step 3: Go through every voxel index
            foreach (var entry in pointInformation)
            {
                // unpack the entry
                (int, int, int) voIndex = entry.Key;
                (Point3d, int, int, int, int) data = entry.Value;

                // unpack the tuple
                Point3d pointSum = data.Item1;
                int rSum = data.Item2;
                int gSum = data.Item3;
                int bSum = data.Item4;
                int count = data.Item5;

                // average the location
                Point3d point = default;

                if (averagePos == true)
                {
                    // For example, points at x = 1.0 and x = 1.4 give a sum of 2.4 and a count of
                    // 2, so x = 1.2.
                    point = new Point3d(pointSum.X / count, pointSum.Y / count, pointSum.Z / count);
                }
                else
                {
                    // The cell's minimum corner plus half a cell gives its centre. For example,
                    // cell 2 with Min.X = 0 and cellSize = 0.5 gives 1.0 + 0.25 = 1.25.
                    Point3d voCorr = new Point3d(bbox.Min.X + voIndex.Item1 * cellSize, bbox.Min.Y + voIndex.Item2 * cellSize, bbox.Min.Z + voIndex.Item3 * cellSize);
                    point = new Point3d(voCorr.X + cellSize / 2, voCorr.Y + cellSize / 2, voCorr.Z + cellSize / 2);
                }

                // average Color
                Color color = default;

                if (averageCol == true)
                {
                    // Integer division truncates. For example, reds of 200 and 101 sum to 301 with
                    // a count of 2, giving 150.
                    color = Color.FromArgb(rSum / count, gSum / count, bSum / count);
                }
                else
                {
                    // Without averaging, the sums never grew past the seed, so this is the colour
                    // of the first point found in the cell.
                    color = Color.FromArgb(rSum, gSum, bSum);
                }

                voxelPointCloud.Add(point, color);
            }

            return voxelPointCloud;
        }

        #region [Icon and GUI]
        protected override System.Drawing.Bitmap Icon => Resources.PointCloud_2_Voxel_Resized;
        #endregion

        #region [Exposure]
        public override Guid ComponentGuid
        {
            get { return new Guid("9DA71E52-1B1F-4225-9106-C470F0A06D4C"); }
        }
        #endregion
    }
}
