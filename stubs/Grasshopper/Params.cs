// Stand-in for Grasshopper's parameters (IGH_Param, GH_Param<T>, GH_PersistentParam<T> and the
// Param_* types), not the real library: a param holds persistent data (set by a user) and volatile
// data (collected from its sources or its persistent data, or set by its component).
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
	public interface IGH_Param : IGH_DocumentObject
	{
		bool Optional { get; set; }
		GH_DataMapping DataMapping { get; set; }
		bool MutableNickName { get; set; }
		GH_ParamAccess Access { get; set; }
		Type Type { get; }

		int SourceCount { get; }
		IList<IGH_Param> Sources { get; }
		IList<IGH_Param> Recipients { get; }
		void AddSource(IGH_Param source);
		void RemoveSource(IGH_Param source);
		void RemoveAllSources();

		IGH_Structure VolatileData { get; }
		int VolatileDataCount { get; }
		void ClearData();
		/// <summary>Puts one value (wrapped into goo) at path and index of the volatile data.</summary>
		void AddVolatileData(GH_Path path, int index, object data);
		/// <summary>Replaces the persistent data with these values, in branch {0}.</summary>
		void SetPersistentData(params object[] values);
		void ClearPersistentData();
		/// <summary>Fills the volatile data from the sources, else from the persistent data.</summary>
		void CollectData();
	}

	internal interface IGH_ParamLinks
	{
		void AddRecipient(IGH_Param p);
		void RemoveRecipient(IGH_Param p);
		GH_DocumentObject Owner { get; set; }
	}

	public abstract class GH_Param<T> : GH_ActiveObject, IGH_Param, IGH_ParamLinks where T : class, IGH_Goo
	{
		private readonly List<IGH_Param> sources = new List<IGH_Param>();
		private readonly List<IGH_Param> recipients = new List<IGH_Param>();
		protected GH_Structure<T> m_data = new GH_Structure<T>();
		protected GH_Structure<T> m_persistent = new GH_Structure<T>();

		protected GH_Param(string name, string nickname, string description, string category, string subcategory, GH_ParamAccess access)
			: base(name, nickname, description, category, subcategory)
		{
			Access = access;
		}

		protected GH_Param(string name, string nickname, string description, string category, string subcategory)
			: this(name, nickname, description, category, subcategory, GH_ParamAccess.item) { }

		public bool Optional { get; set; }
		public GH_DataMapping DataMapping { get; set; }
		public bool MutableNickName { get; set; } = true;
		public GH_ParamAccess Access { get; set; }
		public Type Type => typeof(T);
		public virtual string TypeName => typeof(T).Name;

		public int SourceCount { get { lock (sources) return sources.Count; } }
		public IList<IGH_Param> Sources { get { lock (sources) return sources.ToList(); } }
		public IList<IGH_Param> Recipients { get { lock (recipients) return recipients.ToList(); } }

		public void AddSource(IGH_Param source)
		{
			if (source == null || source == this) return;
			lock (sources) { if (sources.Contains(source)) return; sources.Add(source); }
			(source as IGH_ParamLinks)?.AddRecipient(this);
			ExpireSolution(false);
		}

		/// <summary>Unwires the source; the data it gave goes with it, as the param is expired.</summary>
		public void RemoveSource(IGH_Param source)
		{
			lock (sources) sources.Remove(source);
			(source as IGH_ParamLinks)?.RemoveRecipient(this);
			m_data = new GH_Structure<T>();
			ExpireSolution(false);
		}

		public void RemoveAllSources()
		{
			foreach (IGH_Param s in Sources) RemoveSource(s);
		}

		GH_DocumentObject IGH_ParamLinks.Owner { get; set; }

		/// <summary>A param on a component expires its component.</summary>
		public override void ExpireSolution(bool recompute)
		{
			GH_DocumentObject owner = ((IGH_ParamLinks)this).Owner;
			if (owner != null) owner.ExpireSolution(recompute);
			else base.ExpireSolution(recompute);
		}

		void IGH_ParamLinks.AddRecipient(IGH_Param p) { lock (recipients) if (!recipients.Contains(p)) recipients.Add(p); }
		void IGH_ParamLinks.RemoveRecipient(IGH_Param p) { lock (recipients) recipients.Remove(p); }

		public GH_Structure<T> VolatileData => m_data;
		IGH_Structure IGH_Param.VolatileData => m_data;
		public int VolatileDataCount => m_data.DataCount;

		public GH_Structure<T> PersistentData => m_persistent;
		public int PersistentDataCount => m_persistent.DataCount;

		public override void ClearData() { m_data = new GH_Structure<T>(); }

		public void AddVolatileData(GH_Path path, int index, object data)
		{
			if (!GH_Convert.TryCast(GH_Convert.ToGoo(data), out T goo) && data != null)
				throw new InvalidCastException("Cannot convert " + data.GetType().Name + " to " + typeof(T).Name);
			m_data.Insert(goo, path, index);
		}

		public void AddVolatileDataList(GH_Path path, System.Collections.IEnumerable list)
		{
			int i = m_data.get_Branch(path)?.Count ?? 0;
			foreach (object o in list) AddVolatileData(path, i++, o);
		}

		public void SetPersistentData(params object[] values)
		{
			var data = new GH_Structure<T>();
			foreach (object value in values ?? new object[] { null })
			{
				if (!GH_Convert.TryCast(GH_Convert.ToGoo(value), out T goo) && value != null)
					throw new InvalidCastException("Cannot convert " + value.GetType().Name + " to " + typeof(T).Name);
				data.Append(goo, new GH_Path(0));
			}
			m_persistent = data;
			ExpireSolution(false);
		}

		public void ClearPersistentData() { m_persistent = new GH_Structure<T>(); ExpireSolution(false); }

		public virtual void CollectData()
		{
			IList<IGH_Param> from = Sources;
			if (from.Count > 0)
			{
				var data = new GH_Structure<T>();
				foreach (IGH_Param source in from)
				{
					IGH_Structure s = source.VolatileData;
					foreach (GH_Path path in s.Paths)
						foreach (object item in s.get_Branch(path))
						{
							if (item == null) { data.Append(null, path); continue; }
							if (GH_Convert.TryCast((IGH_Goo)item, out T goo)) data.Append(goo, path);
							else AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Data conversion failed from " + ((IGH_Goo)item).TypeName + " to " + typeof(T).Name);
						}
				}
				m_data = data;
			}
			else if (!m_persistent.IsEmpty)
				m_data = new GH_Structure<T>(m_persistent, true);
			if (DataMapping == GH_DataMapping.Flatten) m_data.Flatten();
		}

		internal override IEnumerable<IGH_Param> OutputParams() => new IGH_Param[] { this };
		internal override IEnumerable<IGH_Param> InputParams() => new IGH_Param[] { this };

		/// <summary>A param placed on its own in a document collects its data when solved.</summary>
		public override void ComputeData()
		{
			ClearRuntimeMessages();
			CollectData();
		}
	}

	public abstract class GH_PersistentParam<T> : GH_Param<T> where T : class, IGH_Goo
	{
		protected GH_PersistentParam(string name, string nickname, string description, string category, string subcategory)
			: base(name, nickname, description, category, subcategory) { }

		protected GH_PersistentParam(string name, string nickname, string description, string category, string subcategory, GH_ParamAccess access)
			: base(name, nickname, description, category, subcategory, access) { }

		/// <summary>
		/// Both prompts always return cancel in this stub, whereas Grasshopper leaves them abstract
		/// so that each persistent param type prompts the user for one value or a list of values.
		/// </summary>
		protected virtual GH_GetterResult Prompt_Singular(ref T value) => GH_GetterResult.cancel;
		protected virtual GH_GetterResult Prompt_Plural(ref List<T> values) => GH_GetterResult.cancel;
	}
}

