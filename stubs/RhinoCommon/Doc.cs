// Stand-in for RhinoCommon (Rhino 3D's SDK), not the real library: Rhino.RhinoDoc (the active document with
// its tables and static events), its event arguments and RhinoMath, written from the plug-in's calls.
using System;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Render;

namespace Rhino
{
	/// <summary>
	/// A model document. ActiveDoc is made on first use with one view, one layer ("Default") and a sun.
	/// Tests fill it through the tables' Add methods and raise its events with the Raise* methods
	/// (the tables raise the layer, material, delete and transform events themselves).
	/// </summary>
	public class RhinoDoc
	{
		static RhinoDoc active;

		public RhinoDoc()
		{
			Objects = new ObjectTable(this);
			Layers = new LayerTable(this);
			Materials = new MaterialTable(this);
			Views = new ViewTable(this);
			NamedViews = new NamedViewTable(this);
			Lights = new LightTable(this);
			RenderMaterials = new RenderMaterialTable(this);
			Layers.Add(new Layer { Name = "Default" });
		}

		public static RhinoDoc ActiveDoc
		{
			get => active ?? (active = new RhinoDoc());
			set => active = value;
		}

		public string Name { get; set; } = "Untitled";
		public Guid RuntimeSerialNumber { get; } = Guid.NewGuid();

		public ObjectTable Objects { get; }
		public LayerTable Layers { get; }
		public MaterialTable Materials { get; }
		public ViewTable Views { get; }
		public NamedViewTable NamedViews { get; }
		public LightTable Lights { get; }
		public RenderMaterialTable RenderMaterials { get; }

		public double ModelAbsoluteTolerance { get; set; } = 0.001;
		public double ModelAngleToleranceRadians { get; set; } = Math.PI / 180.0;

		public class TextureMappingEventArgs : EventArgs
		{
			public TextureMappingEventArgs(RhinoDoc document) { Document = document; }

			public RhinoDoc Document { get; }
		}

		public static event EventHandler<DocumentOpenEventArgs> EndOpenDocument;
		public static event EventHandler<DocumentEventArgs> DocumentPropertiesChanged;
		public static event EventHandler<LayerTableEventArgs> LayerTableEvent;
		public static event EventHandler<MaterialTableEventArgs> MaterialTableEvent;
		public static event EventHandler<TextureMappingEventArgs> TextureMappingEvent;
		public static event EventHandler<RhinoTransformObjectsEventArgs> BeforeTransformObjects;
		public static event EventHandler<RhinoObjectEventArgs> DeleteRhinoObject;

		public void RaiseEndOpenDocument(string fileName) => EndOpenDocument?.Invoke(this, new DocumentOpenEventArgs(this, fileName));
		public void RaiseDocumentPropertiesChanged() => DocumentPropertiesChanged?.Invoke(this, new DocumentEventArgs(this));
		public void RaiseTextureMappingEvent() => TextureMappingEvent?.Invoke(this, new TextureMappingEventArgs(this));
		public void RaiseLayerTableEvent(LayerTableEventType type, int layerIndex) => LayerTableEvent?.Invoke(this, new LayerTableEventArgs(this, type, layerIndex));
		public void RaiseMaterialTableEvent(MaterialTableEventType type, int materialIndex) => MaterialTableEvent?.Invoke(this, new MaterialTableEventArgs(this, type, materialIndex));
		public void RaiseBeforeTransformObjects(RhinoObject[] objects, Rhino.Geometry.Transform transform) => BeforeTransformObjects?.Invoke(this, new RhinoTransformObjectsEventArgs(objects, transform));
		public void RaiseDeleteRhinoObject(RhinoObject rhinoObject) => DeleteRhinoObject?.Invoke(this, new RhinoObjectEventArgs(rhinoObject));
	}

	public class DocumentEventArgs : EventArgs
	{
		public DocumentEventArgs(RhinoDoc document) { Document = document; }

		public RhinoDoc Document { get; }
	}

	public class DocumentOpenEventArgs : DocumentEventArgs
	{
		public DocumentOpenEventArgs(RhinoDoc document, string fileName) : base(document) { FileName = fileName; }

		public string FileName { get; }
	}

	public static class RhinoMath
	{
		public static double ToDegrees(double radians) => radians * 180.0 / Math.PI;
		public static double ToRadians(double degrees) => degrees * Math.PI / 180.0;
	}
}
