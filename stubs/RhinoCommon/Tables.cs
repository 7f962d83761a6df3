// Stand-in for RhinoCommon (Rhino 3D's SDK), not the real library: Rhino.DocObjects.Tables, the document's
// tables as plain lists, with Add methods so tests and the example host can fill a document.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Render;

namespace Rhino.DocObjects.Tables
{
	public enum LayerTableEventType { Added = 0, Deleted = 1, Undeleted = 2, Modified = 3, Sorted = 4, Current = 5 }

	public enum MaterialTableEventType { Added = 0, Deleted = 1, Undeleted = 2, Modified = 3, Sorted = 4, Current = 5 }

	public class LayerTableEventArgs : EventArgs
	{
		public LayerTableEventArgs(RhinoDoc document, LayerTableEventType eventType, int layerIndex)
		{
			Document = document;
			EventType = eventType;
			LayerIndex = layerIndex;
		}

		public RhinoDoc Document { get; }
		public LayerTableEventType EventType { get; }
		public int LayerIndex { get; }
	}

	public class MaterialTableEventArgs : EventArgs
	{
		public MaterialTableEventArgs(RhinoDoc document, MaterialTableEventType eventType, int index)
		{
			Document = document;
			EventType = eventType;
			Index = index;
		}

		public RhinoDoc Document { get; }
		public MaterialTableEventType EventType { get; }
		public int Index { get; }
	}

	public class ObjectTable : IEnumerable<RhinoObject>
	{
		readonly List<RhinoObject> items = new List<RhinoObject>();
		readonly RhinoDoc document;

		internal ObjectTable(RhinoDoc document) { this.document = document; }

		public int Count => items.Count;

		/// <summary>Adds the object to the document and returns its Id.</summary>
		public Guid Add(RhinoObject rhinoObject)
		{
			if (rhinoObject == null) return Guid.Empty;
			if (rhinoObject.Id == Guid.Empty) rhinoObject.Id = Guid.NewGuid();
			rhinoObject.Document = document;
			rhinoObject.IsDeleted = false;
			items.Add(rhinoObject);
			return rhinoObject.Id;
		}

		public Guid Add(GeometryBase geometry, ObjectAttributes attributes) => Add(new RhinoObject(geometry, attributes));

		public Guid Add(GeometryBase geometry) => Add(geometry, null);

		public RhinoObject Find(Guid objectId) => items.FirstOrDefault(o => o.Id == objectId);

		public RhinoObject FindId(Guid id) => Find(id);

		public RhinoObject[] FindByObjectType(ObjectType filter) => items.Where(o => (o.ObjectType & filter) != 0).ToArray();

		/// <summary>Raises DeleteRhinoObject, then removes the object.</summary>
		public bool Delete(Guid objectId, bool quiet)
		{
			RhinoObject o = Find(objectId);
			if (o == null) return false;
			document.RaiseDeleteRhinoObject(o);
			items.Remove(o);
			o.IsDeleted = true;
			return true;
		}

		/// <summary>Raises BeforeTransformObjects, then transforms the object's geometry in place.</summary>
		public Guid Transform(Guid objectId, Transform xform, bool deleteOriginal)
		{
			RhinoObject o = Find(objectId);
			if (o == null) return Guid.Empty;
			document.RaiseBeforeTransformObjects(new[] { o }, xform);
			o.Geometry.Transform(xform);
			return o.Id;
		}

