// String and icon tables of the plug-in. Hidden strings are not decoded: each member returns its own name
// (or a blank image) unless the code needs a value of a given form (GUID, shared key, binding name, ...).

namespace CalleVik
{
	/// <summary>
	/// Lang holds no state, only constants and methods that take no arguments, so nothing here
	/// depends on the order of calls. Its own members and those in Txt are const. The nested Get
	/// class uses methods instead.
	/// </summary>
	public static class Lang
	{
		public const string Close = "Close";
		public const string Cloud = "Cloud";
		public const string CloudChunkSpace = "CloudChunkSpace";
		/// <summary>
		/// Here and in FileSize and LastModifyDate, the value is not the member's name: they hold
		/// "Name", "Size" and "Date". Code that matches by text must use these values, and renaming
		/// a member leaves its text as it is.
		/// </summary>
		public const string CloudFileName = "Name";
		public const string CloudManager = "CloudManager";
		public const string CloudUnassigned = "CloudUnassigned";
		public const string ConnectIssue = "ConnectIssue";
		public const string FileName = "FileName";
		public const string FileSize = "Size";
		public const string LastModifyDate = "Date";
		public const string LimitSpace = "LimitSpace";
		public const string Local = "Local";
		public const string Logon = "Logon";
		public const string MissObj = "MissObj";
		public const string MultiSelectStr = "MultiSelectStr";
		public const string NameRandomTip = "NameRandomTip";
		public const string Private = "Private";
		public const string PrivateTip = "PrivateTip";
		public const string RandomName = "RandomName";
		public const string Ready = "Ready";
		public const string Rename = "Rename";
		public const string RenameTip = "RenameTip";
		/// <summary>
		/// Save holds "Permission", not its own name, so the member name does not tell what text
		/// callers receive.
		/// </summary>
		public const string Save = "Permission";
		public const string SaveSetting = "SaveSetting";
		public const string SaveToDiskTip = "SaveToDiskTip";
		public const string SaveToDiskTitle = "SaveToDiskTitle";
		public const string Share = "Share";
		public const string ShareTip = "ShareTip";
		/// <summary>
		/// Token holds "/". Utils.ReferenceSeparator and Utils.D_IU_HIGHLIGHT hold the same text,
		/// but the three are separate literals. Changing one leaves the other two at "/".
		/// </summary>
		public const string Token = "/";
		public const string TotalSpace = "TotalSpace";
		public const string UploadNameTip = "UploadNameTip";
		public const string UploadSaveTip = "UploadSaveTip";
		public const string Uploading = "Uploading";

