// String and icon tables of the plug-in. Hidden strings are not decoded: each member returns its own name
// (or a blank image) unless the code needs a value of a given form (GUID, shared key, binding name, ...).

using System.Drawing;

namespace CalleVik
{
	// Reached as g.dc.xxx() inside CalleVik.*, through `using static CalleVik.g.dc` (PublishSection),
	// as g.X (PublishCurve, PublishReference: their g aliases bind to this class) and g.Nested.x (PublishMesh, PublishMessage).
	public static class g
	{
		/// <summary>
		/// Each member is a parameterless static method, not a field, so its string is produced by
		/// a call at run time. None of them can appear where C# demands a constant, such as an
		/// attribute argument, a case label, a const initializer or a default parameter value,
		/// whereas the const fields of g further down can.
		/// </summary>
		public static class dc
		{
			/// <summary>
			/// Every method returns a string literal, and the runtime interns literals, so two
			/// calls of bjc() give the same instance. == and string.Equals compare by value in any
			/// case, so equal text matches even when it comes from elsewhere.
			/// </summary>
			public static string bjc() => "bjc";
			public static string bjz() => "bjz";
			public static string bke() => "bke";
			public static string bkh() => "bkh";
			public static string bld() => "bld";
			public static string bll() => "bll";
			public static string blu() => "blu";
			public static string blv() => "blv";
			public static string bly() => "bly";
			public static string blz() => "blz";
			public static string bmn() => "bmn";
			/// <summary>
			/// bmp returns "Clear", the same text as CalleVikRes.Clear. The two are separate
			/// sources, so editing one leaves the other unchanged, and code that compares results
			/// from both tables matches only while they stay equal.
			/// </summary>
			public static string bmp() => "Clear";
			public static string bmv() => "bmv";
			public static string boj() => "boj";
			public static string bok() => "bok";
			public static string bot() => "bot";
			/// <summary>
			/// bow returns a .NET custom date and time pattern in which yyyy is the four-digit
			/// year, MM the two-digit month, dd the day, HH the hour from 00 to 23, mm the minutes
			/// and ss the seconds; case matters, since MM is the month and mm the minute. The colon
			/// stands for the culture's time separator, so DateTime.ToString or ParseExact yields
			/// literal colons only under a culture such as InvariantCulture, while the hyphens and
			/// the space are copied as written.
			/// </summary>
			public static string bow() => "yyyy-MM-dd HH:mm:ss";
			public static string boy() => "boy";
			/// <summary>
			/// From bpa to bpk every method except bpd returns a capitalized word that differs from
			/// its name, as bpa gives "Output" and bpk gives "Remove", so trace where a text
			/// appears or is matched by these values, not by the member names.
			/// </summary>
			public static string bpa() => "Output";
			public static string bpb() => "Title";
			public static string bpc() => "StepTime";
			public static string bpd() => "bpd";
			public static string bpe() => "Duration";
			public static string bpf() => "Steps";
			public static string bpg() => "Play";
			public static string bph() => "Replay";
			public static string bpi() => "Reverse";
			public static string bpj() => "Return";
			public static string bpk() => "Remove";
			public static string bpl() => "bpl";
			public static string bpm() => "bpm";
			public static string bpn() => "bpn";
			public static string bpt() => "bpt";
			public static string bpu() => "bpu";
			public static string bpw() => "bpw";
			public static string bpx() => "bpx";
			public static string bqa() => "bqa";
			public static string bqd() => "bqd";
			public static string bqe() => "bqe";
			public static string bqf() => "bqf";
			public static string bqg() => "bqg";
			public static string bqh() => "bqh";
			public static string bqi() => "bqi";
			public static string bqj() => "bqj";
			public static string bqk() => "bqk";
			public static string bql() => "bql";
			public static string bqm() => "bqm";
			public static string bqn() => "bqn";
			public static string bre() => "bre";
			public static string brf() => "brf";
			public static string brg() => "brg";
			public static string brh() => "brh";
			public static string bri() => "bri";
			public static string brj() => "brj";
			public static string brk() => "brk";
			public static string brl() => "brl";
			public static string brm() => "brm";
			public static string brn() => "brn";
			public static string bro() => "bro";
			public static string brp() => "brp";
			public static string brq() => "brq";
			public static string brr() => "brr";
			public static string brs() => "brs";
			public static string brt() => "brt";
			public static string bru() => "bru";
			public static string brv() => "brv";
			public static string brw() => "brw";
			public static string brx() => "brx";
			public static string bry() => "bry";
			public static string brz() => "brz";
			public static string bsa() => "bsa";
			public static string bsb() => "bsb";
			public static string bsc() => "bsc";
			public static string bsd() => "bsd";
			public static string bse() => "bse";
			public static string bsf() => "bsf";
			public static string bsg() => "bsg";
			public static string bsh() => "bsh";
			public static string bsi() => "bsi";
			public static string bsj() => "bsj";
			public static string bsk() => "bsk";
			public static string bsl() => "bsl";
			public static string bsm() => "bsm";
			public static string bsn() => "bsn";
			public static string bso() => "bso";
			public static string bsp() => "bsp";
			public static string bsq() => "bsq";
			/// <summary>
			/// bsr returns a 36-character GUID in hyphenated form, which Guid.Parse and new
			/// Guid(string) accept. Guid.ToString() writes lowercase hex, so a parsed value printed
			/// back equals this string exactly, while a comparison with an uppercase rendering
			/// needs a case-insensitive match.
			/// </summary>
			public static string bsr() => "d1c62e1e-f0d9-4435-8a2e-59fce6e596fe";
			public static string bss() => "bss";
			public static string bst() => "bst";
			public static string bsu() => "bsu";
			public static string bsv() => "bsv";
			public static string bsw() => "bsw";
			public static string bsx() => "bsx";
			public static string bsy() => "bsy";
			public static string bsz() => "bsz";
			public static string bta() => "bta";
			public static string btb() => "btb";
			public static string btc() => "btc";
			public static string btd() => "btd";
			public static string bte() => "bte";
			public static string btf() => "btf";
			public static string btg() => "btg";
			public static string bth() => "bth";
			public static string bti() => "bti";
			public static string btj() => "btj";
			public static string btk() => "btk";
			public static string btl() => "btl";
			public static string btm() => "btm";
			public static string btn() => "btn";
			public static string bto() => "bto";
			public static string btp() => "btp";
			public static string btq() => "btq";
			public static string btr() => "btr";
			public static string bts() => "bts";
			public static string btt() => "btt";
			public static string btu() => "btu";
			public static string btv() => "btv";
			public static string btw() => "btw";
			public static string btx() => "btx";
			public static string bty() => "bty";
			public static string btz() => "btz";
			public static string bua() => "bua";
			public static string bub() => "bub";
			public static string buc() => "buc";
			public static string bud() => "bud";
			public static string bue() => "bue";
			public static string buf() => "buf";
			public static string bug() => "bug";
			public static string buh() => "buh";
			public static string bui() => "bui";
			public static string buj() => "buj";
			public static string buk() => "buk";
			/// <summary>
			/// bul is another GUID-form string and differs from every other GUID in these tables;
			/// if two of them were made equal, any lookup or registration keyed by GUID could no
			/// longer tell them apart.
			/// </summary>
			public static string bul() => "7075e48a-e947-46e7-bb4c-c9b4b6a19b48";
			public static string but() => "but";
			public static string buz() => "buz";
			public static string bva() => "bva";
			public static string bvb() => "bvb";
			public static string bvc() => "bvc";
			public static string bvd() => "bvd";
			public static string bve() => "bve";
			public static string bvf() => "bvf";
			/// <summary>
			/// bvg, like the later GUID-form returns of cbc, cfn and guidSec, follows the same
			/// rules as bsr: each parses as a Guid and must stay unique across the tables.
			/// </summary>
			public static string bvg() => "cd155cfa-86e0-41c9-9fbd-8b89c3ed7a4f";
			public static string bvu() => "bvu";
			public static string bxy() => "bxy";
			public static string bzr() => "bzr";
			public static string can() => "can";
			public static string cao() => "cao";
			public static string cap() => "cap";
			public static string caq() => "caq";
			public static string car() => "car";
			public static string cas() => "cas";
			public static string cat() => "cat";
			public static string cau() => "cau";
			public static string cav() => "cav";
			public static string caw() => "caw";
			public static string cax() => "cax";
			public static string cay() => "cay";
			public static string caz() => "caz";
			public static string cba() => "cba";
			public static string cbb() => "cbb";
			public static string cbc() => "a7d8c639-7e02-4321-a601-9c2182c8df8b";
			public static string cey() => "cey";
			public static string cez() => "cez";
			public static string cfa() => "cfa";
			public static string cfb() => "cfb";
			public static string cfc() => "cfc";
			public static string cfd() => "cfd";
			public static string cfe() => "cfe";
			/// <summary>
			/// cff returns ".upfa", the only dc value that begins with a period. Path.GetExtension
			/// returns extensions in that same dotted form, and == compares case-sensitively, so a
			/// name ending in ".UPFA" would not match under ==.
			/// </summary>
			public static string cff() => ".upfa";
			public static string cfg() => "cfg";
			public static string cfh() => "cfh";
			public static string cfi() => "cfi";
			public static string cfj() => "cfj";
			public static string cfk() => "cfk";
			public static string cfl() => "cfl";
			public static string cfm() => "cfm";
			public static string cfn() => "9e201d66-65c2-4768-b63b-8a5d6c4c7223";
			public static string cku() => "cku";
			public static string ckv() => "ckv";
			/// <summary>
			/// ClipPlaneAlt through wrnIncorType have word-like names, and all except guidSec
			/// return exactly their own name, so a call currently yields the same text as nameof on
			/// that method; renaming a method without its literal breaks that match.
			/// </summary>
			public static string ClipPlaneAlt() => "ClipPlaneAlt";
			public static string ClipPlaneName() => "ClipPlaneName";
			public static string bytesLog() => "bytesLog";
			public static string clipPlaneDesc() => "clipPlaneDesc";
			public static string clipPlaneNone() => "clipPlaneNone";
			public static string closeCapture() => "closeCapture";
			public static string comCat() => "comCat";
			public static string comDesc() => "comDesc";
			public static string comName() => "comName";
			public static string comSubCat() => "comSubCat";
			public static string conDesc() => "conDesc";
			public static string conName() => "conName";
			public static string conNick() => "conNick";
			public static string conWarn() => "conWarn";
			public static string devPublishOption() => "devPublishOption";
			public static string devUpdateOption() => "devUpdateOption";
			public static string doPublish() => "doPublish";
			public static string durationToolTip() => "durationToolTip";
			public static string enableCapture() => "enableCapture";
			public static string fileLog() => "fileLog";
			/// <summary>
			/// guidSec is the only word-named member that returns a GUID-form string instead of its
			/// own name, and like bsr it parses with Guid.Parse.
			/// </summary>
			public static string guidSec() => "e558d6b7-1fa7-4dab-be93-e793e0c4a0db";
			public static string headerClipPlane() => "headerClipPlane";
			public static string headerModelSection() => "headerModelSection";
			public static string headerSetSetting() => "headerSetSetting";
			public static string indexDesc() => "indexDesc";
			public static string indexName() => "indexName";
			public static string indexNick() => "indexNick";
			public static string localUpdateDesc() => "localUpdateDesc";
			public static string localUpdateOption() => "localUpdateOption";
			public static string messageCreate() => "messageCreate";
			public static string messagePackSize() => "messagePackSize";
			/// <summary>
			/// messagePublishFail1 and messagePublishFail2 are separate texts, and nothing in this
			/// class joins them.
			/// </summary>
			public static string messagePublishFail1() => "messagePublishFail1";
			public static string messagePublishFail2() => "messagePublishFail2";
			public static string messageSync() => "messageSync";
			public static string messageSyncLog() => "messageSyncLog";
			public static string messageSyncOff() => "messageSyncOff";
			public static string noSetup() => "noSetup";
			public static string outPackDesc() => "outPackDesc";
			public static string outPackName() => "outPackName";
			public static string packageName() => "packageName";
			public static string passName() => "passName";
			public static string passNick() => "passNick";
			public static string publishSucLog() => "publishSucLog";
			public static string queueDesc() => "queueDesc";
			public static string queueName() => "queueName";
			public static string queueNick() => "queueNick";
			public static string recordCount() => "recordCount";
			public static string secPlanesDesc() => "secPlanesDesc";
			public static string secPlanesName() => "secPlanesName";
			public static string secPlanesNick() => "secPlanesNick";
			public static string sectionName() => "sectionName";
			public static string sequenceSuffix() => "sequenceSuffix";
			public static string streamCount() => "streamCount";
			public static string syncFail() => "syncFail";
			public static string syncOk() => "syncOk";
			public static string wrnIncorType() => "wrnIncorType";
		}

