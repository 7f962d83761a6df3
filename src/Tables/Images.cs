// String and icon tables of the plug-in. Hidden strings are not decoded: each member returns its own name
// (or a blank image) unless the code needs a value of a given form (GUID, shared key, binding name, ...).

using System.Drawing;

namespace CalleVik
{
	// Blank placeholder images (the art is missing).
	internal static class TableImage
	{
		public static Bitmap Blank() => new Bitmap(24, 24);
		public static Bitmap Blank16() => new Bitmap(16, 16);
		public static Icon BlankIcon() => Icon.FromHandle(new Bitmap(24, 24).GetHicon());
		// The one embedded image (Tables/blank.png); every Eto resource name in the tables is this one.
		public const string BlankResource = "CalleVik.Resources.materials_white_24dp.png";
	}

	public static class Icons
	{
		public static readonly Bitmap[] icons = new Bitmap[17];
		static Icons() { for (int i = 0; i < icons.Length; i++) icons[i] = TableImage.Blank(); }
	}

	public static class Icon_16x16
	{
		public static Bitmap BAKE => TableImage.Blank16();
		public static Bitmap COLLIDE => TableImage.Blank16();
		public static Bitmap CULL => TableImage.Blank16();
		public static Bitmap GRAVITY => TableImage.Blank16();
		public static Bitmap INIT => TableImage.Blank16();
		public static Bitmap MASK => TableImage.Blank16();
		public static Bitmap PUSH => TableImage.Blank16();
		public static Bitmap REACT => TableImage.Blank16();
		public static Bitmap RECORD => TableImage.Blank16();
		public static Bitmap RECORD_VIEW => TableImage.Blank16();
		public static Bitmap RIGID_BODY => TableImage.Blank16();
	}

	public static class Icon_24x24
	{
		public static Bitmap PUBLISH_MESH => TableImage.Blank();
		public static Bitmap PUBLISH_MESSAGE => TableImage.Blank();
	}

	// StreamSave and Settings are images; the others are Eto embedded-resource names.
	public static class IconImage
	{
		public static Bitmap StreamSave => TableImage.Blank();
		public static Bitmap Settings => TableImage.Blank();
		public const string Denied = TableImage.BlankResource;
		public const string FilePrivate = TableImage.BlankResource;
		public const string FileRename = TableImage.BlankResource;
		public const string FileUpload = TableImage.BlankResource;
		public const string Refresh = TableImage.BlankResource;
		public const string Shared = TableImage.BlankResource;
		public const string Success = TableImage.BlankResource;
	}

	public static class Resources
	{
		public static Bitmap PCReducer_resized => TableImage.Blank();
		public static Bitmap PaintVertexColors_24 => TableImage.Blank();
		public static Bitmap PointCloud_2_Voxel_Resized => TableImage.Blank();
		public static Bitmap PublishBake => TableImage.Blank();
		public static Bitmap PublishMesh => TableImage.Blank();
		public static Bitmap PublishText => TableImage.Blank();
		public static Bitmap PublishTransform => TableImage.Blank();
		public static Bitmap SequenceAlong => TableImage.Blank();
		public static Bitmap ShortNickname_import => TableImage.Blank();
		public static Bitmap Shunt => TableImage.Blank();
		public static Bitmap SubscribeCurveV2 => TableImage.Blank();
		public static Bitmap SubsetPCResized => TableImage.Blank();
		public static Bitmap TriggerInput_24x24 => TableImage.Blank();
		public static Bitmap loaderCache => TableImage.Blank();
		public static Bitmap purgeGeometry => TableImage.Blank();

		public static class Icons
		{
			public static Bitmap Clear => TableImage.Blank();
			public static Bitmap OnMesh => TableImage.Blank();
			public static Bitmap OnMess => TableImage.Blank();
			public static Bitmap OnPara => TableImage.Blank();
			public static Bitmap OnParamMenu => TableImage.Blank();
			public static Bitmap Refresh => TableImage.Blank();
		}
	}
}
