// Stand-in for RhinoCommon (Rhino 3D's SDK), not the real library: the Rhino.Geometry value types
// (points, vectors, planes, transforms, boxes) with real arithmetic, written from the plug-in's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
	public struct Point3d : IEquatable<Point3d>
	{
		public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
		public Point3d(Point3d point) { X = point.X; Y = point.Y; Z = point.Z; }

		public double X { get; set; }
		public double Y { get; set; }
		public double Z { get; set; }

		public static Point3d Origin => new Point3d(0, 0, 0);

		public double DistanceTo(Point3d other) => (this - other).Length;

		public void Transform(Transform xform) { this = xform * this; }

		public static Point3d operator +(Point3d a, Point3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		public static Point3d operator +(Point3d a, Vector3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		public static Point3d operator -(Point3d a, Vector3d b) => new Point3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		public static Point3d operator *(Point3d a, double t) => new Point3d(a.X * t, a.Y * t, a.Z * t);
		public static Point3d operator *(double t, Point3d a) => new Point3d(a.X * t, a.Y * t, a.Z * t);
		public static Point3d operator /(Point3d a, double t) => new Point3d(a.X / t, a.Y / t, a.Z / t);
		public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
		public static bool operator !=(Point3d a, Point3d b) => !(a == b);

		public bool Equals(Point3d other) => this == other;
		public override bool Equals(object obj) => obj is Point3d p && this == p;
		public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
		/// <summary>
		/// The text joins the coordinates with the current culture's number format, so a culture
		/// with a decimal comma gives ambiguous output, unlike RhinoCommon, which formats the
		/// coordinates with the invariant culture.
		/// </summary>
		public override string ToString() => X + "," + Y + "," + Z;
	}

	public struct Point3f : IEquatable<Point3f>
	{
		public Point3f(float x, float y, float z) { X = x; Y = y; Z = z; }

		public float X { get; set; }
		public float Y { get; set; }
		public float Z { get; set; }

		public static implicit operator Point3d(Point3f p) => new Point3d(p.X, p.Y, p.Z);
		public static bool operator ==(Point3f a, Point3f b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
		public static bool operator !=(Point3f a, Point3f b) => !(a == b);

		public bool Equals(Point3f other) => this == other;
		public override bool Equals(object obj) => obj is Point3f p && this == p;
		public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
		public override string ToString() => X + "," + Y + "," + Z;
	}

	public struct Point2f : IEquatable<Point2f>
	{
		public Point2f(float x, float y) { X = x; Y = y; }
		public Point2f(double x, double y) { X = (float)x; Y = (float)y; }

		public float X { get; set; }
		public float Y { get; set; }

		public static bool operator ==(Point2f a, Point2f b) => a.X == b.X && a.Y == b.Y;
		public static bool operator !=(Point2f a, Point2f b) => !(a == b);

		public bool Equals(Point2f other) => this == other;
		public override bool Equals(object obj) => obj is Point2f p && this == p;
		public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397);
		public override string ToString() => X + "," + Y;
	}

	public struct Vector3d : IEquatable<Vector3d>
	{
		public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
		public Vector3d(Point3d point) { X = point.X; Y = point.Y; Z = point.Z; }

		public double X { get; set; }
		public double Y { get; set; }
		public double Z { get; set; }

		public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

		public static Vector3d XAxis => new Vector3d(1, 0, 0);
		public static Vector3d YAxis => new Vector3d(0, 1, 0);
		public static Vector3d ZAxis => new Vector3d(0, 0, 1);
		public static Vector3d Zero => new Vector3d(0, 0, 0);

		public static Vector3d CrossProduct(Vector3d a, Vector3d b) =>
			new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

		public static double VectorAngle(Vector3d a, Vector3d b)
		{
			double la = a.Length, lb = b.Length;
			// A zero-length input gives NaN in this stub, unlike RhinoCommon, which returns
			// RhinoMath.UnsetValue; callers that test for UnsetValue will not catch this case
			// here.
			if (la == 0 || lb == 0) return double.NaN;
			double c = (a * b) / (la * lb);
			return Math.Acos(Math.Max(-1.0, Math.Min(1.0, c)));
		}

		public void Transform(Transform xform) { this = xform * this; }

		// Unit copy of this vector (zero stays zero); used inside the stand-in only.
		internal Vector3d Unit()
		{
			double l = Length;
			return l > 0 ? this / l : this;
		}

		public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);
		public static Vector3d operator *(Vector3d a, double t) => new Vector3d(a.X * t, a.Y * t, a.Z * t);
		public static Vector3d operator *(double t, Vector3d a) => new Vector3d(a.X * t, a.Y * t, a.Z * t);
		public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
		public static Vector3d operator /(Vector3d a, double t) => new Vector3d(a.X / t, a.Y / t, a.Z / t);
		public static bool operator ==(Vector3d a, Vector3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
		public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);

		public bool Equals(Vector3d other) => this == other;
		public override bool Equals(object obj) => obj is Vector3d v && this == v;
		public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
		public override string ToString() => X + "," + Y + "," + Z;
	}

	public struct Vector3f : IEquatable<Vector3f>
	{
		public Vector3f(float x, float y, float z) { X = x; Y = y; Z = z; }

		public float X { get; set; }
		public float Y { get; set; }
		public float Z { get; set; }

		public static implicit operator Vector3d(Vector3f v) => new Vector3d(v.X, v.Y, v.Z);
		public static Vector3f operator *(Vector3f a, float t) => new Vector3f(a.X * t, a.Y * t, a.Z * t);
		public static bool operator ==(Vector3f a, Vector3f b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
		public static bool operator !=(Vector3f a, Vector3f b) => !(a == b);

		public bool Equals(Vector3f other) => this == other;
		public override bool Equals(object obj) => obj is Vector3f v && this == v;
		public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
		public override string ToString() => X + "," + Y + "," + Z;
	}

	public struct Interval
	{
		public Interval(double t0, double t1) { T0 = t0; T1 = t1; }

		public double T0 { get; set; }
		public double T1 { get; set; }
		public double Min => Math.Min(T0, T1);
		public double Max => Math.Max(T0, T1);
		public double Length => T1 - T0;
		public double Mid => (T0 + T1) / 2;
		public bool IncludesParameter(double t) => t >= Min && t <= Max;
		public override string ToString() => T0 + "," + T1;
	}

	/// <summary>An origin and three orthonormal axes. The (origin, x, y) ctor makes the frame orthonormal.</summary>
	public struct Plane
	{
		public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
		{
			Origin = origin;
			XAxis = xDirection.Unit();
			ZAxis = Vector3d.CrossProduct(XAxis, yDirection).Unit();
			YAxis = Vector3d.CrossProduct(ZAxis, XAxis);
		}

		public Plane(Point3d origin, Vector3d normal)
		{
			Origin = origin;
			ZAxis = normal.Unit();
			Vector3d helper = Math.Abs(ZAxis.Z) < 0.9 ? Vector3d.ZAxis : Vector3d.XAxis;
			XAxis = Vector3d.CrossProduct(helper, ZAxis).Unit();
			YAxis = Vector3d.CrossProduct(ZAxis, XAxis);
		}

		public Point3d Origin { get; set; }
		public Vector3d XAxis { get; set; }
		public Vector3d YAxis { get; set; }
		public Vector3d ZAxis { get; set; }
		public Vector3d Normal => ZAxis;
		public bool IsValid => XAxis.Length > 0 && YAxis.Length > 0 && ZAxis.Length > 0;

		public static Plane WorldXY => new Plane { Origin = Point3d.Origin, XAxis = Vector3d.XAxis, YAxis = Vector3d.YAxis, ZAxis = Vector3d.ZAxis };
		public static Plane WorldYZ => new Plane { Origin = Point3d.Origin, XAxis = Vector3d.YAxis, YAxis = Vector3d.ZAxis, ZAxis = Vector3d.XAxis };
		public static Plane WorldZX => new Plane { Origin = Point3d.Origin, XAxis = Vector3d.ZAxis, YAxis = Vector3d.XAxis, ZAxis = Vector3d.YAxis };

		public Point3d PointAt(double u, double v) => Origin + XAxis * u + YAxis * v;
		public Point3d PointAt(double u, double v, double w) => Origin + XAxis * u + YAxis * v + ZAxis * w;

		/// <summary>Coordinates of a point in this plane's frame.</summary>
		public bool ClosestParameter(Point3d point, out double u, out double v)
		{
			Vector3d d = point - Origin;
			u = d * XAxis;
			v = d * YAxis;
			return IsValid;
		}

		/// <summary>Rotates the axes about an axis through the origin.</summary>
		public bool Rotate(double angle, Vector3d axis)
		{
			return Rotate(angle, axis, Origin);
		}

		public bool Rotate(double angle, Vector3d axis, Point3d centerOfRotation)
		{
			return Transform(Rhino.Geometry.Transform.Rotation(angle, axis, centerOfRotation));
		}

		public bool Transform(Transform xform)
		{
			Point3d o = xform * Origin;
			Vector3d x = xform * XAxis;
			Vector3d y = xform * YAxis;
			this = new Plane(o, x, y);
			return IsValid;
		}

		public override string ToString() => "O(" + Origin + ") Z(" + ZAxis + ")";
	}

	/// <summary>A 4x4 matrix; points are column vectors (p' = M p).</summary>
	public struct Transform : IEquatable<Transform>
	{
		public double M00, M01, M02, M03;
		public double M10, M11, M12, M13;
		public double M20, M21, M22, M23;
		public double M30, M31, M32, M33;

		public Transform(double diagonalValue)
		{
			this = default;
			M00 = M11 = M22 = diagonalValue;
			// M33 is always set to 1 here, whatever the diagonal value; RhinoCommon puts the value
			// in all four diagonal cells, M33 included. So new Transform(2) gives a uniform scale
			// of 2 in this stub, but in RhinoCommon it has w = 2, which the homogeneous divide
			// cancels for points.
			M33 = 1;
		}

		public static Transform Identity => new Transform(1);

		public bool IsIdentity => this == Identity;

		public double this[int row, int column]
		{
			get
			{
				switch (row * 4 + column)
				{
					case 0: return M00; case 1: return M01; case 2: return M02; case 3: return M03;
					case 4: return M10; case 5: return M11; case 6: return M12; case 7: return M13;
					case 8: return M20; case 9: return M21; case 10: return M22; case 11: return M23;
					case 12: return M30; case 13: return M31; case 14: return M32; case 15: return M33;
				}
				throw new IndexOutOfRangeException();
			}
			set
			{
				switch (row * 4 + column)
				{
					case 0: M00 = value; break; case 1: M01 = value; break; case 2: M02 = value; break; case 3: M03 = value; break;
					case 4: M10 = value; break; case 5: M11 = value; break; case 6: M12 = value; break; case 7: M13 = value; break;
					case 8: M20 = value; break; case 9: M21 = value; break; case 10: M22 = value; break; case 11: M23 = value; break;
					case 12: M30 = value; break; case 13: M31 = value; break; case 14: M32 = value; break; case 15: M33 = value; break;
					default: throw new IndexOutOfRangeException();
				}
			}
		}

		public static Transform Translation(Vector3d motion) => Translation(motion.X, motion.Y, motion.Z);

		public static Transform Translation(double dx, double dy, double dz)
		{
			Transform t = Identity;
			t.M03 = dx; t.M13 = dy; t.M23 = dz;
			return t;
		}

		public static Transform Scale(Point3d anchor, double scaleFactor)
		{
			Transform t = new Transform(scaleFactor);
			t.M03 = anchor.X * (1 - scaleFactor);
			t.M13 = anchor.Y * (1 - scaleFactor);
			t.M23 = anchor.Z * (1 - scaleFactor);
			return t;
		}

		/// <summary>Rotation by an angle in radians about an axis through a center (right-hand rule).</summary>
		public static Transform Rotation(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter)
		{
			Vector3d a = rotationAxis.Unit();
			double c = Math.Cos(angleRadians), s = Math.Sin(angleRadians), k = 1 - c;
			Transform r = Identity;
			r.M00 = c + a.X * a.X * k; r.M01 = a.X * a.Y * k - a.Z * s; r.M02 = a.X * a.Z * k + a.Y * s;
			r.M10 = a.Y * a.X * k + a.Z * s; r.M11 = c + a.Y * a.Y * k; r.M12 = a.Y * a.Z * k - a.X * s;
			r.M20 = a.Z * a.X * k - a.Y * s; r.M21 = a.Z * a.Y * k + a.X * s; r.M22 = c + a.Z * a.Z * k;
			Vector3d center = new Vector3d(rotationCenter);
			return Translation(center) * r * Translation(-center);
		}

		/// <summary>Maps the frame of plane0 onto the frame of plane1.</summary>
		public static Transform PlaneToPlane(Plane plane0, Plane plane1)
		{
			Vector3d[] f = { plane0.XAxis, plane0.YAxis, plane0.ZAxis };
			Vector3d[] g = { plane1.XAxis, plane1.YAxis, plane1.ZAxis };
			Transform r = Identity;
			for (int i = 0; i < 3; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					double v = 0;
					for (int k = 0; k < 3; k++)
						v += Comp(g[k], i) * Comp(f[k], j);
					r[i, j] = v;
				}
			}
			return Translation(new Vector3d(plane1.Origin)) * r * Translation(-new Vector3d(plane0.Origin));
		}

		static double Comp(Vector3d v, int i) => i == 0 ? v.X : i == 1 ? v.Y : v.Z;

		public float[] ToFloatArray(bool rowDominant)
		{
			float[] a = new float[16];
			for (int r = 0; r < 4; r++)
				for (int c = 0; c < 4; c++)
					a[rowDominant ? r * 4 + c : c * 4 + r] = (float)this[r, c];
			return a;
		}

		public static Transform operator *(Transform a, Transform b)
		{
			Transform t = default;
			for (int r = 0; r < 4; r++)
				for (int c = 0; c < 4; c++)
				{
					double v = 0;
					for (int k = 0; k < 4; k++)
						v += a[r, k] * b[k, c];
					t[r, c] = v;
				}
			return t;
		}

		public static Point3d operator *(Transform m, Point3d p)
		{
			double x = m.M00 * p.X + m.M01 * p.Y + m.M02 * p.Z + m.M03;
			double y = m.M10 * p.X + m.M11 * p.Y + m.M12 * p.Z + m.M13;
			double z = m.M20 * p.X + m.M21 * p.Y + m.M22 * p.Z + m.M23;
			double w = m.M30 * p.X + m.M31 * p.Y + m.M32 * p.Z + m.M33;
			if (w != 0 && w != 1) { x /= w; y /= w; z /= w; }
			return new Point3d(x, y, z);
		}

		public static Vector3d operator *(Transform m, Vector3d v) =>
			new Vector3d(m.M00 * v.X + m.M01 * v.Y + m.M02 * v.Z,
				m.M10 * v.X + m.M11 * v.Y + m.M12 * v.Z,
				m.M20 * v.X + m.M21 * v.Y + m.M22 * v.Z);

		public static bool operator ==(Transform a, Transform b)
		{
			for (int i = 0; i < 16; i++)
				if (a[i / 4, i % 4] != b[i / 4, i % 4]) return false;
			return true;
		}

		public static bool operator !=(Transform a, Transform b) => !(a == b);
		public bool Equals(Transform other) => this == other;
		public override bool Equals(object obj) => obj is Transform t && this == t;
		public override int GetHashCode() => M00.GetHashCode() ^ M11.GetHashCode() * 31 ^ M03.GetHashCode() * 397 ^ M13.GetHashCode() * 7919 ^ M23.GetHashCode();
	}

	/// <summary>An axis-aligned box. A new or default box is empty (invalid) until a first Union or ctor(min, max).</summary>
	public struct BoundingBox
	{
		Point3d min, max;
		/// <summary>
		/// This flag is false for new BoundingBox() and default(BoundingBox), so such a box is
		/// invalid and the first Union replaces it. In RhinoCommon a default box spans (0,0,0) to
		/// (0,0,0) and is valid, so a union grows it from the origin. With the points (5,5,5) and
		/// (6,6,6), the box here is (5,5,5)-(6,6,6); in RhinoCommon it is (0,0,0)-(6,6,6).
		/// </summary>
		bool set;

		public BoundingBox(Point3d min, Point3d max) { this.min = min; this.max = max; set = true; }

		public BoundingBox(IEnumerable<Point3d> points) : this()
		{
			foreach (Point3d p in points) Union(p);
		}

		public static BoundingBox Empty => new BoundingBox();

		public Point3d Min { get => min; set { min = value; set = true; } }
		public Point3d Max { get => max; set { max = value; set = true; } }
		public Point3d Center => (min + max) * 0.5;
		public Vector3d Diagonal => max - min;
		public bool IsValid => set && min.X <= max.X && min.Y <= max.Y && min.Z <= max.Z;

		public Point3d[] GetCorners()
		{
			if (!IsValid) return null;
			return new[]
			{
				new Point3d(min.X, min.Y, min.Z), new Point3d(max.X, min.Y, min.Z), new Point3d(max.X, max.Y, min.Z), new Point3d(min.X, max.Y, min.Z),
				new Point3d(min.X, min.Y, max.Z), new Point3d(max.X, min.Y, max.Z), new Point3d(max.X, max.Y, max.Z), new Point3d(min.X, max.Y, max.Z),
			};
		}

		public bool Contains(Point3d point) => Contains(point, false);

		public bool Contains(Point3d point, bool strict)
		{
			if (!IsValid) return false;
			if (strict)
				return point.X > min.X && point.X < max.X && point.Y > min.Y && point.Y < max.Y && point.Z > min.Z && point.Z < max.Z;
			return point.X >= min.X && point.X <= max.X && point.Y >= min.Y && point.Y <= max.Y && point.Z >= min.Z && point.Z <= max.Z;
		}

		public void Union(Point3d point)
		{
			if (!IsValid)
			{
				min = max = point;
				set = true;
				return;
			}
			min = new Point3d(Math.Min(min.X, point.X), Math.Min(min.Y, point.Y), Math.Min(min.Z, point.Z));
			max = new Point3d(Math.Max(max.X, point.X), Math.Max(max.Y, point.Y), Math.Max(max.Z, point.Z));
		}

		public void Union(BoundingBox other)
		{
			if (!other.IsValid) return;
			Union(other.min);
			Union(other.max);
		}

		public static BoundingBox Union(BoundingBox a, BoundingBox b)
		{
			a.Union(b);
			return a;
		}

		public bool Transform(Transform xform)
		{
			if (!IsValid) return false;
			Point3d[] corners = GetCorners();
			this = new BoundingBox();
			foreach (Point3d c in corners) Union(xform * c);
			return true;
		}

		public override string ToString() => IsValid ? min + " - " + max : "Empty";
	}

	/// <summary>A box given by a plane and three intervals along its axes. default(Box) is invalid.</summary>
	public struct Box
	{
		public Box(BoundingBox bbox)
		{
			Plane = Plane.WorldXY;
			X = new Interval(bbox.Min.X, bbox.Max.X);
			Y = new Interval(bbox.Min.Y, bbox.Max.Y);
			Z = new Interval(bbox.Min.Z, bbox.Max.Z);
			if (!bbox.IsValid) this = default;
		}

		public Box(Plane basePlane, Interval xSize, Interval ySize, Interval zSize)
		{
			Plane = basePlane;
			X = xSize;
			Y = ySize;
			Z = zSize;
		}

		public Plane Plane { get; set; }
		public Interval X { get; set; }
		public Interval Y { get; set; }
		public Interval Z { get; set; }

		public bool IsValid => Plane.IsValid && X.Length >= 0 && Y.Length >= 0 && Z.Length >= 0 && (X.Length > 0 || Y.Length > 0 || Z.Length > 0);
		public Point3d Center => Plane.PointAt(X.Mid, Y.Mid, Z.Mid);
		public double Volume => X.Length * Y.Length * Z.Length;

		public Point3d PointAt(double x, double y, double z) => Plane.PointAt(x, y, z);

		/// <summary>The 8 corners: bottom face counter-clockwise, then top face.</summary>
		public Point3d[] GetCorners()
		{
			if (!IsValid) return null;
			return new[]
			{
				PointAt(X.T0, Y.T0, Z.T0), PointAt(X.T1, Y.T0, Z.T0), PointAt(X.T1, Y.T1, Z.T0), PointAt(X.T0, Y.T1, Z.T0),
				PointAt(X.T0, Y.T0, Z.T1), PointAt(X.T1, Y.T0, Z.T1), PointAt(X.T1, Y.T1, Z.T1), PointAt(X.T0, Y.T1, Z.T1),
			};
		}

		public BoundingBox BoundingBox => IsValid ? new BoundingBox(GetCorners()) : BoundingBox.Empty;

		public bool Contains(Point3d point)
		{
			if (!IsValid) return false;
			Vector3d d = point - Plane.Origin;
			return X.IncludesParameter(d * Plane.XAxis) && Y.IncludesParameter(d * Plane.YAxis) && Z.IncludesParameter(d * Plane.ZAxis);
		}

		/// <summary>Moves the frame; axis lengths scale the intervals (exact for rigid and uniform transforms).</summary>
		public bool Transform(Transform xform)
		{
			if (!IsValid) return false;
			Plane p = Plane;
			Point3d o = xform * p.Origin;
			Vector3d x = xform * p.XAxis, y = xform * p.YAxis, z = xform * p.ZAxis;
			double sx = x.Length, sy = y.Length, sz = z.Length;
			Plane = new Plane { Origin = o, XAxis = x.Unit(), YAxis = y.Unit(), ZAxis = z.Unit() };
			X = new Interval(X.T0 * sx, X.T1 * sx);
			Y = new Interval(Y.T0 * sy, Y.T1 * sy);
			Z = new Interval(Z.T0 * sz, Z.T1 * sz);
			return true;
		}
	}

	public struct Sphere
	{
		public Sphere(Point3d center, double radius) { Center = center; Radius = radius; }

		public Point3d Center { get; set; }
		public double Radius { get; set; }
		public bool IsValid => Radius > 0;

		public BoundingBox BoundingBox
		{
			get
			{
				Vector3d r = new Vector3d(Radius, Radius, Radius);
				return new BoundingBox(Center - r, Center + r);
			}
		}
	}

	public struct Circle
	{
		public Circle(Plane plane, double radius) { Plane = plane; Radius = radius; }

		public Circle(Point3d center, double radius)
		{
			Plane p = Plane.WorldXY;
			p.Origin = center;
			Plane = p;
			Radius = radius;
		}

		public Plane Plane { get; set; }
		public double Radius { get; set; }
		public Point3d Center => Plane.Origin;
		public Vector3d Normal => Plane.ZAxis;
		public bool IsValid => Radius > 0 && Plane.IsValid;
		public double Circumference => 2 * Math.PI * Radius;

		public Point3d PointAt(double t) => Plane.PointAt(Math.Cos(t) * Radius, Math.Sin(t) * Radius);

		public BoundingBox BoundingBox
		{
			get
			{
				Vector3d n = Normal;
				Vector3d r = new Vector3d(Radius * Math.Sqrt(Math.Max(0, 1 - n.X * n.X)), Radius * Math.Sqrt(Math.Max(0, 1 - n.Y * n.Y)), Radius * Math.Sqrt(Math.Max(0, 1 - n.Z * n.Z)));
				return new BoundingBox(Center - r, Center + r);
			}
		}

		public bool Transform(Transform xform)
		{
			Vector3d x = xform * (Plane.XAxis * Radius);
			Plane p = Plane;
			bool ok = p.Transform(xform);
			Plane = p;
			Radius = x.Length;
			return ok;
		}
	}

	public struct Line
	{
		public Line(Point3d from, Point3d to) { From = from; To = to; }
		public Line(Point3d start, Vector3d span) { From = start; To = start + span; }

		public Point3d From { get; set; }
		public Point3d To { get; set; }
		public Vector3d Direction => To - From;
		public double Length => Direction.Length;
		public bool IsValid => From != To;
		public BoundingBox BoundingBox => new BoundingBox(new[] { From, To });

		public Point3d PointAt(double t) => From + Direction * t;
	}

	public struct MeshFace : IEquatable<MeshFace>
	{
		public MeshFace(int a, int b, int c) { A = a; B = b; C = c; D = c; }
		public MeshFace(int a, int b, int c, int d) { A = a; B = b; C = c; D = d; }

		public int A { get; set; }
		public int B { get; set; }
		public int C { get; set; }
		public int D { get; set; }
		public bool IsQuad => C != D;
		public bool IsTriangle => C == D;

		public static bool operator ==(MeshFace a, MeshFace b) => a.A == b.A && a.B == b.B && a.C == b.C && a.D == b.D;
		public static bool operator !=(MeshFace a, MeshFace b) => !(a == b);
		public bool Equals(MeshFace other) => this == other;
		public override bool Equals(object obj) => obj is MeshFace f && this == f;
		public override int GetHashCode() => A ^ (B * 397) ^ (C * 7919) ^ (D * 104729);
		public override string ToString() => IsQuad ? "Q(" + A + "," + B + "," + C + "," + D + ")" : "T(" + A + "," + B + "," + C + ")";
	}

	public class MeshingParameters
	{
		public MeshingParameters() { }

		/// <summary>A new instance each call, so callers may change it.</summary>
		public static MeshingParameters Default => new MeshingParameters();

		public bool SimplePlanes { get; set; }
		public double MaximumEdgeLength { get; set; }
		public double MinimumEdgeLength { get; set; }
	}
}
