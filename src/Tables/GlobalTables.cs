// String and icon tables of the plug-in. Hidden strings are not decoded: each member returns its own name
// (or a blank image) unless the code needs a value of a given form (GUID, shared key, binding name, ...).

using System.Drawing;
using TableImage = CalleVik.TableImage;

namespace g
{
	// Global string table (GIVE): bjc bjz bll blu blv hold the same values as CalleVik.g.dc.
	public static class dc
	{
		public static string bjc() => "bjc";
		public static string bjz() => "bjz";
		public static string bkv() => "bkv";
		public static string bll() => "bll";
		public static string blu() => "blu";
		public static string blv() => "blv";
		public static string bns() => "bns";
		public static string boi() => "boi";
		public static string cfo() => "cfo";
		public static string cfp() => "cfp";
		public static string cfq() => "cfq";
		public static string cfr() => "cfr";
		public static string cfs() => "cfs";
		public static string cft() => "cft";
		public static string cfu() => "cfu";
		public static string cfv() => "cfv";
		public static string cfw() => "cfw";
		public static string cfx() => "cfx";
		public static string cfy() => "cfy";
		public static string cfz() => "cfz";
		public static string cga() => "cga";
		public static string cgb() => "cgb";
		public static string cgc() => "c93b0e4a-16b5-47b0-98e8-b6aaa6f92750";
	}
}

namespace j
{
	// Global image table (GETRES); bah matches CalleVik.j.bu.bah.
	public static class bu
	{
		public static Bitmap ayn() => TableImage.Blank();
		public static Bitmap bah() => TableImage.Blank();
	}
}