		/// <summary>
		/// From here on g holds const strings, which are usable in attributes and case labels,
		/// unlike the dc methods. Names such as ADVANCED__CAT0 keep their double underscores and
		/// must be written exactly that way.
		/// </summary>
		public const string ADVANCED__CAT0 = "ADVANCED__CAT0";
		public const string ADVANCED__CONNECTOR_Nickname1 = "ADVANCED__CONNECTOR_Nickname1";
		public const string ADVANCED__PUBLISH_Name1 = "ADVANCED__PUBLISH_Name1";
		/// <summary>
		/// ActiveValue, VisibleValue and DeleteValue hold the single words "Active", "Visible" and
		/// "Delete" rather than their own names.
		/// </summary>
		public const string ActiveValue = "Active";
		public const string Behaviour = "Behaviour";
		public const string CacheStatusIdle = "CacheStatusIdle";
		public const string CacheStatusRecording = "CacheStatusRecording";
		public const string CacheToolTip = "CacheToolTip";
		public const string Close = "Close";
		public const string ComponentPubReferenceDescription = "ComponentPubReferenceDescription";
		public const string ComponentPubReferenceName = "ComponentPubReferenceName";
		public const string ComponentPubReferenceNickname = "ComponentPubReferenceNickname";
		public const string CountPath = "CountPath";
		public const string CountSuffix = "CountSuffix";
		public const string DEFAULT__ITEMS = "DEFAULT__ITEMS";
		/// <summary>
		/// DEFAULT__ITEMS_DIVIDER is a one-character slash. Splitting "a/b/c" on it yields three
		/// parts, "a//b" yields an empty middle part unless StringSplitOptions.RemoveEmptyEntries
		/// is passed, and joining the three parts with it restores "a/b/c".
		/// </summary>
		public const string DEFAULT__ITEMS_DIVIDER = "/";
		public const string DEFAULT__MAX_Keyword = "DEFAULT__MAX_Keyword";
		public const string DEFAULT__MIN_Keyword = "DEFAULT__MIN_Keyword";
		public const string DEFAULT__SIZE_ENDING = "DEFAULT__SIZE_ENDING";
		/// <summary>
		/// The File constants hold short words that need not match their names: DateCreationFile is
		/// "Date", NameFile "File", SizeFile "Size", ImageFile "Permission" and TableTitleFile
		/// "Name".
		/// </summary>
		public const string DateCreationFile = "Date";
		public const string DefaultErrorLogin = "DefaultErrorLogin";
		public const string DefaultFinished = "DefaultFinished";
		public const string DefaultNickname = "DefaultNickname";
		public const string DeleteValue = "Delete";
		public const string Found = "Found";
		public const string ImageFile = "Permission";
		public const string ImportPublish = "ImportPublish";
		public const string ImportStream = "ImportStream";
		public const string MapGridBtn = "MapGridBtn";
		public const string NameFile = "File";
		public const string Online = "Online";
		public const string OpenCacheDataManager = "OpenCacheDataManager";
		public const string OutputActions = "OutputActions";
		public const string PC_SYNC_TAG = "PC_SYNC_TAG";
		public const string PUBLISH__AUTOMATCH = "PUBLISH__AUTOMATCH";
		public const string PUBLISH__AUTOMATCH_TOOLTIP = "PUBLISH__AUTOMATCH_TOOLTIP";
		public const string PUBLISH__CACHE_BAKE_Header = "PUBLISH__CACHE_BAKE_Header";
		public const string PUBLISH__CACHE_RECODING = "PUBLISH__CACHE_RECODING";
		public const string PUBLISH__CACHE_RECORD = "PUBLISH__CACHE_RECORD";
		public const string PUBLISH__CACHE_TOOLTIP = "PUBLISH__CACHE_TOOLTIP";
		public const string PUBLISH__CONNECTOR_Description2 = "PUBLISH__CONNECTOR_Description2";
		public const string PUBLISH__CONNECTOR_Name0 = "PUBLISH__CONNECTOR_Name0";
		public const string PUBLISH__CURVE_Description2 = "PUBLISH__CURVE_Description2";
		public const string PUBLISH__CURVE_Keyword = "PUBLISH__CURVE_Keyword";
		public const string PUBLISH__CURVE_Name1 = "PUBLISH__CURVE_Name1";
		public const string PUBLISH__EXCEED_SIZE_Message0 = "PUBLISH__EXCEED_SIZE_Message0";
		public const string PUBLISH__EXCEED_SIZE_Message1 = "PUBLISH__EXCEED_SIZE_Message1";
		public const string PUBLISH__FAIL_Header = "PUBLISH__FAIL_Header";
		public const string PUBLISH__FAIL_Message = "PUBLISH__FAIL_Message";
		public const string PUBLISH__FORCE_INIT = "PUBLISH__FORCE_INIT";
		public const string PUBLISH__FORCE_UPDATE = "PUBLISH__FORCE_UPDATE";
		public const string PUBLISH__LOGIN_WARNING = "PUBLISH__LOGIN_WARNING";
		public const string PUBLISH__LOG_Name0 = "PUBLISH__LOG_Name0";
		public const string PUBLISH__LOG_Nickname1 = "PUBLISH__LOG_Nickname1";
		public const string PUBLISH__MAX_NODES = "PUBLISH__MAX_NODES";
		public const string PUBLISH__MAX_NODES_Description = "PUBLISH__MAX_NODES_Description";
		public const string PUBLISH__MESSAGE_STARTUP = "PUBLISH__MESSAGE_STARTUP";
		public const string PUBLISH__MESSAGE_SYNC = "PUBLISH__MESSAGE_SYNC";
		public const string PUBLISH__MIN_NODES = "PUBLISH__MIN_NODES";
		public const string PUBLISH__MIN_NODES_Description = "PUBLISH__MIN_NODES_Description";
		public const string PUBLISH__NO_INPUT = "PUBLISH__NO_INPUT";
		public const string PUBLISH__PACK_Description2 = "PUBLISH__PACK_Description2";
		public const string PUBLISH__PACK_Name0 = "PUBLISH__PACK_Name0";
		public const string PUBLISH__PROGRESS_Header = "PUBLISH__PROGRESS_Header";
		public const string PUBLISH__PublishCurve_Description2 = "PUBLISH__PublishCurve_Description2";
		/// <summary>
		/// PUBLISH__PublishCurve_Guid is a GUID-form const, so it can serve as an attribute
		/// argument or a case label as well as input to new Guid(string).
		/// </summary>
		public const string PUBLISH__PublishCurve_Guid = "a690b876-38ce-4743-a49f-1ddb579af01f";
		public const string PUBLISH__PublishCurve_Name0 = "PUBLISH__PublishCurve_Name0";
		public const string PUBLISH__SEQUENCE_Description2 = "PUBLISH__SEQUENCE_Description2";
		public const string PUBLISH__SEQUENCE_Name0 = "PUBLISH__SEQUENCE_Name0";
		public const string PUBLISH__SEQUENCE_Nickname1 = "PUBLISH__SEQUENCE_Nickname1";
		public const string PUBLISH__SUCCESS_Header = "PUBLISH__SUCCESS_Header";
		public const string PUBLISH__SUCCESS_MID = "PUBLISH__SUCCESS_MID";
		/// <summary>
		/// PUBLISH__TABLE_Keyword is a single space, not an empty string. string.IsNullOrEmpty
		/// returns false for it and string.IsNullOrWhiteSpace returns true, and Trim() reduces it
		/// to an empty string, so a value trimmed before comparison never equals it.
		/// </summary>
		public const string PUBLISH__TABLE_Keyword = " ";
		public const string PUBLISH__TITLE_Name = "PUBLISH__TITLE_Name";
		public const string PackStreamName = "PackStreamName";
		public const string PathMappedAlreadyMessage = "PathMappedAlreadyMessage";
		public const string PathMappedMessage = "PathMappedMessage";
		/// <summary>
		/// PathReadSeparator holds the same "/" as DEFAULT__ITEMS_DIVIDER, but the two are separate
		/// constants. Changing one leaves the other as it is, so code that splits with one and
		/// joins with the other works only while they are equal.
		/// </summary>
		public const string PathReadSeparator = "/";
		public const string PubReferenceInputNameReferenceConnector = "PubReferenceInputNameReferenceConnector";
		public const string PubReferenceOutputDescriptionPackStream = "PubReferenceOutputDescriptionPackStream";
		public const string PublishFinished = "PublishFinished";
		/// <summary>
		/// A const may be initialized only from a constant expression, so TableImage.BlankResource
		/// must itself be a const string, and this value is fixed at compile time.
		/// </summary>
		public const string PublishIconResource = TableImage.BlankResource;
		public const string PublishReferenceActive = "PublishReferenceActive";
		public const string PublishReferenceConnectionStatus = "PublishReferenceConnectionStatus";
		public const string PublishReferenceDirectError = "PublishReferenceDirectError";
		public const string PublishReferenceInActive = "PublishReferenceInActive";
		public const string PublishReferenceInCount = "PublishReferenceInCount";
		public const string PublishReferenceVisible = "PublishReferenceVisible";
		public const string PublishSync = "PublishSync";
		public const string PublishedReferenceInitialized = "PublishedReferenceInitialized";
		public const string Push = "Push";
		public const string Reads = "Reads";
		public const string ReceiveCommonReceiverName = "ReceiveCommonReceiverName";
		public const string ReceiveCommonReceiverNickname = "ReceiveCommonReceiverNickname";
		public const string Recycle = "Recycle";
		public const string RemotePublishLimit = "RemotePublishLimit";
		public const string RemoteUpgradeMessage = "RemoteUpgradeMessage";
		public const string SendCountPath = "SendCountPath";
		public const string SendPath = "SendPath";
		public const string SendReads = "SendReads";
		public const string SequencerDescription = "SequencerDescription";
		public const string SequencerName = "SequencerName";
		public const string SequencerNickname = "SequencerNickname";
		public const string SizeFile = "Size";
		public const string StatusReferenceMapEmpty = "StatusReferenceMapEmpty";
		public const string TableTitleFile = "Name";
		public const string TableTitleMap = "TableTitleMap";
		public const string TopicLoadCloudToolTip = "TopicLoadCloudToolTip";
		public const string TopicLoadFileToolTip = "TopicLoadFileToolTip";
		public const string TopicLoadGoCloudMessage = "TopicLoadGoCloudMessage";
		public const string TopicLoadMapToolTip = "TopicLoadMapToolTip";
		public const string TopicToolTip = "TopicToolTip";
		public const string UseFast = "UseFast";
		public const string VisibleTooltip = "VisibleTooltip";
		public const string VisibleValue = "Visible";
		public const string WriteMapTable = "WriteMapTable";

