using System;
using System.Collections.Generic;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Rhino;
using Rhino.Geometry;
using Grasshopper.Kernel;
using Grasshopper;
using Grasshopper.Kernel.Types;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using RabbitMQ.Client.Events;
using System.Linq;
using MessagePack;
using static CalleVik.Utils;
using CalleVik.Stream;
using CalleVik.Parameter;
using GH_IO.Serialization;

namespace CalleVik.Subscribe
{
  /// <summary>
  /// Rhino Grasshopper Component for subscribing to Stream as Point Cloud
  /// </summary>
  public class SubscribePointCloud : GH_Component
  {
    /// <summary>
    /// Set from input 0 on each solve and read again by the consumer callback, which runs off the
    /// solve thread.
    /// </summary>
    private Connector connector;
    private EventingBasicConsumer consumer;
    private bool HaveNameHash;
    private bool HaveSubscribed;
    private readonly string Owner = CreateOwner();
    /// <summary>
    /// Fixed ten-slot log that CreateLogEntry rewrites in place; it is the list sent to output 0.
    /// </summary>
    private string[] Log = new string[10];
    /// <summary>
    /// One StreamPack per sender as kept by SortStream; each entry becomes one branch of OutTree.
    /// </summary>
    private List<StreamPack> Buffer = new List<StreamPack>();
    /// <summary>
    /// Rebuilt from Buffer on each message and only read back out in SolveInstance.
    /// </summary>
    private DataTree<CalleVikPointCloud> OutTree = new DataTree<CalleVikPointCloud>();
    /// <summary>
    /// Guards Buffer, OutTree and Log, which the consumer thread and the UI thread both change.
    /// </summary>
    private readonly object BufferLock = new object();

    /// <summary>
    /// Expire solution with expiration delegate
    /// </summary>
    private void ExpireMyDocument(GH_Document doc)
    {
      this.ExpireSolution(false);
    }

    /// <summary>
    /// Force document update solution
    /// </summary>
    private void ExpireDocument()
    {
      // Stream runs on the consumer thread, so it asks for a delayed solve instead of expiring
      // directly.
      GH_Document doc = OnPingDocument();
      // The one millisecond delay runs the callback on the next solution, which expires this
      // component without recomputing the rest.
      doc?.ScheduleSolution(1, ExpireMyDocument);
    }

    /// <summary>
    /// Assign a new GUID
    /// </summary>
    public SubscribePointCloud() : base(CalleVikRes.SubscribePointCloud, CalleVikRes.SubscribePointCloud,
      CalleVikRes.SubscribePointCloudGroup, CalleVikRes.LogoSubcribe, CalleVikRes.Network)
    { }

    /// <summary>
    /// Registers the input parameters.
    /// </summary>
    /// <param name="pManager">The pManager.</param>
    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddParameter(new ConnectorParam(), CalleVikRes.Connector, CalleVikRes.ConnectorInput, CalleVikRes.OptionalInput, GH_ParamAccess.item);
      pManager.AddBooleanParameter(CalleVikRes.HaveNameHash, CalleVikRes.HaveNameHashInput, CalleVikRes.Viewport, GH_ParamAccess.item, true);
      pManager.AddBooleanParameter(CalleVikRes.Network, CalleVikRes.EnableInput, CalleVikRes.SubscribePointCloudGroup, GH_ParamAccess.item, false);
    }

