/*
 * Publishes the active Rhino viewport camera (position, forward and up vectors, field of view)
 * together with two boolean inputs through a Connector, as one Grasshopper component. When the
 * component is added, it hooks Rhino document events and the connector's OnConnect event, creates
 * a 250 ms timer, and starts the MQTT connection only when a login exists and no other copy of
 * this component is on the canvas. Once connected, Hello publishes a CONNECT pack and starts the
 * timer. The timer and SolveInstance both call SendView, which publishes a USER pack, and
 * mSendLock keeps those calls from overlapping. Removing the component stops the timer, publishes
 * DISCONNECT and unhooks every handler.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Timers;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.GUI;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.UI;
using MQTTnet.Server;

using CalleVik.Parameter;
using CalleVik.Stream;
using static CalleVik.Utils;

using GIVE = g.dc;
using GETRES = j.bu;

namespace CalleVik.Connection
{
	public class ConnectDirect : GH_Component
	{
		/// <summary>
		/// Handed out unchanged as the component's only output on every solve; its OnConnect event
		/// starts the send cycle.
		/// </summary>
		private readonly Connector mConnector = new Connector(true);

		/// <summary>
		/// Created once per component instance and sent as the owner of every CONNECT, UPDATE and
		/// DISCONNECT pack this component publishes.
		/// </summary>
		private readonly string mOwner = Utils.CreateOwner();

		/// <summary>
		/// Created in AddedToDocument and started only in OnConnect; Elapsed runs on a thread-pool
		/// thread, which is why sends take mSendLock.
		/// </summary>
		private System.Timers.Timer mChangeTimer;
		private readonly StreamUser mStreamUser = new StreamUser();
		/// <summary>
		/// Hello and Goodbye set this to INIT, so the first view pack after connecting carries
		/// INIT; SendView then switches it to UPDATE.
		/// </summary>
		private ActionFlag mAction;
		/// <summary>
		/// Serialises Hello, Goodbye and SendView across the timer thread and the solution thread,
		/// since they share mAction, mStreamUser and the cached camera.
		/// </summary>
		private readonly object mSendLock = new object();

		private bool mPoint = false;
		private bool mFollow = false;

		/// <summary>
		/// Last camera that passed the change test; SendView compares against it to skip publishing
		/// an unchanged view.
		/// </summary>
		private Point3d mCamPos;
		private Vector3d mCamForward;
		private Vector3d mCamUpward;

		public ConnectDirect()
			: base(GIVE.cfq(), GIVE.cfr(), GIVE.cfs(), GIVE.bjc(), GIVE.blu())
		{
		}

		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			pManager.AddBooleanParameter(GIVE.cft(), GIVE.bll(), GIVE.cfu(), GH_ParamAccess.item, mPoint);
			pManager.AddBooleanParameter(GIVE.bns(), GIVE.bkv(), GIVE.cfv(), GH_ParamAccess.item, mFollow);
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.AddParameter(new ConnectorParam(), GIVE.blu(), GIVE.bjz(), GIVE.blv(), GH_ParamAccess.item);
		}

		protected override void SolveInstance(IGH_DataAccess DA)
		{
			DA.GetData(0, ref mPoint);
			DA.GetData(1, ref mFollow);

			// Forced, so a change to the Point or Follow input is published even when the camera
			// has not moved.
			lock (mSendLock)
				SendView(true);

			DA.SetData(0, mConnector);
		}

		public override void AddedToDocument(GH_Document document)
		{
			Doc = RhinoDoc.ActiveDoc;

			Rhino.RhinoDoc.DocumentPropertiesChanged += Rhino_DocumentPropertiesChanged;
			Rhino.RhinoDoc.EndOpenDocument += Rhino_EndOpenDocument;

			mConnector.OnConnect += OnConnect;

			mChangeTimer = new System.Timers.Timer();
			mChangeTimer.Elapsed += OnChangeTimer;
			mChangeTimer.Interval = 250;

			if (mConnector != null && mConnector.HaveLogin())
			{
				try
				{
					// Counts every object with this ComponentGuid, including this one, so a count
					// of 2 means a second copy and no connection is opened.
					int _count = 0;

					if (Instances.ActiveCanvas.Document != null)
					{
						foreach(var _obj in Instances.ActiveCanvas.Document.Objects)
						{
							if (_obj.ComponentGuid == ComponentGuid)
								_count++;
						}
					}

					if (_count <= 1)
						mConnector.ConnectMQTTNet(PrintLog);
					else
						AddRuntimeMessage(GH_RuntimeMessageLevel.Error, GIVE.cfw());
				}
				catch (Exception _e)
				{
					AddRuntimeMessage(GH_RuntimeMessageLevel.Error, _e.ToString());
				}
			}

			AddToggleInput(Params, Attributes, 1);
		}

		public override void RemovedFromDocument(GH_Document document)
		{
			// Disconnect stops the timer before Goodbye, so no timer tick can publish UPDATE after
			// DISCONNECT.
			Disconnect();

			Rhino.RhinoDoc.DocumentPropertiesChanged -= Rhino_DocumentPropertiesChanged;
			Rhino.RhinoDoc.EndOpenDocument -= Rhino_EndOpenDocument;

			mConnector.OnConnect -= OnConnect;

			mChangeTimer.Elapsed -= OnChangeTimer;
			mChangeTimer.Dispose();
		}

		private void Rhino_EndOpenDocument(object sender, Rhino.DocumentOpenEventArgs e)
		{
			Doc = RhinoDoc.ActiveDoc;
			UpdateDisplay();
		}

		private void Rhino_DocumentPropertiesChanged(object sender, DocumentEventArgs e)
		{
			Doc = RhinoDoc.ActiveDoc;
			UpdateDisplay();
		}

		private void OnConnect(object sender, EventArgs e)
		{
			lock (mSendLock)
				Hello();
			// The timer starts only after Hello has reset mAction to INIT.
			mChangeTimer.Start();

			// Re-solves the component so the output and message reflect the new connection.
			UpdateDisplay();
		}

		private void OnChangeTimer(object sender, ElapsedEventArgs e)
		{
			lock (mSendLock)
				SendView();
		}

		private void Hello()
		{
			if (mConnector.HaveConnection())
			{
				mConnector.CreateSingleStreamPack(null, TypeFlag.USER, mOwner, ActionFlag.CONNECT, out List<StreamPack> _streams, out StreamPack _pack, false, false);
				mConnector.PublishStream(GIVE.boi(), _streams, null, OnPublishResult);
			}

			mAction = ActionFlag.INIT;
		}

		private void Disconnect()
		{
			mChangeTimer.Stop();
			lock (mSendLock)
				Goodbye();
			mConnector.DisconnectMQTTNet();
		}

		private void Goodbye()
		{
			mConnector.CreateSingleStreamPack(null, TypeFlag.USER, mOwner, ActionFlag.DISCONNECT, out List<StreamPack> _streams, out StreamPack _pack, false, false);
			mConnector.PublishStream(GIVE.boi(), _streams, null, OnPublishResult);

			mAction = ActionFlag.INIT;
		}

		/// <summary>
		/// Level 0 adds a warning; any other level clears earlier messages and shows the text under
		/// the component; the canvas is redrawn either way.
		/// </summary>
		private void PrintLog(string message, int level = 0)
		{
			if (level == 0)
				AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, message);

			else
			{
				ClearRuntimeMessages();
				Message = message;
			}

			Instances.InvalidateCanvas();
		}

		private void SendView(bool force = false)
		{
			// Returning here leaves the cached camera untouched, so the next tick still compares
			// against the last view that was sent.
			if (Doc.Views.ActiveView == null || !mConnector.HaveConnection())
				return;

			var _cameraPosition = Doc.Views.ActiveView.ActiveViewport.CameraLocation;
			// The viewport's camera Z axis is negated before it is sent as the forward vector.
			var _cameraForward = Doc.Views.ActiveView.ActiveViewport.CameraZ * -1;
			var _cameraUpward = Doc.Views.ActiveView.ActiveViewport.CameraY;

			// Exact comparison: any change in position or direction, however small, triggers a
			// publish.
			if (force || mCamPos != _cameraPosition || mCamForward != _cameraForward || mCamUpward != _cameraUpward)
			{
				mStreamUser.Position = new float[] { (float)_cameraPosition.X, (float)_cameraPosition.Y, (float)_cameraPosition.Z };
				mStreamUser.Forward = new float[] { (float)_cameraForward.X, (float)_cameraForward.Y, (float)_cameraForward.Z };
				mStreamUser.Upward = new float[] { (float)_cameraUpward.X, (float)_cameraUpward.Y, (float)_cameraUpward.Z };
				mStreamUser.FOV = LensLengthToFOV(Doc.Views.ActiveView.ActiveViewport);
				mStreamUser.Point = mPoint;
				mStreamUser.Follow = mFollow;
				mStreamUser.Scale = 1;

				if (mConnector.HaveConnection())
				{
					mConnector.CreateSingleStreamPack(mStreamUser, TypeFlag.USER, mOwner, mAction, out List<StreamPack> _streams, out StreamPack _pack, false, false);
					mConnector.PublishStream(GIVE.boi(), _streams, null, OnPublishResult);
				}

				mAction = ActionFlag.UPDATE;

				mCamPos = _cameraPosition;
				mCamForward = _cameraForward;
				mCamUpward = _cameraUpward;
			}
		}

		private void OnPublishResult(bool success, bool overLimit, int sent, int bytes, int total) {}

		public override bool AppendMenuItems(ToolStripDropDown menu)
		{
			Menu_AppendRuntimeMessages(menu);

			// Without a login, the menu shows a disabled note and a settings item; with one, it
			// shows two items, the second ending in the connector's IP address.
			if (!mConnector.HaveLogin())
			{
				Menu_AppendCustomItem(menu, CreateHeader(GIVE.cfz()));
				Menu_AppendItem(menu, GIVE.cga()).Enabled = false;
				Menu_AppendItem(menu, GIVE.cgb(), OpenSetting).Image = GETRES.bah();
			}
			else
			{
				Menu_AppendItem(menu, GIVE.cfx());
				Menu_AppendItem(menu, GIVE.cfy() + mConnector.GetIpAddress());
			}

			return true;
		}

		private void OpenSetting(object sender, EventArgs e)
		{
			mConnector.GetClientConfig(PrintLog);
		}

		protected override Bitmap Icon
		{
			get
			{
				return GETRES.ayn();
			}
		}

		public override Guid ComponentGuid
		{
			get { return new Guid(GIVE.cgc()); }
		}

		private void UpdateDisplay()
		{
			// Rhino events can arrive outside a solution, so the re-solve is scheduled one
			// millisecond later rather than run directly.
			base.OnPingDocument()?.ScheduleSolution(1, Solution);
		}

		private void Solution(GH_Document doc)
		{
			// Passes false because the scheduled solution that calls this callback already
			// recomputes the document.
			ExpireSolution(false);
		}

	}

}
