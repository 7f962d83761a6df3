/*
 * A Grasshopper component that reads files from a list of paths, keeps only those whose extension
 * matches one configured value, and wraps each existing one as an asset stream. It passes these to
 * the connector, which builds stream packs; the packs are published when the connector has a
 * connection. Each solution outputs a rolling log and the current stream pack. Menu clicks and
 * connector sync events do not publish directly: they set actionFlag (and, for sync, receiver),
 * then schedule a new solution that reads those fields.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using CalleVik.Cons;
using CalleVik.Parameter;
using CalleVik.Stream;
using CalleVik.Struct;
using CalleVik.Widget;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CalleVik.Open
{
	public class OpenAsset : GH_Component
	{
		public override Guid ComponentGuid => new Guid(g.dc.cfn());
		protected override Bitmap Icon => j.bu.axx();

		private Parameter.Connector connector;
		/// <summary>
		/// Set only by HandleSync and cleared at the end of every solution, so a receiver is used
		/// for one publish only.
		/// </summary>
		private string receiver;
		private bool locked;
		private bool pushFlag;
		private Stream.StreamPack streamPack;
		/// <summary>
		/// Tells CreateStreamPack why the packs are being built. After a publish it becomes UPDATE,
		/// and without a connection it becomes INIT; menu items and sync events overwrite it before
		/// scheduling a solution.
		/// </summary>
		private Utils.ActionFlag actionFlag;
		private readonly string owner = Utils.CreateOwner();
		/// <summary>
		/// Fixed at ten slots and filled by Utils.CreateLogEntry through ref; the whole array goes
		/// to output 0 each solution.
		/// </summary>
		private string[] log = new string[10];
		private List<int> sentNames = new List<int> { };

		public OpenAsset() : base(g.dc.cey(), g.dc.cez(), g.dc.cfa(), g.dc.bjc(), g.dc.cfb()) { }
		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			pManager.AddParameter(new ConnectorParam(), g.dc.blu(), g.dc.bjz(), g.dc.blv(), GH_ParamAccess.item);
			pManager.AddTextParameter(g.dc.cfc(), g.dc.bll(), g.dc.cfd(), GH_ParamAccess.list);
		}
		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.AddTextParameter(g.dc.bly(), g.dc.blz(), g.dc.bly(), GH_ParamAccess.list);
			pManager.AddParameter(new StreamPackParam(), g.dc.bld(), g.dc.bjz(), g.dc.brn(), GH_ParamAccess.list);
		}
		protected override void SolveInstance(IGH_DataAccess DA)
		{
			List<StreamPack> packs;
			List<string> paths = new List<string> { };
			// Detaches from the previous connector before GetData can replace the field, so an old
			// connector stops triggering this component.
			if (connector != null) { connector.OnSync -= HandleSync; }
			if (!DA.GetData(0, ref connector)) { return; }
			if (!DA.GetDataList(1, paths)) { return; }
			if (connector != null && connector.HaveLogin())
			{
				// Removing before adding keeps exactly one subscription when the same connector
				// arrives again in the next solution.
				connector.OnSync -= HandleSync;
				connector.OnSync += HandleSync;
				List<IStream> streams = CollectAssets(paths);
				Utils.CreateLogEntry(ref log, streams.Count.ToString() + g.dc.cfe());
				// sentNames is passed by ref so the connector can keep pack ids across solutions;
				// the lock and push settings are passed through unchanged.
				connector.CreateStreamPack(ref sentNames, in streams, Utils.TypeFlag.ASSET, owner, actionFlag, out packs, out streamPack, locked, pushFlag);
				if (connector.HaveConnection())
				{
					connector.PublishStream(g.dc.bmv(), packs, receiver, OnPublished);
					// Later solutions on a connected connector are treated as updates unless a
					// menu item or sync changes the flag first.
					actionFlag = Utils.ActionFlag.UPDATE;
				}
				else { actionFlag = Utils.ActionFlag.INIT; }
			}
			else { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, g.dc.bpx()); }
			receiver = null;
			DA.SetDataList(0, log);
			DA.SetData(1, streamPack);
		}
		private List<IStream> CollectAssets(List<string> paths)
		{
			List<IStream> streams = new List<IStream> { };
			foreach (string path in paths)
			{
				// GetExtension includes the leading dot, and the comparison below is exact and
				// case-sensitive.
				string extension = System.IO.Path.GetExtension(path);
				if (extension == g.dc.cff())
				{
					Utils.CreateLogEntry(ref log, g.dc.cfg());
					if (File.Exists(path))
					{
						// Name is the file's last-write time as Unix milliseconds cast to int.
						// Each pack size comes from the connector's client config, and the whole
						// file is read into memory.
						streams.Add(new StreamAsset
						{
							Name = (int)((DateTimeOffset)System.IO.File.GetLastWriteTimeUtc(path)).ToUnixTimeMilliseconds(),
							Type = Cons.StreamType.ASSET,
							Data = System.IO.File.ReadAllBytes(path),
							Size = connector.CurrentClientConfig().PackSize
						});
					}
					else { Utils.CreateLogEntry(ref log, g.dc.cfh() + extension); }
				}
				else
				{
					// A path with any other extension is skipped but still adds a warning and a
					// log entry, so several such paths give several entries.
					AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, g.dc.cfi());
					Utils.CreateLogEntry(ref log, g.dc.cfj() + extension);
				}
			}
			return streams;
		}
		public override void AddedToDocument(GH_Document document)
		{
			// Restores the push setting saved by RemovedFromDocument or by the push menu item,
			// defaulting to false.
			pushFlag = base.GetValue(g.dc.brs(), false);
			Utils.CreateLogEntry(ref log, g.dc.bqd());
		}
		/// <summary>
		/// Storing pushFlag on removal keeps the setting when the component is added back later,
		/// for example through undo; the sync handler leaves the connector until a solution adds it back.
		/// </summary>
		public override void RemovedFromDocument(GH_Document document) { base.SetValue(g.dc.brs(), pushFlag); if (connector != null) { connector.OnSync -= HandleSync; } }
		public override bool AppendMenuItems(ToolStripDropDown menu)
		{
			base.Menu_AppendRuntimeMessages(menu);
			if (IsReady())
			{
				// While publishing is locked the menu shows only the lock item, so the lock can be
				// cleared again.
				if (locked == false)
				{
					Menu_AppendCustomItem(menu, Utils.CreateHeader(g.dc.bmn()));
					Menu_AppendItem(menu, g.dc.bry(), OnUpdateClicked, true).Image = j.bu.bah();
					Menu_AppendItem(menu, g.dc.brz(), OnPushClicked, true).Image = j.bu.bac();
					Menu_AppendSeparator(menu);
				}
				ToolStripMenuItem lockItem = Menu_AppendItem(menu, g.dc.bvu());
				lockItem.ToolTipText = g.dc.cfl();
				lockItem.Image = j.bu.ayz();
				lockItem.CheckOnClick = true;
				lockItem.Checked = locked;
				lockItem.CheckedChanged += (object sender, EventArgs e) => { locked = lockItem.Checked; ScheduleRefresh(); };
				if (locked == false)
				{
					ToolStripMenuItem pushItem = Menu_AppendItem(menu, g.dc.bsa());
					pushItem.ToolTipText = g.dc.bsb();
					pushItem.Image = j.bu.bak();
					pushItem.CheckOnClick = true;
					pushItem.Checked = pushFlag;
					// Toggling push also saves the setting with the component and forces a PUSH
					// build on the next solution.
					pushItem.CheckedChanged += (object sender, EventArgs e) => { pushFlag = pushItem.Checked; base.SetValue(g.dc.brs(), pushFlag); actionFlag = Utils.ActionFlag.PUSH; ScheduleRefresh(); };
				}
			}
			else { Menu_AppendItem(menu, g.dc.cfm()).Enabled = false; }
			return true;
		}

		/// <summary>
		/// Requires a wired connector input and a connector already stored by an earlier solution
		/// that is logged in.
		/// </summary>
		private bool IsReady() { return base.Params.Input[0].SourceCount > 0 && connector != null && connector.HaveLogin(); }
		/// <summary>
		/// Schedules a solution 1 ms later whose callback expires this component without
		/// recomputing at once. State changes from menus and events therefore run through
		/// SolveInstance later.
		/// </summary>
		private void ScheduleRefresh() { OnPingDocument()?.ScheduleSolution(1, new GH_Document.GH_ScheduleDelegate((GH_Document doc) => { ExpireSolution(false); })); }
		private void OnUpdateClicked(object sender, EventArgs e) { actionFlag = Utils.ActionFlag.UPDATE; ScheduleRefresh(); }
		private void OnPushClicked(object sender, EventArgs e) { actionFlag = Utils.ActionFlag.PUSH; ScheduleRefresh(); }
		/// <summary>
		/// Sync events are ignored entirely while publishing is locked, so no receiver is stored
		/// and no solution is scheduled.
		/// </summary>
		private void HandleSync(object sender, Stream.SyncEventArgs e)
		{
			if (locked == false)
			{
				Utils.CreateLogEntry(ref log, g.dc.bqe());
				receiver = e.Receiver;
				actionFlag = Utils.ActionFlag.SYNC;
				ScheduleRefresh();
			}
		}
		/// <summary>
		/// Callback handed to PublishStream. It reports the result on the component's message and
		/// log, and it adds a remark with the configured publish limit in MB when limitReached is
		/// true, whether or not the publish succeeded.
		/// </summary>
		private void OnPublished(bool success, bool limitReached, int sent, int size, int total)
		{
			if (success)
			{
				base.Message = g.dc.bqf() + sent.ToString() + g.dc.boj() + total.ToString() + g.dc.cfk();
				Utils.CreateLogEntry(ref log, g.dc.bqh() + Utils.ConvertToMB(size) + g.dc.bqi() + sent.ToString() + g.dc.bqj() + total.ToString() + g.dc.bok());
			}
			else
			{
				base.Message = g.dc.bqk();
				Utils.CreateLogEntry(ref log, g.dc.bru());
			}
			if (limitReached) { AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, g.dc.bqm() + Utils.ConvertToMB(connector.CurrentClientConfig().PublishLimit) + g.dc.bqn()); }
		}
	}
}