namespace Grasshopper.Kernel.Parameters
{
	public class Param_GenericObject : GH_PersistentParam<IGH_Goo>
	{
		public Param_GenericObject() : base("Generic Data", "Data", "Contains a collection of generic data", "Params", "Primitive") { }
		public override Guid ComponentGuid => new Guid("14d75422-9699-4650-8b49-0e725de59b12");
	}

	public class Param_Number : GH_PersistentParam<GH_Number>
	{
		public Param_Number() : base("Number", "Num", "Contains a collection of numbers", "Params", "Primitive") { }
		public override Guid ComponentGuid => new Guid("9bfd7476-3f66-4c54-a5eb-1b29536e95fb");
	}

	public class Param_Integer : GH_PersistentParam<GH_Integer>
	{
		public Param_Integer() : base("Integer", "Int", "Contains a collection of integers", "Params", "Primitive") { }
		public override Guid ComponentGuid => new Guid("dc467513-1289-41f8-9640-70b3b68effdf");
	}

	public class Param_Boolean : GH_PersistentParam<GH_Boolean>
	{
		public Param_Boolean() : base("Boolean", "Bool", "Contains a collection of booleans", "Params", "Primitive") { }
		public override Guid ComponentGuid => new Guid("a4569ecb-dfd2-46e1-98b4-a136d5d8ddf2");
	}

