// Stand-in for Grasshopper's kernel object model (Grasshopper.Kernel), not the real library:
// document objects, attributes, runtime messages, the Menu_* helpers (real WinForms items) and the
// plug-in info base class.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.GUI;
using Rhino.Display;

namespace Grasshopper.Kernel
{
	public enum GH_ParamAccess { item, list, tree }
	public enum GH_RuntimeMessageLevel { Blank, Remark, Warning, Error }
	public enum GH_ParameterSide { Input, Output }
	public enum GH_DataMapping { None, Flatten, Graft }
	public enum GH_GetterResult { success, cancel, accept }

	public abstract class GH_AssemblyInfo
	{
		public virtual string Name => string.Empty;
		public virtual Bitmap Icon => null;
		public virtual string Description => string.Empty;
		public virtual Guid Id => Guid.Empty;
		public virtual string AuthorName => string.Empty;
		public virtual string AuthorContact => string.Empty;
		public virtual string Version => "1.0.0.0";
	}

	public interface IGH_Attributes
	{
		PointF Pivot { get; set; }
		RectangleF Bounds { get; set; }
		IGH_DocumentObject DocObject { get; }
		IGH_Attributes Parent { get; set; }
		void ExpireLayout();
		void PerformLayout();
	}

	/// <summary>Plain attributes: a pivot point and a fixed-size box around it. Nothing is drawn.</summary>
	public class GH_Attributes : IGH_Attributes
	{
		private SizeF size = new SizeF(100, 40);

		public GH_Attributes(IGH_DocumentObject owner) { DocObject = owner; }

		public PointF Pivot { get; set; }
		public RectangleF Bounds
		{
			get => new RectangleF(Pivot.X - size.Width / 2, Pivot.Y - size.Height / 2, size.Width, size.Height);
			set { size = value.Size; Pivot = new PointF(value.X + value.Width / 2, value.Y + value.Height / 2); }
		}
		public IGH_DocumentObject DocObject { get; }
		public IGH_Attributes Parent { get; set; }
		public void ExpireLayout() { }
		public void PerformLayout() { }
	}

	public interface IGH_DocumentObject
	{
		Guid ComponentGuid { get; }
		Guid InstanceGuid { get; }
		string Name { get; set; }
		string NickName { get; set; }
		string Description { get; set; }
		string Category { get; set; }
		string SubCategory { get; set; }
		IGH_Attributes Attributes { get; set; }
		void CreateAttributes();
		void ExpireSolution(bool recompute);
		GH_Document OnPingDocument();
		void AddedToDocument(GH_Document document);
		void RemovedFromDocument(GH_Document document);
	}

	public interface IGH_PreviewArgs
	{
		DisplayPipeline Display { get; }
	}

	public class GH_PreviewArgs : IGH_PreviewArgs
	{
		public GH_PreviewArgs(DisplayPipeline display) { Display = display; }
		public DisplayPipeline Display { get; }
	}

	public interface IGH_VariableParameterComponent
	{
		bool CanInsertParameter(GH_ParameterSide side, int index);
		bool CanRemoveParameter(GH_ParameterSide side, int index);
		IGH_Param CreateParameter(GH_ParameterSide side, int index);
		bool DestroyParameter(GH_ParameterSide side, int index);
		void VariableParameterMaintenance();
	}

	public abstract class GH_DocumentObject : IGH_DocumentObject, GH_IO.GH_ISerializable
	{
		internal GH_Document document;
		internal bool expired = true;

		/// <summary>Sets up the headless Eto platform before any object exists, as Rhino does.</summary>
		static GH_DocumentObject() { Grasshopper.Headless.EtoPlatform.Ensure(); }

		protected GH_DocumentObject() { Attributes = new GH_Attributes(this); }

		protected GH_DocumentObject(string name, string nickname, string description, string category, string subCategory) : this()
		{
			Name = name;
			NickName = nickname;
			Description = description;
			Category = category;
			SubCategory = subCategory;
		}

		public abstract Guid ComponentGuid { get; }
		public Guid InstanceGuid { get; set; } = Guid.NewGuid();
		public string Name { get; set; }
		public string NickName { get; set; }
		public string Description { get; set; }
		public string Category { get; set; }
		public string SubCategory { get; set; }
		public IGH_Attributes Attributes { get; set; }

		protected virtual Bitmap Icon => null;
		/// <summary>The component's icon (what Icon returns), for a host to show.</summary>

		public virtual void CreateAttributes() { Attributes = new GH_Attributes(this); }

		public GH_Document OnPingDocument() => document;

		public virtual void AddedToDocument(GH_Document document) { }
		public virtual void RemovedFromDocument(GH_Document document) { }

		public virtual bool Write(GH_IWriter writer) => true;
		public virtual bool Read(GH_IReader reader) => true;

		public virtual bool AppendMenuItems(ToolStripDropDown menu) => true;

		/// <summary>Marks this object and everything downstream as expired; recompute starts a new solution.</summary>
		public virtual void ExpireSolution(bool recompute)
		{
			Expire();
			if (recompute) document?.NewSolution(false);
		}

