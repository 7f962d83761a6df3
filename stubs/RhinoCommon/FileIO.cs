// Stand-in for RhinoCommon (Rhino 3D's SDK), not the real library: Rhino.FileIO.FileReference, a path to a
// file on disk.
using System;

namespace Rhino.FileIO
{
	public class FileReference : IDisposable
	{
		public FileReference(string fullPath) { FullPath = fullPath; }

		public static FileReference CreateFromFullPath(string fullPath) => new FileReference(fullPath);

		public string FullPath { get; }

		public bool IsSet => !string.IsNullOrEmpty(FullPath);

		public void Dispose() { }
	}
}