    /// <summary>
    /// Registers the output parameters.
    /// </summary>
    /// <param name="pManager">The pManager.</param>
    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddTextParameter(CalleVikRes.Log, CalleVikRes.LogOutput, CalleVikRes.Log, GH_ParamAccess.list);
      pManager.AddParameter(new PointCloudParam(), CalleVikRes.PointCloud, CalleVikRes.PointCloudOutput, CalleVikRes.PointCloud, GH_ParamAccess.tree);
    }

    /// <summary>
    /// This is the method that actually does the work.
    /// </summary>
    /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      // Each early return leaves the outputs unset, so a missing input stops the solve before any
      // subscribe or cancel.
      if (!DA.GetData(0, ref connector))
        return;

      if (!DA.GetData(1, ref HaveNameHash))
        return;

      if (!DA.GetData(2, ref HaveSubscribed))
        return;

      // Direct connections are refused here, which also keeps connector from being dereferenced
      // after a null check further down.
      if (connector.ConnectDirect)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, CalleVikRes.WarningConnectDirect);
        return;
      }

      if (HaveSubscribed)
      {
        if (connector != null && connector.HaveConnection())
        {
          // The final true differs from the user component's false; its meaning is set inside
          // SubscribeStream.
          if (connector.SubscribeStream(CalleVikRes.PointCloudOwner, ref consumer, Stream, true))
          {
            lock (BufferLock)
              CreateLogEntry(ref Log, CalleVikRes.Subscribing + connector.Topic + CalleVikRes.To);
            Message = CalleVikRes.Streaming + connector.Topic;
          }
        }
        else
        {
          lock (BufferLock)
            CreateLogEntry(ref Log, CalleVikRes.ErrorConnect);
          Message = CalleVikRes.Idle;
        }
      }
      else
      {
        // Only cancels when a consumer is actually running, so toggling off twice just clears and
        // logs a disconnect.
        if (connector != null && connector.HaveConnection() && consumer != null && consumer.IsRunning)
        {
          //Stop Streaming
          foreach (string tag in consumer.ConsumerTags)
            connector.Channel.BasicCancel(tag);

          // Clearing both caches means a later re-enable starts from an empty tree rather than
          // stale clouds.
          lock (BufferLock)
          {
            Buffer.Clear();
            OutTree.Clear();

            CreateLogEntry(ref Log, CalleVikRes.Subscribing + connector.Topic + CalleVikRes._Unsubscribe);
          }
          Message = CalleVikRes.Off;
        }
        else
        {
          lock (BufferLock)
          {
            Buffer.Clear();
            OutTree.Clear();

            CreateLogEntry(ref Log, CalleVikRes.Disconnect);
          }
          Message = CalleVikRes.Off;
        }
      }

      // Output is sent even while idle, so a cleared state shows up as an empty tree.
      lock (BufferLock)
      {
        DA.SetDataList(0, Log);
        DA.SetDataTree(1, OutTree);
      }
    }

    /// <summary>
    /// Create geometry from data pack
    /// </summary>
    /// <param name="dataPack"></param>
    private void Stream(ReadOnlyMemory<byte> dataPack)
    {
      try
      {
        // Any malformed payload throws here and is written to the log by the catch below.
        StreamPack result = MessagePackSerializer.Deserialize<StreamPack>(dataPack);

        // Messages from this session pass only when hash filtering is off or the pack is marked
        // Share.
        if (result.Session != connector.Session || !HaveNameHash || result.Share)
        {
          if (result.Create != null)
          {
            // Geometry is built in the pack's own Unit before buffering, so CreateDataSet can
            // merge it directly.
            foreach (var item in result.Create)
              ((StreamPointCloud)item).Create(result.Unit);

            lock (BufferLock)
              CreateLogEntry(ref Log, CalleVikRes.AddPointCloud + result.Create.Count + CalleVikRes.For + result.Nick);
          }

          lock (BufferLock)
          {
            connector.SortStream(ref Buffer, result);

            // A fresh tree is assigned instead of clearing the old one, so a solve never sees a
            // half-built tree.
            OutTree = new DataTree<CalleVikPointCloud>(CreateDataSet());
          }

          ExpireDocument();
        }
      }
      catch (Exception ex)
      {
        lock (BufferLock)
          CreateLogEntry(ref Log, ex.Message);
        ExpireDocument();
      }
    }

    /// <summary>
    /// Append the component to the CalleVik tab in the Grasshopper toolbar.
    /// Append the 'Sync' option to the menu when the right button is clicked.
    /// </summary>
    /// <param name="menu"></param>
    /// <returns></returns>
    public override bool AppendMenuItems(ToolStripDropDown menu)
    {
      Menu_AppendRuntimeMessages(menu);
      Menu_AppendPreviewItem(menu);
      Menu_AppendCustomItem(menu, CreateHeader(CalleVikRes.PointCloudHeader));
      Menu_AppendItem(menu, CalleVikRes.Sync, Stream_Sync).Image = CalleVikRes.Icon_Sync;
      Menu_AppendItem(menu, CalleVikRes.Clear, Stream_Clear).Image = CalleVikRes.Icon_Clear;
      return true;
    }

    /// <summary>
    /// Create data set to merge into a point cloud
    /// </summary>
    /// <returns></returns>
    private DataTree<CalleVikPointCloud> CreateDataSet()
    {
      DataTree<CalleVikPointCloud> outTree = new DataTree<CalleVikPointCloud>();

      int Index = 0;

      // Branch index follows buffer order, so a sender's path can shift when SortStream reorders
      // or removes entries.
      foreach (var item in Buffer)
      {
        GH_Path path = new GH_Path(Index);
        Index++;

        // A pack without clouds keeps its branch number but adds nothing.
        if (item.Create == null)
          continue;

        PointCloud outCloud = new PointCloud();

        // Every cloud from one sender is merged into a single PointCloud, one item per branch.
        foreach (var cloud in item.Create)
          outCloud.Merge(((StreamPointCloud)cloud).Geometry);

        outTree.Add(new CalleVikPointCloud(outCloud), path);
      }
      return outTree;
    }

    /// <summary>
    /// Sync stream
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Stream_Sync(object sender, EventArgs e)
    {
      if (connector != null)
      {
        connector.Sync();
      }
    }

    /// <summary>
    /// Clear stream
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Stream_Clear(object sender, EventArgs e)
    {
      // Only clears local state; the subscription stays active and new messages fill the buffer
      // again.
      lock (BufferLock)
      {
        Buffer.Clear();
        OutTree.Clear();

        CreateLogEntry(ref Log, CalleVikRes.ClearBuffer);
      }

      ExpireDocument();
    }

    /// <summary>
    /// Add toggle to enable and disable subscription
    /// </summary>
    /// <param name="document"></param>
    public override void AddedToDocument(GH_Document document)
    {
      // Index 2 is the enable input, so the toggle drives HaveSubscribed.
      AddToggleInput(Params, Attributes, 2);
    }

    /// <summary>
    /// Remove toogle on component removed
    /// </summary>
    /// <param name="document"></param>
    public override void RemovedFromDocument(GH_Document document)
    {
      // Cancels the broker consumer so the callback stops firing once the component is gone.
      if (connector != null && connector.HaveConnection() && consumer != null && consumer.IsRunning)
      {
        //Stop Streaming
        foreach (string tag in consumer.ConsumerTags)
          connector.Channel.BasicCancel(tag);
      }
    }

    /// <summary>
    /// Provides an Icon for the component.
    /// </summary>
    protected override System.Drawing.Bitmap Icon => CalleVikRes.Icon_PointCloud;

    /// <summary>
    /// Gets the unique ID for this component. Do not change this ID after release.
    /// </summary>
    public override Guid ComponentGuid => new Guid(CalleVikRes.SubscribePointCloudGuid);
  }
}