		/// <summary>
		/// Alert and the nested static classes after it group related constants, which are reached
		/// by qualified names such as g.Alert.requiredConnector.
		/// </summary>
		public static class Alert
		{
			public const string requiredConnector = "requiredConnector";
		}

		/// <summary>
		/// Inside g the simple name CalleVik finds this nested class before the namespace of the
		/// same name, so code within g that needs the namespace must write global::CalleVik.
		/// </summary>
		public static class CalleVik
		{
			/// <summary>
			/// access is a single colon: splitting "a:b" on it gives two parts, and a value without
			/// a colon gives one part, the whole string.
			/// </summary>
			public const string access = ":";
		}

		/// <summary>
		/// InputConnector, InputGeoms and InputMeshEnvData hold identical values for description,
		/// name and nickname, so comparing text cannot tell which class a string came from.
		/// </summary>
		public static class InputConnector
		{
			public const string description = "description";
			public const string name = "name";
			public const string nickname = "nickname";
		}

		public static class InputGeoms
		{
			public const string description = "description";
			public const string name = "name";
			public const string nickname = "nickname";
		}

		public static class InputMeshEnvData
		{
			public const string description = "description";
			public const string name = "name";
			public const string nickname = "nickname";
		}

		/// <summary>
		/// LogMessages has no description field and OutputStreamPacket has no nickname, so a
		/// reference to either missing member fails at compile time.
		/// </summary>
		public static class LogMessages
		{
			public const string name = "name";
			public const string nickname = "nickname";
		}

