// Stand-in for RhinoCommon (Rhino 3D's SDK), not the real library: Rhino.DocObjects (document objects,
// attributes, layers, materials, textures, named views), plain data holders written from the plug-in's calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Display;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Render;

namespace Rhino.DocObjects
{
	[Flags]
	public enum ObjectType : uint
	{
		None = 0,
		Point = 1,
		PointSet = 2,
		Curve = 4,
		Surface = 8,
		Brep = 0x10,
		Mesh = 0x20,
		ClipPlane = 0x20000,
		AnyObject = 0xFFFFFFFF,
	}

	public enum ObjectPlotWeightSource { PlotWeightFromLayer = 0, PlotWeightFromObject = 1, PlotWeightFromParent = 3 }

	public enum ObjectPlotColorSource { PlotColorFromLayer = 0, PlotColorFromObject = 1, PlotColorFromDisplay = 2, PlotColorFromParent = 3 }

	public enum ObjectMaterialSource { MaterialFromLayer = 0, MaterialFromObject = 1, MaterialFromParent = 3 }

	public enum ObjectColorSource { ColorFromLayer = 0, ColorFromObject = 1, ColorFromMaterial = 2, ColorFromParent = 3 }

	public enum TextureType { None = 0, Bitmap = 1, Diffuse = 1, Bump = 2, Transparency = 3, Opacity = 3 }

	/// <summary>An object in a document: geometry, attributes, an id, texture mappings by channel.</summary>
	public class RhinoObject
	{
		readonly SortedDictionary<int, KeyValuePair<TextureMapping, Transform>> mappings = new SortedDictionary<int, KeyValuePair<TextureMapping, Transform>>();
		int selected;
		bool highlighted;

		public RhinoObject(GeometryBase geometry, ObjectAttributes attributes)
		{
			Geometry = geometry;
			Attributes = attributes ?? new ObjectAttributes();
			Id = Guid.NewGuid();
		}

		public Guid Id { get; internal set; }
		public GeometryBase Geometry { get; }
		public ObjectAttributes Attributes { get; set; }
		public RhinoDoc Document { get; internal set; }
		public bool IsDeleted { get; internal set; }
		public bool IsValid => Geometry != null && Geometry.IsValid && !IsDeleted;

		public virtual ObjectType ObjectType
		{
			get
			{
				switch (Geometry)
				{
					case Mesh _: return ObjectType.Mesh;
					case Brep _: return ObjectType.Brep;
					case Surface _: return ObjectType.Surface;
					case Curve _: return ObjectType.Curve;
					case PointCloud _: return ObjectType.PointSet;
					default: return ObjectType.None;
				}
			}
		}

		/// <summary>The document material at Attributes.MaterialIndex, or Material.DefaultMaterial (index -1).</summary>
		public Material GetMaterial(bool frontMaterial)
		{
			// This stub reads only Attributes.MaterialIndex and ignores both frontMaterial and
			// MaterialSource, unlike Rhino, which picks the material by the attributes' material
			// source. When there is no document, the stub falls back to DefaultMaterial, whereas
			// Rhino returns null.
			return Document?.Materials.FindIndex(Attributes.MaterialIndex) ?? Material.DefaultMaterial;
		}

		public bool SetTextureMapping(int channel, TextureMapping tm) => SetTextureMapping(channel, tm, Transform.Identity);

		public bool SetTextureMapping(int channel, TextureMapping tm, Transform objectTransform)
		{
			if (tm == null) return mappings.Remove(channel);
			mappings[channel] = new KeyValuePair<TextureMapping, Transform>(tm, objectTransform);
			return true;
		}

		public bool HasTextureMapping() => mappings.Count > 0;

		public int[] GetTextureChannels() => mappings.Keys.ToArray();

		public TextureMapping GetTextureMapping(int channel) => mappings.TryGetValue(channel, out var m) ? m.Key : null;

		public TextureMapping GetTextureMapping(int channel, out Transform objectTransform)
		{
			if (mappings.TryGetValue(channel, out var m))
			{
				objectTransform = m.Value;
				return m.Key;
			}
			objectTransform = Transform.Identity;
			return null;
		}

		/// <summary>Selects or unselects; returns the new IsSelected value.</summary>
		public int Select(bool on)
		{
			selected = on ? 2 : 0;
			return selected;
		}

