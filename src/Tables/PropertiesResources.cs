// String and icon tables of the plug-in. Hidden strings are not decoded: each member returns its own name
// (or a blank image) unless the code needs a value of a given form (GUID, shared key, binding name, ...).

using System.Drawing;

namespace CalleVik.Properties
{
	// The entries the code uses; Properties/Resources.Designer.cs holds none of them.
	internal partial class Resources
	{
		internal static Bitmap Avatar => TableImage.Blank();
		internal static Bitmap Bookmark => TableImage.Blank();
		internal static Icon Button_AssembleManager => TableImage.BlankIcon();
		internal static Bitmap CalleVik_Icon_5_4_Publish_Param_01 => TableImage.Blank();
		internal static Bitmap CalleVik_Icon_6_4_Publish_PC_01 => TableImage.Blank();
		internal static Bitmap Chat => TableImage.Blank();
		internal static Bitmap Connector => TableImage.Blank();
		internal static Bitmap DatabaseUpdate_Enabled => TableImage.Blank();
		internal static Bitmap Gauge => TableImage.Blank();
		internal static Bitmap Highlight => TableImage.Blank();
		internal static Bitmap IconCache => TableImage.Blank();
		internal static Bitmap IconPublish => TableImage.Blank();
		internal static Bitmap IconPush => TableImage.Blank();
		internal static Bitmap IconRestore => TableImage.Blank();
		internal static Bitmap IconUpdate => TableImage.Blank();
		internal static Bitmap IconVisible => TableImage.Blank();
		internal static Bitmap Login => TableImage.Blank();
		internal static Bitmap Logout => TableImage.Blank();
		internal static Icon Menu_Overwrite => TableImage.BlankIcon();
		internal static Icon Menu_Requested => TableImage.BlankIcon();
		internal static Icon Menu_ReuseSource => TableImage.BlankIcon();
		internal static Bitmap Publish_Material => TableImage.Blank();
		internal static Icon Publish_Sequence => TableImage.BlankIcon();
		internal static Bitmap Record => TableImage.Blank();
		internal static Bitmap Save => TableImage.Blank();
		internal static Bitmap Save_Scenario => TableImage.Blank();
		internal static Bitmap ServerAdd_Enabled => TableImage.Blank();
		internal static Bitmap SettingsClock => TableImage.Blank();
		internal static Bitmap SettingsToggleOn => TableImage.Blank();
		internal static Bitmap StCon => TableImage.Blank();
		internal static Bitmap UserRole => TableImage.Blank();
		internal static Bitmap Warning => TableImage.Blank();
		internal static Bitmap event_sound => TableImage.Blank();
	}
}
