// Stand-in for RhinoCommon (Rhino 3D's SDK), not the real library: Rhino.Geometry.Mesh and its lists
// (Rhino.Geometry.Collections), holding vertices, faces, normals, colours and UVs for real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry.Collections;
using Rhino.Render;

namespace Rhino.Geometry
{
	public class Mesh : GeometryBase
	{
		public Mesh()
		{
			Vertices = new MeshVertexList();
			Faces = new MeshFaceList();
			Normals = new MeshVertexNormalList();
			VertexColors = new MeshVertexColorList();
			TextureCoordinates = new MeshTextureCoordinateList();
		}

		public MeshVertexList Vertices { get; }
		public MeshFaceList Faces { get; }
		public MeshVertexNormalList Normals { get; }
		public MeshVertexColorList VertexColors { get; }
		public MeshTextureCoordinateList TextureCoordinates { get; }

		public override bool IsValid
		{
			get
			{
				if (Vertices.Count == 0 || Faces.Count == 0) return false;
				int n = Vertices.Count;
				foreach (MeshFace f in Faces.items)
					if (f.A < 0 || f.B < 0 || f.C < 0 || f.D < 0 || f.A >= n || f.B >= n || f.C >= n || f.D >= n) return false;
				return true;
			}
		}

		public Mesh DuplicateMesh()
		{
			Mesh m = new Mesh();
			m.Append(this);
			return m;
		}

		public override GeometryBase Duplicate() => DuplicateMesh();

		/// <summary>Adds the other mesh's vertices and faces (indices shifted). Normals, colours and UVs stay only where both meshes have them for every vertex.</summary>
		public void Append(Mesh other)
		{
			if (other == null) return;
			int offset = Vertices.Count;
			int n = other.Vertices.Count;
			Merge(Normals.items, other.Normals.items, offset, n);
			Merge(VertexColors.items, other.VertexColors.items, offset, n);
			Merge(TextureCoordinates.items, other.TextureCoordinates.items, offset, n);
			Vertices.items.AddRange(other.Vertices.items);
			foreach (MeshFace f in other.Faces.items)
				Faces.items.Add(new MeshFace(f.A + offset, f.B + offset, f.C + offset, f.D + offset));
		}

		static void Merge<T>(List<T> mine, List<T> theirs, int offset, int n)
		{
			if (mine.Count == offset && theirs.Count == n)
				mine.AddRange(theirs);
			else
				mine.Clear();
		}

		public void Append(IEnumerable<Mesh> meshes)
		{
			if (meshes == null) return;
			foreach (Mesh m in meshes) Append(m);
		}

		/// <summary>Vertex normals as the area-weighted sum of the normals of the faces around each vertex.</summary>
		public bool RebuildNormals()
		{
			if (Vertices.Count == 0) return false;
			Vector3d[] sum = new Vector3d[Vertices.Count];
			foreach (MeshFace f in Faces.items)
			{
				Point3d a = Vertices[f.A], b = Vertices[f.B], c = Vertices[f.C], d = Vertices[f.D];
				// The cross product of the diagonals is twice the area-weighted normal (a triangle has d == c).
				Vector3d n = Vector3d.CrossProduct(c - a, d - b);
				if (f.IsTriangle) n = Vector3d.CrossProduct(b - a, c - a);
				sum[f.A] += n; sum[f.B] += n; sum[f.C] += n;
				if (f.IsQuad) sum[f.D] += n;
			}
			Normals.items.Clear();
			foreach (Vector3d n in sum)
			{
				Vector3d u = n.Unit();
				Normals.items.Add(new Vector3f((float)u.X, (float)u.Y, (float)u.Z));
			}
			return true;
		}

		public override bool Transform(Transform xform)
		{
			for (int i = 0; i < Vertices.Count; i++)
			{
				Point3d p = xform * (Point3d)Vertices[i];
				Vertices[i] = new Point3f((float)p.X, (float)p.Y, (float)p.Z);
			}
			for (int i = 0; i < Normals.Count; i++)
			{
				Vector3d n = (xform * (Vector3d)Normals[i]).Unit();
				Normals[i] = new Vector3f((float)n.X, (float)n.Y, (float)n.Z);
			}
			return true;
		}

		public override BoundingBox GetBoundingBox(bool accurate)
		{
			BoundingBox b = new BoundingBox();
			foreach (Point3f p in Vertices.items) b.Union(p);
			return b;
		}