		public static class Txt
		{
			public const string AddrHeader = "AddrHeader";
			/// <summary>
			/// Holds "boi" rather than its own name, so renaming the member keeps that text
			/// unchanged.
			/// </summary>
			public const string CallevikStreamTopic = "boi";
			public const string Category = "Category";
			public const string Connect = "Connect";
			public const string ConnectDescription = "ConnectDescription";
			public const string ConnectToDomain = "ConnectToDomain";
			public const string Connection = "Connection";
			public const string ConnectionDescription = "ConnectionDescription";
			public const string ConnectionHeader = "ConnectionHeader";
			public const string Connector = "Connector";
			/// <summary>
			/// A GUID in the hyphenated 36-character 8-4-4-4-12 hex form that Guid.Parse and new
			/// Guid(string) accept. An edit that breaks that form makes those calls throw
			/// FormatException.
			/// </summary>
			public const string ConnectorGUID = "5aba0f02-7231-4dc4-81da-1e9d49c44f24";
			public const string Description = "Description";
			public const string DomainHeader = "DomainHeader";
			public const string DomainIndex = "DomainIndex";
			/// <summary>
			/// Dot is the one-character string ".", not a char. It joins with + or string.Concat,
			/// but an API that takes a char, such as Split(char), needs Dot[0].
			/// </summary>
			public const string Dot = ".";
			public const string FileLimitP1 = "FileLimitP1";
			public const string FileLimitP2 = "FileLimitP2";
			public const string FileLimitS1 = "FileLimitS1";
			public const string Login = "Login";
			public const string LoginHeader = "LoginHeader";
			public const string LoginToday = "LoginToday";
			public const string NickMenuInput = "NickMenuInput";
			public const string PassInput = "PassInput";
			public const string Password = "Password";
			public const string PasswordSaved = "PasswordSaved";
			public const string RefreshServerList = "RefreshServerList";
			public const string Server = "Server";
			public const string ServiceURL = "ServiceURL";
			public const string SignUp = "SignUp";
			public const string SignUpInput = "SignUpInput";
			public const string SignUpURL = "SignUpURL";
			public const string Status = "Status";
			public const string Subcategory = "Subcategory";
			public const string SwitchToLAN = "SwitchToLAN";
			public const string Topic = "Topic";
			public const string TopicHeader = "TopicHeader";
			public const string TopicMenuInput = "TopicMenuInput";
			public const string UserHeaderP1 = "UserHeaderP1";
			public const string UserHeaderP2 = "UserHeaderP2";
			public const string UserLogoutInput = "UserLogoutInput";
			public const string UserLogoutP1 = "UserLogoutP1";
			public const string UserLogoutP2 = "UserLogoutP2";
			public const string UserName = "UserName";
			public const string UserNameInput = "UserNameInput";
			public const string UserNick = "UserNick";
			public const string UserRoleHeader = "UserRoleHeader";
			public const string UsernameHeader = "UsernameHeader";
			// Index-aligned with ConnectGlobal's inputs and keys: 18 distinct entries.
			public static readonly string[] OtherParams = { "OtherParams0", "OtherParams1", "OtherParams2", "OtherParams3", "OtherParams4", "OtherParams5", "OtherParams6", "OtherParams7", "OtherParams8", "OtherParams9", "OtherParams10", "OtherParams11", "OtherParams12", "OtherParams13", "OtherParams14", "OtherParams15", "OtherParams16", "OtherParams17" };
		}

		/// <summary>
		/// Get gives its texts through methods rather than constants. The body runs at each call,
		/// so a changed value reaches callers in other assemblies without rebuilding them, unlike a
		/// const, whose value the compiler copies into each caller.
		/// </summary>
		public static class Get
		{
			// nickname014 is the log output's nickname, so SubscribeParameter keeps that output.
			public static string description004() => "description004";
			public static string description006() => "description006";
			public static string description013() => "description013";
			public static string message001() => "message001";
			public static string message002() => "message002";
			public static string message003() => "message003";
			public static string message004() => "message004";
			public static string message005() => "message005";
			public static string message006() => "message006";
			public static string message007() => "message007";
			public static string message008() => "message008";
			public static string message009() => "message009";
			public static string message012() => "message012";
			public static string message013() => "message013";
			public static string message014() => "message014";
			public static string message015() => "message015";
			public static string message016() => "message016";
			public static string name004() => "name004";
			public static string name006() => "name006";
			public static string name008() => "name008";
			public static string name010() => "name010";
			public static string name013() => "name013";
			public static string name016() => "name016";
			public static string name021() => "name021";
			public static string name028() => "name028";
			public static string name029() => "name029";
			public static string name030() => "name030";
			public static string name031() => "name031";
			public static string nickname006() => "nickname006";
			public static string nickname008() => "nickname008";
			public static string nickname010() => "nickname010";
			public static string nickname013() => "nickname013";
			/// <summary>
			/// Calls nickname010 rather than holding a literal, so the two methods always return
			/// the same text. Editing nickname010 changes this one too.
			/// </summary>
			public static string nickname014() => nickname010();
			public static string nickname023() => "nickname023";
			public static string owner006() => "owner006";
			public static string owner008() => "owner008";
			public static string owner010() => "owner010";
			/// <summary>
			/// owner012, owner018 and owner025 return "publish", "parameter" and "command" rather
			/// than their own names.
			/// </summary>
			public static string owner012() => "publish";
			public static string owner013() => "owner013";
			/// <summary>
			/// "parameter" is also the text of Utils.D_PU_SUCCESS. The two are not linked, so
			/// changing either leaves the other as it is.
			/// </summary>
			public static string owner018() => "parameter";
			public static string owner023() => "owner023";
			public static string owner024() => "owner024";
			public static string owner025() => "command";
		}
	}
}
