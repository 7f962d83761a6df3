// String and icon tables of the plug-in. Hidden strings are not decoded: each member returns its own name
// (or a blank image) unless the code needs a value of a given form (GUID, shared key, binding name, ...).

using System;
using System.Reflection;

namespace CalleVik
{
	public static class Text
	{
		public const string VariableName = "VariableName";
		// Format: {0} the pack type, {1} the count of created items.
		public const string PackCreate = "PackCreate {0} {1}";
		public const string Unknown = "Unknown";
	}

	public static class ShortName
	{
		public const string Main = "Main";
		public const string Plug = "Plug";
	}

	// The plug-in facts, read from the CalleVik assembly's own attributes (see Tables/AssemblyInfo.cs).
	public static class BleedSafe
	{
		static Assembly Own => typeof(BleedSafe).Assembly;
		public static string AssemblyName() => Own.GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? Own.GetName().Name;
		public static string AssemblyDescription() => Own.GetCustomAttribute<AssemblyDescriptionAttribute>()?.Description ?? "";
		public static string AssemblyId() => Own.GetCustomAttribute<System.Runtime.InteropServices.GuidAttribute>().Value;
		public static string AuthorName() => Own.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? "";
		public static string AuthorContact() => Own.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright ?? "";
	}

	public static class ActionType
	{
		// StreamView.Action of the tracked view (0 is no action).
		public const byte Track = 1;
	}
}

namespace CalleVik.Cons
{
	public static class StreamType
	{
		// StreamAsset.Type of an asset file.
		public const byte ASSET = 1;
	}
}

namespace CalleVik.Localization
{
	// RhsEng and Locale are the targets of the g aliases in PublishCurve and PublishReference; g binds to CalleVik.g there.
	public static class RhsEng
	{
	}

	public static class Locale
	{
		public const string ReceiveCommonCachedHold = "ReceiveCommonCachedHold";
	}

	public static class ComponentMessage
	{
		public const string PublishReferenceGuid = "31d890d6-eadf-4807-9e16-33bd61691ec0";
	}
}

// Namespaces that are only imported.
namespace CalleVik.Message { }
namespace CalleVik.Connection.UI { }
namespace CalleVik.Struct { }
namespace CalleVik.Widget { }
