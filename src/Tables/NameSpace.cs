// String and icon tables of the plug-in. Hidden strings are not decoded: each member returns its own name
// (or a blank image) unless the code needs a value of a given form (GUID, shared key, binding name, ...).

namespace CalleVik.NameSpace
{
	// INDEX_* are ScenarioItem property names (grid bindings).
	public static class SaveScenario
	{
		public const string DESCRIPTION = "DESCRIPTION";
		/// <summary>
		/// Unlike the other members here, GUID holds GUID text. Keep the hyphenated 8-4-4-4-12 form
		/// so that Guid.Parse still accepts it.
		/// </summary>
		public const string GUID = "47a7cb9d-72a8-4673-a61c-0bc7126d6834";
		/// <summary>
		/// The compiler does not check these texts against ScenarioItem. If a property is renamed
		/// and its constant is not, the build still succeeds. The member names do not predict the
		/// texts: INDEX_SCENARIO_NAME holds "Index" and INDEX_TITLE_NAME holds "Scenario".
		/// </summary>
		public const string INDEX_SCENARIO_NAME = "Index";
		public const string INDEX_TITLE_NAME = "Scenario";
		public const string INDI_ACTION_CANCEL = "INDI_ACTION_CANCEL";
		/// <summary>
		/// This and every other *_ICON member (DELETE, FLUSH, IMPORT, LOAD, LOWER, RAISE, RELOAD,
		/// REMOVE, VIEW) is set to TableImage.BlankResource. That compiles only because
		/// BlankResource is itself a const string. All nine icons hold one value and cannot be told
		/// apart by comparing them.
		/// </summary>
		public const string INDI_ACTION_DELETE_ICON = TableImage.BlankResource;
		public const string INDI_ACTION_DELETE_NONE = "INDI_ACTION_DELETE_NONE";
		public const string INDI_ACTION_DELETE_SYNC = "INDI_ACTION_DELETE_SYNC";
		public const string INDI_ACTION_DURATION = "INDI_ACTION_DURATION";
		/// <summary>
		/// A number stored as text. int.Parse("60") gives 60, so the text must stay a plain integer
		/// string wherever it is parsed.
		/// </summary>
		public const string INDI_ACTION_DURATION_DEFAULT = "60";
		public const string INDI_ACTION_EDIT = "INDI_ACTION_EDIT";
		public const string INDI_ACTION_FLUSH_ICON = TableImage.BlankResource;
		public const string INDI_ACTION_IMPORT_ICON = TableImage.BlankResource;
		public const string INDI_ACTION_IMPORT_SYNC_ADD = "INDI_ACTION_IMPORT_SYNC_ADD";
		public const string INDI_ACTION_IMPORT_SYNC_EDIT = "INDI_ACTION_IMPORT_SYNC_EDIT";
		public const string INDI_ACTION_IMPORT_SYNC_EMPTY = "INDI_ACTION_IMPORT_SYNC_EMPTY";
		public const string INDI_ACTION_IMPORT_SYNC_REMOVE = "INDI_ACTION_IMPORT_SYNC_REMOVE";
		public const string INDI_ACTION_INFO = "INDI_ACTION_INFO";
		public const string INDI_ACTION_LIST = "INDI_ACTION_LIST";
		public const string INDI_ACTION_LOAD = "INDI_ACTION_LOAD";
		public const string INDI_ACTION_LOAD_ICON = TableImage.BlankResource;
		public const string INDI_ACTION_LOWER_ICON = TableImage.BlankResource;
		public const string INDI_ACTION_MANAGE = "INDI_ACTION_MANAGE";
		public const string INDI_ACTION_NO_CONNECTION = "INDI_ACTION_NO_CONNECTION";
		public const string INDI_ACTION_PLACEHOLDER = "INDI_ACTION_PLACEHOLDER";
		public const string INDI_ACTION_RAISE = "INDI_ACTION_RAISE";
		public const string INDI_ACTION_RAISE_ICON = TableImage.BlankResource;
		public const string INDI_ACTION_RELOAD_ICON = TableImage.BlankResource;
		public const string INDI_ACTION_REMOVE_ICON = TableImage.BlankResource;
		public const string INDI_ACTION_RENAME_SYNC = "INDI_ACTION_RENAME_SYNC";
		public const string INDI_ACTION_SAVE_SYNC_CREATE = "INDI_ACTION_SAVE_SYNC_CREATE";
		public const string INDI_ACTION_SAVE_SYNC_EDIT = "INDI_ACTION_SAVE_SYNC_EDIT";
		public const string INDI_ACTION_SCENARIO = "INDI_ACTION_SCENARIO";
		public const string INDI_ACTION_SCENARIO_CLEAR = "INDI_ACTION_SCENARIO_CLEAR";
		public const string INDI_ACTION_SCENARIO_ONLY = "INDI_ACTION_SCENARIO_ONLY";
		public const string INDI_ACTION_TOOLTIP_CLEAR = "INDI_ACTION_TOOLTIP_CLEAR";
		/// <summary>
		/// Unlike the icons, the TOOLTIP_ members all hold distinct texts. By value, the tooltips
		/// tell these actions apart where the icons cannot.
		/// </summary>
		public const string INDI_ACTION_TOOLTIP_DELETE = "INDI_ACTION_TOOLTIP_DELETE";
		public const string INDI_ACTION_TOOLTIP_DURATION = "INDI_ACTION_TOOLTIP_DURATION";
		public const string INDI_ACTION_TOOLTIP_FLUSH = "INDI_ACTION_TOOLTIP_FLUSH";
		public const string INDI_ACTION_TOOLTIP_IMPORT = "INDI_ACTION_TOOLTIP_IMPORT";
		public const string INDI_ACTION_TOOLTIP_LOAD = "INDI_ACTION_TOOLTIP_LOAD";
		public const string INDI_ACTION_TOOLTIP_LOWER = "INDI_ACTION_TOOLTIP_LOWER";
		public const string INDI_ACTION_TOOLTIP_RAISE = "INDI_ACTION_TOOLTIP_RAISE";
		public const string INDI_ACTION_TOOLTIP_RELOAD = "INDI_ACTION_TOOLTIP_RELOAD";
		public const string INDI_ACTION_TOOLTIP_REMOVE = "INDI_ACTION_TOOLTIP_REMOVE";
		public const string INDI_ACTION_TOOLTIP_TITLE = "INDI_ACTION_TOOLTIP_TITLE";
		public const string INDI_ACTION_TOOLTIP_VIEW = "INDI_ACTION_TOOLTIP_VIEW";
		public const string INDI_ACTION_USE = "INDI_ACTION_USE";
		public const string INDI_ACTION_VIEW_ICON = TableImage.BlankResource;
		public const string INDI_ACTION_VIEW_SYNC = "INDI_ACTION_VIEW_SYNC";
		public const string INDI_CONNECTOR_DESCRIPTION = "INDI_CONNECTOR_DESCRIPTION";
		public const string INDI_CONNECTOR_NAME = "INDI_CONNECTOR_NAME";
		public const string INDI_CONNECTOR_NICKNAME = "INDI_CONNECTOR_NICKNAME";
		public const string INDI_LOAD_DESCRIPTION = "INDI_LOAD_DESCRIPTION";
		public const string INDI_LOAD_NAME = "INDI_LOAD_NAME";
		public const string INDI_LOAD_NICKNAME = "INDI_LOAD_NICKNAME";
		public const string INDI_PACKAGE_DESCRIPTION = "INDI_PACKAGE_DESCRIPTION";
		public const string INDI_PACKAGE_NAME = "INDI_PACKAGE_NAME";
		public const string INDI_PACKAGE_NICKNAME = "INDI_PACKAGE_NICKNAME";
		public const string INDI_STORAGE_SCENARIO = "INDI_STORAGE_SCENARIO";
		public const string LINK_CONNECTION = "LINK_CONNECTION";
		public const string NAME = "NAME";
		public const string NICKNAME = "NICKNAME";
		public const string SECTION = "SECTION";
	}

