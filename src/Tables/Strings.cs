// String and icon tables of the plug-in. Hidden strings are not decoded: each member returns its own name
// (or a blank image) unless the code needs a value of a given form (GUID, shared key, binding name, ...).

namespace CalleVik.Properties
{
	// Imported with `using static` by PublishTransform beside CalleVik.Utils: no name may also be in Utils.
	public static class Strings
	{
		/// <summary>
		/// Every member is const, so the C# compiler copies each value into the code that reads it.
		/// An assembly built against an older value keeps that value until it is rebuilt.
		/// </summary>
		public const string GH_basename = "GH_basename";
		/// <summary>
		/// Under using static, a clash with Utils is decided by exact, case-sensitive name. Utils
		/// has CATEGORY, so a member named Category here would not clash. A second CATEGORY would
		/// make each bare use an ambiguous-reference error.
		/// </summary>
		public const string INMATHEL = "INMATHEL";
		public const string INMATRIX = "INMATRIX";
		public const string IORECHEL = "IORECHEL";
		public const string IORECNAME = "IORECNAME";
		public const string IORECnickname = "IORECnickname";
		public const string MakebiaotuoNan_github = "MakebiaotuoNan_github";
		public const string PUBTABnor = "PUBTABnor";
		public const string PUBTABpub = "PUBTABpub";
		public const string PUBTABstream = "PUBTABstream";
		public const string ad_basename = "ad_basename";
		public const string ad_dynamic_name = "ad_dynamic_name";
		public const string biaotuo_logname = "biaotuo_logname";
		public const string biaotuo_name = "biaotuo_name";
		public const string biaotuo_nottnickname = "biaotuo_nottnickname";
		public const string biaotuo_packcnname = "biaotuo_packcnname";
		public const string brickm_name = "brickm_name";
		public const string btnpublishname = "btnpublishname";
		public const string buildingbackwards_name = "buildingbackwards_name";
		public const string buttonApp_basename = "buttonApp_basename";
		public const string canvaspreview_name = "canvaspreview_name";
		/// <summary>
		/// The _off and _on variants are separate literals, not made by appending to
		/// cn_tsToggleDiffusionMode, so each changes only on its own.
		/// </summary>
		public const string cn_tsToggleDiffusionMode = "cn_tsToggleDiffusionMode";
		public const string cn_tsToggleDiffusionMode_off = "cn_tsToggleDiffusionMode_off";
		public const string cn_tsToggleDiffusionMode_on = "cn_tsToggleDiffusionMode_on";
		public const string connectorremarkname = "connectorremarkname";
		public const string creatortransforschrittablockblockname = "creatortransforschrittablockblockname";
		/// <summary>
		/// Holds GUID text, while creatortransforschrittablockblockname just above holds its own
		/// name. Despite the shared stem, the two values are unrelated.
		/// </summary>
		public const string creatortransforschrittablockblockname_sale = "05ea73aa-e863-47ec-8f8b-d68baabc6646";
		public const string degree_payload = "degree_payload";
		public const string durationkeyname = "durationkeyname";
		public const string github_actionesname = "github_actionesname";
		public const string github_basename = "github_basename";
		public const string github_change_logname = "github_change_logname";
		public const string github_firstcn = "github_firstcn";
		public const string github_logdreaton = "github_logdreaton";
		public const string greenhouse_basename = "greenhouse_basename";
		public const string hello_cn = "hello_cn";
		public const string inFPUTPAYLOADhelp = "inFPUTPAYLOADhelp";
		public const string insCONnickname = "insCONnickname";
		public const string insCPnickname = "insCPnickname";
		public const string lastData_report = "lastData_report";
		public const string miscReceiverCus_name = "miscReceiverCus_name";
		public const string miscReceiverCus_nickname = "miscReceiverCus_nickname";
		public const string miscconhel_help = "miscconhel_help";
		public const string misconnector_name = "misconnector_name";
		public const string only_connector = "only_connector";
		public const string onlyin_connector = "onlyin_connector";
		public const string outCPhelp = "outCPhelp";
		public const string outCPhelp2 = "outCPhelp2";
		public const string pan_camera_basename = "pan_camera_basename";
		public const string pan_camera_buttonix = "pan_camera_buttonix";
		public const string pan_light_basename = "pan_light_basename";
		public const string pan_light_buttonix = "pan_light_buttonix";
		public const string pan_material_basename = "pan_material_basename";
		public const string pan_material_buttonix = "pan_material_buttonix";
		public const string piweiname = "piweiname";
		public const string protec_unitname = "protec_unitname";
		public const string publist_basename = "publist_basename";
		public const string putationschrittablockname = "putationschrittablockname";
		public const string rss_basename = "rss_basename";
		public const string shortnick_name = "shortnick_name";
		public const string specs_unit = "specs_unit";
		public const string tsToggleDynamicData_name = "tsToggleDynamicData_name";
		public const string uniCntnameIn2 = "uniCntnameIn2";
	}
}
