// String and icon tables of the plug-in. Hidden strings are not decoded: each member returns its own name
// (or a blank image) unless the code needs a value of a given form (GUID, shared key, binding name, ...).

using System.Drawing;

namespace CalleVik
{
	/// <summary>
	/// Holds const strings and bitmap properties that are reached as CalleVikRes.X. The compiler
	/// copies a const value into every place that uses it, so another assembly sees a changed value
	/// only after it is rebuilt.
	/// </summary>
	public static class CalleVikRes
	{
		public const string AddPointCloud = "AddPointCloud";
		public const string Animation = "Animation";
		public const string Clear = "Clear";
		public const string ClearBuffer = "ClearBuffer";
		public const string Connector = "Connector";
		public const string ConnectorInput = "ConnectorInput";
		public const string Disconnect = "Disconnect";
		public const string DotFrom = "DotFrom";
		public const string EnableDescription = "EnableDescription";
		public const string EnableInput = "EnableInput";
		public const string ErrorConnect = "ErrorConnect";
		public const string FOV = "FOV";
		public const string FOVAngle = "FOVAngle";
		public const string Follow = "Follow";
		public const string FollowDescription = "FollowDescription";
		public const string For = "For";
		public const string From = "From";
		public const string HaveNameHash = "HaveNameHash";
		public const string HaveNameHashInput = "HaveNameHashInput";
		public const string Idle = "Idle";
		public const string Left = "Left";
		public const string LeftOutput = "LeftOutput";
		public const string LeftPosition = "LeftPosition";
		public const string Log = "Log";
		public const string LogOutput = "LogOutput";
		/// <summary>
		/// LogoSubcribe is spelt this way in both its name and its value, and every reference must
		/// use that spelling.
		/// </summary>
		public const string LogoSubcribe = "LogoSubcribe";
		public const string Network = "Network";
		public const string NotConnected = "NotConnected";
		public const string Off = "Off";
		public const string OptionalInput = "OptionalInput";
		public const string Platform = "Platform";
		public const string PointCloud = "PointCloud";
		public const string PointCloudHeader = "PointCloudHeader";
		public const string PointCloudOutput = "PointCloudOutput";
		/// <summary>
		/// PointCloudOwner here and UserOwner below hold lowercase words that differ from their
		/// names ("pointcloud", "boi"), so match by these values and not by the member names.
		/// </summary>
		public const string PointCloudOwner = "pointcloud";
		public const string Position = "Position";
		public const string Positions = "Positions";
		public const string PositionsOutput = "PositionsOutput";
		public const string Right = "Right";
		public const string RightOutput = "RightOutput";
		public const string RightPosition = "RightPosition";
		public const string Streaming = "Streaming";
		public const string SubscribePointCloud = "SubscribePointCloud";
		public const string SubscribePointCloudGroup = "SubscribePointCloudGroup";
		/// <summary>
		/// SubscribePointCloudGuid and SubscribeUserGuid are GUID-form consts that new Guid(string)
		/// accepts. As consts they can also serve as attribute arguments, and each differs from
		/// every other GUID in these tables.
		/// </summary>
		public const string SubscribePointCloudGuid = "d487dcbb-2699-4e0a-a579-498bf4e9fe5c";
		public const string SubscribeUser = "SubscribeUser";
		public const string SubscribeUserGroup = "SubscribeUserGroup";
		public const string SubscribeUserGuid = "ce1b0bfd-67f8-4a32-9ebf-1772e7ff55ac";
		public const string Subscribing = "Subscribing";
		public const string Sync = "Sync";
		public const string To = "To";
		public const string TooltipClear = "TooltipClear";
		public const string TooltipFollow = "TooltipFollow";
		public const string UserHeader = "UserHeader";
		public const string UserOwner = "boi";
		public const string Users = "Users";
		public const string UsersOutput = "UsersOutput";
		public const string Viewport = "Viewport";
		public const string WarningConnectDirect = "WarningConnectDirect";
		/// <summary>
		/// _Unsubscribe keeps its leading underscore in both its name and its value.
		/// </summary>
		public const string _Unsubscribe = "_Unsubscribe";
		/// <summary>
		/// The Icon_ members are expression-bodied properties, so every read calls
		/// TableImage.Blank() again rather than returning a stored bitmap.
		/// </summary>
		public static Bitmap Icon_Clear => TableImage.Blank();
		public static Bitmap Icon_PointCloud => TableImage.Blank();
		public static Bitmap Icon_Remove => TableImage.Blank();
		public static Bitmap Icon_Sync => TableImage.Blank();
		public static Bitmap Icon_User => TableImage.Blank();
	}
}