		/// <summary>0 not selected, 2 selected.</summary>
		public int IsSelected(bool checkSubObjects) => selected;

		public bool Highlight(bool enable)
		{
			highlighted = enable;
			return true;
		}

		public int IsHighlighted(bool checkSubObjects) => highlighted ? 2 : 0;
	}

	public class ClippingPlaneObject : RhinoObject
	{
		public ClippingPlaneObject(ClippingPlaneSurface geometry, ObjectAttributes attributes) : base(geometry, attributes) { }

		public ClippingPlaneSurface ClippingPlaneGeometry => (ClippingPlaneSurface)Geometry;

		public override ObjectType ObjectType => ObjectType.ClipPlane;
	}

	public class ObjectAttributes
	{
		public string Name { get; set; }
		public int LayerIndex { get; set; }
		public int MaterialIndex { get; set; } = -1;
		public ObjectMaterialSource MaterialSource { get; set; } = ObjectMaterialSource.MaterialFromLayer;
		public ObjectColorSource ColorSource { get; set; } = ObjectColorSource.ColorFromLayer;
		public Color ObjectColor { get; set; } = Color.Black;
		public ObjectPlotWeightSource PlotWeightSource { get; set; } = ObjectPlotWeightSource.PlotWeightFromLayer;
		public double PlotWeight { get; set; }
		public ObjectPlotColorSource PlotColorSource { get; set; } = ObjectPlotColorSource.PlotColorFromLayer;
		public Color PlotColor { get; set; } = Color.Black;

		public ObjectAttributes Duplicate() => (ObjectAttributes)MemberwiseClone();
	}

	public class Layer
	{
		public string Name { get; set; }
		public int Index { get; internal set; } = -1;
		public Guid Id { get; } = Guid.NewGuid();
		public Color Color { get; set; } = Color.Black;
		public Color PlotColor { get; set; } = Color.Black;
		public double PlotWeight { get; set; }
	}

	public class Material
	{
		readonly List<Texture> textures = new List<Texture>();

		public Material() { }

		/// <summary>The material of objects that have none (index -1).</summary>
		public static Material DefaultMaterial { get; } = new Material { Name = "Default" };

		public int Index { get; internal set; } = -1;
		public bool IsValid => true;
		public string Name { get; set; }
		public Guid Id { get; } = Guid.NewGuid();
		public Guid RenderMaterialInstanceId { get; set; }

		public Color DiffuseColor { get; set; } = Color.FromArgb(128, 128, 128);
		public Color EmissionColor { get; set; } = Color.Black;
		public Color TransparentColor { get; set; } = Color.Black;
		public Color SpecularColor { get; set; } = Color.White;
		public double Transparency { get; set; }
		public double Reflectivity { get; set; }
		public double Shine { get; set; }
		public double ReflectionGlossiness { get; set; }
		public double IndexOfRefraction { get; set; } = 1.0;

		Texture GetTexture(TextureType type) => textures.FirstOrDefault(t => t.TextureType == type);

		bool SetTexture(Texture texture, TextureType type)
		{
			textures.RemoveAll(t => t.TextureType == type);
			if (texture == null) return false;
			texture.TextureType = type;
			textures.Add(texture);
			return true;
		}

		public Texture GetBitmapTexture() => GetTexture(TextureType.Bitmap);
		public Texture GetBumpTexture() => GetTexture(TextureType.Bump);
		public Texture GetTransparencyTexture() => GetTexture(TextureType.Transparency);

		public bool SetBitmapTexture(string filename) => SetTexture(new Texture { FileName = filename }, TextureType.Bitmap);
		public bool SetBitmapTexture(Texture texture) => SetTexture(texture, TextureType.Bitmap);
		public bool SetBumpTexture(string filename) => SetTexture(new Texture { FileName = filename }, TextureType.Bump);
		public bool SetBumpTexture(Texture texture) => SetTexture(texture, TextureType.Bump);
		public bool SetTransparencyTexture(string filename) => SetTexture(new Texture { FileName = filename }, TextureType.Transparency);
		public bool SetTransparencyTexture(Texture texture) => SetTexture(texture, TextureType.Transparency);

		public Texture[] GetTextures() => textures.ToArray();
	}

