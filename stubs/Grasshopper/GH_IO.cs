// Stand-in for GH_IO (Grasshopper's archive library), not the real library: the archive is a plain
// key-to-bytes table, enough for the components' Write/Read and the value table.
using System.Collections.Generic;

namespace GH_IO
{
	public interface GH_ISerializable
	{
		bool Write(GH_IO.Serialization.GH_IWriter writer);
		bool Read(GH_IO.Serialization.GH_IReader reader);
	}
}

namespace GH_IO.Serialization
{
	public interface GH_IWriter
	{
		void SetByteArray(string key, byte[] value);
	}

	public interface GH_IReader
	{
		bool ItemExists(string key);
		/// <summary>Returns null when the key is missing.</summary>
		byte[] GetByteArray(string key);
	}

	/// <summary>
	/// A named chunk holding byte arrays by key; a component writes into it and another reads from it.
	/// </summary>
	public class GH_LooseChunk : GH_IWriter, GH_IReader
	{
		private readonly Dictionary<string, byte[]> items = new Dictionary<string, byte[]>();

		public GH_LooseChunk(string name) { Name = name; }

		public string Name { get; }
		public int ItemCount => items.Count;
		public IEnumerable<string> Keys => items.Keys;

		public void SetByteArray(string key, byte[] value) { items[key] = value; }

		public bool ItemExists(string key) => items.ContainsKey(key);

		public byte[] GetByteArray(string key) => items.TryGetValue(key, out byte[] value) ? value : null;
	}
}