		public static class OutputMultiframeStream
		{
			public const string description = "description";
			public const string name = "name";
			public const string nickname = "nickname";
		}

		public static class OutputStreamPacket
		{
			public const string description = "description";
			public const string name = "name";
		}

		/// <summary>
		/// Within g the simple name PublishMesh means this nested class, and because CalleVik also
		/// binds to the nested class there, the component type the host places must be written
		/// global::CalleVik.Publish.PublishMesh from inside g.
		/// </summary>
		public static class PublishMesh
		{
			public const string description = "description";
			/// <summary>
			/// id is GUID-form text. As a const it can feed an attribute argument as well as new
			/// Guid(id), and Guid.ToString() of the parsed value gives back this exact lowercase
			/// string.
			/// </summary>
			public const string id = "5ee0576f-e886-4c8d-abe2-176902777b47";
			public const string name = "name";
			public const string partialPushAlert1 = "partialPushAlert1";
			public const string partialPushAlert2 = "partialPushAlert2";
			public const string render1 = "render1";
			public const string render2 = "render2";
			public const string render3 = "render3";
			public const string renderKey = "renderKey";
		}

		public static class PublishMessage
		{
			public const string characterLimit = "characterLimit";
			public const string description = "description";
			/// <summary>
			/// PublishMessage has its own id, and neither it nor PublishMesh.id repeats a GUID
			/// found in CalleVikRes or in the parameter classes.
			/// </summary>
			public const string id = "5e444703-8b4d-4bad-9739-df4525f89879";
			public const string inactiveMessage = "inactiveMessage";
			public const string name = "name";
			public const string noConnectionPrompt = "noConnectionPrompt";
			public const string pressReturn = "pressReturn";
			public const string prompt = "prompt";
			public const string topic = "topic";
		}