		public IEnumerator<RhinoObject> GetEnumerator() => items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class LayerTable : IEnumerable<Layer>
	{
		readonly List<Layer> items = new List<Layer>();
		readonly RhinoDoc document;

		internal LayerTable(RhinoDoc document) { this.document = document; }

		public int Count => items.Count;

		public Layer this[int index] => items[index];

		/// <summary>Adds the layer and returns its index.</summary>
		public int Add(Layer layer)
		{
			layer.Index = items.Count;
			items.Add(layer);
			return layer.Index;
		}

		public Layer FindIndex(int index) => index >= 0 && index < items.Count ? items[index] : null;

		/// <summary>Puts newSettings at layerIndex and raises LayerTableEvent (Modified) unless quiet.</summary>
		public bool Modify(Layer newSettings, int layerIndex, bool quiet)
		{
			if (newSettings == null || layerIndex < 0 || layerIndex >= items.Count) return false;
			newSettings.Index = layerIndex;
			items[layerIndex] = newSettings;
			if (!quiet) document.RaiseLayerTableEvent(LayerTableEventType.Modified, layerIndex);
			return true;
		}

		public IEnumerator<Layer> GetEnumerator() => items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class MaterialTable : IEnumerable<Material>
	{
		readonly List<Material> items = new List<Material>();
		readonly RhinoDoc document;

		internal MaterialTable(RhinoDoc document) { this.document = document; }

		public int Count => items.Count;

		public Material this[int index] => items[index];

		/// <summary>
		/// Adds the material and returns its index. A material not yet linked to a render material gets one
		/// (RenderMaterial.CreateBasicMaterial) in the document's RenderMaterials.
		/// </summary>
		public int Add(Material material)
		{
			material.Index = items.Count;
			items.Add(material);
			if (material.RenderMaterialInstanceId == Guid.Empty || !document.RenderMaterials.Any(r => r.Id == material.RenderMaterialInstanceId))
				document.RenderMaterials.Add(RenderMaterial.CreateBasicMaterial(material));
			return material.Index;
		}

		public Material FindIndex(int index) => index >= 0 && index < items.Count ? items[index] : null;

		/// <summary>Puts newSettings at materialIndex (keeping its render material link) and raises MaterialTableEvent (Modified) unless quiet.</summary>
		public bool Modify(Material newSettings, int materialIndex, bool quiet)
		{
			if (newSettings == null || materialIndex < 0 || materialIndex >= items.Count) return false;
			if (newSettings.RenderMaterialInstanceId == Guid.Empty)
				newSettings.RenderMaterialInstanceId = items[materialIndex].RenderMaterialInstanceId;
			newSettings.Index = materialIndex;
			items[materialIndex] = newSettings;
			if (!quiet) document.RaiseMaterialTableEvent(MaterialTableEventType.Modified, materialIndex);
			return true;
		}

		public IEnumerator<Material> GetEnumerator() => items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class ViewTable
	{
		readonly RhinoDoc document;

		internal ViewTable(RhinoDoc document)
		{
			this.document = document;
			ActiveView = new RhinoView();
		}

		/// <summary>One view from the start; may be set to null to act as a document with no view.</summary>
		public RhinoView ActiveView { get; set; }

		public void Redraw() { ActiveView?.Redraw(); }
	}

	public class NamedViewTable : IEnumerable<ViewInfo>
	{
		readonly List<ViewInfo> items = new List<ViewInfo>();
		readonly RhinoDoc document;

		internal NamedViewTable(RhinoDoc document) { this.document = document; }

		public int Count => items.Count;

		public ViewInfo this[int index] => items[index];

		/// <summary>Adds the named view and returns its index.</summary>
		public int Add(ViewInfo view)
		{
			items.Add(view);
			return items.Count - 1;
		}

		/// <summary>Saves the active view's camera under a name; returns the index, or -1 without a view.</summary>
		public int Add(string name, Guid viewportId)
		{
			RhinoView view = document.Views.ActiveView;
			if (view == null) return -1;
			return Add(new ViewInfo(name, new ViewportInfo(view.ActiveViewport)));
		}

		public int FindByName(string name) => items.FindIndex(v => v.Name == name);

		public bool Delete(int index)
		{
			if (index < 0 || index >= items.Count) return false;
			items.RemoveAt(index);
			return true;
		}

		public IEnumerator<ViewInfo> GetEnumerator() => items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class LightTable
	{
		internal LightTable(RhinoDoc document) { Sun = new Sun(document); }

		public Sun Sun { get; }
	}
}
