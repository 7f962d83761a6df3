/*
 * A Grasshopper component that takes a connector on its first input and any number of user-added
 * inputs, turns each added input into at most one numeric or boolean stream value, and publishes
 * them through the connector. SolveInstance builds the values with GetInputAsStreams, has the
 * connector pack them, hands the packs to the sequencer and, when connected, sends them with
 * A_OnPublishResponseReceived as the callback. The shared _action field sets how the next pack is
 * built: menu items, sync events and recording set it, and ExpireSolutionLater schedules the solve
 * that reads it.
 */
using GH_IO.Serialization;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using CalleVik.Parameter;
using CalleVik.Stream;
using CalleVik.Stream.Util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using static CalleVik.Utils;

namespace CalleVik.Publish
{
  public class PublishParameter : GH_Component, IGH_VariableParameterComponent, IDisposable
  {
    private Connector _connector;
    private ActionFlag _action;
    private StreamPack _streamPack;
    private int _publishCount = 0;
    /// <summary>
    /// Receiver named by the last sync event; A_OnSyncReceived sets it, one publish uses it, and
    /// SolveInstance clears it at the end.
    /// </summary>
    private string _receiver;
    private readonly string _owner = CreateOwner();
    private bool _saveInDocument = false;
    private bool _useTextureEmbedding = true;
    /// <summary>
    /// Passed by ref to CreateStreamPack on every solve, so the connector can read and update it
    /// across solutions.
    /// </summary>
    private List<int> _sentNames = new List<int>();
    private Sequencer _sequencer = new Sequencer();
    private string[] _log = new string[10];

    public PublishParameter()
      : base("Data Publish", "Data Publish", "Publish data", CATEGORY_MAIN, SUBCATEGORY_PUBLISH)
    { }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddParameter(new ConnectorParam(), "Clo", "C", "CalleVik connection for data streaming", GH_ParamAccess.item);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddTextParameter("Log", "L", "Log", GH_ParamAccess.list);
      pManager.AddParameter(new StreamPackParam(), "S", "C", "Emitted stream", GH_ParamAccess.list);
      pManager.AddParameter(new StreamPackParam(), "SQ", "Seq", "Sequence of emitted streams", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      _streamPack = null;

      // Unhook from the previous connector before reading the input, so a replaced connector no
      // longer triggers this component.
      if (_connector != null)
        _connector.OnSync -= A_OnSyncReceived;
      if (!DA.GetData(0, ref _connector)) return;
      if (_connector != null && _connector.HaveLogin())
      {
        // Removing before adding keeps exactly one subscription when the same connector is solved
        // repeatedly.
        _connector.OnSync -= A_OnSyncReceived;
        _connector.OnSync += A_OnSyncReceived;

        List<IStream> stream = GetInputAsStreams();
        CreateLogEntry(ref _log, stream.Count + D_QUEUE_PART + _publishCount + D_QUEUE_POSTFIX_P);

        // While recording, every solve is built as UPDATE, overriding any SYNC, PUSH or INIT set
        // elsewhere.
        if (_sequencer.Recording) _action = ActionFlag.UPDATE;
        _connector.CreateStreamPack(ref _sentNames, stream, TypeFlag.PARAMETER, _owner, _action, out List<StreamPack> pack, out _streamPack, _useTextureEmbedding, _saveInDocument);
        _sequencer.Tick(pack, _streamPack);

        // After a send the next solve defaults to UPDATE; with no connection INIT is requested on
        // the next solve instead.
        if (_connector.HaveConnection())
        {
          _connector.PublishStream(D_PU_SUCCESS, pack, _receiver, A_OnPublishResponseReceived);
          _action = ActionFlag.UPDATE;
        }
        else
          _action = ActionFlag.INIT;
      }
      else
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, D_CL_ERROR);

      // Clearing here limits a sync receiver to the single solve that followed the sync event.
      _receiver = null;

      DA.SetDataList(0, _log);
      DA.SetData(1, _streamPack);
      DA.SetData(2, _sequencer.streamPackSequence);
    }

    public override void AddedToDocument(GH_Document document)
    {
      // Restores the saved document setting, defaulting to false; the sequencer handler is removed
      // before being added so adding the component again does not subscribe twice.
      _saveInDocument = GetValue(V_SIMPLE, false);
      _sequencer.Update -= Sequence_Update;
      _sequencer.Update += Sequence_Update;
      CreateLogEntry(ref _log, D_PU_STARTUP);
    }