		/// <summary>
		/// category and folder each hold a single constant; lowercase type names are legal in C#,
		/// and inside g they hide any outer type of the same name.
		/// </summary>
		public static class category
		{
			public const string main = "main";
		}

		public static class folder
		{
			public const string second = "second";
		}

		/// <summary>
		/// log keeps its texts as separate fields, with publishSize through publishSize4 among
		/// them, not as an indexed set, so there is nothing to pick one of them by number.
		/// </summary>
		public static class log
		{
			public const string command = "command";
			public const string inactive = "inactive";
			public const string init = "init";
			public const string publish = "publish";
			public const string publishCMD = "publishCMD";
			public const string publishFail = "publishFail";
			public const string publishSize = "publishSize";
			public const string publishSize2 = "publishSize2";
			public const string publishSize3 = "publishSize3";
			public const string publishSize4 = "publishSize4";
			public const string push = "push";
			public const string sync = "sync";
		}

		/// <summary>
		/// printMesh mostly pairs a name with a Description field, as with bake and bakeDescription
		/// or cull and cullDescription. recordOn has recordOnDescription while recordOff has none,
		/// and face, face1, face2, count, prop, ignore, sent and viewSequence stand alone.
		/// </summary>
		public static class printMesh
		{
			public const string bake = "bake";
			public const string bakeDescription = "bakeDescription";
			public const string collide = "collide";
			public const string collideDescription = "collideDescription";
			public const string count = "count";
			public const string cull = "cull";
			public const string cullDescription = "cullDescription";
			public const string face = "face";
			public const string face1 = "face1";
			public const string face2 = "face2";
			public const string gravity = "gravity";
			public const string gravityDescription = "gravityDescription";
			public const string ignore = "ignore";
			public const string inactive = "inactive";
			public const string mask = "mask";
			public const string maskDescription = "maskDescription";
			public const string prop = "prop";
			public const string react = "react";
			public const string reactDescription = "reactDescription";
			public const string recordOff = "recordOff";
			public const string recordOn = "recordOn";
			public const string recordOnDescription = "recordOnDescription";
			public const string rigidBody = "rigidBody";
			public const string rigidBodyDescription = "rigidBodyDescription";
			public const string sent = "sent";
			public const string viewSequence = "viewSequence";
		}
	}

