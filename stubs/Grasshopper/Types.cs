// Stand-in for Grasshopper's goo types (Grasshopper.Kernel.Types), not the real library: each goo
// holds one value; casts cover the value itself, goo types and plain numeric conversions.
using System;
using System.Globalization;
using GH_IO;
using GH_IO.Serialization;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
	public interface IGH_GooProxy
	{
	}

	public interface IGH_Goo : GH_ISerializable
	{
		bool IsValid { get; }
		string IsValidWhyNot { get; }
		string TypeName { get; }
		string TypeDescription { get; }
		IGH_Goo Duplicate();
		IGH_GooProxy EmitProxy();
		bool CastFrom(object source);
		bool CastTo<T>(out T target);
		object ScriptVariable();
		string ToString();
	}

	public interface IGH_GeometricGoo : IGH_Goo
	{
		BoundingBox Boundingbox { get; }
		Guid ReferenceID { get; set; }
		bool IsReferencedGeometry { get; }
		IGH_GeometricGoo DuplicateGeometry();
	}

	public abstract class GH_Goo<T> : IGH_Goo
	{
		protected T m_value;

		protected GH_Goo() { }
		protected GH_Goo(T internal_data) { m_value = internal_data; }
		protected GH_Goo(GH_Goo<T> other) { m_value = other.m_value; }

		public virtual T Value { get => m_value; set => m_value = value; }

		/// <summary>
		/// In this stub, any non-null value counts as valid. Grasshopper instead leaves IsValid
		/// abstract, so each goo type defines its own rule.
		/// </summary>
		public virtual bool IsValid => m_value != null;
		public virtual string IsValidWhyNot => IsValid ? string.Empty : "No value";
		public abstract string TypeName { get; }
		public abstract string TypeDescription { get; }
		public abstract IGH_Goo Duplicate();
		public virtual IGH_GooProxy EmitProxy() => null;
		public virtual object ScriptVariable() => m_value;
		public override string ToString() => m_value == null ? "Null" : m_value.ToString();

		public virtual bool CastFrom(object source)
		{
			if (source is IGH_Goo goo && !(source is T)) source = goo.ScriptVariable();
			if (source is T t) { m_value = t; return true; }
			if (GH_Convert.TryNumeric(source, typeof(T), out object n)) { m_value = (T)n; return true; }
			return false;
		}

		public virtual bool CastTo<Q>(out Q target)
		{
			if (m_value is Q q) { target = q; return true; }
			if (this is Q self) { target = self; return true; }
			if (GH_Convert.TryNumeric(m_value, typeof(Q), out object n)) { target = (Q)n; return true; }
			target = default;
			return false;
		}

		public virtual bool Write(GH_IWriter writer) => true;
		public virtual bool Read(GH_IReader reader) => true;
	}

	public abstract class GH_GeometricGoo<T> : GH_Goo<T>, IGH_GeometricGoo
	{
		protected GH_GeometricGoo() { }
		protected GH_GeometricGoo(T internal_data) : base(internal_data) { }

		public abstract BoundingBox Boundingbox { get; }
		public virtual Guid ReferenceID { get; set; }
		public virtual bool IsReferencedGeometry => ReferenceID != Guid.Empty;
		public abstract IGH_GeometricGoo DuplicateGeometry();
		public override IGH_Goo Duplicate() => DuplicateGeometry();
	}

	public class GH_Number : GH_Goo<double>
	{
		public GH_Number() { }
		public GH_Number(double value) : base(value) { }
		public override bool IsValid => !double.IsNaN(m_value);
		public override string TypeName => "Number";
		public override string TypeDescription => "A double precision number";
		public override IGH_Goo Duplicate() => new GH_Number(m_value);
		public override string ToString() => m_value.ToString(CultureInfo.InvariantCulture);
	}

	public class GH_Integer : GH_Goo<int>
	{
		public GH_Integer() { }
		public GH_Integer(int value) : base(value) { }
		public override bool IsValid => true;
		public override string TypeName => "Integer";
		public override string TypeDescription => "A 32-bit integer";
		public override IGH_Goo Duplicate() => new GH_Integer(m_value);
	}

	public class GH_Boolean : GH_Goo<bool>
	{
		public GH_Boolean() { }
		public GH_Boolean(bool value) : base(value) { }
		public override bool IsValid => true;
		public override string TypeName => "Boolean";
		public override string TypeDescription => "A true or false value";
		public override IGH_Goo Duplicate() => new GH_Boolean(m_value);
	}

	public class GH_String : GH_Goo<string>
	{
		public GH_String() { }
		public GH_String(string value) : base(value) { }
		public override string TypeName => "Text";
		public override string TypeDescription => "A text";
		public override IGH_Goo Duplicate() => new GH_String(m_value);
	}

	public class GH_Transform : GH_Goo<Transform>
	{
		public GH_Transform() { m_value = Transform.Identity; }
		public GH_Transform(Transform t) : base(t) { }
		public override bool IsValid => true;
		public override string TypeName => "Transform";
		public override string TypeDescription => "A transformation matrix";
		public override IGH_Goo Duplicate() => new GH_Transform(m_value);
	}

	public class GH_MeshingParameters : GH_Goo<MeshingParameters>
	{
		public GH_MeshingParameters() { }
		public GH_MeshingParameters(MeshingParameters value) : base(value) { }
		public override string TypeName => "Mesh Settings";
		public override string TypeDescription => "Mesh settings";
		public override IGH_Goo Duplicate() => new GH_MeshingParameters(m_value);
	}

	/// <summary>Wraps any value that has no goo type of its own.</summary>
	public class GH_ObjectWrapper : GH_Goo<object>
	{
		public GH_ObjectWrapper() { }
		public GH_ObjectWrapper(object value) : base(value) { }
		public override string TypeName => m_value == null ? "Null" : m_value.GetType().Name;
		public override string TypeDescription => "A wrapped value";
		public override IGH_Goo Duplicate() => new GH_ObjectWrapper(m_value);
	}

	public class GH_Mesh : GH_GeometricGoo<Mesh>
	{
		public GH_Mesh() { }
		public GH_Mesh(Mesh mesh) : base(mesh) { }
		public override string TypeName => "Mesh";
		public override string TypeDescription => "A polygon mesh";
		public override BoundingBox Boundingbox => m_value == null ? BoundingBox.Empty : m_value.GetBoundingBox(true);
		public override IGH_GeometricGoo DuplicateGeometry() => new GH_Mesh((Mesh)m_value?.Duplicate()) { ReferenceID = ReferenceID };
	}

	public class GH_Curve : GH_GeometricGoo<Curve>
	{
		public GH_Curve() { }
		public GH_Curve(Curve curve) : base(curve) { }
		public override string TypeName => "Curve";
		public override string TypeDescription => "A curve";
		public override BoundingBox Boundingbox => m_value == null ? BoundingBox.Empty : m_value.GetBoundingBox(true);
		public override IGH_GeometricGoo DuplicateGeometry() => new GH_Curve((Curve)m_value?.Duplicate()) { ReferenceID = ReferenceID };

		public override bool CastFrom(object source)
		{
			if (source is IGH_Goo goo) source = goo.ScriptVariable();
			if (source is Polyline pl) { m_value = new PolylineCurve(pl); return true; }
			return base.CastFrom(source);
		}
	}

	public class GH_Brep : GH_GeometricGoo<Brep>
	{
		public GH_Brep() { }
		public GH_Brep(Brep brep) : base(brep) { }
		public override string TypeName => "Brep";
		public override string TypeDescription => "A boundary representation";
		public override BoundingBox Boundingbox => m_value == null ? BoundingBox.Empty : m_value.GetBoundingBox(true);
		public override IGH_GeometricGoo DuplicateGeometry() => new GH_Brep((Brep)m_value?.Duplicate()) { ReferenceID = ReferenceID };
	}

	public class GH_Surface : GH_GeometricGoo<Surface>
	{
		public GH_Surface() { }
		public GH_Surface(Surface surface) : base(surface) { }
		public override string TypeName => "Surface";
		public override string TypeDescription => "A surface";
		public override BoundingBox Boundingbox => m_value == null ? BoundingBox.Empty : m_value.GetBoundingBox(true);
		public override IGH_GeometricGoo DuplicateGeometry() => new GH_Surface((Surface)m_value?.Duplicate()) { ReferenceID = ReferenceID };
	}

	public class GH_Circle : GH_GeometricGoo<Circle>
	{
		public GH_Circle() { }
		public GH_Circle(Circle circle) : base(circle) { }
		public override bool IsValid => m_value.IsValid;
		public override string TypeName => "Circle";
		public override string TypeDescription => "A circle";
		public override BoundingBox Boundingbox => m_value.BoundingBox;
		public override IGH_GeometricGoo DuplicateGeometry() => new GH_Circle(m_value) { ReferenceID = ReferenceID };
	}

	public class GH_Plane : GH_GeometricGoo<Plane>
	{
		public GH_Plane() { }
		public GH_Plane(Plane plane) : base(plane) { }
		public override bool IsValid => m_value.IsValid;
		public override string TypeName => "Plane";
		public override string TypeDescription => "A plane";
		public override BoundingBox Boundingbox => new BoundingBox(new[] { m_value.Origin });
		public override IGH_GeometricGoo DuplicateGeometry() => new GH_Plane(m_value) { ReferenceID = ReferenceID };
	}

	public class GH_Box : GH_GeometricGoo<Box>
	{
		public GH_Box() { }
		public GH_Box(Box box) : base(box) { }
		public override bool IsValid => m_value.IsValid;
		public override string TypeName => "Box";
		public override string TypeDescription => "A box";
		public override BoundingBox Boundingbox => m_value.BoundingBox;
		public override IGH_GeometricGoo DuplicateGeometry() => new GH_Box(m_value) { ReferenceID = ReferenceID };
	}
}
