/*
 * Shows users streaming over a Connector subscription as planes, field-of-view values and shaded
 * head meshes, and can steer the active Rhino viewport to follow one of them. The Stream callback
 * given to SubscribeStream deserializes each StreamPack and merges it into Buffer through
 * connector.SortStream. It builds previews for the returned pack, moves the camera when following,
 * and schedules a new solution. SolveInstance then rebuilds NameList and the output trees from
 * Buffer through Preview. DrawViewportWires and ClippingBox read the same Buffer, and the menu
 * handlers change FollowIndex or empty Buffer.
 */
using System;

using Grasshopper;
using Grasshopper.Kernel;
using RabbitMQ.Client.Events;
using System.Collections.Generic;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System.Windows.Forms;
using Rhino.Display;
using System.Linq;
using System.Drawing;
using Grasshopper.Kernel.Data;
using MessagePack;
using static CalleVik.Utils;
using CalleVik.Stream;
using CalleVik.Parameter;

namespace CalleVik.Subscribe
{
  /// <summary>
  /// Rhino Grasshopper Component for subscribing to Stream as User
  /// </summary>
  public class SubscribeUser : GH_Component
  {
    /// <summary>
    /// Returning true makes Grasshopper call DrawViewportWires and ClippingBox for this component.
    /// </summary>
    public override bool IsPreviewCapable => true;

    private Connector connector;

    /// <summary>
    /// Passed by reference to SubscribeStream; its consumer tags are what get cancelled to stop the
    /// subscription.
    /// </summary>
    private EventingBasicConsumer consumer;

    /// <summary>
    /// When false, Stream also accepts packs from this connector's own session.
    /// </summary>
    private bool HaveNameHash;

    private bool HaveSubscribed;

    /// <summary>
    /// Each pack's index here is its branch number in every output tree and the index FollowIndex
    /// refers to.
    /// </summary>
    private List<StreamPack> Buffer = new List<StreamPack>();

    /// <summary>
    /// Preview adds one entry per user, while AppendMenuItems adds one entry per pack.
    /// </summary>
    private List<string> NameList = new List<string>();

    private DataTree<Plane> PositionTree = new DataTree<Plane>();

    private DataTree<Plane> RightTree = new DataTree<Plane>();

    private DataTree<Plane> LeftTree = new DataTree<Plane>();

    private DataTree<float> FOVTree = new DataTree<float>();

    /// <summary>
    /// Set from input 1 on each solve; Stream also turns it on when a buffered user carries its own
    /// Follow flag.
    /// </summary>
    private bool Follow = false;

    /// <summary>
    /// Index into Buffer of the followed pack; Stream_Follow can set it to -1 when no name matches.
    /// </summary>
    private int FollowIndex;

    /// <summary>
    /// Rotating a preview plane by a quarter turn about its Y axis moves its X axis onto the old
    /// negative Z. Its normal then points along the sender's forward vector.
    /// </summary>
    private double _cameraRotation = Math.PI * 0.5;
    /// <summary>
    /// Subtracted from the angle between the sender's up vector and the camera's X axis. When the
    /// two are perpendicular the angle is π/2 and the roll is zero.
    /// </summary>
    private double levelAngle = Math.PI * 0.5;

    /// <summary>
    /// Expire solution with expiration delegate
    /// </summary>
    private void ExpireMyDocument(GH_Document doc)
    {
      // Only marks the component expired; the solution scheduled by ExpireDocument does the
      // recompute.
      this.ExpireSolution(false);
    }

    /// <summary>
    /// Force document update solution
    /// </summary>
    private void ExpireDocument()
    {
      GH_Document doc = OnPingDocument();
      // Does nothing when the component is not in a document.
      doc?.ScheduleSolution(1, ExpireMyDocument);
    }

    /// <summary>
    /// Assign a new GUID
    /// </summary>
    public SubscribeUser() : base(CalleVikRes.SubscribeUser, CalleVikRes.SubscribeUser,
      CalleVikRes.SubscribeUserGroup, CalleVikRes.LogoSubcribe, CalleVikRes.Network)
    { }