    public override void RemovedFromDocument(GH_Document document)
    {
      SetValue(V_SIMPLE, _saveInDocument);
      if (_connector != null)
        _connector.OnSync -= A_OnSyncReceived;
    }

    private void A_OnSyncReceived(object sender, SyncEventArgs s)
    {
      // While recording, sync requests are dropped: no receiver is stored and no solve is
      // scheduled.
      if (_sequencer.Recording) return;

      CreateLogEntry(ref _log, D_PU_PULL);
      _receiver = s.Receiver;
      _action = ActionFlag.SYNC;

      ExpireSolutionLater();
    }

    /// <summary>
    /// The callback for the publish result. sent of total packs went out, and bytes
    /// is the size just sent, shown in MB.
    /// </summary>
    private void A_OnPublishResponseReceived(bool success, bool overLimit, int sent, int bytes, int total)
    {
      if (success)
      {
        Message = D_PU_MSG_C + sent + D_PU_MSG_PART + total + D_PU_MSG_S;
        CreateLogEntry(ref _log, D_PU_FINAL_S + ConvertToMB(bytes) + D_PU_FINAL_C + sent + D_PU_FINAL_PART + total + D_QUEUE_POSTFIX);
      }
      else
      {
        Message = D_PU_MSG_E;
        CreateLogEntry(ref _log, D_PU_FINAL_E);
      }

      // The limit warning does not depend on success and can appear with either message.
      if (overLimit)
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, D_PU_MSG_R + ConvertToMB(_connector.CurrentClientConfig().PublishLimit) + D_PU_MSG_R_END);
    }

    public override bool AppendMenuItems(ToolStripDropDown menu)
    {
      Menu_AppendRuntimeMessages(menu);

      // Append custom elements
      if (CheckMenuActivation())
      {
        // Custom items appear only when the connector input is wired and logged in; Add and Update
        // are disabled while recording.
        ToolStripMenuItem recordText;
        ToolStripMenuItem addToFile;

        Menu_AppendCustomItem(menu, CreateHeader(D_AT_HEADER));
        Menu_AppendItem(menu, D_AT_ADD, new EventHandler(On_AppendData), !_sequencer.Recording).Image = Properties.Resources.ServerAdd_Enabled;
        Menu_AppendItem(menu, D_AT_UPDATE, new EventHandler(On_UpdateData), !_sequencer.Recording).Image = Properties.Resources.DatabaseUpdate_Enabled;
        Menu_AppendSeparator(menu);
        addToFile = Menu_AppendItem(menu, D_AP_TOGGLE_DOCC);
        addToFile.ToolTipText = D_AP_TOGGLE_DOCC_D;
        addToFile.Image = Properties.Resources.SettingsToggleOn;
        addToFile.CheckOnClick = true;
        addToFile.Checked = _saveInDocument;
        // Toggling the document setting saves it at once and requests a PUSH solve so the next
        // pack is built with the new value.
        addToFile.CheckedChanged += (sender, e) =>
        {
          _saveInDocument = addToFile.Checked;
          SetValue(V_SIMPLE, _saveInDocument);
          _action = ActionFlag.PUSH;
          ExpireSolutionLater();
        };
        Menu_AppendSeparator(menu);
        recordText = Menu_AppendItem(menu, _sequencer.Recording ? D_AT_RECORD_PAUSE : D_AT_RECORD_PLAY);
        recordText.CheckOnClick = true;
        recordText.Image = Properties.Resources.Record;
        recordText.Checked = _sequencer.Recording;
        recordText.ToolTipText = D_AT_RECORD_D;
        // Starts or stops recording with the current pack as the list; _streamPack is null if the
        // last solve built no pack.
        recordText.CheckedChanged += (sender, e) =>
        {
          _sequencer.Record(recordText.Checked, new List<StreamPack>() { _streamPack });
        };
        Menu_AppendItem(menu, D_AP_SHOW + _sequencer.GetSequenceCount() + D_QUEUE_POSTFIX, new EventHandler(On_OpenRecordingManager)).Image = Properties.Resources.SettingsClock;
      }
      else
        Menu_AppendItem(menu, D_AP_INACTIVE).Enabled = false;

      return true;
    }

    /// <summary>
    /// Input 0 is the connector, so scanning starts at 1. Each input gives at most one entry: the
    /// first item in AllData(true) order that casts to double, else int, else bool. Because double
    /// is tried first, a value castable to double is always sent as FLOAT. An input with no
    /// castable item adds nothing.
    /// </summary>
    private List<IStream> GetInputAsStreams()
    {
      // Iterate through parameter and assemble stream from inputs
      List<IStream> stream = new List<IStream>();
      _publishCount = 0;

      for (int i = 1; i < Params.Input.Count; i++)
      {
        // Each entry holds one value, so Size is 1; the input's nickname becomes its name.
        StreamParameter item = new StreamParameter()
        {
          Nick = Params.Input[i].NickName,
          Size = 1
        };

        foreach (IGH_Goo dat in Params.Input[i].VolatileData.AllData(true))
        {
          if (dat.CastTo(out double number))
          {
            item.Type = (int)PropType.FLOAT;
            item.Float = (float)number;
            stream.Add(item);
            _publishCount++;

            break;
          }

          if (dat.CastTo(out int integer))
          {
            item.Type = (int)PropType.INT;
            item.Integer = integer;
            stream.Add(item);
            _publishCount++;

            break;
          }

          if (dat.CastTo(out bool boolean))
          {
            item.Type = (int)PropType.BOOL;
            item.Boolean = boolean;
            stream.Add(item);
            _publishCount++;

            break;
          }
        }

        item.CreateNameHash();
      }
      return stream;
    }

    #region MENU HANDLING
    private bool CheckMenuActivation()
    {
      return Params.Input[0].SourceCount > 0 && _connector != null && _connector.HaveLogin();
    }
    #endregion

    #region ARCHIVE
    /// <summary>
    /// The sequencer cache is written before the base data, and Read takes it back in the same
    /// order.
    /// </summary>
    public override bool Write(GH_IWriter writer)
    {
      _sequencer.WriteCache(writer);
      return base.Write(writer);
    }

    public override bool Read(GH_IReader reader)
    {
      _sequencer.ReadCache(reader);
      return base.Read(reader);
    }
    #endregion

    #region UX
    protected override System.Drawing.Bitmap Icon => Properties.Resources.CalleVik_Icon_5_4_Publish_Param_01;

    public override Guid ComponentGuid => new Guid(D_GUID);

    #region EVENT_HANDLING
    private void Sequence_Update(object sender, EventArgs e)
    {
      ExpireSolutionLater();
    }

    private void On_AppendData(object sender, EventArgs e)
    {
      _action = ActionFlag.UPDATE;
      ExpireSolutionLater();
    }

    private void On_UpdateData(object sender, EventArgs e)
    {
      _action = ActionFlag.PUSH;
      ExpireSolutionLater();
    }

    private void On_OpenRecordingManager(object sender, EventArgs e)
    {
      _sequencer.OpenManager();
    }

    /// <summary>
    /// Expiring is deferred by scheduling a solution 1 ms ahead and expiring in its callback;
    /// outside a document OnPingDocument is null and nothing happens.
    /// </summary>
    private void ExpireSolutionLater()
    {
      OnPingDocument()?.ScheduleSolution(1, OnScheduled);

      void OnScheduled(GH_Document doc)
      {
        ExpireSolution(false);
      }
    }
    #endregion
    #endregion

    #region INTERFACE_PARAMETER
    /// <summary>
    /// Index 0, the connector, cannot be inserted before or removed; any later input position can.
    /// </summary>
    public bool CanInsertParameter(GH_ParameterSide side, int index)
    {
      return side == GH_ParameterSide.Input && index > 0;
    }

    public bool CanRemoveParameter(GH_ParameterSide side, int index)
    {
      return side == GH_ParameterSide.Input && index > 0;
    }

    /// <summary>
    /// Every added input is a generic object parameter, so any data can be wired and
    /// GetInputAsStreams decides its type.
    /// </summary>
    public IGH_Param CreateParameter(GH_ParameterSide side, int index)
    {
      return new Param_GenericObject();
    }

    public bool DestroyParameter(GH_ParameterSide side, int index)
    {
      return true;
    }

    public void VariableParameterMaintenance()
    { }
    #endregion

    /// <summary>
    /// Clears the component's data and then the data of each parameter in Params.
    /// </summary>
    public void Dispose()
    {
      ClearData();

      foreach (IGH_Param input in Params)
      {
        input.ClearData();
      }
    }
  }
}
