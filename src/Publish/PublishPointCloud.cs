/*
 * A Grasshopper component that cuts point clouds into fixed-size chunks of points and colours and
 * publishes them through the connector on its first input. SolveInstance reads the connector and
 * the flattened cloud list, builds chunks with GetInputAsPointCloud, has the connector pack them,
 * passes the packs to the sequencer and, when connected, sends them. The _action field carries the
 * build mode from menu items, sync events and recording into the next solve, which
 * ExpireSolutionLater schedules.
 */
using GH_IO.Serialization;
using Grasshopper;
using Grasshopper.Kernel;
using CalleVik.Parameter;
using CalleVik.Stream;
using CalleVik.Stream.Util;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using static CalleVik.Utils;

namespace CalleVik.Publish
{
  public class PublishPointCloud : GH_Component
  {
    private Connector _connector;
    private readonly string _owner = CreateOwner();
    private string[] _log = new string[10];
    private string _receiver;
    private bool _useDocColor = false;
    private bool _saveInDocument = false;
    /// <summary>
    /// A long counter summed over all clouds in the last solve and shown in the queue log line.
    /// </summary>
    private long _pointCount = 0;
    private List<int> _sentNames = new List<int>();
    private ActionFlag _action;
    private StreamPack _streamPack;
    private Sequencer _sequencer = new Sequencer();

    public PublishPointCloud()
      : base("Point Cloud Publish", "Point Cloud Publish", "Publish myriad points to a connection", CATEGORY_MAIN, SUBCATEGORY_PUBLISH)
    { }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddParameter(new ConnectorParam(), "Clo", "C", "CalleVik connection for data streaming", GH_ParamAccess.item);
      pManager.AddParameter(new PointCloudParam(), "PCIn", "PC", "Input myriad points", GH_ParamAccess.list);
      // Optional and flattened, so the cloud input may be empty and any tree arrives as one flat
      // list.
      pManager[1].Optional = true;
      pManager[1].DataMapping = GH_DataMapping.Flatten;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddTextParameter("Log", "L", "Log", GH_ParamAccess.list);
      pManager.AddParameter(new StreamPackParam(), "S", "C", "Emitted stream", GH_ParamAccess.item);
      pManager.AddParameter(new StreamPackParam(), "SQ", "Seq", "Sequence of emitted streams", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      List<PointCloud> pointCloud = new List<PointCloud>();
      _streamPack = null;

      // The old connector is unhooked before the input is read, and the new one is unhooked and
      // then hooked again, leaving one subscription per connector.
      if (_connector != null)
        _connector.OnSync -= A_OnSyncReceived;
      if (!DA.GetData(0, ref _connector)) return;
      // The return value is not checked: an empty or missing cloud input leaves the list empty and
      // the solve goes on with zero chunks.
      DA.GetDataList(1, pointCloud);

      if (_connector != null && _connector.HaveLogin())
      {
        _connector.OnSync -= A_OnSyncReceived;
        _connector.OnSync += A_OnSyncReceived;

        List<IStream> rhinoPointCloudAssembly = GetInputAsPointCloud(pointCloud);
        CreateLogEntry(ref _log, rhinoPointCloudAssembly.Count + D_QUEUE_PART + _pointCount + D_QUEUE_POSTFIX_PC);

        // Recording forces UPDATE for every solve.
        if (_sequencer.Recording) _action = ActionFlag.UPDATE;
        _connector.CreateStreamPack(ref _sentNames, rhinoPointCloudAssembly, TypeFlag.POINTCLOUD, _owner, _action, out List<StreamPack> pack, out _streamPack, _useDocColor, _saveInDocument);
        _sequencer.Tick(pack, _streamPack);

        // After sending, later solves default to UPDATE; without a connection INIT is requested on
        // the next solve.
        if (_connector.HaveConnection())
        {
          _connector.PublishStream(D_PU_SUCCESS_PC, pack, _receiver, A_OnPublishResponseReceived);
          _action = ActionFlag.UPDATE;
        }
        else
          _action = ActionFlag.INIT;
      }
      else
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, D_CL_ERROR);

      _receiver = null;

      DA.SetDataList(0, _log);
      DA.SetData(1, _streamPack);
      DA.SetData(2, _sequencer.streamPackSequence);
    }

    private void A_OnSyncReceived(object sender, SyncEventArgs s)
    {
      if (_sequencer.Recording) return;

      CreateLogEntry(ref _log, D_PU_PULL);
      _receiver = s.Receiver;
      _action = ActionFlag.SYNC;

      ExpireSolutionLater();
    }

