/*
 * A Grasshopper component that keeps an ordered list of named scenarios and hands them to the
 * connector from its first input. Each scenario is a snapshot of the stream packs arriving on the
 * hidden second input. An editor window opened from the context menu creates, renames, reorders,
 * imports into, views and deletes scenarios. Each edit sets the flag field and schedules a new
 * solution, and SolveInstance acts on that flag once and then resets it. CREATE rebuilds the
 * outgoing scenario pack from the whole list, while LOAD publishes the working copy held in
 * scenario as a content-free header followed by one chunked publish per package. Publish results
 * come back through ReturnResult into the log and the component message, and the list is saved
 * with the document as MessagePack byte arrays.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Grasshopper.Kernel;
using Grasshopper;
using Eto.Forms;
using Eto.Drawing;
using System.Linq;
using Grasshopper.Kernel.Data;

using System.Collections.ObjectModel;
using Parameter = CalleVik.Parameter;
using Utils = CalleVik.Utils;

using MessagePack;

using Stream = CalleVik.Stream;
using ToolStripDropDown = System.Windows.Forms.ToolStripDropDown;
using ToolStripMenuItem = System.Windows.Forms.ToolStripMenuItem;

namespace CalleVik.Save{

    /// <summary>
    /// The fields below live across solutions and are shared by SolveInstance, the menu and the
    /// editor window's handlers.
    /// </summary>
    public class SaveScenario : GH_Component{

        #region hide_component
        // Variables
        private Parameter.Connector rconn;
        /// <summary>
        /// Owner tag created once per component instance and passed to CreateStreamPack on every
        /// rebuild.
        /// </summary>
        private readonly string rowner = Utils.CreateOwner();
        /// <summary>
        /// Ten log entries, passed by ref to Utils.CreateLogEntry and written in full to output 0
        /// at the end of each solve.
        /// </summary>
        private string[] log = new string[10];
        /// <summary>
        /// Set only by the sync event handler.
        /// </summary>
        private string rreceiver;
        /// <summary>
        /// Action state passed to CreateStreamPack; a solve that has a login but no connection sets
        /// it to INIT, so the next logged-in solve rebuilds the pack even without a CREATE flag.
        /// </summary>
        private Utils.ActionFlag ractflag;

        /// <summary>
        /// Working scenario: the duration box edits it, CreateScenario clones it as the template
        /// for new entries, and a LOAD publishes it. It is replaced by a Clone of a stored entry
        /// whenever a row is viewed or a new index arrives on the load input.
        /// </summary>
        private Stream.StreamScenario scenario = new Stream.StreamScenario();
        /// <summary>
        /// Saved scenarios in display order; every read casts the entries to StreamScenario, and
        /// this list is what Write persists and CreateStreamPack receives.
        /// </summary>
        private List<Stream.IStream> scenarios = new List<Stream.IStream>();
        /// <summary>
        /// Flattened packs from input 1 as of the last solve; CreateScenario and Import read it
        /// from the editor window.
        /// </summary>
        private List<Stream.StreamPack> rstream;
        /// <summary>
        /// Passed by ref to CreateStreamPack on each rebuild, so it can carry state from one
        /// rebuild to the next.
        /// </summary>
        private List<int> sentNames = new List<int>();
        /// <summary>
        /// Grid row indices currently selected. The selection handler refreshes it, and it is
        /// cleared after a delete and when the form closes; the button handlers check its count
        /// before indexing scenarios.
        /// </summary>
        private List<int> selections = new List<int>();
        /// <summary>
        /// Pack produced by CreateStreamPack; it goes out on output 1 and is cloned as the envelope
        /// for each LOAD header publish.
        /// </summary>
        private Stream.StreamPack rscenario;

        /// <summary>
        /// Status label of the editor window, created each time the window is built; update_Message
        /// writes to it.
        /// </summary>
        private Label info;
        /// <summary>
        /// Pending action for the next solve; SolveInstance acts on CREATE and LOAD and then sets
        /// it back to INIT.
        /// </summary>
        private enum ScenarioFlag{
            INIT,
            REMOVE,
            MOVE,
            LOAD,
            CREATE,
        }
        private ScenarioFlag flag = ScenarioFlag.INIT;
        /// <summary>
        /// Index last loaded from input 2. It starts at -1 so index 0 loads on first use, and a
        /// repeated value is ignored until the input changes.
        /// </summary>
        private int last = -1;
        /// <summary>
        /// Placeholder until the editor is first opened; menu_EditClick replaces it and uses Loaded
        /// to tell whether a window is already showing.
        /// </summary>
        private Form form = new Form();
        #endregion

        #region component_init

        /// <summary>
        /// Name, nickname, description, category and subcategory all come from the NameSpace
        /// constants.
        /// </summary>
        public SaveScenario() : base (CalleVik.NameSpace.SaveScenario.NAME, CalleVik.NameSpace.SaveScenario.NICKNAME,
            CalleVik.NameSpace.SaveScenario.DESCRIPTION, CalleVik.NameSpace.Comp.PLUGIN, CalleVik.NameSpace.SaveScenario.SECTION){ }

        /// <summary>
        /// Input 0 is the required connector, input 1 takes packs as a tree and input 2 an optional
        /// index of a scenario to load.
        /// </summary>
        protected override void RegisterInputParams (GH_InputParamManager pManager){
            pManager.AddParameter (new Parameter.ConnectorParam(), CalleVik.NameSpace.SaveScenario.INDI_CONNECTOR_NAME, CalleVik.NameSpace.SaveScenario.INDI_CONNECTOR_NICKNAME,
                CalleVik.NameSpace.SaveScenario.INDI_CONNECTOR_DESCRIPTION, GH_ParamAccess.item);
            pManager.AddParameter (new Parameter.StreamPackParam(), CalleVik.NameSpace.SaveScenario.INDI_PACKAGE_NAME, CalleVik.NameSpace.SaveScenario.INDI_PACKAGE_NICKNAME,
                CalleVik.NameSpace.SaveScenario.INDI_PACKAGE_DESCRIPTION, GH_ParamAccess.list);
            pManager.AddIntegerParameter (CalleVik.NameSpace.SaveScenario.INDI_LOAD_NAME, CalleVik.NameSpace.SaveScenario.INDI_LOAD_NICKNAME,
                CalleVik.NameSpace.SaveScenario.INDI_LOAD_DESCRIPTION, GH_ParamAccess.item);

            // Input 1 draws no previews, and inputs 1 and 2 are optional so the component still
            // solves with only a connector.
            pManager.HideParameter (1);
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        /// <summary>
        /// Output 0 repeats the log array; output 1 carries rscenario.
        /// </summary>
        protected override void RegisterOutputParams (GH_OutputParamManager pManager){
            pManager.AddTextParameter (CalleVik.NameSpace.Comp.INDI_MESSAGE_NAME, CalleVik.NameSpace.Comp.INDI_MESSAGE_NICKNAME,
                CalleVik.NameSpace.Comp.INDI_MESSAGE_NAME, GH_ParamAccess.list);
            pManager.AddParameter (new Parameter.StreamPackParam(), CalleVik.NameSpace.SaveScenario.INDI_PACKAGE_NAME, CalleVik.NameSpace.SaveScenario.INDI_PACKAGE_NICKNAME,
                CalleVik.NameSpace.SaveScenario.INDI_PACKAGE_DESCRIPTION, GH_ParamAccess.item);
        }

        #endregion

        protected override void SolveInstance (IGH_DataAccess DA){

            List<Stream.StreamPack> save = new List<Stream.StreamPack>();

            // Stays -1 when input 2 is empty, which the range check below treats as no load.
            int load = -1;

            // Without a connector the solve stops here, before the flag reset at the end, so a
            // pending CREATE or LOAD carries over to the next solve that has one.
            if (!DA.GetData (0, ref rconn)) return;
            DA.GetDataTree (1, out GH_Structure<Stream.StreamPack> stream);
            DA.GetData (2, ref load);

            // All branches are merged into one list, so the tree structure is not kept in scenario
            // content.
            rstream = stream.FlattenData();

            // A load needs a changed index within range. Example: with three scenarios and last at
            // -1, an input of 1 loads scenarios[1] and sets last to 1; a later solve with 1 again
            // does nothing, and 5 or -1 is ignored without touching last.
            if(load != last && load > -1 && load < scenarios.Count){

                scenario = ((Stream.StreamScenario)scenarios[load]).Clone();
                flag = ScenarioFlag.LOAD;
                last = load;
            }

            // Everything below needs a login; without one a remark asks for it and nothing is
            // built or published.
            if (rconn != null && rconn.HaveLogin()){

                // The outgoing pack for the whole list is rebuilt after each edit to the list in
                // the editor, and whenever ractflag is INIT.
                if(flag == ScenarioFlag.CREATE || ractflag == Utils.ActionFlag.INIT){
                    rconn.CreateStreamPack (ref sentNames, scenarios, Utils.TypeFlag.SCENARIO, rowner, ractflag, out save, out rscenario);
                }

                // Publishing needs a live connection; without it ractflag goes to INIT so the next
                // connected solve rebuilds the pack first.
                if(rconn.HaveConnection()){

                    // A LOAD first sends a header: a copy of the working scenario with Content set
                    // to null, added to the Create list of a copy of rscenario. Each package of
                    // the scenario then follows as its own chunked publish in content order, and
                    // every publish reports back through ReturnResult.
                    if(flag == ScenarioFlag.LOAD && scenario.Content != null){
                        Stream.StreamScenario s = scenario.Clone();
                        s.Content = null;
						Stream.StreamPack p = rscenario.Clone();
						p.Create.Add (s);
						rconn.PublishStream (CalleVik.NameSpace.SaveScenario.INDI_ACTION_SCENARIO, new List<Stream.StreamPack>() { p }, null, ReturnResult);
                        foreach(Stream.StreamPack x in scenario.Content){
						    rconn.PublishStream (CalleVik.NameSpace.SaveScenario.INDI_ACTION_SCENARIO,
						        rconn.CreateChunkStreamPack (x, x.Create), null, ReturnResult);
                        }						
                    }					
                } else {
                    ractflag = Utils.ActionFlag.INIT;
                }
            } else {
                AddRuntimeMessage (GH_RuntimeMessageLevel.Remark, CalleVik.NameSpace.Comp.MSG_LOGIN);
            }

            // Reset so each CREATE or LOAD is acted on in one solve only.
            flag = ScenarioFlag.INIT;

            // Both outputs are set on every solve that gets past the connector check.
            DA.SetDataList (0, log);
            DA.SetData (1, rscenario);            
        }

        /// <summary>
        /// With a login the menu gets a header and an item that opens the editor; without one it
        /// gets a disabled notice.
        /// </summary>
        public override bool AppendMenuItems (ToolStripDropDown menu){

            #region menu_mouse
            // AutoClose is off while the pointer is inside the drop-down, so clicking inside it
            // does not dismiss it, and back on when the pointer leaves.
            menu.MouseEnter += (o, e) => { menu.AutoClose = false; };
            menu.MouseLeave += (o, e) => { menu.AutoClose = true; };
            #endregion

            if (rconn != null && rconn.HaveLogin()){

                #region menu_header
                Menu_AppendCustomItem (
                    menu,
                    Utils.CreateHeader (CalleVik.NameSpace.SaveScenario.LINK_CONNECTION)
                );
                #endregion

                // The label embeds the current count between two text constants, so three saved
                // scenarios show the edit text, then 3, then the list text.
                ToolStripMenuItem tsi = Menu_AppendItem (menu, CalleVik.NameSpace.SaveScenario.INDI_ACTION_EDIT + scenarios.Count + CalleVik.NameSpace.SaveScenario.INDI_ACTION_LIST);
                tsi.Image = Properties.Resources.Save;
                tsi.Click += (o, e) => { menu_EditClick (menu); };

            } else {
                Menu_AppendItem (menu, CalleVik.NameSpace.SaveScenario.INDI_ACTION_NO_CONNECTION).Enabled = false;
            }
            return true;
        }

        /// <summary>
        /// Builds one grid row per entry with its list index, title, package count, Clear label and
        /// duration rounded to one decimal, so 12.345 shows as 12.3. Each change calls it again,
        /// because the grid gets a new DataStore rather than an update in place.
        /// </summary>
        private ObservableCollection<ScenarioItem> menu_UpdateEditScenario(){

            ObservableCollection<ScenarioItem> contain = new ObservableCollection<ScenarioItem>();

            for (int i = 0; i < scenarios.Count; i++){

                Stream.StreamScenario tmp = (Stream.StreamScenario)scenarios[i];


                contain.Add(new ScenarioItem
                {
                    Index = i,
                    Scenario = tmp.Title,
                    Content = tmp.Content.Count,
                    Clear = tmp.Clear ? CalleVik.NameSpace.SaveScenario.INDI_ACTION_SCENARIO_CLEAR : CalleVik.NameSpace.SaveScenario.INDI_ACTION_SCENARIO_ONLY,
                    Duration = (float)Math.Round(tmp.Duration, 1)
                });
            }            

            return contain;
        }

        /// <summary>
        /// Writes only to the editor label; info is assigned in menu_EditClick, and every caller
        /// here runs from that window's handlers.
        /// </summary>
        private void update_Message (string e){
            info.Text = e;
        }
        /// <summary>
        /// Shows the text both on the component badge and in the editor label, then redraws the
        /// canvas so the badge updates.
        /// </summary>
        private void SetMessage (string e){
            Message = e;
            update_Message (e);
            Instances.InvalidateCanvas();
        }

        /// <summary>
        /// When the component is placed it logs its start entry and points Utils.Doc at the active
        /// Rhino document.
        /// </summary>
        public override void AddedToDocument (GH_Document document){
            Utils.CreateLogEntry(ref log, CalleVik.NameSpace.LogMessage.COMP_INIT);

            Utils.Doc = RhinoDoc.ActiveDoc;
        }

        /// <summary>
        /// Closes the editor window so it does not outlive the component.
        /// </summary>
        public override void RemovedFromDocument (GH_Document document){
            if (form != null)
                form.Close();
        }

        /// <summary>
        /// Logs the sync, keeps its receiver, sets ractflag to SYNC and schedules a new solve.
        /// </summary>
        private void CreateStreamEventHandler (object sender, Stream.SyncEventArgs e){
            Utils.CreateLogEntry (ref log, CalleVik.NameSpace.LogMessage.NEW_SYNC);
            rreceiver = e.Receiver;
            ractflag = Utils.ActionFlag.SYNC;
            ScheduleSolution();
        }

        /// <summary>
        /// Publish callback. On success the message and the log report the count sent against the
        /// total, and the log also gives the size through Utils.ConvertToMB; on failure both get
        /// the fail text.
        /// </summary>
        private void ReturnResult (bool success, bool overLimit, int sent, int bytes, int total){

            if (success){
                Message = CalleVik.NameSpace.Comp.INDI_MESSAGE_SUCCESS + sent.ToString() + CalleVik.NameSpace.Comp.INDI_MESSAGE_SUCCESS_END + total.ToString() + CalleVik.NameSpace.Comp.INDI_MESSAGE_SUCCESS_END_1;
                Utils.CreateLogEntry (ref log, CalleVik.NameSpace.Comp.INDI_MESSAGE_LOG + Utils.ConvertToMB(bytes) + CalleVik.NameSpace.Comp.INDI_MESSAGE_LOG_END + sent.ToString() + CalleVik.NameSpace.Comp.INDI_MESSAGE_LOG_END_1 + total.ToString() + CalleVik.NameSpace.Comp.INDI_MESSAGE_LOG_END_2);
            }
            else{
                Message = CalleVik.NameSpace.Comp.INDI_MESSAGE_FAIL;
                Utils.CreateLogEntry (ref log, CalleVik.NameSpace.Comp.INDI_MESSAGE_FAIL);
            }

            // overLimit reports a publish that hit the client's size limit; the limit is shown in MB.
            if(overLimit) AddRuntimeMessage (GH_RuntimeMessageLevel.Error, CalleVik.NameSpace.Comp.INDI_MESSAGE_LIMIT + Utils.ConvertToMB(rconn.CurrentClientConfig().PublishLimit) + CalleVik.NameSpace.Comp.INDI_MESSAGE_LIMIT_END);
        }

        /// <summary>
        /// Schedule callback: it marks the component expired without recomputing at once, so the
        /// scheduled solution recomputes it.
        /// </summary>
        private void ExpireComponent (GH_Document a){
            ExpireSolution (false);
        }

        // Threadsafe ExpireSolution
        private void ScheduleSolution (){
            // Does nothing when the component is in no document. The 1 ms schedule lets handlers
            // from the editor window or events request a solve without expiring the component in
            // the middle of a running solution.
            OnPingDocument()?.ScheduleSolution (1, new GH_Document.GH_ScheduleDelegate (ExpireComponent));
        }

        /// <summary>
        /// Each scenario is stored as a MessagePack byte array under the storage key followed by
        /// its index, so two entries use the key with 0 and the key with 1; an empty list writes no
        /// keys.
        /// </summary>
        public override bool Write (GH_IO.Serialization.GH_IWriter writer){
            if (scenarios != null && scenarios.Any()){
                for (int i = 0; i < scenarios.Count; i++){
                    writer.SetByteArray(CalleVik.NameSpace.SaveScenario.INDI_STORAGE_SCENARIO + i, MessagePackSerializer.Serialize(scenarios[i]));
                }
            }
            return base.Write (writer);
        }


        /// <summary>
        /// Reads the key with 0, 1, 2 and so on until one is missing, so a gap ends the read. Empty
        /// arrays are skipped, and entries are appended to the list already held.
        /// </summary>
        public override bool Read (GH_IO.Serialization.GH_IReader reader){
            for( int i = 0; reader.ItemExists(CalleVik.NameSpace.SaveScenario.INDI_STORAGE_SCENARIO + i); i++)  {
                byte[] bytes = reader.GetByteArray(CalleVik.NameSpace.SaveScenario.INDI_STORAGE_SCENARIO + i);
                if(bytes != null && bytes.Length != 0){
					scenarios.Add(MessagePackSerializer.Deserialize<Stream.IStream>(bytes));
                }
            }

            return base.Read (reader);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Save_Scenario;

        /// <summary>
        /// Fixed identity from the GUID constant; Grasshopper uses it to match saved instances to
        /// this component type.
        /// </summary>
        public override Guid ComponentGuid => new Guid (CalleVik.NameSpace.SaveScenario.GUID);

        /// <summary>
        /// Opens the scenario editor, or brings an open one to the front, so each component has at
        /// most one editor window. The handlers and the local functions at the end capture these
        /// controls.
        /// </summary>
        private void menu_EditClick (ToolStripDropDown menu){

            if (form.Loaded){
                form.BringToFront();
                menu.Close();
            } else {
                #region form_main_controls

                Eto.Forms.GridView grid = new GridView();

                #region view_controls
                // Title field; an empty value becomes the default scenario name when creating or
                // renaming.
                TextBox name = new TextBox{
                    MaxLength = 32,
                    ToolTip = CalleVik.NameSpace.SaveScenario.INDI_ACTION_TOOLTIP_TITLE,
                    PlaceholderText = CalleVik.NameSpace.SaveScenario.INDI_ACTION_PLACEHOLDER,
                    Width = 150
                };
                // Clicking it runs CreateScenario, as does Enter in the title field.
                Button create = new Button{
                    ToolTip = CalleVik.NameSpace.SaveScenario.INDI_ACTION_TOOLTIP_VIEW,
                    Image = Bitmap.FromResource(CalleVik.NameSpace.SaveScenario.INDI_ACTION_VIEW_ICON),
                    Text = CalleVik.NameSpace.SaveScenario.SECTION
                };
                // Renames the single selected scenario from the title field.
                Button rename = new Button{
                    ToolTip = CalleVik.NameSpace.SaveScenario.INDI_ACTION_TOOLTIP_LOAD,
                    Image = Bitmap.FromResource(CalleVik.NameSpace.SaveScenario.INDI_ACTION_LOAD_ICON),
                    Text = CalleVik.NameSpace.SaveScenario.INDI_ACTION_LOAD,
                    Enabled = selections.Count == 1,
                };
                // Replaces the shared label field, so later messages go to this window.
                info = new Label{
                    Text = CalleVik.NameSpace.SaveScenario.INDI_ACTION_INFO
                };
                // Starts from the working scenario's Clear value; CreateScenario reads the box
                // directly.
                CheckBox clear = new CheckBox{
                    ToolTip = CalleVik.NameSpace.SaveScenario.INDI_ACTION_TOOLTIP_CLEAR,
                    Checked = scenario.Clear
                };
                // Colour shows state: dark green for the untouched default, black while typing
                // parsable text, orange when the text does not parse, green once the value is
                // applied on leaving the box.
                TextBox duration = new TextBox{
                    Text = CalleVik.NameSpace.SaveScenario.INDI_ACTION_DURATION_DEFAULT,
                    TextColor = Eto.Drawing.Colors.DarkGreen,
                    MaxLength = 32,
                    ToolTip = CalleVik.NameSpace.SaveScenario.INDI_ACTION_TOOLTIP_DURATION,
                    PlaceholderText = CalleVik.NameSpace.Comp.INDEX_DURATION_NAME,
                    TextAlignment = Eto.Forms.TextAlignment.Center
                };
                // Enabled only while exactly one row is selected, by the selection handler.
                Button import = new Button{
                    ToolTip = CalleVik.NameSpace.SaveScenario.INDI_ACTION_TOOLTIP_IMPORT,
                    Image = Bitmap.FromResource(CalleVik.NameSpace.SaveScenario.INDI_ACTION_IMPORT_ICON),
                    Text = CalleVik.NameSpace.SaveScenario.INDI_ACTION_TOOLTIP_IMPORT,
                    Enabled = false
                };
                // Clicking it, or double-clicking the grid, runs ViewScenario on the selected row.
                Button raise = new Button{
                    ToolTip = CalleVik.NameSpace.SaveScenario.INDI_ACTION_TOOLTIP_RAISE,
                    Image = Bitmap.FromResource(CalleVik.NameSpace.SaveScenario.INDI_ACTION_RAISE_ICON),
                    Text = CalleVik.NameSpace.SaveScenario.INDI_ACTION_RAISE,
                    Size = new Size(-1, -1),
                    Enabled = selections.Count == 1
                };
                Button next = new Button{
                    ToolTip = CalleVik.NameSpace.SaveScenario.INDI_ACTION_TOOLTIP_LOWER,
                    Image = Bitmap.FromResource(CalleVik.NameSpace.SaveScenario.INDI_ACTION_LOWER_ICON),
                    Size = new Size(26, -1),
                    Enabled = selections.Count == 1
                };
                Button previous = new Button{
                    ToolTip = CalleVik.NameSpace.SaveScenario.INDI_ACTION_TOOLTIP_REMOVE,
                    Image = Bitmap.FromResource(CalleVik.NameSpace.SaveScenario.INDI_ACTION_REMOVE_ICON),
                    Size = new Size(26, -1),
                    Enabled = selections.Count == 1
                };
                Button moveUp = new Button{
                    ToolTip = CalleVik.NameSpace.SaveScenario.INDI_ACTION_TOOLTIP_RELOAD,
                    Image = Bitmap.FromResource(CalleVik.NameSpace.SaveScenario.INDI_ACTION_RELOAD_ICON),
                    Size = new Size(26, -1),
                    Enabled = selections.Count == 1
                };
                Button moveDown = new Button{
                    ToolTip = CalleVik.NameSpace.SaveScenario.INDI_ACTION_TOOLTIP_FLUSH,
                    Image = Bitmap.FromResource(CalleVik.NameSpace.SaveScenario.INDI_ACTION_FLUSH_ICON),
                    Size = new Size(26, -1),
                    Enabled = selections.Count == 1
                };
                // The background converts the 0-255 channels of Utils.ButtonWarning to Eto's 0-1
                // floats, so 255 becomes 1.0.
                Button delete = new Button{
                    ToolTip = CalleVik.NameSpace.SaveScenario.INDI_ACTION_TOOLTIP_DELETE,
                    Image = Bitmap.FromResource(CalleVik.NameSpace.SaveScenario.INDI_ACTION_DELETE_ICON),
                    Text = CalleVik.NameSpace.Comp.INDI_DELETE_NAME,
                    BackgroundColor = new Eto.Drawing.Color((float)Utils.ButtonWarning.R / 255, (float)Utils.ButtonWarning.G / 255, (float)Utils.ButtonWarning.B / 255),
                    Enabled = selections.Count > 0,
                };

                name.KeyDown += (o, e) =>{
                    if (e.Key == Keys.Enter) CreateScenario();
                };
                create.Click += (o, e) => { CreateScenario(); };
                // The new title goes straight into the stored entry; the grid is rebuilt and a
                // CREATE solve rebuilds the outgoing pack.
                rename.Click += (o, e) =>{
                    if (selections != null && selections.Count == 1){
                        ((Stream.StreamScenario)scenarios[selections[0]]).Title = string.IsNullOrEmpty(name.Text) ? CalleVik.NameSpace.Stream.SCENARIO_DEFAULT_NAME : name.Text;
                        grid.DataStore = menu_UpdateEditScenario();
                        update_Message (CalleVik.NameSpace.SaveScenario.INDI_ACTION_RENAME_SYNC);
                        flag = ScenarioFlag.CREATE;
                        ScheduleSolution();
                    }
                };
                duration.GotFocus += (o, e) =>{
                    duration.TextColor = Eto.Drawing.Colors.Black;
                };
                // Text that does not parse keeps the previous duration, and a parsed value goes
                // through Utils.Clamp with bounds 0 and 3600. Either way the box is rewritten from
                // the stored value.
                duration.LostFocus += (o, e) =>{
                    Single read;
                    bool parsed = Single.TryParse(duration.Text, out read);
                    scenario.Duration = parsed ? Utils.Clamp(read, 0, 3600) : scenario.Duration;
                    duration.Text = scenario.Duration.ToString();
                    duration.TextColor = Eto.Drawing.Colors.Green;
                };
                // Only recolours while typing; Enter moves focus to the title field, and losing
                // focus applies the value.
                duration.KeyDown += (o, e) =>{
                    Single read;
                    bool parsed = Single.TryParse(duration.Text, out read);
                    duration.TextColor = parsed ? Eto.Drawing.Colors.Black : Eto.Drawing.Colors.Orange;
                    if (e.Key == Keys.Enter) name.Focus();
                };
                import.Click += (o, e) => { Import(); };
                raise.Click += (o, e) => { ViewScenario(); };
                // Moves the selection one row down and views it. This relies on the selection
                // handler having refreshed selections for the new row, because ViewScenario needs
                // exactly one selected row; the button is enabled only when the last row is not
                // selected.
                next.Click += (o, e) =>{
                    grid.SelectedRow = grid.SelectedRow + 1;
                    raise.PerformClick();
                };
                // Moves the selection one row up and views it; the button is enabled only when the
                // first row is not selected.
                previous.Click += (o, e) =>{
                    grid.SelectedRow = grid.SelectedRow - 1;
                    raise.PerformClick();
                };
                // Swaps the selected entry with the one above. With [A, B, C] and C selected,
                // removing index 2 and inserting at 1 gives [A, C, B], and row 1 is reselected so
                // the selection follows the moved entry; the first row cannot move up.
                moveUp.Click += (o, e) =>{
                    if(selections != null && selections.Count == 1 && selections[0] > 0)
					{
						int i = selections[0];
						Stream.IStream tmp = scenarios[i];
						scenarios.RemoveAt(i);
						scenarios.Insert(i-1, tmp);
						grid.DataStore = menu_UpdateEditScenario();
						grid.SelectedRow = i-1;
						flag = ScenarioFlag.CREATE;
						ScheduleSolution();
					}
                };
                moveDown.Click += (o, e) => { MoveDown(); };
                // Removes every selected entry in one pass through IsRowSelected and reports the
                // count. selections is cleared only afterwards, because the predicate reads it
                // during the removal and the old indices no longer fit the list.
                delete.Click += (o, e) =>{
                    if (selections != null && selections.Count > 0){
						int num = scenarios.RemoveAll(IsRowSelected);
                        name.Text = string.Empty;
                        flag = ScenarioFlag.CREATE;
                        grid.DataStore = menu_UpdateEditScenario();
                        selections.Clear();
                        update_Message (CalleVik.NameSpace.SaveScenario.INDI_ACTION_DELETE_SYNC + num.ToString());
                        ScheduleSolution();
                    }
                };
                #endregion

                #region layout
                TableLayout ctable = new TableLayout{
                    Rows = { new TableRow{
                        Cells = {
                            new TableCell(name, false),
                            new TableCell(create, false),
                            new TableCell(rename, false)}}
                            },
                    Size = new Size(-1, 26),
                    Spacing = new Size(5, 5)
                };

                TableLayout dtable = new TableLayout{
                    Rows = { new TableRow{
                        Cells = {
                            new TableCell(new Label{Text = CalleVik.NameSpace.SaveScenario.INDI_ACTION_USE}, false),
                            new TableCell(clear, false),
                            new TableCell(new Label(){Text = CalleVik.NameSpace.SaveScenario.INDI_ACTION_DURATION}, false),
                            new TableCell(duration, false),
                            new TableCell(import, false)}}
                            },
                    Size = new Size(-1, 26),
                    Spacing = new Size(5, 5)
                };

                #region grid
                // Several rows can be selected; delete handles any number, the other actions only
                // one.
                grid.AllowMultipleSelection = true;
                grid.GridLines = GridLines.Horizontal;
                // Each TextBoxCell binds to the property named by its constant, so those constants
                // have to name properties of ScenarioItem.
                grid.Columns.Add (new GridColumn {
                    DataCell = new TextBoxCell (CalleVik.NameSpace.SaveScenario.INDEX_SCENARIO_NAME),
                    AutoSize = true
                }); // 0
                grid.Columns.Add (new GridColumn {
                    DataCell = new TextBoxCell (CalleVik.NameSpace.SaveScenario.INDEX_TITLE_NAME),
                    HeaderText = CalleVik.NameSpace.SaveScenario.INDEX_TITLE_NAME,
                    Width = 140
                }); // 1
                grid.Columns.Add (new GridColumn {
                    DataCell = new TextBoxCell (CalleVik.NameSpace.Comp.INDEX_COMPONENTS_NAME){ TextAlignment = TextAlignment.Center },
                    HeaderText = CalleVik.NameSpace.Comp.INDEX_COMPONENTS_NAME,
                    AutoSize = true
                }); // 2
                grid.Columns.Add (new GridColumn {
                    DataCell = new TextBoxCell (CalleVik.NameSpace.Condition.INDEX_CONDITIONS_NAME){ TextAlignment = TextAlignment.Center },
                    HeaderText = CalleVik.NameSpace.Condition.INDEX_CONDITIONS_NAME,
                    AutoSize = true
                }); // 3
                grid.Columns.Add (new GridColumn {
                    DataCell = new TextBoxCell (CalleVik.NameSpace.Comp.INDEX_DURATION_NAME){ TextAlignment = TextAlignment.Right },
                    HeaderText = CalleVik.NameSpace.Comp.INDEX_DURATION_NAME,
                    AutoSize = true
                }); // 4
                grid.MouseDoubleClick += (o, e) => { raise.PerformClick(); };
                // Copies the grid's selection and enables controls by count: one row enables every
                // action and fills the title field, several rows allow only delete, and none
                // disables them all. The move-selection buttons also stop at the ends, so with
                // three scenarios and row 2 selected, next is off and previous is on.
                grid.SelectedRowsChanged += (o, e) =>{
                    selections = new List<int>(grid.SelectedRows);
                    if (selections.Count == 1){
                        name.Text = ((Stream.StreamScenario)scenarios[selections[0]]).Title;
                        raise.Enabled = true;
                        next.Enabled = selections[0] >= 0 && selections[0] < scenarios.Count - 1;
                        previous.Enabled = selections[0] > 0 && selections[0] < scenarios.Count;
                        rename.Enabled = true;
                        delete.Enabled = true;
                        moveUp.Enabled = true;
                        moveDown.Enabled = true;
                        import.Enabled = true;
                    } else if (selections.Count > 1){
                        name.Text = string.Empty;
                        raise.Enabled = false;
                        next.Enabled = false;
                        previous.Enabled = false;
                        rename.Enabled = false;
                        delete.Enabled = true;
                        moveUp.Enabled = false;
                        moveDown.Enabled = false;
                        import.Enabled = false;
                    } else{
                        name.Text = string.Empty;
                        raise.Enabled = false;
                        next.Enabled = false;
                        previous.Enabled = false;
                        rename.Enabled = false;
                        delete.Enabled = false;
                        moveUp.Enabled = false;
                        moveDown.Enabled = false;
                        import.Enabled = false;
                    }
                };
                grid.DataStore = menu_UpdateEditScenario();
                #endregion

                Scrollable scroll = new Scrollable{
                    Height = 300,
                    Border = BorderType.None,
                    Content = grid
                };

                TableLayout etable = new TableLayout{
                    Rows = { new TableRow{
                        Cells = {
                            new TableCell(raise, false),
                            new TableCell(previous, false),
                            new TableCell(next, false),
                            new TableCell(moveUp, false),
                            new TableCell(moveDown, false),
                            new TableCell(delete, false)}}
                            },
                    Size = new Size(-1, 26),
                    Spacing = new Size(5, 5)
                };

                Button close = new Button{
                    Text = CalleVik.NameSpace.SaveScenario.INDI_ACTION_CANCEL
                };

                close.Click += (o, e) => { form.Close(); };

                StackLayout layout = new StackLayout{
                    Padding = new Padding (10),
                    Spacing = 5,
                    Orientation = Orientation.Vertical,
                    Items  = {
                        new StackLayoutItem(ctable, HorizontalAlignment.Center, false),
                        new StackLayoutItem(info, HorizontalAlignment.Center, false),
                        new StackLayoutItem(dtable, HorizontalAlignment.Center, false),
                        new StackLayoutItem(scroll, HorizontalAlignment.Stretch, true),
                        new StackLayoutItem(etable, HorizontalAlignment.Center, false),
                        new StackLayoutItem(close, HorizontalAlignment.Right, false),
                    }
                };
                #endregion
                #endregion

                // Owned by the Grasshopper editor window; the new form replaces the field, so
                // later menu clicks find it Loaded.
                form = new Form{
                    Owner = Instances.EtoDocumentEditor,

                    Height = 400,
                    Width = 500,
                    MinimumSize = new Size(300, 300),
                    Title = CalleVik.NameSpace.SaveScenario.INDI_ACTION_MANAGE,
                    Content = layout
                };
                // Clears selections on close so a reopened window starts with its row buttons
                // disabled.
                form.Closed += (o, ea) =>{
                    selections.Clear();
                };
                form.Show();

                menu.Close();

                // Saves the incoming packs as a scenario cloned from the working one, with the
                // typed title, the connector's pack size and the checkbox value; nothing is saved
                // when no packs arrived.
                void CreateScenario (){
                    if (rstream == null || rstream.Count == 0){
                        update_Message (CalleVik.NameSpace.SaveScenario.INDI_ACTION_DELETE_NONE);
                        return;
                    }
                    Stream.StreamScenario sc = scenario.Clone();
                    sc.Title = string.IsNullOrEmpty(name.Text) ? CalleVik.NameSpace.Stream.SCENARIO_DEFAULT_NAME : name.Text;
                    sc.Size = rconn.CurrentClientConfig().PackSize;
                    sc.Clear = clear.Checked.Value;

                    List<Stream.StreamPack> content = new List<Stream.StreamPack>();

                    // Content is ordered by Utils.SortOrder, each listed type in turn adding its
                    // packs in arrival order. Example: with order [T1, T2] and packs b(T2), a(T1),
                    // c(T3), content is [a, b]; c, whose type is not listed, is left out.
                    for (int i = 0; i < Utils.SortOrder.Length; i++){
                        content.AddRange (rstream.FindAll (x => x.Type == Utils.SortOrder[i]));
                    }
                    sc.Content = content;
                    sc.CreateNameHash();
                    // Titles act as keys: a scenario with the same title is replaced in place and
                    // keeps its position, otherwise the new one goes to the end.
                    int replace = scenarios.FindIndex(x => ((Stream.StreamScenario)x).Title == sc.Title);
                    if (replace > -1){
                        scenarios[replace] = sc;
                        update_Message (CalleVik.NameSpace.SaveScenario.INDI_ACTION_SAVE_SYNC_EDIT + sc.Title);
                    } else{
                        scenarios.Add (sc);
                        update_Message (CalleVik.NameSpace.SaveScenario.INDI_ACTION_SAVE_SYNC_CREATE + sc.Title);
                    }

                    grid.DataStore = menu_UpdateEditScenario();
                    name.Text = string.Empty;
                    flag = ScenarioFlag.CREATE;
                    ScheduleSolution();
                }

                // Makes a clone of the selected entry the working scenario, shows its Clear and
                // Duration in the controls, and schedules a LOAD solve that publishes it. The load
                // input's last index stays unchanged.
                void ViewScenario (){
                    if (selections != null && selections.Count == 1){
                        scenario = ((Stream.StreamScenario)scenarios[selections[0]]).Clone();

                        clear.Checked = scenario.Clear;
                        duration.Text = scenario.Duration.ToString();
                        update_Message (CalleVik.NameSpace.SaveScenario.INDI_ACTION_VIEW_SYNC + scenario.Title);
                        flag = ScenarioFlag.LOAD;
                        ScheduleSolution();
                    }
                }

                // Applies the incoming packs to the single selected scenario; the import button is
                // enabled only with one row selected.
                void Import (){
                    if (rstream == null || rstream.Count == 0){
                        update_Message (CalleVik.NameSpace.SaveScenario.INDI_ACTION_DELETE_NONE);
                        return;
                    }
                    foreach (Stream.StreamPack pack in rstream){
                        // The scenario is fetched again through selections[0] for every pack.
                        Stream.StreamScenario sc = (Stream.StreamScenario)scenarios[selections[0]];
                        // Packages are matched to scenario content by Owner. A pack with Create
                        // items replaces the matching one, or is added if there is none. A pack
                        // with no Create items removes the matching one, and when the scenario's
                        // content becomes empty the scenario itself is removed and the import ends.
                        Stream.StreamPack found = sc.Content.FirstOrDefault(x => x.Owner == pack.Owner);
                        if (pack.Create != null && pack.Create.Count > 0){
                            if (found != null){
                                int index = sc.Content.IndexOf(found);
                                Stream.StreamPack merged = pack.Clone();
                                merged.Create.AddRange(pack.Create);
                                sc.Content[index] = merged;
                                update_Message (CalleVik.NameSpace.SaveScenario.INDI_ACTION_IMPORT_SYNC_EDIT);
                            } else{
                                sc.Content.Add(pack);
                                update_Message (CalleVik.NameSpace.SaveScenario.INDI_ACTION_IMPORT_SYNC_ADD);
                            }
                        } else if (found != null){
                            sc.Content.Remove(found);
                            if (sc.Content.Count == 0){
                                scenarios.Remove(sc);
                                update_Message (CalleVik.NameSpace.SaveScenario.INDI_ACTION_IMPORT_SYNC_EMPTY);
                                // The loop has to stop here: the scenario is gone from the list,
                                // so selections[0] would now point at another entry or past the
                                // end.
                                break;
                            } else{
                                update_Message (CalleVik.NameSpace.SaveScenario.INDI_ACTION_IMPORT_SYNC_REMOVE);
                            }
                        }
                    }
                    // Grid and outgoing pack are refreshed once, after the loop finishes or stops.
                    grid.DataStore = menu_UpdateEditScenario();
                    flag = ScenarioFlag.CREATE;
                    ScheduleSolution();
                }

                // Mirror of the move-up handler: with [A, B, C] and A selected, it gives [B, A, C]
                // and selects row 1; the last row cannot move down.
                void MoveDown (){
                    if (selections != null && selections.Count == 1 && selections[0] < scenarios.Count - 1){
                        int selection = selections[0];
                        Stream.IStream tmp = scenarios[selection];
                        scenarios.RemoveAt(selection);
                        scenarios.Insert(selection + 1, tmp);
                        grid.DataStore = menu_UpdateEditScenario();
                        grid.SelectedRow = selection + 1;
                        flag = ScenarioFlag.CREATE;
                        ScheduleSolution();
                    }
                }
            }
        }

        /// <summary>
        /// Predicate for the delete handler's RemoveAll: an entry counts as selected when its index
        /// in scenarios is among the selected rows.
        /// </summary>
        private bool IsRowSelected (Stream.IStream stream){
            return selections.Contains(scenarios.IndexOf(stream));
        }
    }
}