	public class Param_String : GH_PersistentParam<GH_String>
	{
		public Param_String() : base("Text", "Txt", "Contains a collection of text", "Params", "Primitive") { }
		public override Guid ComponentGuid => new Guid("6abfa5c3-1e79-48c8-a4d8-1cc9a0c98a9c");
	}

	public class Param_Geometry : GH_PersistentParam<IGH_GeometricGoo>
	{
		public Param_Geometry() : base("Geometry", "Geo", "Contains a collection of geometry", "Params", "Geometry") { }
		public override Guid ComponentGuid => new Guid("2a5ef935-685e-49a6-b263-1edb213ef87b");
	}

	public class Param_Curve : GH_PersistentParam<GH_Curve>
	{
		public Param_Curve() : base("Curve", "Crv", "Contains a collection of curves", "Params", "Geometry") { }
		public override Guid ComponentGuid => new Guid("6542254b-3247-4d28-83d9-0ee323465f23");
	}

	public class Param_Mesh : GH_PersistentParam<GH_Mesh>
	{
		public Param_Mesh() : base("Mesh", "Mesh", "Contains a collection of meshes", "Params", "Geometry") { }
		public override Guid ComponentGuid => new Guid("91aa044f-a987-4436-84e4-6d12d799210a");
	}

	public class Param_Box : GH_PersistentParam<GH_Box>
	{
		public Param_Box() : base("Box", "Box", "Contains a collection of boxes", "Params", "Geometry") { }
		public override Guid ComponentGuid => new Guid("b639a454-095e-4ae1-ade2-68c4b5c2287f");
	}

	public class Param_Circle : GH_PersistentParam<GH_Circle>
	{
		public Param_Circle() : base("Circle", "Circle", "Contains a collection of circles", "Params", "Geometry") { }
		public override Guid ComponentGuid => new Guid("1df3a609-9542-40a3-ae6e-cab48afc5b04");
	}

	public class Param_Plane : GH_PersistentParam<GH_Plane>
	{
		public Param_Plane() : base("Plane", "Pln", "Contains a collection of planes", "Params", "Geometry") { }
		public override Guid ComponentGuid => new Guid("fdbb2fea-73e4-46be-9805-5ba348fa4a77");
	}

	public class Param_Transform : GH_PersistentParam<GH_Transform>
	{
		public Param_Transform() : base("Transform", "X", "Contains a collection of transformations", "Params", "Primitive") { }
		public override Guid ComponentGuid => new Guid("3918dc0b-0e9a-4ed4-b051-4957061a750d");
	}
}