	public static class j
	{
		/// <summary>
		/// Each bu method returns whatever TableImage.Blank() gives and calls it anew every time.
		/// These are methods, whereas CalleVikRes exposes its images as Icon_ properties, so
		/// callers here write axw() with parentheses.
		/// </summary>
		public static class bu
		{
			public static Bitmap axw() => TableImage.Blank();
			public static Bitmap axx() => TableImage.Blank();
			public static Bitmap axy() => TableImage.Blank();
			public static Bitmap axz() => TableImage.Blank();
			public static Bitmap ayd() => TableImage.Blank();
			public static Bitmap ayf() => TableImage.Blank();
			public static Bitmap ayj() => TableImage.Blank();
			public static Bitmap ayk() => TableImage.Blank();
			public static Bitmap ays() => TableImage.Blank();
			public static Bitmap ayt() => TableImage.Blank();
			public static Bitmap ayy() => TableImage.Blank();
			public static Bitmap ayz() => TableImage.Blank();
			public static Bitmap aza() => TableImage.Blank();
			public static Bitmap azc() => TableImage.Blank();
			public static Bitmap azs() => TableImage.Blank();
			public static Bitmap azy() => TableImage.Blank();
			public static Bitmap baa() => TableImage.Blank();
			public static Bitmap bac() => TableImage.Blank();
			public static Bitmap bad() => TableImage.Blank();
			public static Bitmap baf() => TableImage.Blank();
			public static Bitmap bah() => TableImage.Blank();
			public static Bitmap bai() => TableImage.Blank();
			public static Bitmap baj() => TableImage.Blank();
			public static Bitmap bak() => TableImage.Blank();
			public static Bitmap bal() => TableImage.Blank();
			public static Bitmap bap() => TableImage.Blank();
			public static Bitmap baw() => TableImage.Blank();
			public static Bitmap bax() => TableImage.Blank();
			/// <summary>
			/// ButtonSec through ImageUpdate, like the short-named methods above, return the result
			/// of that same call, so all thirty-four images of bu come from one source.
			/// </summary>
			public static Bitmap ButtonSec() => TableImage.Blank();
			public static Bitmap ImageAutoUpdate() => TableImage.Blank();
			public static Bitmap ImageEye() => TableImage.Blank();
			public static Bitmap ImageLogOn() => TableImage.Blank();
			public static Bitmap ImageToggleOnOff() => TableImage.Blank();
			public static Bitmap ImageUpdate() => TableImage.Blank();
		}
	}
}