    /// <summary>
    /// The callback for the publish result, reporting the packs sent of all packs and the sent size in
    /// MB.
    /// </summary>
    private void A_OnPublishResponseReceived(bool success, bool overLimit, int sent, int bytes, int total)
    {
      if (success)
      {
        Message = D_PU_MSG_C + sent + D_PU_MSG_PART + total + D_PU_MSG_P;
        CreateLogEntry(ref _log, D_PU_FINAL_S + ConvertToMB(bytes) + D_PU_FINAL_C + sent + D_PU_FINAL_PART + total + D_QUEUE_POSTFIX);
      }
      else
      {
        Message = D_PU_MSG_E;
        CreateLogEntry(ref _log, D_PU_FINAL_E_PC);
      }

      // The publish limit warning is shown whether or not the send succeeded.
      if (overLimit)
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, D_PU_MSG_R + ConvertToMB(_connector.CurrentClientConfig().PublishLimit) + D_PU_MSG_R_END);
    }

    private List<IStream> GetInputAsPointCloud(List<PointCloud> pointCloud)
    {
      // Iterate through parameter and assemble stream from inputs
      List<IStream> stream = new List<IStream>();
      // Reset on each call because the log entry reads this counter right after the call.
      _pointCount = 0;

      foreach (PointCloud cloud in pointCloud)
      {
        // Null entries in the flattened list are skipped.
        if (cloud is null) continue;

        Point3d[] points = cloud.GetPoints();
        Color[] colors;

        // Clouds without colours get one DarkOrange entry per point, so the colour array lines up
        // index for index with the points.
        if (!cloud.ContainsColors)
          colors = Enumerable.Repeat(Color.DarkOrange, cloud.Count).ToArray();
        else
          colors = cloud.GetColors();

        _pointCount += points.Length;

        // Slice data into streams
        int streamSize = _connector.CurrentClientConfig().StreamSize;
        int sliceCount = (int)Math.Floor((decimal)points.Length / streamSize);
        int remainingSlots = points.Length % streamSize;
        int partitionSize = streamSize;

        for (int i = 0; i <= sliceCount; i++)
        {
          if (i == sliceCount) partitionSize = remainingSlots;
          Point3d[] pointsAt;
          Color[] colorsAt;

          if (partitionSize > 0)
          {
            pointsAt = new Point3d[partitionSize];
            colorsAt = new Color[partitionSize];

            // Both copies start at i * streamSize, the offset of chunk i, which also holds on the
            // last pass because every earlier chunk was full.
            Array.Copy(points, i * streamSize, pointsAt, 0, partitionSize);
            Array.Copy(colors, i * streamSize, colorsAt, 0, partitionSize);
            StreamPointCloud item = new StreamPointCloud()
            {
              Size = partitionSize
            };

            List<double> pos = new List<double>();
            List<int> col = new List<int>();

            // Flattens each chunk into triples: X, Y, Z per point in Point and R, G, B per point
            // in Color, so both arrays are three times partitionSize long.
            for (int x = 0; x < pointsAt.Length; x++)
            {
              pos.AddRange(new double[] { pointsAt[x].X, pointsAt[x].Y, pointsAt[x].Z });
              col.AddRange(new int[] { colorsAt[x].R, colorsAt[x].G, colorsAt[x].B });
            }
            item.Point = pos.ToArray();
            item.Color = col.ToArray();
            item.CreateNameHash();

            stream.Add(item);
          }
        }
      }
      return stream;
    }

    public override void AddedToDocument(GH_Document document)
    {
      // Loads the saved document setting, default false; the -= before += keeps a single sequencer
      // subscription if the component is added again.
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

    public override bool AppendMenuItems(ToolStripDropDown menu)
    {
      Menu_AppendRuntimeMessages(menu);
      Menu_AppendPreviewItem(menu);

      // Append custom elements
      if (CheckMenuActivation())
      {
        // Custom items need a wired, logged-in connector, and Add and Update are greyed out during
        // recording; otherwise a disabled notice is shown instead.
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
        // Changing the document setting saves it immediately and requests a PUSH solve built with
        // the new value.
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
        // The recording toggle hands the sequencer the last built pack, which is null if the last
        // solve built none.
        recordText.CheckedChanged += (sender, e) =>
        {
          _sequencer.Record(recordText.Checked, new List<StreamPack>() { _streamPack });
        };
        Menu_AppendItem(menu, D_AP_SHOW + _sequencer.GetSequenceCount() + D_QUEUE_POSTFIX, new EventHandler(On_OpenRecordingManager)).Image = Properties.Resources.SettingsClock;
      }
      else
        Menu_AppendItem(menu, D_AP_INACTIVE_POINTS).Enabled = false;

      return true;
    }

    #region MENU HANDLING
    private bool CheckMenuActivation()
    {
      return Params.Input[0].SourceCount > 0 && _connector != null && _connector.HaveLogin();
    }
    #endregion

    #region ARCHIVE
    /// <summary>
    /// The sequencer cache goes into the archive ahead of the base component data, and Read takes
    /// it back in the same order.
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
    protected override System.Drawing.Bitmap Icon => Properties.Resources.CalleVik_Icon_6_4_Publish_PC_01;

    public override Guid ComponentGuid => new Guid(D_GUID_1);

    #region EVENT_HANDLING
    private void Sequence_Update(object sender, EventArgs e)
    {
      ExpireSolutionLater();
    }

    /// <summary>
    /// Append requests an UPDATE build and Update requests a PUSH build; each only sets the mode
    /// and schedules a solve.
    /// </summary>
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
    /// Schedules a solution 1 ms ahead and expires the component from its callback; does nothing
    /// when the component is not in a document.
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
  }
}
