// Stand-in for RhinoCommon (Rhino 3D's SDK), not the real library: Rhino.Render (sun, render materials,
// texture mappings), plain data holders written from the plug-in's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Render
{
	public class RenderPropertyChangedEvent : EventArgs
	{
		public RenderPropertyChangedEvent(RhinoDoc document, int context)
		{
			Document = document;
			Context = context;
		}

		public RhinoDoc Document { get; }
		public int Context { get; }
	}

	/// <summary>The document sun: settings and a UTC date-time. Changed is raised by RaiseChanged.</summary>
	public class Sun
	{
		DateTime utc = new DateTime(2020, 6, 21, 12, 0, 0, DateTimeKind.Utc);

		internal Sun(RhinoDoc document) { Document = document; }

		public RhinoDoc Document { get; }
		public bool Enabled { get; set; }
		public bool ManualControl { get; set; }
		public bool DaylightSaving { get; set; }
		public int DaylightSavingMinutes { get; set; } = 60;
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		/// <summary>Degrees from the world x axis to north.</summary>
		public double North { get; set; } = 90;
		/// <summary>Hours from UTC.</summary>
		public double TimeZone { get; set; }

		/// <summary>Utc, or the sun's local time (TimeZone plus daylight saving) for Local and Unspecified.</summary>
		public DateTime GetDateTime(DateTimeKind kind)
		{
			if (kind == DateTimeKind.Utc) return utc;
			DateTime local = utc.AddHours(TimeZone);
			if (DaylightSaving) local = local.AddMinutes(DaylightSavingMinutes);
			return DateTime.SpecifyKind(local, kind);
		}

		public void SetDateTime(DateTime time, DateTimeKind kind)
		{
			if (kind == DateTimeKind.Utc)
			{
				utc = DateTime.SpecifyKind(time, DateTimeKind.Utc);
				return;
			}
			DateTime t = time.AddHours(-TimeZone);
			if (DaylightSaving) t = t.AddMinutes(-DaylightSavingMinutes);
			utc = DateTime.SpecifyKind(t, DateTimeKind.Utc);
		}

		public static event EventHandler<RenderPropertyChangedEvent> Changed;

		/// <summary>Raises the static Changed event, as Rhino does after a sun edit.</summary>
		public void RaiseChanged()
		{
			Changed?.Invoke(this, new RenderPropertyChangedEvent(Document, 0));
		}
	}

	public class RenderTexture
	{
		public enum TextureGeneration { Allow = 0, Disallow = 1, Skip = 2 }
	}

	/// <summary>A render material bound to a document Material (RenderMaterialInstanceId links the two).</summary>
	public class RenderMaterial
	{
		readonly Material material;

		RenderMaterial(Material material)
		{
			this.material = material;
			Id = material.RenderMaterialInstanceId != Guid.Empty ? material.RenderMaterialInstanceId : Guid.NewGuid();
			material.RenderMaterialInstanceId = Id;
		}

		/// <summary>Makes a render material from a Material and sets the material's RenderMaterialInstanceId to it.</summary>
		public static RenderMaterial CreateBasicMaterial(Material material)
		{
			return material == null ? null : new RenderMaterial(material);
		}

		public Guid Id { get; }
		public string Name
		{
			get => SimulatedMaterial.Name;
			set => SimulatedMaterial.Name = value;
		}
		/// <summary>The document material linked to this render material (the one it was made from until it is in a document).</summary>
		public Material SimulatedMaterial => Document?.Materials.FirstOrDefault(m => m.RenderMaterialInstanceId == Id) ?? material;
		public RhinoDoc Document { get; internal set; }

		/// <summary>Number of document objects whose material (Attributes.MaterialIndex) is linked to this render material.</summary>
		public int UseCount()
		{
			if (Document == null) return 0;
			return Document.Objects.Count(o => !o.IsDeleted && Document.Materials.FindIndex(o.Attributes.MaterialIndex)?.RenderMaterialInstanceId == Id);
		}

		public PhysicallyBasedMaterial ConvertToPhysicallyBased(RenderTexture.TextureGeneration tg)
		{
			return new PhysicallyBasedMaterial(SimulatedMaterial);
		}
	}

	public class RenderMaterialTable : IEnumerable<RenderMaterial>
	{
		readonly List<RenderMaterial> items = new List<RenderMaterial>();
		readonly RhinoDoc document;

		internal RenderMaterialTable(RhinoDoc document) { this.document = document; }

		public int Count => items.Count;

		public bool Add(RenderMaterial material)
		{
			if (material == null || items.Contains(material)) return false;
			material.Document = document;
			items.Add(material);
			return true;
		}

		public bool Remove(RenderMaterial material) => items.Remove(material);

		public IEnumerator<RenderMaterial> GetEnumerator() => items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public enum TextureMappingType { None = 0, SurfaceParameters = 1, PlaneMapping = 2 }

	/// <summary>How texture coordinates are made: surface parameters (kept or planar over the bounding box) or a plane.</summary>
	public class TextureMapping
	{
		Plane plane;
		Interval dx, dy, dz;

		TextureMapping(TextureMappingType type) { MappingType = type; }

		public TextureMappingType MappingType { get; }
		public Guid Id { get; } = Guid.NewGuid();
		public Transform UvwTransform { get; set; } = Transform.Identity;

		public static TextureMapping CreateSurfaceParameterMapping() => new TextureMapping(TextureMappingType.SurfaceParameters);

		/// <summary>u, v, w are the plane coordinates scaled so each interval spans 0..1.</summary>
		public static TextureMapping CreatePlaneMapping(Plane plane, Interval dx, Interval dy, Interval dz)
		{
			return new TextureMapping(TextureMappingType.PlaneMapping) { plane = plane, dx = dx, dy = dy, dz = dz };
		}

		static double Normalize(double t, Interval i) => i.Length != 0 ? (t - i.T0) / i.Length : t - i.T0;

		// Raw (before UvwTransform) u, v, w of each vertex of the mesh moved by xf.
		internal Point3d[] Evaluate(Mesh mesh, Transform xf)
		{
			int n = mesh.Vertices.Count;
			Point3d[] result = new Point3d[n];
			if (MappingType == TextureMappingType.PlaneMapping)
			{
				for (int i = 0; i < n; i++)
				{
					Vector3d d = (xf * (Point3d)mesh.Vertices[i]) - plane.Origin;
					result[i] = new Point3d(Normalize(d * plane.XAxis, dx), Normalize(d * plane.YAxis, dy), Normalize(d * plane.ZAxis, dz));
				}
				return result;
			}
			if (mesh.TextureCoordinates.Count == n)
			{
				for (int i = 0; i < n; i++) result[i] = new Point3d(mesh.TextureCoordinates[i].X, mesh.TextureCoordinates[i].Y, 0);
				return result;
			}
			BoundingBox box = new BoundingBox();
			for (int i = 0; i < n; i++) box.Union(xf * (Point3d)mesh.Vertices[i]);
			Interval bx = new Interval(box.Min.X, box.Max.X), by = new Interval(box.Min.Y, box.Max.Y);
			for (int i = 0; i < n; i++)
			{
				Point3d p = xf * (Point3d)mesh.Vertices[i];
				result[i] = new Point3d(Normalize(p.X, bx), Normalize(p.Y, by), 0);
			}
			return result;
		}
	}
}
