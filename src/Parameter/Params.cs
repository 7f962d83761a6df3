/*
 * Defines the plug-in's own Grasshopper parameters, which carry connector goo, stream packs and
 * point clouds between components, and the point cloud goo that the last of them holds, a wrapper
 * around Rhino's PointCloud.
 */
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using CalleVik.Stream;

namespace CalleVik.Parameter
{
    /// <summary>
    /// Carries the Connector from a connect component to the others, wrapped as generic goo.
    /// </summary>
    public class ConnectorParam : GH_Param<IGH_Goo>
    {
        public ConnectorParam() : base("Connector", "Con", "CalleVik connector", Utils.CATEGORY, Utils.SUBCATEGORY) { }
        /// <summary>
        /// Grasshopper identifies a parameter type by this GUID in saved documents, so it must not
        /// change, and each parameter here has its own.
        /// </summary>
        public override Guid ComponentGuid => new Guid("6f3d1c2a-8b4e-4f5a-9c7d-2e1b0a9f8c31");
    }

    public class StreamPackParam : GH_Param<StreamPack>
    {
        public StreamPackParam() : base("Stream Pack", "Pack", "CalleVik stream pack", Utils.CATEGORY, Utils.SUBCATEGORY) { }
        public override Guid ComponentGuid => new Guid("a2c4e6f8-1b3d-4e5f-8a7b-9c0d1e2f3a4b");
    }

    public class PointCloudParam : GH_Param<CalleVikPointCloud>
    {
        public PointCloudParam() : base("Point Cloud", "PC", "Rhino point cloud", Utils.CATEGORY, Utils.SUBCATEGORY) { }
        public override Guid ComponentGuid => new Guid("5d7e9f1a-3c5b-4d6e-9f8a-1b2c3d4e5f6a");
    }

    /// <summary>
    /// Point cloud goo: casts to and from Rhino's PointCloud.
    /// </summary>
    public class CalleVikPointCloud : GH_GeometricGoo<PointCloud>
    {
        public CalleVikPointCloud() { }
        public CalleVikPointCloud(PointCloud cloud) : base(cloud) { }

        public override string TypeName => "Point Cloud";
        public override string TypeDescription => "Rhino point cloud";
        /// <summary>
        /// A null Value gives BoundingBox.Empty rather than throwing.
        /// </summary>
        public override BoundingBox Boundingbox => Value?.GetBoundingBox(true) ?? BoundingBox.Empty;
        /// <summary>
        /// Copies the cloud; with no cloud the new goo wraps null.
        /// </summary>
        public override IGH_GeometricGoo DuplicateGeometry() { return new CalleVikPointCloud((PointCloud)Value?.Duplicate()); }
        /// <summary>
        /// A null Value prints as a count of 0, as in "Point Cloud (0)".
        /// </summary>
        public override string ToString() { return $"Point Cloud ({Value?.Count ?? 0})"; }
    }
}
