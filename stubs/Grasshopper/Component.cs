// Stand-in for Grasshopper's component base (GH_Component, its param managers and server, and
// IGH_DataAccess), not the real library: a component collects its inputs, runs SolveInstance once
// per iteration and keeps what it sets on its outputs; the value table is kept and archived.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
	public interface IGH_DataAccess
	{
		int Iteration { get; }
		bool GetData<T>(int index, ref T destination);
		bool GetData<T>(string name, ref T destination);
		bool GetDataList<T>(int index, List<T> list);
		bool GetDataList<T>(string name, List<T> list);
		bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;
		bool SetData(int index, object data);
		bool SetData(string paramName, object data);
		bool SetDataList(int index, IEnumerable data);
		bool SetDataList(string paramName, IEnumerable data);
		bool SetDataTree(int index, IGH_DataTree tree);
		bool SetDataTree(int index, IGH_Structure tree);
	}

	public class GH_ComponentParamServer : IEnumerable<IGH_Param>
	{
		private readonly GH_Component owner;

		internal GH_ComponentParamServer(GH_Component owner) { this.owner = owner; }

		public List<IGH_Param> Input { get; } = new List<IGH_Param>();
		public List<IGH_Param> Output { get; } = new List<IGH_Param>();

		public bool RegisterInputParam(IGH_Param p) => RegisterInputParam(p, Input.Count);
		public bool RegisterInputParam(IGH_Param p, int index)
		{
			if (p == null || Input.Contains(p)) return false;
			Attach(p);
			Input.Insert(Math.Min(Math.Max(index, 0), Input.Count), p);
			return true;
		}

		public bool RegisterOutputParam(IGH_Param p) => RegisterOutputParam(p, Output.Count);
		public bool RegisterOutputParam(IGH_Param p, int index)
		{
			if (p == null || Output.Contains(p)) return false;
			Attach(p);
			Output.Insert(Math.Min(Math.Max(index, 0), Output.Count), p);
			return true;
		}

		public bool UnregisterInputParameter(IGH_Param p)
		{
			if (!Input.Remove(p)) return false;
			p.RemoveAllSources();
			return true;
		}

		public bool UnregisterOutputParameter(IGH_Param p)
		{
			if (!Output.Remove(p)) return false;
			foreach (IGH_Param r in p.Recipients) r.RemoveSource(p);
			return true;
		}

		public void OnParametersChanged() { }

		private void Attach(IGH_Param p)
		{
			if (p is IGH_ParamLinks links) links.Owner = owner;
			if (p.Attributes != null) p.Attributes.Parent = owner.Attributes;
		}

		public IEnumerator<IGH_Param> GetEnumerator() => Input.Concat(Output).ToList().GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public abstract class GH_Component : GH_ActiveObject
	{
		private readonly Dictionary<string, object> valueTable = new Dictionary<string, object>();
		private const string ValueTableKey = "ValueTable";

		protected GH_Component(string name, string nickname, string description, string category, string subCategory)
			: base(name, nickname, description, category, subCategory)
		{
			Params = new GH_ComponentParamServer(this);
			RegisterInputParams(new GH_InputParamManager(this));
			RegisterOutputParams(new GH_OutputParamManager(this));
		}

		public GH_ComponentParamServer Params { get; }
		public string Message { get; set; }
		public virtual bool IsPreviewCapable => false;
		public virtual BoundingBox ClippingBox => BoundingBox.Empty;
		/// <summary>How many times SolveInstance ran in the last solution.</summary>
		public int IterationCount { get; private set; }

		protected abstract void RegisterInputParams(GH_InputParamManager pManager);
		protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
		protected abstract void SolveInstance(IGH_DataAccess DA);
		protected virtual void BeforeSolveInstance() { }
		protected virtual void AfterSolveInstance() { }

		/// <summary>
		/// Draws nothing in this stub, while Grasshopper's base class draws the preview geometry of
		/// the component's output params; DrawViewportMeshes below is likewise empty.
		/// </summary>
		public virtual void DrawViewportWires(IGH_PreviewArgs args) { }
		public virtual void DrawViewportMeshes(IGH_PreviewArgs args) { }

		internal override IEnumerable<IGH_Param> OutputParams() => Params.Output.ToList();
		internal override IEnumerable<IGH_Param> InputParams() => Params.Input.ToList();

		internal override void OnExpired()
		{
			foreach (IGH_Param p in Params.Output.ToList()) p.ClearData();
		}

		public override void ClearData()
		{
			foreach (IGH_Param p in Params.ToList()) p.ClearData();
		}

		/// <summary>
		/// Collects every input, then runs SolveInstance once per iteration: once, or once per item of
		/// the longest item-access input (shorter inputs repeat their last item). A required input
		/// without data skips the solve with a warning, as Grasshopper does.
		/// </summary>
		public override void ComputeData()
		{
			// Locked is never checked here, so a locked component still solves in this stub,
			// whereas Grasshopper does not solve locked components.
			ClearRuntimeMessages();
			IterationCount = 0;
			List<IGH_Param> inputs = Params.Input.ToList();
			foreach (IGH_Param p in inputs) p.CollectData();
			foreach (IGH_Param p in Params.Output.ToList()) p.ClearData();
			expired = false;

			foreach (IGH_Param p in inputs)
				if (!p.Optional && p.VolatileDataCount == 0)
				{
					AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input parameter " + p.NickName + " failed to collect data");
					return;
				}

			int iterations = 1;
			// Only item-access inputs add iterations here, and their items are counted across all
			// branches together. Grasshopper instead matches inputs branch by branch, so a
			// list-access input there solves once per branch, while in this stub it gets its whole
			// tree in a single solve.
			foreach (IGH_Param p in inputs)
				if (p.Access == GH_ParamAccess.item) iterations = Math.Max(iterations, p.VolatileDataCount);

			BeforeSolveInstance();
			for (int i = 0; i < iterations; i++)
			{
				IterationCount++;
				try
				{
					SolveInstance(new GH_ComponentDataAccess(this, i, iterations));
				}
				catch (Exception ex)
				{
					AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + ex.Message);
				}
			}
			AfterSolveInstance();
		}

		#region Value table
		public bool GetValue(string key, bool def) => TryValue(key, out object v) && v is bool b ? b : def;
		public int GetValue(string key, int def) => TryValue(key, out object v) && v is int i ? i : def;
		public double GetValue(string key, double def) => TryValue(key, out object v) && v is double d ? d : def;
		public string GetValue(string key, string def) => TryValue(key, out object v) && (v == null || v is string) ? (string)v : def;

		public void SetValue(string key, bool value) => StoreValue(key, value);
		public void SetValue(string key, int value) => StoreValue(key, value);
		public void SetValue(string key, double value) => StoreValue(key, value);
		public void SetValue(string key, string value) => StoreValue(key, value);

		private bool TryValue(string key, out object value)
		{
			lock (valueTable) return valueTable.TryGetValue(key, out value);
		}

		private void StoreValue(string key, object value)
		{
			lock (valueTable) valueTable[key] = value;
		}

		/// <summary>Stores the value table under the key "ValueTable".</summary>
		public override bool Write(GH_IWriter writer)
		{
			var stream = new MemoryStream();
			using (var w = new BinaryWriter(stream))
			{
				lock (valueTable)
				{
					w.Write(valueTable.Count);
					foreach (var entry in valueTable)
					{
						w.Write(entry.Key);
						switch (entry.Value)
						{
							case bool b: w.Write((byte)0); w.Write(b); break;
							case int i: w.Write((byte)1); w.Write(i); break;
							case double d: w.Write((byte)2); w.Write(d); break;
							case string s: w.Write((byte)3); w.Write(s); break;
							default: w.Write((byte)4); break;
						}
					}
				}
			}
			writer.SetByteArray(ValueTableKey, stream.ToArray());
			return true;
		}

		public override bool Read(GH_IReader reader)
		{
			byte[] bytes = reader.GetByteArray(ValueTableKey);
			if (bytes == null) return true;
			using (var r = new BinaryReader(new MemoryStream(bytes)))
			{
				lock (valueTable)
				{
					valueTable.Clear();
					int count = r.ReadInt32();
					for (int n = 0; n < count; n++)
					{
						string key = r.ReadString();
						switch (r.ReadByte())
						{
							case 0: valueTable[key] = r.ReadBoolean(); break;
							case 1: valueTable[key] = r.ReadInt32(); break;
							case 2: valueTable[key] = r.ReadDouble(); break;
							case 3: valueTable[key] = r.ReadString(); break;
							default: valueTable[key] = null; break;
						}
					}
				}
			}
			return true;
		}
		#endregion

		#region Param managers
		public abstract class GH_ParamManager
		{
			private readonly GH_Component owner;
			private readonly bool input;

			internal GH_ParamManager(GH_Component owner, bool input) { this.owner = owner; this.input = input; }

			private List<IGH_Param> List => input ? owner.Params.Input : owner.Params.Output;

			public int ParamCount => List.Count;
			public IGH_Param this[int index] => List[index];

			public void HideParameter(int index)
			{
				if (List[index] is GH_ActiveObject a) a.Hidden = true;
			}

			public int AddParameter(IGH_Param parameter, string name, string nickname, string description, GH_ParamAccess access)
			{
				parameter.Name = name;
				parameter.NickName = nickname;
				parameter.Description = description;
				parameter.Access = access;
				if (input) owner.Params.RegisterInputParam(parameter);
				else owner.Params.RegisterOutputParam(parameter);
				return List.Count - 1;
			}

			private int Add(IGH_Param parameter, string name, string nickname, string description, GH_ParamAccess access, object @default)
			{
				int index = AddParameter(parameter, name, nickname, description, access);
				if (@default != null) parameter.SetPersistentData(@default);
				return index;
			}

			public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_String(), name, nickname, description, access, null);
			public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string @default) => Add(new Param_String(), name, nickname, description, access, @default);
			public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Boolean(), name, nickname, description, access, null);
			public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default) => Add(new Param_Boolean(), name, nickname, description, access, @default);
			public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Number(), name, nickname, description, access, null);
			public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double @default) => Add(new Param_Number(), name, nickname, description, access, @default);
			public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Integer(), name, nickname, description, access, null);
			public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int @default) => Add(new Param_Integer(), name, nickname, description, access, @default);
			public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Geometry(), name, nickname, description, access, null);
			public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_GenericObject(), name, nickname, description, access, null);
			public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Curve(), name, nickname, description, access, null);
			public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Mesh(), name, nickname, description, access, null);
			public int AddBoxParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Box(), name, nickname, description, access, null);
			public int AddCircleParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Circle(), name, nickname, description, access, null);
			public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Plane(), name, nickname, description, access, null);
			public int AddTransformParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Transform(), name, nickname, description, access, null);
		}

		public class GH_InputParamManager : GH_ParamManager
		{
			internal GH_InputParamManager(GH_Component owner) : base(owner, true) { }
		}

		public class GH_OutputParamManager : GH_ParamManager
		{
			internal GH_OutputParamManager(GH_Component owner) : base(owner, false) { }
		}
		#endregion
	}

	/// <summary>One iteration's view of a component's inputs and outputs.</summary>
	internal class GH_ComponentDataAccess : IGH_DataAccess
	{
		private readonly GH_Component component;
		private readonly int iterations;

		public GH_ComponentDataAccess(GH_Component component, int iteration, int iterations)
		{
			this.component = component;
			Iteration = iteration;
			this.iterations = iterations;
		}

		public int Iteration { get; }

		private IGH_Param Input(int index) => index >= 0 && index < component.Params.Input.Count ? component.Params.Input[index] : null;
		private IGH_Param Output(int index) => index >= 0 && index < component.Params.Output.Count ? component.Params.Output[index] : null;
		private int InputIndex(string name) => component.Params.Input.FindIndex(p => p.NickName == name || p.Name == name);
		private int OutputIndex(string name)
		{
			int i = component.Params.Output.FindIndex(p => p.NickName == name);
			return i >= 0 ? i : component.Params.Output.FindIndex(p => p.Name == name);
		}

		private bool Convert<T>(IGH_Param p, IGH_Goo goo, out T value)
		{
			if (GH_Convert.TryCast(goo, out value)) return true;
			component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Data conversion failed from " + goo.TypeName + " to " + typeof(T).Name + " in " + p.NickName);
			return false;
		}

		public bool GetData<T>(int index, ref T destination)
		{
			IGH_Param p = Input(index);
			if (p == null) return false;
			List<IGH_Goo> items = p.VolatileData.AllData(false).ToList();
			if (items.Count == 0) return false;
			IGH_Goo goo = items[Math.Min(Iteration, items.Count - 1)];
			if (goo == null) return false;
			if (!Convert(p, goo, out T value)) return false;
			destination = value;
			return true;
		}

		public bool GetData<T>(string name, ref T destination) => GetData(InputIndex(name), ref destination);

		public bool GetDataList<T>(int index, List<T> list)
		{
			IGH_Param p = Input(index);
			if (p == null || list == null) return false;
			// This stub hands over every non-null item of every branch at once. Grasshopper's
			// GetDataList gives only the branch that belongs to the current iteration.
			List<IGH_Goo> items = p.VolatileData.AllData(true).ToList();
			if (items.Count == 0) return false;
			foreach (IGH_Goo goo in items)
				if (Convert(p, goo, out T value)) list.Add(value);
			return true;
		}

		public bool GetDataList<T>(string name, List<T> list) => GetDataList(InputIndex(name), list);

		public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
		{
			tree = new GH_Structure<T>();
			IGH_Param p = Input(index);
			if (p == null) return false;
			IGH_Structure s = p.VolatileData;
			foreach (GH_Path path in s.Paths)
			{
				List<T> branch = tree.EnsurePath(path);
				foreach (object item in s.get_Branch(path))
				{
					if (item == null) branch.Add(default);
					else if (Convert(p, (IGH_Goo)item, out T value)) branch.Add(value);
				}
			}
			return true;
		}

		private bool Put(IGH_Param p, GH_Path path, IEnumerable items)
		{
			if (p == null) return false;
			bool ok = true;
			foreach (object data in items)
			{
				int i = p.VolatileData.get_Branch(path)?.Count ?? 0;
				try
				{
					p.AddVolatileData(path, i, data);
				}
				catch (InvalidCastException ex)
				{
					component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
					ok = false;
				}
			}
			return ok;
		}

		public bool SetData(int index, object data) => Put(Output(index), new GH_Path(0), new[] { data });
		public bool SetData(string paramName, object data) => SetData(OutputIndex(paramName), data);

		public bool SetDataList(int index, IEnumerable data)
		{
			if (data == null) return false;
			return Put(Output(index), new GH_Path(iterations > 1 ? Iteration : 0), data);
		}

		public bool SetDataList(string paramName, IEnumerable data) => SetDataList(OutputIndex(paramName), data);

		public bool SetDataTree(int index, IGH_DataTree tree)
		{
			IGH_Param p = Output(index);
			if (p == null || tree == null) return false;
			bool ok = true;
			foreach (GH_Path path in tree.Paths) ok &= Put(p, path, tree.Branch(path));
			return ok;
		}

		public bool SetDataTree(int index, IGH_Structure tree)
		{
			IGH_Param p = Output(index);
			if (p == null || tree == null) return false;
			bool ok = true;
			foreach (GH_Path path in tree.Paths) ok &= Put(p, path, tree.get_Branch(path));
			return ok;
		}
	}
}
