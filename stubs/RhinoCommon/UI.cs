// Stand-in for RhinoCommon (Rhino 3D's SDK), not the real library: Rhino.UI.Dialogs. No dialog is shown here.
using Rhino.Render;

namespace Rhino.UI
{
	public static class Dialogs
	{
		/// <summary>No window here: nothing is changed and false (cancelled) is returned.</summary>
		public static bool ShowSunDialog(Sun sun) => false;
	}
}