		/// <summary>Each side of the box is its own grid of quads (x/y/z divisions, at least 1), with per-side UVs and normals.</summary>
		public static Mesh CreateFromBox(Box box, int xCount, int yCount, int zCount)
		{
			if (!box.IsValid) return null;
			int nx = Math.Max(1, xCount), ny = Math.Max(1, yCount), nz = Math.Max(1, zCount);
			Point3d[] c = box.GetCorners();
			Mesh mesh = new Mesh();
			mesh.AddGrid(c[0], c[3], c[2], c[1], ny, nx); // bottom
			mesh.AddGrid(c[4], c[5], c[6], c[7], nx, ny); // top
			mesh.AddGrid(c[0], c[1], c[5], c[4], nx, nz); // front
			mesh.AddGrid(c[1], c[2], c[6], c[5], ny, nz); // right
			mesh.AddGrid(c[2], c[3], c[7], c[6], nx, nz); // back
			mesh.AddGrid(c[3], c[0], c[4], c[7], ny, nz); // left
			mesh.RebuildNormals();
			return mesh;
		}

		// A bilinear grid over p0 (u=0,v=0), p1 (u=1), p2 (u=1,v=1), p3 (v=1), nu by nv quads.
		void AddGrid(Point3d p0, Point3d p1, Point3d p2, Point3d p3, int nu, int nv)
		{
			int start = Vertices.Count;
			for (int j = 0; j <= nv; j++)
			{
				double v = (double)j / nv;
				for (int i = 0; i <= nu; i++)
				{
					double u = (double)i / nu;
					Point3d p = p0 * ((1 - u) * (1 - v)) + p1 * (u * (1 - v)) + p2 * (u * v) + p3 * ((1 - u) * v);
					Vertices.Add(p);
					TextureCoordinates.Add(new Point2f((float)u, (float)v));
				}
			}
			for (int j = 0; j < nv; j++)
				for (int i = 0; i < nu; i++)
				{
					int a = start + j * (nu + 1) + i;
					Faces.AddFace(a, a + 1, a + nu + 2, a + nu + 1);
				}
		}

		/// <summary>A plane surface gives one quad; other surfaces give null.</summary>
		public static Mesh CreateFromSurface(Surface surface, MeshingParameters parameters)
		{
			if (!(surface is PlaneSurface ps) || !ps.IsValid) return null;
			Point3d[] c = ps.Corners();
			Mesh mesh = new Mesh();
			mesh.AddGrid(c[0], c[1], c[2], c[3], 1, 1);
			mesh.RebuildNormals();
			return mesh;
		}

		/// <summary>Plain meshing: the mesh the Brep holds, copied.</summary>
		public static Mesh[] CreateFromBrep(Brep brep, MeshingParameters meshingParameters)
		{
			if (brep?.shape == null) return null;
			return new[] { brep.shape.DuplicateMesh() };
		}

		/// <summary>Sets one UV per vertex from the mapping (planar), then applies the mapping's UvwTransform.</summary>
		public bool SetTextureCoordinates(TextureMapping tm, Transform xf, bool lazy)
		{
			if (tm == null) return false;
			Point3d[] uvw = tm.Evaluate(this, xf);
			TextureCoordinates.items.Clear();
			foreach (Point3d t in uvw)
			{
				Point3d p = tm.UvwTransform * t;
				TextureCoordinates.items.Add(new Point2f((float)p.X, (float)p.Y));
			}
			return true;
		}

		/// <summary>
		/// Colours each vertex with the bitmap pixel at its texture coordinate (made from the mapping if the mesh
		/// has none) moved by xform; coordinates outside 0..1 wrap.
		/// </summary>
		public bool CreateVertexColorsFromBitmap(RhinoDoc doc, TextureMapping mapping, Transform xform, Bitmap bitmap)
		{
			if (bitmap == null || Vertices.Count == 0) return false;
			Point3d[] uv;
			if (TextureCoordinates.Count == Vertices.Count)
				uv = TextureCoordinates.items.Select(t => new Point3d(t.X, t.Y, 0)).ToArray();
			else if (mapping != null)
				uv = mapping.Evaluate(this, Rhino.Geometry.Transform.Identity);
			else
				return false;
			int w = bitmap.Width, h = bitmap.Height;
			VertexColors.items.Clear();
			foreach (Point3d t in uv)
			{
				Point3d p = xform * t;
				double u = Wrap(p.X), v = Wrap(p.Y);
				int px = Math.Min(w - 1, (int)(u * w));
				int py = Math.Min(h - 1, (int)((1 - v) * h));
				VertexColors.items.Add(bitmap.GetPixel(px, py));
			}
			return true;
		}

		static double Wrap(double t) => t >= 0 && t <= 1 ? t : t - Math.Floor(t);
	}
}