    /// <summary>
    /// Registers the input parameters.
    /// </summary>
    /// <param name="pManager">The pManager.</param>
    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddParameter(new ConnectorParam(), CalleVikRes.Connector, CalleVikRes.ConnectorInput, CalleVikRes.OptionalInput, GH_ParamAccess.item);
      // Its default is the current value of Follow, which is false when the inputs are registered.
      pManager.AddBooleanParameter(CalleVikRes.Follow, CalleVikRes.HaveNameHashInput, CalleVikRes.FollowDescription, GH_ParamAccess.item, Follow);
      pManager.AddBooleanParameter(CalleVikRes.HaveNameHash, CalleVikRes.HaveNameHashInput, CalleVikRes.Viewport, GH_ParamAccess.item, true);
      pManager.AddBooleanParameter(CalleVikRes.Network, CalleVikRes.EnableInput, CalleVikRes.EnableDescription, GH_ParamAccess.item, false);
    }

    /// <summary>
    /// Registers the output parameters.
    /// </summary>
    /// <param name="pManager">The pManager.</param>
    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddTextParameter(CalleVikRes.Users, CalleVikRes.UsersOutput, CalleVikRes.Users, GH_ParamAccess.list);
      pManager.AddPlaneParameter(CalleVikRes.Positions, CalleVikRes.PositionsOutput, CalleVikRes.Position, GH_ParamAccess.tree);
      pManager.AddPlaneParameter(CalleVikRes.Right, CalleVikRes.RightOutput, CalleVikRes.RightPosition, GH_ParamAccess.tree);
      pManager.AddPlaneParameter(CalleVikRes.Left, CalleVikRes.LeftOutput, CalleVikRes.LeftPosition, GH_ParamAccess.tree);
      pManager.AddNumberParameter(CalleVikRes.FOV, CalleVikRes.HaveNameHashInput, CalleVikRes.FOVAngle, GH_ParamAccess.tree);
    }

    /// <summary>
    /// This is the method that actually does the work.
    /// </summary>
    /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      if (!DA.GetData(0, ref connector))
        return;

      // Not required: if no value arrives, Follow keeps its previous value and the solve goes on.
      DA.GetData(1, ref Follow);

      if (!DA.GetData(2, ref HaveNameHash))
        return;

      if (!DA.GetData(3, ref HaveSubscribed))
        return;

      // A direct connection stops here before any subscribing or output.
      if (connector.ConnectDirect)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, CalleVikRes.WarningConnectDirect);
        return;
      }

      if (HaveSubscribed)
      {
        if (connector != null && connector.HaveConnection())
        {
          // Stream is handed over as the callback that receives raw payloads.
          if (connector.SubscribeStream(CalleVikRes.UserOwner, ref consumer, Stream, false))
          {
            Message = CalleVikRes.Streaming + connector.Topic;
          }
        }
        else
        {
          Message = CalleVikRes.Idle;
        }
      }
      else
      {
        // Cancelling each consumer tag on the channel stops further deliveries to Stream.
        if (connector != null && connector.HaveConnection() && consumer != null && consumer.IsRunning)
        {
          //Stop Streaming
          foreach (string tag in consumer.ConsumerTags)
            connector.Channel.BasicCancel(tag);
        }

        // NameList is not cleared here, but Preview rebuilds it from the now-empty Buffer, so it
        // ends empty too.
        Buffer.Clear();
        PositionTree.Clear();
        RightTree.Clear();
        LeftTree.Clear();
        FOVTree.Clear();

        Message = CalleVikRes.Off;
      }

      // Rebuilds all outputs from Buffer so that they match whatever Stream merged since the last
      // solve.
      Preview();

      DA.SetDataList(0, NameList);
      DA.SetDataTree(1, PositionTree);
      DA.SetDataTree(2, RightTree);
      DA.SetDataTree(3, LeftTree);
      DA.SetDataTree(4, FOVTree);
    }

    /// <summary>
    /// Create geometry from data pack
    /// </summary>
    /// <param name="dataPack"></param>
    private void Stream(ReadOnlyMemory<byte> dataPack)
    {
      // A malformed payload throws out of this method to whatever invokes the callback.
      StreamPack result = MessagePackSerializer.Deserialize<StreamPack>(dataPack);

      if (result.Session != connector.Session || !HaveNameHash)
      {
        // Cache is the pack SortStream returns. When it is null or has no users, the preview and
        // follow steps are skipped, but the solution is still scheduled.
        StreamPack Cache = connector.SortStream(ref Buffer, result);

        if (Cache != null && Cache.Create != null)
        {
          // Every item in Create must be a StreamUser, or the cast throws.
          foreach (StreamUser item in Cache.Create)
            item.CreatePreview(item.Scale, Cache.Unit);

          // Only the first flagged pack wins, and only while Follow is off. If Buffer[1] and
          // Buffer[3] both carry the flag, FollowIndex becomes 1.
          for (int i = 0; i < Buffer.Count; i++)
          {
            if (Buffer[i].Create != null)
            {
              foreach (var item in Buffer[i].Create)
              {
                if (((StreamUser)item).Follow)
                {
                  if (!Follow)
                  {
                    Follow = true;
                    FollowIndex = i;
                  }
                }
              }
            }
          }

          // The range is checked against NameList, which was built in the last Preview or menu
          // opening, not against Buffer's current count.
          if (Follow && NameList.Count > 0 && FollowIndex >= 0 && FollowIndex < NameList.Count)
          {
            // Only the first user in the followed pack steers the camera.
            StreamUser user = (StreamUser)Buffer[FollowIndex].Create[0];

            // Position scales from the followed sender's unit, the same factor PreviewPlane uses.
            Point3d position = new Point3d(user.Position[0], user.Position[1], user.Position[2]) * (Buffer[FollowIndex].Unit / UnitScale);
            // Forward and up are directions, so unlike the position they are not unit-scaled.
            Vector3d forward = new Vector3d(user.Forward[0], user.Forward[1], user.Forward[2]);
            Vector3d upward = new Vector3d(user.Upward[0], user.Upward[1], user.Upward[2]);

            //Correct Lens Length
            Doc.Views.ActiveView.ActiveViewport.Camera35mmLensLength = FOVToLensLength(user.FOV);

            // The camera is set first to the location and then to the direction. Rotate then rolls
            // it about forward through position to level it against the sender's up vector.
            Doc.Views.ActiveView.ActiveViewport.SetCameraLocation(position, true);
            Doc.Views.ActiveView.ActiveViewport.SetCameraDirection(forward, true);

            Doc.Views.ActiveView.ActiveViewport.Rotate(Vector3d.VectorAngle(upward,
              Doc.Views.ActiveView.ActiveViewport.CameraX) - levelAngle, forward, position);
          }
          else
          {
            // When not following, or when the index is out of range, the camera is left alone and
            // FollowIndex is reset to 0.
            FollowIndex = 0;
          }
        }

        // Reached for every accepted pack, so SolveInstance runs again and outputs the updated
        // trees.
        ExpireDocument();
      }
    }

    /// <summary>
    /// Preview input streams
    /// </summary>
    private void Preview()
    {
      // All outputs are rebuilt from scratch on each call rather than edited in place.
      NameList = new List<string>();

      PositionTree = new DataTree<Plane>();
      RightTree = new DataTree<Plane>();
      LeftTree = new DataTree<Plane>();
      FOVTree = new DataTree<float>();

      int Index = 0;

      foreach (var item in Buffer)
      {
        GH_Path path = new GH_Path(Index);
        // The index grows even for packs without users, so branch numbers stay equal to Buffer
        // positions. With three packs where the second is empty, only branches {0} and {2} get
        // items.
        Index++;

        if (item.Create != null)
        {
          foreach (StreamUser user in item.Create)
          {
            NameList.Add(item.Nick + CalleVikRes.From + ((PlatformFlag)item.Platform).ToString() + CalleVikRes.Platform);

            // Scales positions from the sender's unit into UnitScale; a sender whose Unit equals
            // UnitScale gets a factor of 1.
            var scale = item.Unit / UnitScale;

            PositionTree.Add(PreviewPlane(user.Position, user.Forward, user.Upward, scale), path);
            FOVTree.Add(user.FOV, path);

            // Right and left planes exist only for users that send a right position, so those
            // trees can hold fewer items than PositionTree. The left arrays are read without their
            // own null check.
            if (user.RightPosition != null)
            {
              RightTree.Add(PreviewPlane(user.RightPosition, user.RightForward, user.RightUpward, scale), path);
              LeftTree.Add(PreviewPlane(user.LeftPosition, user.LeftForward, user.LeftUpward, scale), path);
            }
          }
        }
      }
    }

    /// <summary>
    /// Create Preview Planes for User position with correct rotation
    /// </summary>
    /// <param name="position"></param>
    /// <param name="forward"></param>
    /// <param name="upward"></param>
    /// <returns></returns>
    private Plane PreviewPlane(float[] position, float[] forward, float[] upward, float scale)
    {
      // Plane(origin, xDirection, yDirection) puts X along forward and Y along up; only the origin
      // is scaled.
      Plane p = new Plane(new Point3d(position[0], position[1], position[2]) * scale,
        new Vector3d(forward[0], forward[1], forward[2]), new Vector3d(upward[0], upward[1], upward[2]));

      p.Rotate(_cameraRotation, p.YAxis);

      return p;
    }

    /// <summary>
    /// Append the component to the CalleVik tab in the Grasshopper toolbar.
    /// Append options and setting for node
    /// </summary>
    /// <param name="menu"></param>
    /// <returns></returns>
    public override bool AppendMenuItems(ToolStripDropDown menu)
    {
      Menu_AppendRuntimeMessages(menu);
      Menu_AppendPreviewItem(menu);
      Menu_AppendCustomItem(menu, CreateHeader(CalleVikRes.UserHeader));

      // Rebuilt each time the menu opens, so the follow items list the packs present at that
      // moment.
      NameList.Clear();

      foreach (StreamPack item in Buffer)
        NameList.Add(item.Nick + CalleVikRes.From + ((PlatformFlag)item.Platform).ToString() + CalleVikRes.Platform);

      if (NameList.Count > 0)
      {
        for (int i = 0; i < NameList.Count; i++)
        {
          // The entry whose index equals FollowIndex is shown checked. The item's Name holds its
          // text so Stream_Follow can look its index up again.
          ToolStripMenuItem action_Follow = Menu_AppendItem(menu, NameList[i], Stream_Follow, true, FollowIndex == i);
          action_Follow.Name = NameList[i];
          action_Follow.ToolTipText = CalleVikRes.TooltipFollow;
        }

        Menu_AppendSeparator(menu);

        ToolStripMenuItem action_Clear = Menu_AppendItem(menu, CalleVikRes.Clear, Stream_Clear);
        action_Clear.Image = CalleVikRes.Icon_Remove;
        action_Clear.ToolTipText = CalleVikRes.TooltipClear;
      }
      else
      {
        Menu_AppendItem(menu, CalleVikRes.NotConnected).Enabled = false;
      }
      return true;
    }

    /// <summary>
    /// Set follow camera to a streaming user
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Stream_Follow(object sender, EventArgs e)
    {
      // IndexOf returns the first match, so duplicate names resolve to the first. An unmatched
      // name gives -1, which fails the range check in Stream and resets FollowIndex to 0. This
      // changes only the target; following still needs Follow to be true.
      FollowIndex = Array.IndexOf(NameList.ToArray(), ((ToolStripMenuItem)sender).Name);
    }

    /// <summary>
    /// Clear stream
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Stream_Clear(object sender, EventArgs e)
    {
      Buffer.Clear();
      PositionTree.Clear();
      RightTree.Clear();
      LeftTree.Clear();
      FOVTree.Clear();

      NameList.Clear();

      // Schedules a solve so that the emptied trees reach the outputs.
      ExpireDocument();
    }

    /// <summary>
    /// Add toggle to enable and disable subscription
    /// </summary>
    /// <param name="document"></param>
    public override void AddedToDocument(GH_Document document)
    {
      // Toggles go on input 1 (follow) and input 3 (network enable).
      AddToggleInput(Params, Attributes, 1);
      AddToggleInput(Params, Attributes, 3);
    }

    /// <summary>
    /// Remove toogle on component removed
    /// </summary>
    /// <param name="document"></param>
    public override void RemovedFromDocument(GH_Document document)
    {
      // Cancels the subscription so that packs stop arriving after the component is gone.
      if (connector != null && connector.HaveConnection() && consumer != null && consumer.IsRunning)
      {
        //Stop Streaming
        foreach (string tag in consumer.ConsumerTags)
          connector.Channel.BasicCancel(tag);
      }
    }

    /// <summary>
    /// Draw 
    /// </summary>
    /// <param name="args"></param>
    public override void DrawViewportWires(IGH_PreviewArgs args)
    {
      // The forward indicator length is 10 divided by UnitScale, independent of each sender's
      // unit.
      float length = 10 / Utils.UnitScale;

      foreach (var item in Buffer)
      {
        float scale = item.Unit / UnitScale;

        if (item.Create != null)
        {
          foreach (StreamUser user in item.Create)
          {
            if (user.Preview != null)
            {
              Point3d center = new Point3d(user.Preview.GetBoundingBox(false).Center);
              // The name dot sits at the head mesh's bounding-box center, lowered by 0.3 in Z.
              center.Z -= 0.3F;

              //Text Tag
              args.Display.DrawDot(center, item.Nick + CalleVikRes.DotFrom + ((PlatformFlag)item.Platform).ToString());

              //Preview Head
              args.Display.DrawMeshShaded(user.Preview, previewMaterial);

              //Preview Position
              if (user.Point)
              {
                Line l;

                // The line starts at the right-eye position when there is one, otherwise at the
                // head. Its start is unit-scaled, while its direction is scaled only by length.
                if (user.RightPosition != null)
                  l = new Line(new Point3d(user.RightPosition[0], user.RightPosition[1], user.RightPosition[2]) * scale, new Vector3f(user.RightForward[0], user.RightForward[1], user.RightForward[2]) * length);
                else
                  l = new Line(new Point3d(user.Position[0], user.Position[1], user.Position[2]) * scale, new Vector3f(user.Forward[0], user.Forward[1], user.Forward[2]) * length);

                args.Display.DrawLine(l, System.Drawing.Color.Orange, 4);
              }

              //Preview Mesh 
              if (user.RightPosition != null)
              {
                // PreviewRight and PreviewLeft must exist whenever RightPosition is set, since
                // they are drawn without a null check.
                args.Display.DrawMeshShaded(user.PreviewRight, previewMaterial);
                args.Display.DrawMeshShaded(user.PreviewLeft, previewMaterial);
              }
            }
          }
        }
      }
    }

    //Clipping Box
    public override BoundingBox ClippingBox
    {
      get
      {
        BoundingBox b = new BoundingBox();

        foreach (var item in Buffer)
        {
          if (item.Create != null)
          {
            foreach (StreamUser user in item.Create)
            {
              if (user.Preview != null)
              {
                // Only head previews widen the box; the right and left meshes are not added.
                b.Union(user.Preview.GetBoundingBox(false));
              }
            }
          }
        }
        return b;
      }
    }

    /// <summary>
    /// Provides an Icon for the component.
    /// </summary>
    protected override System.Drawing.Bitmap Icon => CalleVikRes.Icon_User;

    /// <summary>
    /// Gets the unique ID for this component. Do not change this ID after release.
    /// </summary>
    public override Guid ComponentGuid => new Guid(CalleVikRes.SubscribeUserGuid);
  }
}