		internal void Expire()
		{
			if (expired) return;
			expired = true;
			OnExpired();
			foreach (IGH_Param output in OutputParams())
				foreach (IGH_Param recipient in output.Recipients)
					OwnerOf(recipient)?.Expire();
		}

		/// <summary>The object that solves a param: its component, or the param itself.</summary>
		internal static GH_DocumentObject OwnerOf(IGH_Param param) => (param as IGH_ParamLinks)?.Owner ?? param as GH_DocumentObject;

		internal virtual void OnExpired() { }

		/// <summary>The params whose data leaves this object (a component's outputs, or a param itself).</summary>
		internal virtual IEnumerable<IGH_Param> OutputParams() => Enumerable.Empty<IGH_Param>();
		/// <summary>The params whose data comes into this object.</summary>
		internal virtual IEnumerable<IGH_Param> InputParams() => Enumerable.Empty<IGH_Param>();

		/// <summary>Collects inputs and computes this object's outputs.</summary>
		public virtual void ComputeData() { }

		#region Menu helpers
		public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text) => Menu_AppendItem(menu, text, null, null, true, false);
		public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click) => Menu_AppendItem(menu, text, click, null, true, false);
		public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled) => Menu_AppendItem(menu, text, click, null, enabled, false);
		public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, Image icon) => Menu_AppendItem(menu, text, click, icon, true, false);
		public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled, bool @checked) => Menu_AppendItem(menu, text, click, null, enabled, @checked);

		public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, Image icon, bool enabled, bool @checked)
		{
			var item = new ToolStripMenuItem(text) { Image = icon, Enabled = enabled, Checked = @checked };
			if (click != null) item.Click += click;
			menu?.Items.Add(item);
			return item;
		}

		public static ToolStripSeparator Menu_AppendSeparator(ToolStrip menu)
		{
			var separator = new ToolStripSeparator();
			menu?.Items.Add(separator);
			return separator;
		}

		public static bool Menu_AppendCustomItem(ToolStripDropDown menu, Control control)
		{
			if (menu == null || control == null) return false;
			menu.Items.Add(new ToolStripControlHost(control));
			return true;
		}

		public static ToolStripTextBox Menu_AppendTextItem(ToolStripDropDown menu, string text, GH_MenuTextBox.KeyDownEventHandler keydown,
			GH_MenuTextBox.TextChangedEventHandler textchanged, bool lockOnFocus)
		{
			var box = new GH_MenuTextBox(menu, text, lockOnFocus);
			if (keydown != null) box.KeyDown += keydown;
			if (textchanged != null) box.TextChanged += textchanged;
			return box.TextBoxItem;
		}
		#endregion
	}

	public class GH_RuntimeMessage
	{
		public GH_RuntimeMessage(GH_RuntimeMessageLevel level, string text) { Level = level; Text = text; }
		public GH_RuntimeMessageLevel Level { get; }
		public string Text { get; }
		public override string ToString() => Level + ": " + Text;
	}

	public abstract class GH_ActiveObject : GH_DocumentObject
	{
		private readonly List<GH_RuntimeMessage> messages = new List<GH_RuntimeMessage>();

		protected GH_ActiveObject() { }
		protected GH_ActiveObject(string name, string nickname, string description, string category, string subCategory)
			: base(name, nickname, description, category, subCategory) { }

		public bool Hidden { get; set; }
		public bool Locked { get; set; }

		public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
		{
			lock (messages) messages.Add(new GH_RuntimeMessage(level, text));
		}

		public void ClearRuntimeMessages()
		{
			lock (messages) messages.Clear();
		}

		/// <summary>Every runtime message, oldest first.</summary>
		public IList<GH_RuntimeMessage> RuntimeMessageList
		{
			get { lock (messages) return messages.ToList(); }
		}

		public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level)
		{
			lock (messages) return messages.Where(m => m.Level == level).Select(m => m.Text).ToList();
		}

		public GH_RuntimeMessageLevel RuntimeMessageLevel
		{
			get { lock (messages) return messages.Count == 0 ? GH_RuntimeMessageLevel.Blank : messages.Max(m => m.Level); }
		}

		public virtual void ClearData() { }

		protected void Menu_AppendRuntimeMessages(ToolStripDropDown menu)
		{
			foreach (GH_RuntimeMessage m in RuntimeMessageList)
				Menu_AppendItem(menu, m.ToString());
		}

		protected void Menu_AppendPreviewItem(ToolStripDropDown menu)
		{
			Menu_AppendItem(menu, "Preview", (s, e) => { Hidden = !Hidden; ExpireSolution(false); }, true, !Hidden);
		}
	}
}

namespace Grasshopper.Kernel.Attributes
{
	/// <summary>
	/// This stub adds nothing to the plain attributes. Grasshopper's component attributes lay out
	/// and draw the component body and its parameter grips.
	/// </summary>
	public class GH_ComponentAttributes : GH_Attributes
	{
		public GH_ComponentAttributes(IGH_DocumentObject owner) : base(owner) { }
	}
}
