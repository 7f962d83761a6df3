/*
 * Turns section geometry into StreamSection records and hands them to a connector that builds and
 * publishes a stream pack. The geometry is either planar surfaces or planes from input 1, or, when
 * that input is empty, every Rhino clipping plane in the document. SolveInstance does the
 * conversion and publishing. Connector sync events, Rhino transform and delete events, sequencer
 * updates and the context menu only change state (queryAction, receiver, the chosen clip plane,
 * duration, publishN) and then schedule a new solve. queryAction, sentNames, logEntries and the
 * sequencer carry over between solves.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using CalleVik.Parameter;
using CalleVik.Stream;
using CalleVik.Stream.Util;
using GH_IO.Serialization;
using static CalleVik.Utils;
using static CalleVik.g.dc;
using static CalleVik.j.bu;

namespace CalleVik.Publish
{
	public class PublishSection : GH_Component
	{
		/// <summary>
		/// Read fresh from input 0 on every solve; the ReceiveSync handler is detached from the
		/// previous instance before the reference can be replaced.
		/// </summary>
		private Connector connector;

		/// <summary>
		/// Computed once per component instance and passed unchanged to every CreateStreamPack
		/// call.
		/// </summary>
		private readonly string owner = CreateOwner();

		/// <summary>
		/// Ten fixed slots, passed by ref to CreateLogEntry and output as a list on output 0.
		/// </summary>
		private string[] logEntries = new string[10];

		private Sequencer sequencer = new Sequencer();

		/// <summary>
		/// Set by ReceiveSync, forwarded to PublishStream, then cleared at the end of the solve so
		/// a sync reply goes to that receiver only once.
		/// </summary>
		private string receiver;
		private bool receive = false;

		private List<IGH_GeometricGoo> sectionGeo = new List<IGH_GeometricGoo>();
		/// <summary>
		/// -1 means no section index; it is reset before input 2 is read, so a disconnected index
		/// input leaves it at -1.
		/// </summary>
		private int sectionGeoIndex = -1;
		/// <summary>
		/// Persisted as a document value under doPublish(): loaded when added to a document, saved
		/// when removed and when the menu toggle changes.
		/// </summary>
		private bool publishN;

		private StreamPack outPack = null;
		/// <summary>
		/// INIT when there is no connection, UPDATE after a publish, SYNC after a sync request, and
		/// PUSH or UPDATE from the menu.
		/// </summary>
		private ActionFlag queryAction;

		/// <summary>
		/// Set only from the menu, clamped to 0..10, and copied into each section.
		/// </summary>
		private float duration = .3f;
		private List<IStream> sectionStrms = new List<IStream>();
		/// <summary>
		/// Passed by ref to CreateStreamPack and kept across solves.
		/// </summary>
		private List<int> sentNames = new List<int>();

		private Guid clipPlaneId = Guid.Empty;
		/// <summary>
		/// CREATE when the clip plane's menu item is checked and DELETE when it is unchecked; the
		/// id is kept in both cases.
		/// </summary>
		private BoundingFlag clipPlaneFlag;

		/*
		*	STARTUP
		*/
		public PublishSection() : base(comName(), comName(), comDesc(), comCat(), comSubCat())
		{
		}
		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			pManager.AddParameter(new ConnectorParam(), conName(), conNick(), conDesc(), GH_ParamAccess.item);
			pManager.AddGeometryParameter(secPlanesName(), secPlanesNick(), secPlanesDesc(), GH_ParamAccess.list);
			pManager.AddIntegerParameter(indexName(), indexNick(), indexDesc(), GH_ParamAccess.item);
			// Indices follow registration order, so only the connector input is required.
			pManager[1].Optional = true;
			pManager[2].Optional = true;
		}
		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.AddTextParameter(passName(), passNick(), passName(), GH_ParamAccess.list);
			pManager.AddParameter(new StreamPackParam(), outPackName(), conNick(), outPackDesc(), GH_ParamAccess.list);
			pManager.AddParameter(new StreamPackParam(), queueName(), queueNick(), queueDesc(), GH_ParamAccess.item);
		}
		protected override Bitmap Icon => ButtonSec();
		public override Guid ComponentGuid => new Guid(guidSec());

		/*
		*	DATA CONVERSION
		*/
		protected override void SolveInstance(IGH_DataAccess DA)
		{
			// Cleared so a solve that builds no pack does not output the previous one.
			outPack = null;

			GH_Structure<IGH_GeometricGoo> inGeoTree = new GH_Structure<IGH_GeometricGoo>();
			sectionGeoIndex = -1;

			if (!(connector is null)) connector.OnSync -= ReceiveSync;
			// Without a connector the solve ends here and no outputs are set.
			if (!DA.GetData(0, ref connector)) return;

			DA.GetDataTree(1, out inGeoTree);
			// The flattened list is kept so the menu can disable clip plane choices while geometry
			// is connected.
			sectionGeo = inGeoTree.FlattenData();

			DA.GetData(2, ref sectionGeoIndex);

			sectionStrms = new List<IStream>();
			if (!inGeoTree.IsEmpty)
			{
				List<IGH_GeometricGoo> sections = inGeoTree.FlattenData();
				// Example: with 3 sections and index 5 this is false, so section 0 gets Action 2;
				// with index 1, section 1 gets Action 1.
				bool indexVisible = sectionGeoIndex > -1 && sectionGeoIndex < sections.Count;

				for (int i = 0; i < sections.Count; i++)
				{
					// Skipped items still use up their i, so names and index matching follow the
					// input positions; if item 0 is null, no section gets Action 2.
					if (sections[i] == null) continue;

					Plane plane;
					Point3d center = new Point3d();

					// Exact type match, so only GH_Surface and GH_Plane are accepted.
					if (sections[i].GetType() == typeof(GH_Surface))
					{
						Surface srf;
						sections[i].CastTo(out srf);
						// A surface that is not planar is skipped with the same remark as a wrong
						// input type.
						if (srf.TryGetPlane(out plane))
						{
							// The area centroid is used as the position instead of the fitted
							// plane's origin.
							AreaMassProperties areaCenter = AreaMassProperties.Compute(srf);
							center = areaCenter.Centroid;
						}
						else
						{
							AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, wrnIncorType());
							continue;
						}
					}
					else if (sections[i].GetType() == typeof(GH_Plane))
					{
						sections[i].CastTo(out plane);
						center = plane.Origin;
					}
					else
					{
						AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, wrnIncorType());
						continue;
					}

					// Geometry sections are built with inverse set, so their forward direction is
					// the negated plane normal.
					StreamSection section = ModelSection(center, plane.Normal, plane.YAxis, sectionName() + i.ToString(), true);

					if (!indexVisible && i == 0)
					{
						section.Action = 2;
						section.CreateNameHash();
					}
					else if (sectionGeoIndex == i)
					{
						section.Action = 1;
						section.CreateNameHash();
					}
					// The geometry's bounding-box center is added to the hash after the name hash
					// is set.
					section.AddHash(sections[i].Boundingbox.Center);

					sectionStrms.Add(section);
				}
			}
			else
			{
				// Fallback used when input 1 is empty: every clipping plane in the Rhino document
				// becomes a section.
				RhinoObject[] objs = Doc.Objects.FindByObjectType(ObjectType.ClipPlane);

				// When the chosen plane no longer exists, every clip plane gets Action 2.
				bool chosenPlaneExists = !(Doc.Objects.FindId(clipPlaneId) is null);

				for (int i = 0; i < objs.Length; i++)
				{
					Vector3d normal;
					Vector3d upward;
					Point3d position;

					((ClippingPlaneObject)objs[i]).ClippingPlaneGeometry.GetSurfaceSize(out double width, out double height);
					normal = ((ClippingPlaneObject)objs[i]).ClippingPlaneGeometry.Plane.Normal;
					upward = ((ClippingPlaneObject)objs[i]).ClippingPlaneGeometry.Plane.YAxis;
					// The position is the middle of the clip plane's rectangle in plane
					// coordinates, for example (5, 2) for a 10 by 4 plane; these sections are not
					// inverted.
					position = ((ClippingPlaneObject)objs[i]).ClippingPlaneGeometry.Plane.PointAt(width / 2, height / 2);

					StreamSection section = ModelSection(position, normal, upward, sectionName() + i.ToString());
					if (!chosenPlaneExists)
					{
						section.Action = 2;
						section.CreateNameHash();
					}
					else if ((objs[i]).Id == clipPlaneId)
					{
						// Through BoundingFlag, CREATE gives Action 1 and DELETE gives Action 2,
						// the same values used in the geometry branch.
						section.Action = (byte)clipPlaneFlag;
						section.CreateNameHash();
					}
					section.AddHash((objs[i]).Id);
					sectionStrms.Add(section);
				}
			}

			CreateLogEntry(ref logEntries, sectionStrms.Count.ToString() + messagePackSize());

			// Handlers are removed before being added so repeated solves keep exactly one
			// ReceiveSync subscription on the connector; a plain += would stack a new handler on
			// every solve.
			if (!(connector is null) && connector.HaveLogin())
			{
				connector.OnSync -= ReceiveSync;
				connector.OnSync += ReceiveSync;

				// Produces both the stack to publish and the single outPack; the sequencer
				// receives both on every tick.
				connector.CreateStreamPack(ref sentNames, sectionStrms, TypeFlag.SECTION, 
					owner, queryAction, out var packstack, out outPack, receive, publishN);
				sequencer.Tick(packstack, outPack);

				// After a successful send request the next solve is an UPDATE; without a
				// connection the next one starts again from INIT.
				if (connector.HaveConnection())
				{
					connector.PublishStream(packageName(), packstack, receiver, OnPublished);
					queryAction = ActionFlag.UPDATE;
				}
				else
				{
					queryAction = ActionFlag.INIT;
				}
			}
			else
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, conWarn());
			}

			receiver = null;
			DA.SetDataList(0, logEntries);
			DA.SetData(1, outPack);
			DA.SetData(2, sequencer.streamPackSequence);
		}
		/// <summary>
		/// Converts the double coordinates to float arrays. Example: normal (0,0,1) with inverse
		/// gives forward (0,0,-1); upward is never flipped.
		/// </summary>
		private StreamSection ModelSection(Point3d pt, Vector3d normal, Vector3d yAxis, string name, bool inverse = false)
		{
			StreamSection section = new StreamSection();
			section.Title = name;

			section.Position = new float[] { (float)pt.X, (float)pt.Y, (float)pt.Z };

			section.Forward = inverse ? new float[] { -(float)normal.X, -(float)normal.Y, -(float)normal.Z } : new float[] { (float)normal.X, (float)normal.Y, (float)normal.Z };
			section.Upward = new float[] { (float)yAxis.X, (float)yAxis.Y, (float)yAxis.Z };

			section.Duration = duration;
			section.CreateNameHash();

			return section;
		}

		/*
		*	STREAM
		*/
		private void ReceiveSync(object sender, SyncEventArgs e)
		{
			// Sync requests are dropped, not even logged, while the sequencer is recording.
			if (sequencer.Recording)
			{
				return;
			}

			CreateLogEntry(ref logEntries, messageSync());
			receiver = e.Receiver;
			queryAction = ActionFlag.SYNC;
			// The scheduled solve runs SolveInstance with SYNC and this receiver.
			ScheduleSolve();
		}
		public override void AddedToDocument(GH_Document document)
		{
			publishN = base.GetValue(doPublish(), false);
			// Static Rhino events; they are detached in RemovedFromDocument.
			RhinoDoc.BeforeTransformObjects += RhinoTransform;
			RhinoDoc.DeleteRhinoObject += RhinoDelete;
			// Removing before adding keeps a single UpdateRecord subscription if the component is
			// added again.
			sequencer.Update -= UpdateRecord;
			sequencer.Update += UpdateRecord;
			CreateLogEntry(ref logEntries, messageCreate());
		}
		public override void RemovedFromDocument(GH_Document document)
		{
			base.SetValue(doPublish(), publishN);

			RhinoDoc.BeforeTransformObjects -= RhinoTransform;
			RhinoDoc.DeleteRhinoObject -= RhinoDelete;

			if (!(connector is null))
				connector.OnSync -= ReceiveSync;
		}
		private void RhinoTransform(object sender, RhinoTransformObjectsEventArgs e)
		{
			// Schedules one solve if the transformed objects include any clipping plane; break
			// stops after the first.
			foreach (RhinoObject obj in e.Objects.OfType<ClippingPlaneObject>())
			{
				ScheduleSolve();
				break;
			}
		}
		private void RhinoDelete(object sender, RhinoObjectEventArgs e)
		{
			if (e.TheObject.GetType() == typeof(ClippingPlaneObject)) ScheduleSolve();
		}

		/*
		*	MANAGER
		*/

		private void OnPublished(bool success, bool overLimit, int sent, int bytes, int total)
		{
			// Callback passed to PublishStream; it sets the component message and log from the
			// counts it reports.
			if (success)
			{
				Message = syncOk() + sent.ToString() + streamCount() + total.ToString() + sequenceSuffix();
				CreateLogEntry(ref logEntries, messageSyncLog() + ConvertToMB(bytes) + fileLog() + sent.ToString() + publishSucLog() + total.ToString() + bytesLog());
			}
			else 
			{
				Message = syncFail(); 
				CreateLogEntry(ref logEntries, messageSyncOff());
			}

			// Checked independently of success; the error shows the publish limit from the client
			// config in MB.
			if (overLimit) this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, messagePublishFail1() + ConvertToMB(connector.CurrentClientConfig().PublishLimit) + messagePublishFail2());
		}
		/// <summary>
		/// Does nothing when the component is not in a document; otherwise it expires without
		/// recomputing and lets the scheduled solution run SolveInstance after 1 ms.
		/// </summary>
		private void ScheduleSolve() => OnPingDocument()?.ScheduleSolution(1, (s) => ExpireSolution(false));

		/*
		*	USER INTERFACE
		*/
		public override bool AppendMenuItems(ToolStripDropDown menu)
		{
			Menu_AppendRuntimeMessages(menu);

			// Requires a wired connector input, a connector and a login.
			if (SetupReady())
			{
				GH_DocumentObject.Menu_AppendCustomItem(menu, CreateHeader(headerSetSetting()));
				// The publish option sets UPDATE, and the update option sets PUSH.
				GH_DocumentObject.Menu_AppendItem(menu, devPublishOption(), (s, e) => UpdateAction(ActionFlag.UPDATE)).Image = ImageToggleOnOff();
				GH_DocumentObject.Menu_AppendItem(menu, devUpdateOption(), (s, e) => UpdateAction(ActionFlag.PUSH)).Image = ImageUpdate();
				GH_DocumentObject.Menu_AppendSeparator(menu);
				ToolStripMenuItem optionReceive = GH_DocumentObject.Menu_AppendItem(menu, localUpdateOption());
				optionReceive.ToolTipText = localUpdateDesc();
				optionReceive.Image = ImageAutoUpdate();
				optionReceive.CheckOnClick = true;
				optionReceive.Checked = publishN;
				optionReceive.CheckedChanged += (s, e) => { publishN = optionReceive.Checked; base.SetValue(doPublish(), publishN); UpdateAction(ActionFlag.PUSH); };

				GH_DocumentObject.Menu_AppendCustomItem(menu, CreateHeader(headerModelSection()));
				ToolStripTextBox optionDuration = GH_DocumentObject.Menu_AppendTextItem(menu, duration.ToString(), null, null, false);
				optionDuration.ToolTipText = durationToolTip();
				optionDuration.TextBoxTextAlign = HorizontalAlignment.Center;
				// Losing focus only normalizes the text, for example "12" becomes "10" and "abc"
				// reverts; only Enter commits a duration.
				optionDuration.LostFocus += (s, e) =>
				{
					bool number = float.TryParse(optionDuration.Text, out float result);
					optionDuration.Text = number ? Clamp(result, 0, 10).ToString() : duration.ToString();
					optionDuration.ForeColor = Color.Black;
				};
				optionDuration.KeyDown += (s, e) =>
				{
					bool number = float.TryParse(optionDuration.Text, out float result);
					// Orange marks text that does not parse as a number.
					optionDuration.ForeColor = number ? Color.Black : Color.Orange;
					if (e.KeyCode == Keys.Return)
					{
						duration = number ? Clamp(result, 0, 10) : duration;
						UpdateAction(ActionFlag.PUSH);
						menu.Close();
					}
				};

				GH_DocumentObject.Menu_AppendCustomItem(menu, CreateHeader(headerClipPlane()));

				RhinoObject[] objs = Doc.Objects.FindByObjectType(ObjectType.ClipPlane);
				if (objs.Length != 0)
				{
					int i = 0;
					foreach (RhinoObject clipPlane in objs)
					{
						ToolStripMenuItem optionClipPlane = GH_DocumentObject.Menu_AppendItem(menu, 
							(clipPlane.IsSelected(false) > 0 ? ClipPlaneName() + i.ToString() + ClipPlaneAlt() : sectionName() + i.ToString()));
						// Enabled only when no section geometry was flattened and the index is -1,
						// that is, when clip planes are the source.
						optionClipPlane.Enabled = (sectionGeo.Count == 0 && sectionGeoIndex == -1);
						optionClipPlane.CheckOnClick = true;
						optionClipPlane.Checked = clipPlaneId == clipPlane.Id && clipPlaneFlag == BoundingFlag.CREATE;
						optionClipPlane.ToolTipText = clipPlaneDesc();
						// Only unselected planes are highlighted, so the selection highlight of
						// selected planes is left alone.
						optionClipPlane.MouseEnter += (s, e) => { if (clipPlane.IsSelected(false) == 0) { clipPlane.Highlight(true); Doc.Views.Redraw(); } };
						optionClipPlane.MouseLeave += (s, e) => { if (clipPlane.IsSelected(false) == 0) { clipPlane.Highlight(false); Doc.Views.Redraw(); } };
						optionClipPlane.CheckedChanged += (s, e) =>
						{
							if (optionClipPlane.Checked)
							{
								clipPlaneId = clipPlane.Id;
								clipPlaneFlag = BoundingFlag.CREATE;
							}
							else
								clipPlaneFlag = BoundingFlag.DELETE;
							menu.Close();
							ScheduleSolve();
						};
						i++;
					}
				}
				else
				{
					GH_DocumentObject.Menu_AppendItem(menu, clipPlaneNone()).Enabled = false;
				}

				GH_DocumentObject.Menu_AppendSeparator(menu);
				ToolStripMenuItem optionMessageRecord = GH_DocumentObject.Menu_AppendItem(menu, (sequencer.Recording ? closeCapture() : enableCapture()));
				optionMessageRecord.CheckOnClick = true;
				optionMessageRecord.Image = ImageLogOn();
				optionMessageRecord.Checked = sequencer.Recording;
				optionMessageRecord.ToolTipText = "Record package sequence.";
				// Starts or stops recording, seeded with the current outPack, which may be null.
				optionMessageRecord.CheckedChanged += (s, e) => sequencer.Record(optionMessageRecord.Checked, new List<StreamPack> { outPack });
				GH_DocumentObject.Menu_AppendItem(menu, recordCount() + sequencer.GetSequenceCount() + bytesLog(), (s, e) => sequencer.OpenManager()).Image = ImageEye();
			}
			else
			{
				GH_DocumentObject.Menu_AppendItem(menu, noSetup()).Enabled = false;
			}
			return true;
		}

		private bool SetupReady() => Params.Input[0].SourceCount > 0 && !(connector is null) && connector.HaveLogin();
		public override bool Write(GH_IWriter writer)
		{
			// The sequencer cache is written before the base data, and Read reads in the same
			// order.
			sequencer.WriteCache(writer);
			return base.Write(writer);
		}
		public override bool Read(GH_IReader reader)
		{
			sequencer.ReadCache(reader);
			return base.Read(reader);
		}
		private void UpdateAction(ActionFlag action)
		{
			queryAction = action;
			ScheduleSolve();
		}
		/// <summary>
		/// Any sequencer update causes a fresh solve.
		/// </summary>
		private void UpdateRecord(object s, EventArgs e) => ScheduleSolve();

		/// <summary>
		/// Cast to byte and used as a section's Action value.
		/// </summary>
		private enum BoundingFlag : int
		{
			NONE = 0,
			CREATE = 1,
			DELETE = 2,
		}
	}
}