namespace Rhino.Geometry.Collections
{
	public class MeshVertexList : IEnumerable<Point3f>
	{
		internal readonly List<Point3f> items = new List<Point3f>();

		public int Count => items.Count;

		public Point3f this[int index]
		{
			get => items[index];
			set => items[index] = value;
		}

		public int Add(Point3d vertex) => Add(vertex.X, vertex.Y, vertex.Z);

		public int Add(double x, double y, double z)
		{
			items.Add(new Point3f((float)x, (float)y, (float)z));
			return items.Count - 1;
		}

		public int Add(float x, float y, float z) => Add((double)x, y, z);

		public void Clear() => items.Clear();

		public Point3d[] ToPoint3dArray() => items.Select(p => (Point3d)p).ToArray();

		/// <summary>x, y, z of each vertex in order.</summary>
		public float[] ToFloatArray() => items.SelectMany(p => new[] { p.X, p.Y, p.Z }).ToArray();

		public IEnumerator<Point3f> GetEnumerator() => items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class MeshFaceList : IEnumerable<MeshFace>
	{
		internal readonly List<MeshFace> items = new List<MeshFace>();

		public int Count => items.Count;
		public int QuadCount => items.Count(f => f.IsQuad);
		public int TriangleCount => items.Count(f => f.IsTriangle);

		public MeshFace this[int index]
		{
			get => items[index];
			set => items[index] = value;
		}

		public int AddFace(MeshFace face)
		{
			items.Add(face);
			return items.Count - 1;
		}

		public int AddFace(int vertex1, int vertex2, int vertex3) => AddFace(new MeshFace(vertex1, vertex2, vertex3));

		public int AddFace(int vertex1, int vertex2, int vertex3, int vertex4) => AddFace(new MeshFace(vertex1, vertex2, vertex3, vertex4));

		public void Clear() => items.Clear();

		// Each face as triangles: a quad (a,b,c,d) gives (a,b,c) and (a,c,d).
		internal IEnumerable<int[]> Triangles()
		{
			foreach (MeshFace f in items)
			{
				yield return new[] { f.A, f.B, f.C };
				if (f.IsQuad) yield return new[] { f.A, f.C, f.D };
			}
		}

		/// <summary>asTriangles: 3 indices per triangle, quads split in two; otherwise 4 indices per face (a triangle repeats c).</summary>
		public int[] ToIntArray(bool asTriangles)
		{
			if (asTriangles) return Triangles().SelectMany(t => t).ToArray();
			return items.SelectMany(f => new[] { f.A, f.B, f.C, f.D }).ToArray();
		}

		public IEnumerator<MeshFace> GetEnumerator() => items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class MeshVertexNormalList : IEnumerable<Vector3f>
	{
		internal readonly List<Vector3f> items = new List<Vector3f>();

		public int Count => items.Count;

		public Vector3f this[int index]
		{
			get => items[index];
			set => items[index] = value;
		}

		public int Add(Vector3d normal) => Add(normal.X, normal.Y, normal.Z);

		public int Add(double x, double y, double z)
		{
			items.Add(new Vector3f((float)x, (float)y, (float)z));
			return items.Count - 1;
		}

		public void Clear() => items.Clear();

		public float[] ToFloatArray() => items.SelectMany(n => new[] { n.X, n.Y, n.Z }).ToArray();

		public IEnumerator<Vector3f> GetEnumerator() => items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class MeshVertexColorList : IEnumerable<Color>
	{
		internal readonly List<Color> items = new List<Color>();

		public int Count => items.Count;

		public Color this[int index]
		{
			get => items[index];
			set => items[index] = value;
		}

		public int Add(int red, int green, int blue) => Add(Color.FromArgb(red, green, blue));

		public int Add(Color color)
		{
			items.Add(color);
			return items.Count - 1;
		}

		public void Clear() => items.Clear();

		public IEnumerator<Color> GetEnumerator() => items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class MeshTextureCoordinateList : IEnumerable<Point2f>
	{
		internal readonly List<Point2f> items = new List<Point2f>();

		public int Count => items.Count;

		public Point2f this[int index]
		{
			get => items[index];
			set => items[index] = value;
		}

		public int Add(Point2f tc)
		{
			items.Add(tc);
			return items.Count - 1;
		}

		public int Add(double s, double t) => Add(new Point2f((float)s, (float)t));

		public void Clear() => items.Clear();

		/// <summary>u, v of each vertex in order.</summary>
		public float[] ToFloatArray() => items.SelectMany(t => new[] { t.X, t.Y }).ToArray();

		public IEnumerator<Point2f> GetEnumerator() => items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
