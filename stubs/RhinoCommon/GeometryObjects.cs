// Stand-in for RhinoCommon (Rhino 3D's SDK), not the real library: the Rhino.Geometry object classes
// (GeometryBase, point clouds, curves, surfaces, Breps) holding their data plainly.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Rhino.Geometry
{
	public abstract class GeometryBase
	{
		public virtual bool IsValid => true;

		public abstract bool Transform(Transform xform);

		public bool Scale(double scaleFactor) => Transform(Rhino.Geometry.Transform.Scale(Point3d.Origin, scaleFactor));

		public bool Translate(Vector3d translationVector) => Transform(Rhino.Geometry.Transform.Translation(translationVector));

		public abstract BoundingBox GetBoundingBox(bool accurate);

		public BoundingBox GetBoundingBox(Transform xform)
		{
			GeometryBase copy = Duplicate();
			copy.Transform(xform);
			return copy.GetBoundingBox(true);
		}

		public abstract GeometryBase Duplicate();
	}

	public class PointCloudItem
	{
		readonly PointCloud cloud;

		internal PointCloudItem(PointCloud cloud, int index)
		{
			this.cloud = cloud;
			Index = index;
		}

		public int Index { get; }

		public Point3d Location
		{
			get => cloud.points[Index];
			set => cloud.points[Index] = value;
		}

		/// <summary>The point's colour, or Color.Empty when the cloud has no colours.</summary>
		public Color Color
		{
			get => cloud.ContainsColors ? cloud.colors[Index] : Color.Empty;
			set { cloud.FillColors(); cloud.colors[Index] = value; }
		}
	}

	/// <summary>Points with optional colours (colours are kept only when every point has one).</summary>
	public class PointCloud : GeometryBase, IEnumerable<PointCloudItem>
	{
		internal readonly List<Point3d> points = new List<Point3d>();
		internal readonly List<Color> colors = new List<Color>();

		public PointCloud() { }

		public PointCloud(IEnumerable<Point3d> points) { this.points.AddRange(points); }

		public PointCloud(PointCloud other) { Merge(other); }

		public int Count => points.Count;

		public bool ContainsColors => points.Count > 0 && colors.Count == points.Count;

		public PointCloudItem this[int index]
		{
			get
			{
				if (index < 0 || index >= points.Count) throw new IndexOutOfRangeException();
				return new PointCloudItem(this, index);
			}
		}

		// Colours are all or nothing: once one point has a colour, the others get black.
		internal void FillColors()
		{
			while (colors.Count < points.Count) colors.Add(Color.Black);
		}

		public void Add(Point3d point)
		{
			points.Add(point);
			if (colors.Count > 0) colors.Add(Color.Black);
		}

		public void Add(Point3d point, Color color)
		{
			FillColors();
			points.Add(point);
			colors.Add(color);
		}

		public void AddRange(IEnumerable<Point3d> points)
		{
			foreach (Point3d p in points) Add(p);
		}

		public void ClearColors() => colors.Clear();

		public Point3d[] GetPoints() => points.ToArray();

		public Color[] GetColors() => ContainsColors ? colors.ToArray() : new Color[0];

		public void Merge(PointCloud other)
		{
			if (other == null) return;
			for (int i = 0; i < other.Count; i++)
			{
				if (other.ContainsColors) Add(other.points[i], other.colors[i]);
				else Add(other.points[i]);
			}
		}

		public override bool IsValid => points.Count > 0;

		public override bool Transform(Transform xform)
		{
			for (int i = 0; i < points.Count; i++) points[i] = xform * points[i];
			return true;
		}

		public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(points);

		public override GeometryBase Duplicate() => new PointCloud(this);

		public IEnumerator<PointCloudItem> GetEnumerator()
		{
			for (int i = 0; i < points.Count; i++) yield return new PointCloudItem(this, i);
		}

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	/// <summary>A list of points (real: Point3dList).</summary>
	public class Polyline : List<Point3d>
	{
		public Polyline() { }

		public Polyline(IEnumerable<Point3d> collection) : base(collection) { }

		public bool IsValid => Count >= 2;

		public bool IsClosed => Count > 2 && this[0] == this[Count - 1];

		public double Length
		{
			get
			{
				double l = 0;
				for (int i = 1; i < Count; i++) l += this[i].DistanceTo(this[i - 1]);
				return l;
			}
		}

		public BoundingBox BoundingBox => new BoundingBox(this);

		public PolylineCurve ToPolylineCurve() => new PolylineCurve(this);
	}

	/// <summary>A curve kept as the points it passes through (lines and polylines are exact).</summary>
	public abstract class Curve : GeometryBase
	{
		protected readonly List<Point3d> points = new List<Point3d>();

		protected Curve() { }

		public override bool IsValid => points.Count >= 2;

		public Point3d PointAtStart => points[0];
		public Point3d PointAtEnd => points[points.Count - 1];
		public bool IsClosed => points.Count > 2 && points[0] == points[points.Count - 1];

		public PolylineCurve ToPolyline(double tolerance, double angleTolerance, double minimumLength, double maximumLength)
		{
			// All four tolerance arguments are ignored, and the result is a polyline through the
			// stored points. RhinoCommon instead approximates the curve within the given
			// tolerances and segment lengths.
			return points.Count < 2 ? null : new PolylineCurve(points);
		}

		/// <summary>Plain: a polyline curve through the points, or null with fewer than two points.</summary>
		public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree)
		{
			// The degree argument is ignored, so the result passes straight through the points.
			// RhinoCommon builds a smooth NURBS curve of the requested degree.
			List<Point3d> list = points?.ToList();
			if (list == null || list.Count < 2) return null;
			return new PolylineCurve(list);
		}

		public override bool Transform(Transform xform)
		{
			for (int i = 0; i < points.Count; i++) points[i] = xform * points[i];
			return true;
		}

		public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(points);

		public Curve DuplicateCurve() => (Curve)Duplicate();
	}

	public class PolylineCurve : Curve
	{
		public PolylineCurve() { }

		public PolylineCurve(IEnumerable<Point3d> points) { this.points.AddRange(points); }

		public int PointCount => points.Count;

		public Point3d Point(int index) => points[index];

		public Polyline ToPolyline() => new Polyline(points);

		public override GeometryBase Duplicate() => new PolylineCurve(points);
	}

	public class LineCurve : Curve
	{
		public LineCurve(Line line) : this(line.From, line.To) { }

		public LineCurve(Point3d from, Point3d to)
		{
			points.Add(from);
			points.Add(to);
		}

		public Line Line => new Line(points[0], points[1]);

		public override GeometryBase Duplicate() => new LineCurve(points[0], points[1]);
	}

	public abstract class Surface : GeometryBase
	{
		public virtual bool TryGetPlane(out Plane plane)
		{
			plane = default;
			return false;
		}

		public virtual bool GetSurfaceSize(out double width, out double height)
		{
			width = height = 0;
			return false;
		}
	}

	/// <summary>A rectangle on a plane over two intervals of its x and y axes.</summary>
	public class PlaneSurface : Surface
	{
		protected Plane plane;
		protected Interval xExtents, yExtents;

		public PlaneSurface(Plane plane, Interval xExtents, Interval yExtents)
		{
			this.plane = plane;
			this.xExtents = xExtents;
			this.yExtents = yExtents;
		}

		public Interval XExtents => xExtents;
		public Interval YExtents => yExtents;

		public override bool IsValid => plane.IsValid && xExtents.Length > 0 && yExtents.Length > 0;

		public Point3d PointAt(double u, double v) => plane.PointAt(u, v);

		public override bool TryGetPlane(out Plane plane)
		{
			plane = this.plane;
			return this.plane.IsValid;
		}

		public override bool GetSurfaceSize(out double width, out double height)
		{
			width = xExtents.Length;
			height = yExtents.Length;
			return IsValid;
		}

		/// <summary>The 4 corners counter-clockwise from (x0, y0).</summary>
		internal Point3d[] Corners() => new[]
		{
			plane.PointAt(xExtents.T0, yExtents.T0), plane.PointAt(xExtents.T1, yExtents.T0),
			plane.PointAt(xExtents.T1, yExtents.T1), plane.PointAt(xExtents.T0, yExtents.T1),
		};

		public override bool Transform(Transform xform)
		{
			Vector3d x = xform * plane.XAxis, y = xform * plane.YAxis;
			plane.Transform(xform);
			xExtents = new Interval(xExtents.T0 * x.Length, xExtents.T1 * x.Length);
			yExtents = new Interval(yExtents.T0 * y.Length, yExtents.T1 * y.Length);
			return true;
		}

		public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Corners());

		public override GeometryBase Duplicate() => new PlaneSurface(plane, xExtents, yExtents);
	}

	public class ClippingPlaneSurface : PlaneSurface
	{
		public ClippingPlaneSurface(Plane plane, Interval xExtents, Interval yExtents) : base(plane, xExtents, yExtents) { }

		public Plane Plane
		{
			get => plane;
			set => plane = value;
		}

		public override GeometryBase Duplicate() => new ClippingPlaneSurface(plane, xExtents, yExtents);
	}

	/// <summary>Plain: a Brep keeps the box, surface or mesh it was made from, as a mesh and (for a surface) the surface.</summary>
	public class Brep : GeometryBase
	{
		internal Mesh shape;
		internal Surface surface;

		Brep(Mesh shape, Surface surface)
		{
			this.shape = shape;
			this.surface = surface;
		}

		public static Brep CreateFromBox(Box box)
		{
			if (!box.IsValid) return null;
			// The Brep made here keeps only a mesh, so its Surfaces list is empty. In RhinoCommon
			// a Brep made from a box has six faces, each with its own surface.
			return new Brep(Mesh.CreateFromBox(box, 1, 1, 1), null);
		}

		public static Brep CreateFromSurface(Surface surface)
		{
			if (surface == null) return null;
			Surface copy = (Surface)surface.Duplicate();
			return new Brep(Mesh.CreateFromSurface(copy, MeshingParameters.Default), copy);
		}

		public static Brep CreateFromMesh(Mesh mesh, bool trimmedTriangles)
		{
			if (mesh == null) return null;
			// The trimmedTriangles argument is ignored; the Brep simply wraps a copy of the mesh.
			return new Brep(mesh.DuplicateMesh(), null);
		}

		/// <summary>The surface this Brep was made from (one item), or none.</summary>
		public IReadOnlyList<Surface> Surfaces => surface != null ? new[] { surface } : new Surface[0];

		public override bool IsValid => shape != null && shape.IsValid;

		public override bool Transform(Transform xform)
		{
			surface?.Transform(xform);
			return shape != null && shape.Transform(xform);
		}

		public override BoundingBox GetBoundingBox(bool accurate) => shape != null ? shape.GetBoundingBox(accurate) : BoundingBox.Empty;

		public override GeometryBase Duplicate() => new Brep(shape?.DuplicateMesh(), (Surface)surface?.Duplicate());

		public Brep DuplicateBrep() => (Brep)Duplicate();
	}

	public class AreaMassProperties
	{
		AreaMassProperties(double area, Point3d centroid)
		{
			Area = area;
			Centroid = centroid;
		}

		public double Area { get; }
		public Point3d Centroid { get; }

		/// <summary>Computed for plane surfaces (the rectangle's centre); null for other surfaces.</summary>
		public static AreaMassProperties Compute(Surface surface)
		{
			if (surface is PlaneSurface ps && ps.TryGetPlane(out Plane plane))
				return new AreaMassProperties(ps.XExtents.Length * ps.YExtents.Length, plane.PointAt(ps.XExtents.Mid, ps.YExtents.Mid));
			return null;
		}

		public static AreaMassProperties Compute(Mesh mesh)
		{
			if (mesh == null || mesh.Faces.Count == 0) return null;
			double area = 0;
			Vector3d sum = Vector3d.Zero;
			foreach (int[] tri in mesh.Faces.Triangles())
			{
				Point3d a = mesh.Vertices[tri[0]], b = mesh.Vertices[tri[1]], c = mesh.Vertices[tri[2]];
				double t = Vector3d.CrossProduct(b - a, c - a).Length / 2;
				area += t;
				sum += new Vector3d((a + b + c) / 3) * t;
			}
			return area > 0 ? new AreaMassProperties(area, new Point3d(sum.X / area, sum.Y / area, sum.Z / area)) : null;
		}
	}
}
