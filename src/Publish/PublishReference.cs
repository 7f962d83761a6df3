/*
 * A Grasshopper component that publishes a user-edited list of file references through a
 * connector, and offers an Eto form for choosing which files to reference. In the form, a topic
 * search fills a cloud file grid, and double-clicking a file adds it to the mapping grid, where
 * cells toggle the active and visible flags or delete rows. Menu items, form buttons, grid edits,
 * sync events and sequencer updates schedule a new solve through DocUpdate, often after setting
 * the action flag. SolveInstance turns every mapped row into a stream reference, packs and
 * publishes them, then advances the flag. The mapping list is stored with MessagePack on Write and
 * restored on Read, next to the sequencer cache.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Eto.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using g = CalleVik.Localization.Locale;
namespace CalleVik.Publish
{
#pragma warning disable CS4014
public class PublishReference : GH_Component
{
    #region Fields
    /// <summary>
    /// Connector read from input 0 on every solve; ReceiveSync is unhooked from it before each read
    /// and hooked again only once login is confirmed.
    /// </summary>
    private Parameter.Connector connector;
    /// <summary>
    /// Pending action handed to CreateStreamPack; handlers set it before scheduling a solve, and
    /// SolveInstance resets it to UPDATE after publishing or INIT when there is no connection.
    /// </summary>
    private Utils.ActionFlag action;
    /// <summary>
    /// Receiver named by the last sync event; it is used by one PublishStream call and then cleared
    /// at the end of SolveInstance.
    /// </summary>
    private string syncReceiver;
    private bool active;
    /// <summary>
    /// Toggled from the menu, persisted with GetValue/SetValue under PublishReferenceVisible, and
    /// passed to CreateStreamPack as the save argument.
    /// </summary>
    private bool visible;
    /// <summary>
    /// Reset to null at the start of each solve, so output 1 stays null when no pack is built, for
    /// example without login.
    /// </summary>
    private Stream.StreamPack streamPack;
    /// <summary>
    /// Built lazily by OpenMapping, hidden by its Close button and closed when the component leaves
    /// the document.
    /// </summary>
    private Form form;
    private GridView fileGrid;
    private GridView mapGrid;
    private Label status;
    /// <summary>
    /// Topic used for the cloud file search; OpenMapping fills it from the connector's topic only
    /// while it is null or empty.
    /// </summary>
    private string topic;
    /// <summary>
    /// Ten-slot log filled through Utils.CreateLogEntry and sent to output 0 on every completed
    /// solve.
    /// </summary>
    private string[] log = new string[10];
    /// <summary>
    /// A unique guid for the component owner
    /// </summary>
    private readonly string componentId = Utils.CreateOwner();
    /// <summary>
    /// The name hashes of the last pack's references, kept by CreateStreamPack
    /// </summary>
    private List<int> sentNames = [];
    /// <summary>
    /// Records packs on each tick; its Update event triggers a re-solve, and its cache is saved and
    /// loaded with the document.
    /// </summary>
    private Stream.Util.Sequencer sequencer = new();
    #endregion

    #region Fields forms
    /// <summary>
    /// Rebuilt from cloudFileList after each search and bound to fileGrid.
    /// </summary>
    private FilterCollection<CloudItem> fileFilter = [];
    /// <summary>
    /// The mapping list: the source of references on every solve, bound to mapGrid, and the data
    /// persisted by Write and Read.
    /// </summary>
    private FilterCollection<ReferenceItem> referenceFilter = [];
    /// <summary>
    /// Result of the last SearchFileList call.
    /// </summary>
    private List<Service.FileDescription> cloudFileList = [];
    #endregion

    #region Override section
    public PublishReference()
      : base(
        name: g.ComponentPubReferenceName,
        nickname: g.ComponentPubReferenceNickname,
        description: g.ComponentPubReferenceDescription,
        category: g.ImportPublish,
        subCategory: g.ImportStream
        )
    { }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      _ = pManager.AddParameter(new Parameter.ConnectorParam(), name: g.PubReferenceInputNameReferenceConnector, nickname: g.DefaultNickname, description: g.PubReferenceInputNameReferenceConnector, access: GH_ParamAccess.item);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      _ = pManager.AddTextParameter(name: g.ReceiveCommonReceiverName, nickname: g.ReceiveCommonReceiverNickname, description: g.ReceiveCommonReceiverName, access: GH_ParamAccess.list);
      _ = pManager.AddParameter(new Parameter.StreamPackParam(), name: g.PackStreamName, nickname: g.DefaultNickname, description: g.PubReferenceOutputDescriptionPackStream, access: GH_ParamAccess.item);
      _ = pManager.AddParameter(new Parameter.StreamPackParam(), name: g.SequencerName, nickname: g.SequencerNickname, description: g.SequencerDescription, access: GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      var packListReferences = new List<Stream.IStream>();
      streamPack = null;
      if (connector != null)
      {
        // Unhook before DA.GetData can replace the connector, otherwise the previous connector
        // would keep raising ReceiveSync on this component.
        connector.OnSync -= ReceiveSync;
      }
      // Without input the method returns before any output is set.
      if (!DA.GetData(0, ref connector))
      {
        return;
      }

      if (connector.ConnectDirect)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, g.PublishReferenceDirectError);
        return;
      }

      // Every mapped row is converted, including inactive ones; the per-row flags travel inside
      // each reference's Action byte instead.
      foreach (var item in referenceFilter)
      {
        packListReferences.Add(ApplyReferenceSettings(item));
      }

      if (connector != null && connector.HaveLogin())
      {
        // Removing before adding keeps repeated solves on the same connector from stacking
        // duplicate handlers.
        connector.OnSync -= ReceiveSync;
        connector.OnSync += ReceiveSync;

        Utils.CreateLogEntry(ref log, $"{packListReferences.Count}{g.PublishReferenceInCount}");
        // While recording, any pending PUSH or SYNC is replaced by UPDATE.
        if (sequencer.Recording)
        {
          action = Utils.ActionFlag.UPDATE;
        }

        // The component's active and visible fields are passed as share and save.
        // These are separate from the per-item flags in referenceFilter.
        _ = connector.CreateStreamPack(ref sentNames, packListReferences, Utils.TypeFlag.REFERENCE, componentId, action, out var streamRefs, out streamPack, share: active, save: visible);
        // The sequencer is ticked with the pack whether or not a connection exists.
        sequencer.Tick(streamRefs, streamPack);

        if (connector.HaveConnection())
        {
          _ = connector.PublishStream(Localization.Locale.ReceiveCommonCachedHold, streamRefs, syncReceiver, OnPublished);

          // Falling back to UPDATE keeps later solves from repeating a PUSH or SYNC; without a
          // connection the flag becomes INIT instead.
          action = Utils.ActionFlag.UPDATE;
        }
        else { action = Utils.ActionFlag.INIT; }
      }
      else
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, g.DefaultErrorLogin);
      }

      // Cleared so that a sync receiver is used by one publish only.
      syncReceiver = null;
      DA.SetDataList(0, log);
      DA.SetData(1, streamPack);
      DA.SetData(2, sequencer.streamPackSequence);
    }

    public override void AddedToDocument(GH_Document document)
    {
      // Restores the saved flag; remove-then-add on Update prevents a second handler if the
      // component is added again.
      visible = GetValue(g.PublishReferenceVisible, false);
      sequencer.Update -= OnSequencerUpdate;
      sequencer.Update += OnSequencerUpdate;
      Utils.CreateLogEntry(ref log, g.PublishedReferenceInitialized);
    }

    public override void RemovedFromDocument(GH_Document document)
    {
      // Saves the flag, closes the form and detaches from the connector, so no handler outlives
      // the component.
      SetValue(g.PublishReferenceVisible, visible);
      form?.Close();

      if (connector != null)
      {
        connector.OnSync -= ReceiveSync;
      }
    }

    #endregion

    #region ToString

    /// <summary>
    /// <article>
    /// Convert send item to inner sendMessage
    /// </article>
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    private Stream.StreamReference ApplyReferenceSettings(ReferenceItem item)
    {
      // Builds the reference from one row. ACTIVE (0) and VISIBLE (1) choose which setting of the
      // Action byte receives each row flag, and the name hash is generated after Path and File are
      // assigned.
      var sm = new Stream.StreamReference
      {
        Path = item._path,
        File = item._file,
      };

      sm.Action = Utils.SetByteSetting(sm.Action, (byte)ReferenceActionFlag.ACTIVE, item._active);
      sm.Action = Utils.SetByteSetting(sm.Action, (byte)ReferenceActionFlag.VISIBLE, item._visible);

      sm.GenerateNameHash();

      return sm;
    }

    #endregion

    #region Menu / Commands
    public override bool AppendMenuItems(System.Windows.Forms.ToolStripDropDown menu)
    {
      Menu_AppendRuntimeMessages(menu);

      // Actions are offered only when ReadyForPublish holds; otherwise a single disabled status
      // item is shown.
      if (ReadyForPublish())
      {
        _ = Menu_AppendCustomItem(menu, Utils.CreateHeader(g.OutputActions));
        // Recycle schedules an UPDATE solve and Push a PUSH solve; both go through DocUpdate.
        _ = Menu_AppendItem(menu, g.Recycle, (s, e) => { action = Utils.ActionFlag.UPDATE; DocUpdate(); }).Image = Properties.Resources.IconUpdate;
        _ = Menu_AppendItem(menu, g.Push, (s, e) => { action = Utils.ActionFlag.PUSH; DocUpdate(); }).Image = Properties.Resources.IconPush;

        _ = Menu_AppendSeparator(menu);

        var useFastPacking = Menu_AppendItem(menu, g.UseFast);
        useFastPacking.ToolTipText = g.VisibleTooltip;
        useFastPacking.Image = Properties.Resources.IconVisible;
        useFastPacking.CheckOnClick = true;
        useFastPacking.Checked = visible;
        // Unchecking or checking saves the flag to settings right away and forces a PUSH solve.
        useFastPacking.CheckedChanged += (s, e) => { visible = useFastPacking.Checked; SetValue(g.PublishReferenceVisible, visible); action = Utils.ActionFlag.PUSH; DocUpdate(); };

        _ = Menu_AppendCustomItem(menu, Utils.CreateHeader(g.Behaviour));
        var mapPathButton = Menu_AppendItem(menu, g.MapGridBtn, (s, e) => OpenMapping(menu));
        mapPathButton.Image = Properties.Resources.IconPublish;
        // The mapping entry is disabled while the form is already visible.
        if (form != null)
        {
          mapPathButton.Enabled = !form.Visible;
        }
        _ = Menu_AppendSeparator(menu);

        var cacheData = Menu_AppendItem(menu, sequencer.Recording ? g.CacheStatusRecording : g.CacheStatusIdle);
        cacheData.CheckOnClick = true;
        cacheData.Image = Properties.Resources.IconCache;
        cacheData.Checked = sequencer.Recording;
        cacheData.ToolTipText = g.CacheToolTip;
        // Record receives the current pack as a one-element array, which holds null if the last
        // solve built no pack.
        cacheData.CheckedChanged += (s, e) => sequencer.Record(cacheData.Checked, [streamPack]);
        // The label shows how many sequences the sequencer currently holds.
        _ = Menu_AppendItem(menu, $"{g.OpenCacheDataManager}{sequencer.GetSequenceCount()}{g.CountSuffix}", (s, e) => sequencer.OpenManager()).Image = Properties.Resources.IconRestore;
      }
      else
      {
        _ = Menu_AppendItem(menu, g.PublishReferenceConnectionStatus).Enabled = false;
      }
      return true;
    }

    private void UpdateCloudTable()
    {
      // A new collection replaces the grid's DataStore rather than editing the bound one; fileGrid
      // must already exist, which OpenMapping ensures before searching.
      fileFilter = [];
      if (cloudFileList.Count > 0)
      {
        foreach (var f in cloudFileList)
        {
          fileFilter.Add(new CloudItem(f));
        }
      }
      fileGrid.DataStore = fileFilter;
    }

    private async void OnMapPath(object? sender, EventArgs e)
    {
      // The form is disabled for the duration of the awaited search, and ActionLoading reports
      // progress text into the status label.
      form.Enabled = false;
      cloudFileList = await connector.SearchFileList(ActionLoading, topic);
      UpdateCloudTable();
      form.Enabled = true;
    }

    private void ActionLoading(string messageText)
    {
      OnActionMessageUpdate(messageText);
    }

    private void OnActionMessageUpdate(string messageText, int value = 0)
    {
      // Only the text is shown; the value argument is not read.
      status.Text = messageText;
    }

    private void OnPublished(bool success, bool overLimit, int sent, int bytes, int total)
    {
      // Called back by PublishStream; on success the component message shows sent versus total
      // counts, and the log records the size in MB.
      if (success)
      {
        Message = $"{g.CountPath}{sent}{g.PathReadSeparator}{total}{g.Reads}";
        Utils.CreateLogEntry(ref log, $"{g.SendPath}{Utils.ConvertToMB(bytes)}{g.SendCountPath}{sent}{g.SendReads}{total}{g.CountSuffix}");
      }
      else
      {
        Message = g.DefaultFinished;
        Utils.CreateLogEntry(ref log, g.PublishFinished);
      }

      // The over-limit warning is added independently of success, quoting the client's publish
      // limit in MB.
      if (overLimit)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, g.RemotePublishLimit + Utils.ConvertToMB(connector.CurrentClientConfig().PublishLimit) + g.RemoteUpgradeMessage);
      }
    }

    private void ReceiveSync(object s, Stream.SyncEventArgs e)
    {
      // Sync requests are dropped while recording; otherwise the receiver is stored and a SYNC
      // solve is scheduled.
      if (sequencer.Recording)
      {
        return;
      }

      Utils.CreateLogEntry(ref log, g.PublishSync);
      syncReceiver = e.Receiver;
      action = Utils.ActionFlag.SYNC;
      DocUpdate();
    }
    #endregion

    #region Grasshopper utils
    #region Persistance data
    public override bool Write(GH_IO.Serialization.GH_IWriter writer)
    {
      // The mapping entry is written only when at least one row exists, as a MessagePack list of
      // StreamReference built the same way as in SolveInstance.
      if (referenceFilter.Count > 0)
      {
        var a = new List<Stream.StreamReference>();
        foreach (var v in referenceFilter)
        {
          a.Add(ApplyReferenceSettings(v));
        }
        writer.SetByteArray(g.WriteMapTable, MessagePack.MessagePackSerializer.Serialize(a));
      }

      sequencer.WriteCache(writer);

      return base.Write(writer);
    }

    public override bool Read(GH_IO.Serialization.GH_IReader reader)
    {
      var mapData = reader.GetByteArray(g.WriteMapTable);
      if (mapData != null)
      {
        // Rows are appended to referenceFilter without clearing it first; an empty array adds
        // nothing.
        if (mapData.Length > 0)
          foreach (var item in MessagePack.MessagePackSerializer.Deserialize<List<Stream.StreamReference>>(mapData))
          {
            referenceFilter.Add(new ReferenceItem(item));
          }
      }

      // Refresh lets a bound grid pick up rows loaded here.
      referenceFilter.Refresh();
      sequencer.ReadCache(reader);

      return base.Read(reader);
    }
    #endregion

    #region Accessors
    /// <summary>
    /// Check if ready to publish
    /// </summary>
    /// <returns>valid</returns>
    private bool ReadyForPublish()
    {
      // Needs a wire on input 0, a connector kept from the last solve and a logged-in connector.
      return Params.Input[0].SourceCount > 0 && connector != null && connector.HaveLogin();
    }

    private void DocUpdate()
    {
      // Schedules a solution 1 ms ahead whose callback expires this component without recomputing
      // immediately, so the scheduled solution runs SolveInstance.
      OnPingDocument()?.ScheduleSolution(1, (doc) =>
      {
        ExpireSolution(false);
      });
    }

    protected override Bitmap Icon => Properties.Resources.IconPublish;
    public override Guid ComponentGuid => new(Localization.ComponentMessage.PublishReferenceGuid);

    private void OnSequencerUpdate(object? sender, EventArgs e)
    {
      DocUpdate();
    }
    #endregion
    #endregion

    #region Form handler
    /// <summary>
    /// Used as setting positions for the Action byte in ApplyReferenceSettings.
    /// </summary>
    public enum ReferenceActionFlag
    {
      ACTIVE,
      VISIBLE,
    }

    void OpenMapping(System.Windows.Forms.ToolStripDropDown menu)
    {
      topic = string.IsNullOrEmpty(topic) ? connector.Topic : topic;

      // The form is built once and reused while it stays loaded, because Close only hides it.
      if (form == null || !form.Loaded)
      {
        // Declared early because the file grid's double-click handler captures it before it is
        // assigned below.
        Button mapPathGo = null;
        status = new Label { Text = g.Online };
        var regex = connector.GetRegex(Utils.RegexFlag.TOPIC);
        var origColor = new Eto.Drawing.Color(0, 0, 0, 1f);
        var errorColor = new Eto.Drawing.Color(1f, 0, 0, 1f);
        var topicPick = new TextBox
        { Text = topic, MaxLength = 64, ToolTip = g.TopicToolTip, Width = 200 };
        // Each key press recolours the text: exactly one regex match counts as valid. Enter with a
        // valid match searches that topic, or the connector's topic when the text is empty and the
        // regex accepts it.
        topicPick.KeyDown += (s, e) =>
        {
          var matches = regex.Matches(topicPick.Text);
          topicPick.TextColor = matches.Count == 1 ? origColor : errorColor;

          if (e.Key == Keys.Enter && matches.Count == 1)
          {
            if (topicPick.Text.Length > 0)
            {
              topic = topicPick.Text;
              OnMapPath(null, EventArgs.Empty);
            }
            else
            {
              topic = connector.Topic;
              OnMapPath(null, EventArgs.Empty);
            }
          }
        };
        var topicGo = new Button { ToolTip = g.TopicLoadCloudToolTip, Image = Eto.Drawing.Bitmap.FromResource($"{nameof(CalleVik)}.Resources.materials_white_24dp.png"), Size = new Eto.Drawing.Size(75, -1), Text = g.Found };
        // Search button restores the box to the current topic and searches it, discarding any
        // unconfirmed typing.
        topicGo.Click += (s, e) =>
        {
          topicPick.Text = topic;
          OnMapPath(null, EventArgs.Empty);
        };
        TableLayout sessionLayout = new([new TableRow(new TableCell(topicPick, false), new TableCell(topicGo, false))]) { Spacing = new Eto.Drawing.Size(5, 5) }
        ;
        sessionLayout.Height = 26;

        // Both grids are created once and survive form rebuilds, so their handlers are attached
        // only once.
        if (fileGrid == null)
        {
          fileGrid = new GridView() { AllowMultipleSelection = false };
          fileGrid.Columns.Add(new GridColumn() { DataCell = new ImageViewCell(g.ImageFile), AutoSize = true });
          fileGrid.Columns.Add(new GridColumn() { DataCell = new TextBoxCell(g.NameFile), HeaderText = g.TableTitleFile, Width = 140 });
          fileGrid.Columns.Add(new GridColumn() { DataCell = new TextBoxCell(g.DateCreationFile) { TextAlignment = TextAlignment.Right }, HeaderText = g.DateCreationFile, AutoSize = true });
          fileGrid.Columns.Add(new GridColumn() { DataCell = new TextBoxCell(g.SizeFile), HeaderText = g.SizeFile, AutoSize = true });
          fileGrid.CellDoubleClick += (s, e) =>
          {
            // Negative rows mean the click was outside any data row.
            if (e.Row < 0)
            {
              return;
            }

            var cloudItem = (CloudItem)e.Item;
            // A file already mapped under the current topic is rejected; the check compares each
            // row's path with topic and its file with the clicked file.
            if (referenceFilter.Any(Item => Item._path == topic && Item._file == cloudItem.File))
            {
              ActionLoading(g.PathMappedAlreadyMessage);
              return;
            }

            if (cloudItem != null)
            {
              referenceFilter.Add(new ReferenceItem(cloudItem));
            }
            // Enables the push button once the mapping list holds at least one row.
            mapPathGo.Enabled = referenceFilter.Count > 0;
            ActionLoading(g.PathMappedMessage);
            DocUpdate();
          };
        }
        Scrollable fileTab = new() { Height = 300, Border = BorderType.None, Content = fileGrid };

        Label mapLabel = new() { Text = g.TableTitleMap };
        var mapBtn = new Button { ToolTip = g.TopicLoadMapToolTip, Image = Eto.Drawing.Bitmap.FromResource($"{nameof(CalleVik)}.Resources.materials_white_24dp.png"), Text = g.Recycle, Size = new Eto.Drawing.Size(80, -1) };
        mapBtn.Click += (s, e) =>
        {
          action = Utils.ActionFlag.UPDATE;
          DocUpdate();
        };
        mapPathGo = new Button { ToolTip = g.TopicLoadFileToolTip, Image = Eto.Drawing.Bitmap.FromResource(g.PublishIconResource), Text = g.Push, Size = new Eto.Drawing.Size(70, -1) };
        mapPathGo.Click += (s, e) =>
        {
          // Pushing with an empty list only reports the empty state in the status label.
          if (referenceFilter.Count > 0)
          {
            action = Utils.ActionFlag.PUSH;
            DocUpdate();
            return;
          }

          ActionLoading(g.StatusReferenceMapEmpty);
        };

        TableLayout mapActionLayout = new ([new TableRow(new TableCell(mapBtn, false), new TableCell(mapPathGo, false))]) { Spacing = new Eto.Drawing.Size(5, 5) }
        ;
        mapActionLayout.Height = 26;

        if (mapGrid == null)
        {
          mapGrid = new GridView() { AllowMultipleSelection = true };
          mapGrid.Columns.Add(new GridColumn() { DataCell = new TextBoxCell(g.TableTitleFile), HeaderText = g.TableTitleFile, Width = 140 });
          mapGrid.Columns.Add(new GridColumn() { DataCell = new TextBoxCell(g.ActiveValue) { TextAlignment = TextAlignment.Center }, HeaderText = g.ActiveValue, AutoSize = true });
          mapGrid.Columns.Add(new GridColumn() { DataCell = new TextBoxCell(g.VisibleValue) { TextAlignment = TextAlignment.Center }, HeaderText = g.VisibleValue, AutoSize = true });
          mapGrid.Columns.Add(new GridColumn() { DataCell = new TextBoxCell(g.DeleteValue) { TextAlignment = TextAlignment.Center }, HeaderText = g.DeleteValue, AutoSize = true });
          mapGrid.CellDoubleClick += (s, e) =>
          {
            if (e.Row < 0)
            {
              return;
            }

            ReferenceItem referenceItem;
            // Column 1 toggles active, column 2 toggles visible, and each toggle updates the shown
            // text from the flag; column 3 removes the grid's current selection.
            switch (e.Column)
            {
              case 1:
                referenceItem = (ReferenceItem)e.Item;
                if (referenceItem != null)
                {
                  referenceItem._active = !referenceItem._active;
                  referenceItem.Active = referenceItem._active ? g.PublishReferenceActive : g.PublishReferenceInActive;
                }
                referenceFilter.Refresh();
                DocUpdate();
                break;
              case 2:
                referenceItem = (ReferenceItem)e.Item;
                if (referenceItem != null)
                {
                  referenceItem._visible = !referenceItem._visible;
                  referenceItem.Visible = referenceItem._visible ? g.PublishReferenceActive : g.PublishReferenceInActive;
                }
                referenceFilter.Refresh();
                DocUpdate();
                break;
              case 3:
                referenceFilter.Remove((ReferenceItem)mapGrid.SelectedItem);
                referenceFilter.Refresh();
                DocUpdate();
                break;
            }
          };
          // Bound once to referenceFilter; later edits call Refresh so the grid shows them.
          mapGrid.DataStore = referenceFilter;
        }
        Scrollable mapTab = new() { Height = 200, Border = BorderType.None, Content = mapGrid };

        Button popUpClose = new() { Text = g.Close };
        // Hiding rather than closing keeps the form loaded for reuse and resets the topic box to
        // the confirmed topic.
        popUpClose.Click += (s, e) =>
        {
          topicPick.Text = topic;
          form.Visible = false;
        };

        StackLayout mainLayout = new()
        {
          Orientation = Orientation.Vertical,
          Padding = new Eto.Drawing.Padding(10),
          Spacing = 5,
          Items = {
                    new StackLayoutItem(status, HorizontalAlignment.Left),
                    new StackLayoutItem(sessionLayout, HorizontalAlignment.Left),
                    new StackLayoutItem(fileTab, HorizontalAlignment.Stretch, true),
                    new StackLayoutItem(mapLabel, HorizontalAlignment.Left),
                    new StackLayoutItem(mapTab, HorizontalAlignment.Stretch, true),
                    new StackLayoutItem(mapActionLayout, HorizontalAlignment.Left),
                    new StackLayoutItem(popUpClose, HorizontalAlignment.Right)
          }
        };

        // Owned by Grasshopper's Eto document editor so it stays with the main window.
        form = new Form
        {
          Owner = Grasshopper.Instances.EtoDocumentEditor,
          Height = 600,
          Width = 450,
          MinimumSize = new Eto.Drawing.Size(300, 300),
          Title = g.TopicLoadGoCloudMessage,

          Content = mainLayout
        };
      }

      // Every open brings the form forward and runs a search for the current topic before closing
      // the menu.
      form.BringToFront();
      form.Show();
      OnMapPath(null, EventArgs.Empty);
      menu.Close();
    }
    #endregion
  }
#pragma warning restore CS4014
}