	/// <summary>A physically based view of a Material (made by RenderMaterial.ConvertToPhysicallyBased).</summary>
	public class PhysicallyBasedMaterial
	{
		public PhysicallyBasedMaterial(Material material) { Material = material; }

		public Material Material { get; }
		public Color4f BaseColor => new Color4f(Material.DiffuseColor);
		public Color4f Emission => new Color4f(Material.EmissionColor);
		public double Opacity => 1.0 - Material.Transparency;
		public double OpacityIOR => Material.IndexOfRefraction;

		public Texture[] GetTextures() => Material.GetTextures();
	}

	/// <summary>A bitmap file used by a material channel.</summary>
	public class Texture
	{
		double blendConstant = 1, blendA0, blendA1, blendA2, blendA3;

		public Texture() { }

		public string FileName { get; set; }

		/// <summary>A new reference each call (callers dispose it).</summary>
		public FileReference FileReference
		{
			get => new FileReference(FileName);
			set => FileName = value?.FullPath;
		}

		public TextureType TextureType { get; set; } = TextureType.Bitmap;
		public bool Enabled { get; set; } = true;
		public Guid Id { get; } = Guid.NewGuid();
		public bool IsValid => !string.IsNullOrEmpty(FileName);

		public bool GetAlphaBlendValues(out double constant, out double a0, out double a1, out double a2, out double a3)
		{
			constant = blendConstant;
			a0 = blendA0;
			a1 = blendA1;
			a2 = blendA2;
			a3 = blendA3;
			return true;
		}

		public void SetAlphaBlendValues(double constant, double a0, double a1, double a2, double a3)
		{
			blendConstant = constant;
			blendA0 = a0;
			blendA1 = a1;
			blendA2 = a2;
			blendA3 = a3;
		}
	}

	/// <summary>A named view: a name and a camera.</summary>
	public class ViewInfo
	{
		public ViewInfo() : this(null, new ViewportInfo()) { }

		public ViewInfo(string name, ViewportInfo viewport)
		{
			Name = name;
			Viewport = viewport ?? new ViewportInfo();
			NamedViewId = Guid.NewGuid();
		}

		public string Name { get; set; }
		public ViewportInfo Viewport { get; }
		public Guid NamedViewId { get; }
	}

	/// <summary>A camera: location, direction, up and 35mm lens length (same frame rules as RhinoViewport).</summary>
	public class ViewportInfo
	{
		internal readonly Camera camera = new Camera();

		public ViewportInfo() { }

		public ViewportInfo(RhinoViewport rhinoViewport)
		{
			camera.CopyFrom(rhinoViewport.camera);
		}

		public Point3d CameraLocation => camera.Location;
		public Vector3d CameraDirection => camera.Direction;
		public Vector3d CameraUp => camera.Up;
		public Vector3d CameraX => camera.X;
		public Vector3d CameraY => camera.Y;
		public Vector3d CameraZ => camera.Z;

		public double Camera35mmLensLength
		{
			get => camera.LensLength;
			set => camera.LensLength = value;
		}

		public bool SetCameraLocation(Point3d location)
		{
			camera.Location = location;
			return true;
		}

		public bool SetCameraDirection(Vector3d direction)
		{
			if (direction.Length == 0) return false;
			camera.Direction = direction;
			return true;
		}

		public bool SetCameraUp(Vector3d up)
		{
			if (up.Length == 0) return false;
			camera.Up = up;
			return true;
		}

		/// <summary>Half view angles in radians of a 36 x 24 mm frame behind the lens.</summary>
		public bool GetCameraAngles(out double halfDiagonalAngle, out double halfVerticalAngle, out double halfHorizontalAngle)
		{
			return camera.GetAngles(out halfDiagonalAngle, out halfVerticalAngle, out halfHorizontalAngle);
		}
	}

	public class RhinoObjectEventArgs : EventArgs
	{
		public RhinoObjectEventArgs(RhinoObject theObject) { TheObject = theObject; }

		public RhinoObject TheObject { get; }
		public Guid ObjectId => TheObject.Id;
	}

	public class RhinoTransformObjectsEventArgs : EventArgs
	{
		public RhinoTransformObjectsEventArgs(RhinoObject[] objects, Transform transform)
		{
			Objects = objects;
			Transform = transform;
		}

		public RhinoObject[] Objects { get; }
		public int ObjectCount => Objects.Length;
		public Transform Transform { get; }
	}
}
