/*
 * Collects stream packs from its inputs on each solution and lets the user save them from the
 * component's context menu, either to a local .upfb file or to cloud storage through the
 * connector. SolveInstance rebuilds _streamFile, and both save paths stamp it with the current
 * time, let the connector sort it, and serialize it with MessagePack. The cloud manager is a
 * non-modal Eto form that is built when opened and reused while loaded. Its buttons copy names
 * from the selected grid rows into per-action lists and call async service methods, which disable
 * the form until RefreshGrid rebuilds the rows from the connector's file list and enables it
 * again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel;

namespace CalleVik.Save
{
    /// <summary>
    /// State in these fields lasts across solutions and menu openings. The menu handlers read
    /// whatever the last solution left in _connector and _streamFile.
    /// </summary>
    public class SaveStream : GH_Component
    {
        /// <summary>
        /// Set from input 0 in SolveInstance. The menu offers save options only when this is
        /// non-null and reports a login.
        /// </summary>
        private Parameter.Connector _connector;
        /// <summary>
        /// Replaced with an empty StreamFile at the start of every solution. If the connector input
        /// is missing, the solution returns early and both save paths find no content and warn with
        /// MissObj.
        /// </summary>
        private Stream.StreamFile _streamFile;
        private bool _isPrivate;
        /// <summary>
        /// Created each time the cloud form is built. SetStatus writes to it, so status callbacks
        /// can only run once the form has been built at least once.
        /// </summary>
        private Label _statusLabel;
        /// <summary>
        /// Filled from the selected rows just before PrivateCloudService is called, then sent as an
        /// array of full file names.
        /// </summary>
        private List<string> _privateList = new List<string>();
        /// <summary>
        /// Filled just before RenameCloudService is called. It holds exactly two entries: the
        /// current full name first, then the new name.
        /// </summary>
        private List<string> _renameList = new List<string>();
        /// <summary>
        /// Filled from every selected row just before ShareCloudService is called.
        /// </summary>
        private List<string> _shareList = new List<string>();
        /// <summary>
        /// Evaluated when the component is constructed: "saveFile_" followed by the date as
        /// year.month.day. The Enter key and the second button overwrite it before each upload.
        /// </summary>
        private string _cloudFileName = $"saveFile_{DateTime.Now:yyyy.MM.dd}";
        /// <summary>
        /// Starts as a form that is never shown, so the Loaded check in the menu and Close in
        /// RemovedFromDocument work before the manager is first opened. Opening the manager
        /// replaces it.
        /// </summary>
        private Form _cloudCloudDialog = new Form();

        /// <summary>
        /// The form builder adds four columns to this grid every time it runs. The Closed handler
        /// swaps in a fresh GridView so that columns are not added twice when the form is opened
        /// again.
        /// </summary>
        private GridView _gridView = new GridView();

        /// <summary>
        /// Row indices taken from the grid. They are used directly as indices into
        /// _connector.FileList, which works because CloudItems adds the rows in FileList order.
        /// </summary>
        private List<int> _selectedRows = new List<int>();

        protected override System.Drawing.Bitmap Icon => Utils.resizeImage(IconImage.StreamSave, 24, 24);

        public override Guid ComponentGuid => new Guid("{99bc85e7-9a48-4b93-be0a-ecdf995f0e90}");

        public SaveStream() : base("Save Stream", "Save Stream", "Save new data to Stream database.", ShortName.Main, ShortName.Plug)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Input 0 is required. SolveInstance returns without collecting packs when it is
            // missing.
            pManager.AddParameter(new Parameter.ConnectorParam(), "Connector", "Clt", "Active Sudio connector.", GH_ParamAccess.item);
            // Registered with list access but read with GetDataTree and flattened, so packs from
            // any tree structure are gathered into one list.
            pManager.AddParameter(new Parameter.StreamPackParam(), "Packs", "Pk", "Stream pack created from create pack component.", GH_ParamAccess.list);
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        /// <summary>
        /// Runs on every solution and only gathers data. No save happens here; saving is started
        /// from the menu.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            _streamFile = new Stream.StreamFile();

            // An early return leaves _streamFile empty, so any later save attempt warns instead of
            // writing stale packs.
            if (!DA.GetData(0, ref _connector))
                return;
            // The return value is ignored because this input is optional. With no packs the tree
            // is empty and Content stays empty.
            DA.GetDataTree(1, out GH_Structure<Stream.StreamPack> tmpPackTree);

            // Skips null packs and packs with no Create entries. For example, three packs where
            // one has an empty Create list give a Content of two.
            foreach (Stream.StreamPack pack in tmpPackTree.FlattenData())
                if (pack != null && pack.Create != null && pack.Create.Count > 0)
                    _streamFile.Content.Add(pack);
        }

        public override void AddedToDocument(GH_Document document)
        {
        }

        /// <summary>
        /// Closes the manager window so it does not outlive the component. On the real form this
        /// also runs its Closed handler, which clears the selection.
        /// </summary>
        public override void RemovedFromDocument(GH_Document document)
        {
            if (_cloudCloudDialog != null)
                _cloudCloudDialog.Close();
        }

        public override bool AppendMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            Menu_AppendRuntimeMessages(menu);
            // AutoClose is turned off while the pointer is inside the menu so that clicks do not
            // dismiss it. The handlers below therefore call menu.Close() themselves.
            menu.MouseEnter += (a, b) => menu.AutoClose = false;
            menu.MouseLeave += (a, b) => menu.AutoClose = true;
            // Every save option depends on a logged-in connector. Otherwise a single disabled
            // entry explains the connection problem.
            if (_connector != null && _connector.HaveLogin())
            {
                Menu_AppendCustomItem(menu, Utils.CreateHeader(Lang.SaveSetting));
                System.Windows.Forms.ToolStripMenuItem saveToDiskMenu = Menu_AppendItem(menu, Lang.Local);
                saveToDiskMenu.Image = Icon;
                saveToDiskMenu.ToolTipText = Lang.SaveToDiskTip;
                saveToDiskMenu.Click += (a, b) =>
                {
                    // Local saving needs at least one collected pack. Otherwise a warning is added
                    // and the canvas is redrawn so the message balloon appears.
                    if (_streamFile != null && _streamFile.Content.Any())
                    {
                        // Closed before the modal dialog opens because AutoClose may be off while
                        // the pointer is over the menu.
                        menu.Close();
                        System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog()
                        {
                            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                            Title = Lang.SaveToDiskTitle,
                            FileName = Lang.FileName,
                            CheckFileExists = false,
                            CheckPathExists = true,
                            DefaultExt = "*.upfb",
                            Filter = "UPFB File (*.upfb)|*.upfb",
                            FilterIndex = 2,
                            RestoreDirectory = true
                        };

                        var dialogResult = dialog.ShowDialog();
                        if (dialogResult == System.Windows.Forms.DialogResult.OK)
                        {
                            // The same three steps as in UploadCloudFile: timestamp, connector
                            // sort, then MessagePack serialization. Local and cloud files
                            // therefore share one layout.
                            _streamFile.Date = Utils.CreateUnixTimeStamp();
                            // Passed by ref, so the connector may replace the _streamFile instance
                            // and not only reorder it.
                            _connector.SortType(ref _streamFile);
                            byte[] buffer = MessagePack.MessagePackSerializer.Serialize(_streamFile);
                            // An empty or null buffer writes nothing and shows no message.
                            if (buffer != null && buffer.Length > 0)
                                File.WriteAllBytes(dialog.FileName, buffer);
                        }
                        else if (dialogResult == System.Windows.Forms.DialogResult.Cancel) return;
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, Lang.MissObj);
                        Instances.InvalidateCanvas();
                    }
                };

                // The cloud section is added only when the connector is not in direct-connect
                // mode.
                if (!_connector.ConnectDirect)
                {
                    Menu_AppendCustomItem(menu, Utils.CreateHeader(Lang.Cloud));
                    System.Windows.Forms.ToolStripMenuItem cloudManagerMenu = Menu_AppendItem(menu, Lang.CloudManager);
                    cloudManagerMenu.Image = Utils.resizeImage(IconImage.Settings, 22, 22);
                    // Evaluated when the menu is built, so the entry is greyed out while the
                    // manager form is open. The click handler checks Loaded again.
                    cloudManagerMenu.Enabled = !_cloudCloudDialog.Loaded;
                    cloudManagerMenu.Click += (s, ev) =>
                    {
                        if (_cloudCloudDialog.Loaded)
                        {
                            _cloudCloudDialog.BringToFront();
                            menu.Close();
                        }
                        else
                        {
                            #region GUI

                            // The whole GUI is rebuilt on each opening. Closures below capture
                            // these local controls together with the shared fields.
                            Label uploadFileNameLabel = new Label { Text = $"UPFB File for {_connector.Topic}:" };

                            _statusLabel = new Label { Text = Lang.Ready };
                            var uploadFileNameBox = new TextBox { MaxLength = 32, ToolTip = Lang.UploadNameTip, Width = 150 };

                            // Enter takes the box text as the upload name, or the dated default
                            // when the box is empty, and starts the upload at once.
                            uploadFileNameBox.KeyDown += (a, b) =>
                            {
                                if (b.Key == Keys.Enter)
                                {
                                    _cloudFileName = string.IsNullOrEmpty(uploadFileNameBox.Text) ? $"saveFile_{DateTime.Now:yyyy.MM.dd}" : uploadFileNameBox.Text;
                                    UploadCloudFile(null, EventArgs.Empty);
                                }
                            };
                            var randomNameButton = new Button { ToolTip = Lang.NameRandomTip, Image = Bitmap.FromResource(IconImage.Refresh), Text = Lang.RandomName };

                            randomNameButton.Click += (a, b) =>
                            {
                                _cloudFileName = string.IsNullOrEmpty(uploadFileNameBox.Text) ? $"saveFile_{DateTime.Now:yyyy.MM.dd}" : uploadFileNameBox.Text;
                                UploadCloudFile(null, EventArgs.Empty);
                            };
                            var uploadButton = new Button { ToolTip = Lang.UploadSaveTip, Image = Bitmap.FromResource(IconImage.FileUpload), Size = new Size(75, -1), Text = Lang.Save };
                            // This button only fetches the file list again. RefreshGrid then
                            // rebuilds the grid and re-enables the form.
                            uploadButton.Click += (a, b) => _connector.GetFileList(RefreshGrid);

                            // Renaming needs exactly one selected row. The selection handler keeps
                            // this enabled state current.
                            var renameButton = new Button { ToolTip = Lang.RenameTip, Image = Bitmap.FromResource(IconImage.FileRename), Size = new Size(80, -1), Text = Lang.Rename, Enabled = _selectedRows.Count == 1 };
                            renameButton.Click += (a, b) =>
                            {
                                if (_selectedRows.Count == 1)
                                {
                                    _renameList = new List<string>();

                                    // Uses the full stored name from FileList, not the trimmed
                                    // text shown in the grid.
                                    var fileDescription = _connector.FileList[_selectedRows.First()];
                                    _renameList.Add(fileDescription.Name);
                                    // The new name comes from the box. When the box is empty it
                                    // falls back to "renameFile_" plus the date.
                                    _renameList.Add(string.IsNullOrEmpty(uploadFileNameBox.Text) ? $"renameFile_{DateTime.Now:yyyy.MM.dd}" : uploadFileNameBox.Text);
                                    RenameCloudService(null, EventArgs.Empty);
                                }
                            };

                            var shareButton = new Button { ToolTip = Lang.ShareTip, Image = Bitmap.FromResource(IconImage.Shared), Text = Lang.Share, Size = new Size(90, -1), Enabled = _selectedRows.Count == 1 };
                            shareButton.Click += (a, b) =>
                            {
                                // Every selected row's full name is collected, so several files
                                // can be shared in one request.
                                if (_selectedRows.Count > 0)
                                {
                                    _shareList = new List<string>();
                                    foreach (int selectedRow in _selectedRows)
                                    {
                                        var fileDescription = _connector.FileList[selectedRow];
                                        _shareList.Add(fileDescription.Name);
                                    }

                                    ShareCloudService(null, EventArgs.Empty);
                                }
                            };

                            // Eto colors take channels from 0 to 1, so each byte channel of
                            // ButtonWarning is divided by 255. For example, R = 255 becomes 1.0
                            // and 128 becomes about 0.502.
                            var privateButton = new Button { ToolTip = Lang.PrivateTip, Image = Bitmap.FromResource(IconImage.FilePrivate), Text = Lang.Private, Size = new Size(70, -1), BackgroundColor = new Eto.Drawing.Color(Utils.ButtonWarning.R / 255f, Utils.ButtonWarning.G / 255f, Utils.ButtonWarning.B / 255f, 1f), Enabled = _selectedRows.Count > 0 };
                            privateButton.Click += (a, b) =>
                            {
                                // Collects the full names of all selected rows for one request, as
                                // the share button does.
                                if (_selectedRows.Count > 0)
                                {
                                    _privateList = new List<string>();
                                    foreach (int selectedRow in _selectedRows)
                                    {
                                        var fileDescription = _connector.FileList[selectedRow];
                                        _privateList.Add(fileDescription.Name);
                                    }

                                    PrivateCloudService(null, EventArgs.Empty);
                                }
                            };
                            var closeButton = new Button { Text = Lang.Close };
                            closeButton.Click += (a, b) => _cloudCloudDialog.Close();

                            var uploadRow = new TableLayout(new TableRow(new TableCell(uploadFileNameBox), new TableCell(randomNameButton), new TableCell(renameButton))) { Spacing = new Size(5, 5), Size = new Size(-1, 26) };

                            // Multiple selection lets share and private act on several files at
                            // once. Rename is limited to one file by its enabled state.
                            _gridView.AllowMultipleSelection = true;
                            // Eto binds each cell to the property whose name is passed to its
                            // constructor, so these Lang strings act as CloudItem property names.
                            _gridView.Columns.Add(new GridColumn() { DataCell = new ImageViewCell(Lang.Save), AutoSize = true });
                            _gridView.Columns.Add(new GridColumn() { DataCell = new TextBoxCell(Lang.CloudFileName), HeaderText = Lang.CloudFileName, Width = 140 });
                            _gridView.Columns.Add(new GridColumn() { DataCell = new TextBoxCell(Lang.FileSize) { TextAlignment = TextAlignment.Right }, HeaderText = Lang.FileSize, AutoSize = true });
                            _gridView.Columns.Add(new GridColumn() { DataCell = new TextBoxCell(Lang.LastModifyDate), HeaderText = Lang.LastModifyDate, AutoSize = true });
                            // Copies the grid's selection into _selectedRows and sets the buttons:
                            // one row enables all three, several rows disable only rename, and
                            // none disables all.
                            _gridView.SelectedRowsChanged += (a, b) =>
                            {
                                _selectedRows = new List<int>(_gridView.SelectedRows);
                                if (_selectedRows.Count == 1)
                                {
                                    string fileName = _connector.FileList[_selectedRows[0]].Name;
                                    // Shows only the part of the stored name before Lang.Token,
                                    // the same text that appears in the grid's name column.
                                    uploadFileNameBox.Text = Utils.GetStringPreToken(fileName, Lang.Token);
                                    renameButton.Enabled = true;
                                    shareButton.Enabled = true;
                                    privateButton.Enabled = true;
                                }
                                else if (_selectedRows.Count > 1)
                                {
                                    uploadFileNameBox.Text = Lang.MultiSelectStr;
                                    renameButton.Enabled = false;
                                    shareButton.Enabled = true;
                                    privateButton.Enabled = true;
                                }
                                else
                                {
                                    uploadFileNameBox.Text = Lang.MultiSelectStr;
                                    renameButton.Enabled = false;
                                    shareButton.Enabled = false;
                                    privateButton.Enabled = false;
                                }
                            };

                            ///Populate the Grid
                            _gridView.DataStore = CloudItems();

                            // Fixed at 300 high and stretched in the layout below, so long file
                            // lists scroll inside the form.
                            var scrollableFile = new Scrollable { Height = 300, Border = BorderType.None, Content = _gridView };

                            var manageRow = new TableLayout(new TableRow(new TableCell(uploadButton), new TableCell(shareButton), new TableCell(privateButton))) { Spacing = new Size(5, 5), Height = 26 };

                            //Form Layout
                            StackLayout mainLayout = new StackLayout { Orientation = Orientation.Vertical, Spacing = 5, Padding = new Padding(10) };
                            mainLayout.Items.Add(new StackLayoutItem(uploadFileNameLabel, HorizontalAlignment.Left));
                            mainLayout.Items.Add(new StackLayoutItem(_statusLabel, HorizontalAlignment.Left));
                            mainLayout.Items.Add(new StackLayoutItem(uploadRow, HorizontalAlignment.Left));
                            mainLayout.Items.Add(new StackLayoutItem(scrollableFile, HorizontalAlignment.Stretch, true));
                            mainLayout.Items.Add(new StackLayoutItem(manageRow, HorizontalAlignment.Left));
                            mainLayout.Items.Add(new StackLayoutItem(closeButton, HorizontalAlignment.Right));

                            // Owned by the document editor so the window stays tied to it.
                            _cloudCloudDialog = new Form
                            {
                                Owner = Instances.EtoDocumentEditor,
                                Height = 400,
                                Width = 450,
                                MinimumSize = new Size(300, 300),
                                Title = $"{Lang.CloudManager}",
                                Content = mainLayout
                            };

                            #endregion

                            // Resets the shared selection and grid so the next opening starts with
                            // no selection and a grid without columns.
                            _cloudCloudDialog.Closed += (sender, e) =>
                            {
                                _selectedRows.Clear();
                                _gridView = new GridView();
                            };

                            // Show is non-modal, so canvas work can continue while the manager is
                            // open. The menu is closed by hand because AutoClose may be off.
                            _cloudCloudDialog.Show();
                            menu.Close();
                        }
                    };
                }
            }
            else
            {
                // Shown disabled so it only informs the user and cannot be clicked.
                System.Windows.Forms.ToolStripMenuItem loginIssueMenu = Menu_AppendItem(menu, Lang.ConnectIssue);
                loginIssueMenu.Enabled = false;
            }

            return true;
        }
        /// <summary>
        /// Builds one row per FileList entry in the same order, which keeps grid row indices valid
        /// as FileList indices. An empty list or a null connector gives an empty collection.
        /// </summary>
        private ObservableCollection<CloudItem> CloudItems()
        {
            ObservableCollection<CloudItem> items = new ObservableCollection<CloudItem>();

            if (_connector != null && _connector.FileList.Count > 0)
                foreach (CalleVik.Service.FileDescription fileDescription in _connector.FileList)
                    items.Add(new CloudItem
                    {
                        Permission = fileDescription.Private || fileDescription.ReadOnly
                            ? Bitmap.FromResource(IconImage.Denied)
                            : Bitmap.FromResource(IconImage.Success),
                        Name = Utils.GetStringPreToken(fileDescription.Name, Lang.Token),
                        Size = $"{Utils.ConvertToMB(fileDescription.Size)} MB",
                        Date = Utils.ConvertUnixTimeStamp(fileDescription.Date)
                    });

            return items;
        }
        /// <summary>
        /// Shares every file named in _shareList, then refreshes the list on success.
        /// </summary>
        private async void ShareCloudService(object sender, EventArgs e)
        {
            // Without a logged-in connector nothing is sent and only a Logon warning is added.
            if (_connector != null && _connector.HaveLogin())
                try
                {
                    // The form stays disabled while the request runs. A true result triggers a
                    // list refresh whose RefreshGrid callback re-enables it, and a false result
                    // re-enables it here.
                    _cloudCloudDialog.Enabled = false;

                    // SetStatus is passed as the progress callback, so the connector's messages
                    // appear in the form's status label while the request runs.
                    if (await _connector.SetService(Program.S.ClientConfig.SharePath, null,
                            _shareList.ToArray(), SetStatus))
                        _connector.GetFileList(RefreshGrid);
                    else
                        _cloudCloudDialog.Enabled = true;
                }
                catch (Exception ex)
                {
                    SetStatus(ex.Message);
                    _cloudCloudDialog.Enabled = true;
                }
            else
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, Lang.Logon);
        }

        /// <summary>
        /// Same flow as ShareCloudService, but with the private path and _privateList. The form
        /// stays disabled until a refreshed list arrives or the call fails.
        /// </summary>
        private async void PrivateCloudService(object sender, EventArgs e)
        {
            if (_connector != null && _connector.HaveLogin())
                try
                {
                    _cloudCloudDialog.Enabled = false;

                    // On success only the file list is fetched again. The grid's permission icons
                    // then reflect the new private state.
                    if (await _connector.SetService(Program.S.ClientConfig.PrivatePath, null,
                            _privateList.ToArray(), SetStatus))
                        _connector.GetFileList(RefreshGrid);
                    else
                        _cloudCloudDialog.Enabled = true;
                }
                catch (Exception ex)
                {
                    SetStatus(ex.Message);
                    _cloudCloudDialog.Enabled = true;
                }
            else
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, Lang.Logon);
        }

        /// <summary>
        /// Same flow as ShareCloudService, sending _renameList as the current name followed by the
        /// new name.
        /// </summary>
        private async void RenameCloudService(object sender, EventArgs e)
        {
            if (_connector != null && _connector.HaveLogin())
                try
                {
                    _cloudCloudDialog.Enabled = false;

                    if (await _connector.SetService(Program.S.ClientConfig.RenamePath, null,
                            _renameList.ToArray(), SetStatus))
                        _connector.GetFileList(RefreshGrid);
                    else
                        _cloudCloudDialog.Enabled = true;
                }
                catch (Exception ex)
                {
                    SetStatus(ex.Message);
                    _cloudCloudDialog.Enabled = true;
                }
            else
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, Lang.Logon);
        }

        /// <summary>
        /// Uploads the current _streamFile under _cloudFileName together with a JPEG snapshot of
        /// the active viewport. Missing login, missing content and oversized data each add a
        /// runtime message instead of uploading.
        /// </summary>
        private async void UploadCloudFile(object sender, EventArgs e)
        {
            if (_connector != null && _connector.HaveLogin())
            {
                if (_streamFile != null && _streamFile.Content.Any())
                {
                    // Written before serialization, so the status label is updated while the
                    // upload is prepared.
                    SetStatus(Lang.Uploading);

                    _streamFile.Date = Utils.CreateUnixTimeStamp();
                    _connector.SortType(ref _streamFile);

                    var uploadByte = MessagePack.MessagePackSerializer.Serialize(_streamFile);
                    // The serialized size is compared with the connector's SaveLimit in bytes. A
                    // buffer one byte over the limit falls to the error branch below.
                    if (uploadByte != null && uploadByte.Length <= _connector.CurrentClientConfig().SaveLimit)
                    {
                        try
                        {
                            byte[] imgByte;
                            using (MemoryStream imgMemStream = new MemoryStream())
                            {
                                // Takes an 800 by 600 capture of the active view without grid or
                                // axes. It is encoded as JPEG and sent with the data as the file's
                                // preview.
                                var vc = new Rhino.Display.ViewCapture()
                                {
                                    Width = 800,
                                    Height = 600,
                                    ScaleScreenItems = false,
                                    DrawAxes = false,
                                    DrawGrid = false,
                                    DrawGridAxes = false,
                                    TransparentBackground = false
                                };

                                vc.CaptureToBitmap(Utils.Doc.Views.ActiveView).Save(imgMemStream, System.Drawing.Imaging.ImageFormat.Jpeg);
                                imgByte = imgMemStream.ToArray();
                            }

                            // The form is disabled only after the snapshot has been taken.
                            // RefreshGrid re-enables it when the refreshed list arrives, and a false
                            // result from the upload re-enables it directly.
                            _cloudCloudDialog.Enabled = false;

                            if (await _connector.UploadChunkService(Program.S.ClientConfig.UploadPath, _cloudFileName,
                                    _isPrivate, uploadByte, imgByte, SetStatus))
                                _connector.GetFileList(RefreshGrid);
                            else
                                _cloudCloudDialog.Enabled = true;
                        }
                        catch (Exception ex)
                        {
                            SetStatus(ex.Message);
                            _cloudCloudDialog.Enabled = true;
                        }
                    }
                    else
                    {
                        // Reports the limit and the actual size, both converted to MB, so the user
                        // can see how far over the limit the data is.
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, Lang.LimitSpace + Utils.ConvertToMB(_connector.CurrentClientConfig().SaveLimit) + Lang.TotalSpace + Utils.ConvertToMB(uploadByte.Length) + Lang.CloudChunkSpace);
                    }
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, Lang.MissObj);

                }
            }
            else
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, Lang.CloudUnassigned);

            // Redraws the canvas so any runtime message added above shows on the component at
            // once.
            Instances.InvalidateCanvas();
        }
        /// <summary>
        /// Used as the progress callback for connector calls. It needs the form to exist, because
        /// it writes to the label created when the form is built.
        /// </summary>
        private void SetStatus(string ins)
        {
            _statusLabel.Text = ins;
        }
        /// <summary>
        /// The string argument is ignored. The rows are rebuilt from _connector.FileList as it
        /// stands when the callback runs, and the form is enabled again because every service
        /// method disables it first.
        /// </summary>
        private void RefreshGrid(string ins)
        {
            _gridView.DataStore = CloudItems();
            _cloudCloudDialog.Enabled = true;
        }
        private void ScheduleSolution()
        {
            OnPingDocument()?.ScheduleSolution(1, doc => ExpireSolution(false));
        }
    }
}