	public static class Comp
	{
		/// <summary>
		/// INDEX_COMPONENTS_NAME holds "Content" and INDEX_DURATION_NAME holds "Duration". Callers
		/// receive these texts, not the member names.
		/// </summary>
		public const string INDEX_COMPONENTS_NAME = "Content";
		public const string INDEX_DURATION_NAME = "Duration";
		public const string INDI_DELETE_NAME = "INDI_DELETE_NAME";
		public const string INDI_MESSAGE_FAIL = "INDI_MESSAGE_FAIL";
		public const string INDI_MESSAGE_LIMIT = "INDI_MESSAGE_LIMIT";
		public const string INDI_MESSAGE_LIMIT_END = "INDI_MESSAGE_LIMIT_END";
		public const string INDI_MESSAGE_LOG = "INDI_MESSAGE_LOG";
		public const string INDI_MESSAGE_LOG_END = "INDI_MESSAGE_LOG_END";
		/// <summary>
		/// The _1 and _2 variants are separate literals, not built from INDEX_MESSAGE_LOG_END by
		/// appending, so each must be edited on its own. The same holds for
		/// INDI_MESSAGE_SUCCESS_END_1.
		/// </summary>
		public const string INDI_MESSAGE_LOG_END_1 = "INDI_MESSAGE_LOG_END_1";
		public const string INDI_MESSAGE_LOG_END_2 = "INDI_MESSAGE_LOG_END_2";
		public const string INDI_MESSAGE_NAME = "INDI_MESSAGE_NAME";
		public const string INDI_MESSAGE_NICKNAME = "INDI_MESSAGE_NICKNAME";
		public const string INDI_MESSAGE_SUCCESS = "INDI_MESSAGE_SUCCESS";
		public const string INDI_MESSAGE_SUCCESS_END = "INDI_MESSAGE_SUCCESS_END";
		public const string INDI_MESSAGE_SUCCESS_END_1 = "INDI_MESSAGE_SUCCESS_END_1";
		public const string MSG_LOGIN = "MSG_LOGIN";
		public const string PLUGIN = "PLUGIN";
	}

	public static class LogMessage
	{
		public const string COMP_INIT = "COMP_INIT";
		public const string NEW_SYNC = "NEW_SYNC";
	}

	/// <summary>
	/// This class shares the name Stream with System.IO.Stream. In a file with using directives for
	/// both System.IO and CalleVik.NameSpace, a bare Stream is an ambiguous reference and will not
	/// compile. Qualify it, e.g. CalleVik.NameSpace.Stream.SCENARIO_DEFAULT_NAME.
	/// </summary>
	public static class Stream
	{
		public const string SCENARIO_DEFAULT_NAME = "SCENARIO_DEFAULT_NAME";
	}

	public static class Condition
	{
		/// <summary>
		/// The only member of Condition, holding "Clear" rather than its own name.
		/// </summary>
		public const string INDEX_CONDITIONS_NAME = "Clear";
	}
}
