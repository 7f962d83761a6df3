// Stand-in for Grasshopper's UI entry points (Instances, GH_Canvas, GH_MenuTextBox) and the
// special objects (GH_BooleanToggle, GH_NumberSlider), not the real library: no canvas is drawn;
// menu text boxes are real WinForms items.
using System;
using System.Windows.Forms;
using Grasshopper.GUI.Base;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper
{
	public static class Instances
	{
		/// <summary>Always present; its Document is the first document created unless set.</summary>
		public static GH_Canvas ActiveCanvas { get; set; } = new GH_Canvas();
		/// <summary>No editor window exists here: null unless a host sets one.</summary>
		public static Eto.Forms.Window EtoDocumentEditor { get; set; }
		public static void InvalidateCanvas() { }
	}
}

namespace Grasshopper.GUI.Canvas
{
	public class GH_Canvas
	{
		public GH_Document Document { get; set; }
		public void Refresh() { }
	}
}

namespace Grasshopper.GUI
{
	/// <summary>A text box placed in a menu, reporting key presses and text changes.</summary>
	public class GH_MenuTextBox
	{
		public delegate void KeyDownEventHandler(GH_MenuTextBox sender, KeyEventArgs e);
		public delegate void TextChangedEventHandler(GH_MenuTextBox sender, string newText);

		public GH_MenuTextBox(ToolStripDropDown menu, string text, bool lockOnFocus)
		{
			TextBoxItem = new ToolStripTextBox { Text = text };
			TextBoxItem.KeyDown += (s, e) => KeyDown?.Invoke(this, e);
			TextBoxItem.TextChanged += (s, e) => TextChanged?.Invoke(this, Text);
			menu?.Items.Add(TextBoxItem);
		}

		public event KeyDownEventHandler KeyDown;
		public event TextChangedEventHandler TextChanged;

		public ToolStripTextBox TextBoxItem { get; }
		public string Text { get => TextBoxItem.Text; set => TextBoxItem.Text = value; }
	}
}

namespace Grasshopper.GUI.Base
{
	/// <summary>A slider's range and value; the value is kept inside the range and rounded to the decimals.</summary>
	public class GH_SliderBase
	{
		private decimal value;

		public decimal Minimum { get; set; } = 0;
		public decimal Maximum { get; set; } = 1;
		public int DecimalPlaces { get; set; } = 3;
		public decimal Value
		{
			get => Math.Round(Math.Min(Math.Max(value, Minimum), Maximum), DecimalPlaces);
			set => this.value = value;
		}
	}
}

namespace Grasshopper.Kernel.Special
{
	public class GH_BooleanToggle : GH_Param<GH_Boolean>
	{
		public GH_BooleanToggle() : base("Boolean Toggle", "Toggle", "Boolean (true/false) toggle", "Params", "Input", GH_ParamAccess.item) { }

		public override Guid ComponentGuid => new Guid("a3f68a50-70fa-4a3e-8968-a818711b98b2");
		public bool Value { get; set; }

		public override void CollectData()
		{
			m_data = new GH_Structure<GH_Boolean>();
			m_data.Append(new GH_Boolean(Value), new GH_Path(0));
		}
	}

	public class GH_NumberSlider : GH_Param<GH_Number>
	{
		public GH_NumberSlider() : base("Number Slider", "Slider", "Numeric slider for single values", "Params", "Input", GH_ParamAccess.item) { }

		public override Guid ComponentGuid => new Guid("11812a2b-86bb-462a-8a99-e40afff128db");
		public GH_SliderBase Slider { get; } = new GH_SliderBase();
		public decimal CurrentValue => Slider.Value;

		public bool SetSliderValue(decimal value)
		{
			Slider.Value = value;
			ExpireSolution(false);
			return true;
		}

		public override void CollectData()
		{
			m_data = new GH_Structure<GH_Number>();
			m_data.Append(new GH_Number((double)Slider.Value), new GH_Path(0));
		}
	}
}
