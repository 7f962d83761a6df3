// Stand-in for Grasshopper's data trees (Grasshopper.Kernel.Data and Grasshopper.DataTree), not the
// real library: paths, typed goo structures and plain-value trees, held in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
	public class GH_Path : IComparable<GH_Path>, IEquatable<GH_Path>
	{
		private readonly int[] indices;

		public GH_Path() { indices = new[] { 0 }; }
		public GH_Path(int index) { indices = new[] { index }; }
		public GH_Path(params int[] args) { indices = args == null || args.Length == 0 ? new[] { 0 } : (int[])args.Clone(); }
		public GH_Path(GH_Path other) { indices = (int[])other.indices.Clone(); }

		public int[] Indices => (int[])indices.Clone();
		public int Length => indices.Length;
		public int this[int index] => indices[index];

		public GH_Path AppendElement(int index) => new GH_Path(indices.Concat(new[] { index }).ToArray());

		public override string ToString() => "{" + string.Join(";", indices) + "}";

		public bool Equals(GH_Path other) => other != null && indices.SequenceEqual(other.indices);
		public override bool Equals(object obj) => Equals(obj as GH_Path);
		public override int GetHashCode()
		{
			int h = 17;
			foreach (int i in indices) h = h * 31 + i;
			return h;
		}

		public int CompareTo(GH_Path other)
		{
			for (int i = 0; i < Math.Min(indices.Length, other.indices.Length); i++)
				if (indices[i] != other.indices[i]) return indices[i].CompareTo(other.indices[i]);
			return indices.Length.CompareTo(other.indices.Length);
		}
	}

	/// <summary>Untyped view of a GH_Structure.</summary>
	public interface IGH_Structure
	{
		IEnumerable<IGH_Goo> AllData(bool skipNulls);
		IList<GH_Path> Paths { get; }
		IList get_Branch(GH_Path path);
		int PathCount { get; }
		int DataCount { get; }
		bool IsEmpty { get; }
	}

	/// <summary>Untyped view of a DataTree (the SetDataTree overload for plain-value trees).</summary>
	public interface IGH_DataTree
	{
		IList<GH_Path> Paths { get; }
		IList Branch(GH_Path path);
	}

	public class GH_Structure<T> : IGH_Structure where T : IGH_Goo
	{
		private readonly SortedDictionary<GH_Path, List<T>> branches = new SortedDictionary<GH_Path, List<T>>();

		public GH_Structure() { }

		public GH_Structure(GH_Structure<T> other, bool shallowCopy)
		{
			foreach (var b in other.branches)
				branches.Add(b.Key, shallowCopy ? new List<T>(b.Value) : b.Value.Select(x => x == null ? x : (T)x.Duplicate()).ToList());
		}

		public IList<GH_Path> Paths => branches.Keys.ToList();
		public IList<List<T>> Branches => branches.Values.ToList();
		public int PathCount => branches.Count;
		public int DataCount => branches.Values.Sum(b => b.Count);
		public bool IsEmpty => DataCount == 0;

		public List<T> get_Branch(GH_Path path) => branches.TryGetValue(path, out List<T> b) ? b : null;
		IList IGH_Structure.get_Branch(GH_Path path) => get_Branch(path);

		public List<T> EnsurePath(GH_Path path)
		{
			if (!branches.TryGetValue(path, out List<T> b))
			{
				b = new List<T>();
				branches.Add(new GH_Path(path), b);
			}
			return b;
		}

		public List<T> EnsurePath(params int[] path) => EnsurePath(new GH_Path(path));

		public void Append(T data) => Append(data, new GH_Path(0));
		public void Append(T data, GH_Path path) => EnsurePath(path).Add(data);
		public void AppendRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data);

		/// <summary>Puts data at the index of the branch, filling the gap with nulls.</summary>
		public void Insert(T data, GH_Path path, int index)
		{
			List<T> b = EnsurePath(path);
			while (b.Count <= index) b.Add(default);
			b[index] = data;
		}

		public void Clear() => branches.Clear();

		public List<T> FlattenData() => branches.Values.SelectMany(b => b).ToList();

		public void Flatten()
		{
			List<T> all = FlattenData();
			branches.Clear();
			if (all.Count > 0) branches.Add(new GH_Path(0), all);
		}

		public IEnumerable<IGH_Goo> AllData(bool skipNulls)
		{
			foreach (var b in branches.Values)
				foreach (T item in b)
					if (!skipNulls || item != null) yield return item;
		}

		public GH_Structure<T> Duplicate() => new GH_Structure<T>(this, false);

		public override string ToString() => PathCount + " branches, " + DataCount + " items";
	}
}

namespace Grasshopper
{
	/// <summary>A tree of plain values, as components hand to SetDataTree.</summary>
	public class DataTree<T> : IGH_DataTree
	{
		private readonly SortedDictionary<GH_Path, List<T>> branches = new SortedDictionary<GH_Path, List<T>>();

		public DataTree() { }

		public DataTree(DataTree<T> other)
		{
			foreach (var b in other.branches) branches.Add(b.Key, new List<T>(b.Value));
		}

		public IList<GH_Path> Paths => branches.Keys.ToList();
		public int BranchCount => branches.Count;
		public int DataCount => branches.Values.Sum(b => b.Count);
		public List<T> AllData() => branches.Values.SelectMany(b => b).ToList();

		public List<T> Branch(GH_Path path) => branches.TryGetValue(path, out List<T> b) ? b : null;
		public List<T> Branch(params int[] path) => Branch(new GH_Path(path));
		IList IGH_DataTree.Branch(GH_Path path) => Branch(path);

		public List<T> EnsurePath(GH_Path path)
		{
			if (!branches.TryGetValue(path, out List<T> b))
			{
				b = new List<T>();
				branches.Add(new GH_Path(path), b);
			}
			return b;
		}

		public void Add(T data) => Add(data, new GH_Path(0));
		public void Add(T data, GH_Path path) => EnsurePath(path).Add(data);
		public void AddRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data);

		public void Clear() => branches.Clear();

		public override string ToString() => BranchCount + " branches, " + DataCount + " items";
	}
}
