// Stand-in for Grasshopper's document (GH_Document), not the real library: holds objects, solves
// the expired ones in order (upstream first), and runs scheduled callbacks on a timer thread
// followed by a new solution.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Grasshopper.Kernel
{
	public class GH_Document
	{
		public delegate void GH_ScheduleDelegate(GH_Document doc);

		private readonly List<IGH_DocumentObject> objects = new List<IGH_DocumentObject>();
		private readonly object solveLock = new object();
		private readonly object scheduleLock = new object();
		private readonly List<GH_ScheduleDelegate> queue = new List<GH_ScheduleDelegate>();
		private bool solutionRequested;
		private int pending;

		public GH_Document()
		{
			if (Instances.ActiveCanvas.Document == null) Instances.ActiveCanvas.Document = this;
		}

		/// <summary>Raised after every solution, on the thread that ran it.</summary>
		public event EventHandler SolutionEnd;

		public ReadOnlyCollection<IGH_DocumentObject> Objects
		{
			get { lock (objects) return objects.ToList().AsReadOnly(); }
		}

		public int ObjectCount { get { lock (objects) return objects.Count; } }

		public bool AddObject(IGH_DocumentObject obj, bool update) => AddObject(obj, update, -1);

		public bool AddObject(IGH_DocumentObject obj, bool update, int index)
		{
			if (obj == null) return false;
			lock (objects)
			{
				if (objects.Contains(obj)) return false;
				if (index < 0 || index > objects.Count) objects.Add(obj);
				else objects.Insert(index, obj);
			}
			if (obj is GH_DocumentObject d)
			{
				d.document = this;
				d.expired = false;
				d.Expire();
			}
			obj.AddedToDocument(this);
			if (update) NewSolution(false);
			return true;
		}

		/// <summary>Removes the object and its wires.</summary>
		public bool RemoveObject(IGH_DocumentObject obj, bool update)
		{
			lock (objects) if (!objects.Remove(obj)) return false;
			obj.RemovedFromDocument(this);
			if (obj is GH_DocumentObject d)
			{
				foreach (IGH_Param p in d.InputParams()) p.RemoveAllSources();
				foreach (IGH_Param p in d.OutputParams())
					foreach (IGH_Param r in p.Recipients) r.RemoveSource(p);
				d.document = null;
			}
			if (update) NewSolution(false);
			return true;
		}

		public IGH_DocumentObject FindObject(Guid instanceGuid)
		{
			lock (objects) return objects.FirstOrDefault(o => o.InstanceGuid == instanceGuid);
		}

		/// <summary>Solves every expired object (all of them when expireAllObjects), upstream first.</summary>
		public void NewSolution(bool expireAllObjects)
		{
			lock (solveLock)
			{
				List<IGH_DocumentObject> list;
				lock (objects) list = objects.ToList();
				if (expireAllObjects)
					foreach (GH_DocumentObject d in list.OfType<GH_DocumentObject>()) d.expired = true;
				var visiting = new HashSet<GH_DocumentObject>();
				foreach (GH_DocumentObject d in list.OfType<GH_DocumentObject>()) Solve(d, visiting);
			}
			SolutionEnd?.Invoke(this, EventArgs.Empty);
		}

		private void Solve(GH_DocumentObject obj, HashSet<GH_DocumentObject> visiting)
		{
			if (!obj.expired || obj.document != this || !visiting.Add(obj)) return;
			foreach (IGH_Param input in obj.InputParams())
				foreach (IGH_Param source in input.Sources)
				{
					GH_DocumentObject upstream = GH_DocumentObject.OwnerOf(source);
					if (upstream != null && upstream.document == this) Solve(upstream, visiting);
					else if (upstream != obj) source.CollectData();
				}
			obj.ComputeData();
			obj.expired = false;
		}

		/// <summary>
		/// Queues the callback; after delay ms (or after the running solution) all queued callbacks
		/// run, then a new solution of the expired objects.
		/// </summary>
		public void ScheduleSolution(int delay, GH_ScheduleDelegate callback)
		{
			lock (scheduleLock)
			{
				if (callback != null) queue.Add(callback);
				solutionRequested = true;
				pending++;
			}
			Task.Delay(Math.Max(delay, 0)).ContinueWith(_ => RunScheduled());
		}

		public void ScheduleSolution(int delay) => ScheduleSolution(delay, null);

		private void RunScheduled()
		{
			try
			{
				lock (solveLock)
				{
					List<GH_ScheduleDelegate> batch;
					lock (scheduleLock)
					{
						if (!solutionRequested) return;
						solutionRequested = false;
						batch = queue.ToList();
						queue.Clear();
					}
					foreach (GH_ScheduleDelegate callback in batch)
					{
						try
						{
							callback(this);
						}
						catch (Exception ex)
						{
							Console.Error.WriteLine("Scheduled callback failed: " + ex);
						}
					}
					NewSolution(false);
				}
			}
			finally
			{
				lock (scheduleLock)
				{
					pending--;
					Monitor.PulseAll(scheduleLock);
				}
			}
		}

		/// <summary>True while a scheduled solution is waiting or running.</summary>
		public bool HasPendingSolutions { get { lock (scheduleLock) return pending > 0; } }

		/// <summary>
		/// Blocks until every scheduled solution (including ones scheduled meanwhile) has run, or the
		/// timeout passes. Returns false on timeout. Don't call it from inside a solution.
		/// </summary>
		public bool WaitForScheduledSolutions(int timeoutMilliseconds = 10000)
		{
			DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
			lock (scheduleLock)
			{
				while (pending > 0)
				{
					int left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
					if (left <= 0) return false;
					Monitor.Wait(scheduleLock, left);
				}
			}
			return true;
		}
	}
}
