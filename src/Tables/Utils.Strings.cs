// String and icon tables of the plug-in. Hidden strings are not decoded: each member returns its own name
// (or a blank image) unless the code needs a value of a given form (GUID, shared key, binding name, ...).

namespace CalleVik
{
	// The string constants of Utils; the rest of Utils is in src/Utils.cs.
	public static partial class Utils
	{
		/// <summary>
		/// These constants are members of the single partial class Utils. A name here that repeats
		/// one in src/Utils.cs is a duplicate-member compile error.
		/// </summary>
		public const string CATE = "CATE";
		public const string CATEGORY = "CATEGORY";
		public const string CATEGORY_MAIN = "CATEGORY_MAIN";
		public const string D_AP_INACTIVE = "D_AP_INACTIVE";
		public const string D_AP_INACTIVE_POINTS = "D_AP_INACTIVE_POINTS";
		public const string D_AP_SHOW = "D_AP_SHOW";
		public const string D_AP_TOGGLE_DOCC = "D_AP_TOGGLE_DOCC";
		public const string D_AP_TOGGLE_DOCC_D = "D_AP_TOGGLE_DOCC_D";
		public const string D_AT_ADD = "D_AT_ADD";
		public const string D_AT_HEADER = "D_AT_HEADER";
		public const string D_AT_RECORD_D = "D_AT_RECORD_D";
		public const string D_AT_RECORD_PAUSE = "D_AT_RECORD_PAUSE";
		public const string D_AT_RECORD_PLAY = "D_AT_RECORD_PLAY";
		public const string D_AT_UPDATE = "D_AT_UPDATE";
		public const string D_CL_ERROR = "D_CL_ERROR";
		/// <summary>
		/// D_GUID and D_GUID_1 are two different GUID texts in hyphenated form, and neither is
		/// derived from the other.
		/// </summary>
		public const string D_GUID = "836dba45-f25d-4d8b-98e6-d52c7bc070ab";
		public const string D_GUID_1 = "66227056-d5a3-4e5c-93b1-0f8bb87a2c41";
		public const string D_IU_DELETE = "D_IU_DELETE";
		public const string D_IU_FALSE = "D_IU_FALSE";
		/// <summary>
		/// D_IU_HIGHLIGHT holds "/", the same text as ReferenceSeparator below and Lang.Token. The
		/// other D_IU_ members hold their own names.
		/// </summary>
		public const string D_IU_HIGHLIGHT = "/";
		public const string D_IU_TRUE = "D_IU_TRUE";
		/// <summary>
		/// D_PR_READONLY and D_PR_WRITEANDREAD are both TableImage.BlankResource. The two values
		/// are equal, so comparing them cannot tell read-only from read-write.
		/// </summary>
		public const string D_PR_READONLY = TableImage.BlankResource;
		public const string D_PR_WRITEANDREAD = TableImage.BlankResource;
		public const string D_PU_FINAL_C = "D_PU_FINAL_C";
		public const string D_PU_FINAL_E = "D_PU_FINAL_E";
		public const string D_PU_FINAL_E_PC = "D_PU_FINAL_E_PC";
		public const string D_PU_FINAL_PART = "D_PU_FINAL_PART";
		public const string D_PU_FINAL_S = "D_PU_FINAL_S";
		public const string D_PU_MSG_C = "D_PU_MSG_C";
		public const string D_PU_MSG_E = "D_PU_MSG_E";
		public const string D_PU_MSG_P = "D_PU_MSG_P";
		public const string D_PU_MSG_PART = "D_PU_MSG_PART";
		public const string D_PU_MSG_R = "D_PU_MSG_R";
		public const string D_PU_MSG_R_END = "D_PU_MSG_R_END";
		public const string D_PU_MSG_S = "D_PU_MSG_S";
		public const string D_PU_PULL = "D_PU_PULL";
		public const string D_PU_STARTUP = "D_PU_STARTUP";
		/// <summary>
		/// D_PU_SUCCESS holds "parameter" and D_PU_SUCCESS_PC holds "pointcloud", not their own
		/// names.
		/// </summary>
		public const string D_PU_SUCCESS = "parameter";
		public const string D_PU_SUCCESS_PC = "pointcloud";
		public const string D_QUEUE_PART = "D_QUEUE_PART";
		public const string D_QUEUE_POSTFIX = "D_QUEUE_POSTFIX";
		public const string D_QUEUE_POSTFIX_P = "D_QUEUE_POSTFIX_P";
		public const string D_QUEUE_POSTFIX_PC = "D_QUEUE_POSTFIX_PC";
		public const string ReferenceSeparator = "/";
		public const string SUBCATEGORY = "SUBCATEGORY";
		public const string SUBCATEGORY_PUBLISH = "SUBCATEGORY_PUBLISH";
		public const string SUBCATE_SUBSCRIBE = "SUBCATE_SUBSCRIBE";
		public const string V_SIMPLE = "V_SIMPLE";
	}
}
