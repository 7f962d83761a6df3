// Example host: does Grasshopper's part and no more. It loads CalleVik.dll, prints the plug-in info
// and its components, then places ConnectGlobal, PublishMesh and SubscribeMesh in one document.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Rhino.Geometry;

static class Program
{
	static int Main(string[] args)
	{
		// With no argument the plug-in is looked for five directories above the host's base
		// directory; a first argument replaces that path entirely, and Path.GetFullPath resolves
		// the .. segments before loading.
		var path = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../src/bin/Debug/net48/CalleVik.dll");
		var plugin = Assembly.LoadFrom(Path.GetFullPath(path));

		// First throws InvalidOperationException when no type derives from GH_AssemblyInfo, and
		// CreateInstance needs a public parameterless constructor.
		var info = (GH_AssemblyInfo)Activator.CreateInstance(plugin.GetTypes().First(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t)));
		Console.WriteLine($"{info.Name} {info.Id}\n{info.Description}\n{info.AuthorName} <{info.AuthorContact}>\n");

		// Abstract types are skipped because Activator cannot instantiate them; ordering by full
		// name keeps the listing the same from run to run.
		foreach (var type in plugin.GetTypes().Where(t => typeof(GH_Component).IsAssignableFrom(t) && !t.IsAbstract).OrderBy(t => t.FullName))
		{
			var component = (GH_Component)Activator.CreateInstance(type);
			Console.WriteLine($"{type.Name}: {component.Name} [{component.Category} / {component.SubCategory}]");
			Console.WriteLine("  in:  " + string.Join(", ", component.Params.Input.Select(p => p.Name)));
			Console.WriteLine("  out: " + string.Join(", ", component.Params.Output.Select(p => p.Name)));
		}

		// Without CALLEVIK_SERVICE set, the host stops after the listing and still returns 0.
		if (Environment.GetEnvironmentVariable("CALLEVIK_SERVICE") == null)
			return 0;

		// One document: a connector, a mesh publisher and a mesh subscriber on the same topic.
		var doc = new GH_Document();
		Instances.ActiveCanvas.Document = doc;
		var connect = Place(doc, plugin, "CalleVik.Connection.ConnectGlobal");
		var subscribe = Place(doc, plugin, "CalleVik.Subscribe.SubscribeMesh");
		var publish = Place(doc, plugin, "CalleVik.Publish.PublishMesh");
		((GH_BooleanToggle)connect.Params.Input[0].Sources[0]).Value = true;
		// Input 0 of both the publisher and the subscriber is wired to the connector's output 0,
		// while their input 1 gets persistent data instead of a wire.
		publish.Params.Input[0].AddSource(connect.Params.Output[0]);
		// The box runs from (0,0,0) to (1,2,3), so it measures 1 by 2 by 3 units, and with one
		// division per direction each side becomes a single face.
		publish.Params.Input[1].SetPersistentData(Mesh.CreateFromBox(new Box(new BoundingBox(new Point3d(0, 0, 0), new Point3d(1, 2, 3))), 1, 1, 1));
		subscribe.Params.Input[0].AddSource(connect.Params.Output[0]);
		subscribe.Params.Input[1].SetPersistentData(false);
		((GH_BooleanToggle)subscribe.Params.Input[2].Sources[0]).Value = true;

		// The sleep and the wait of up to 5000 ms give work started by this first solution time to
		// finish before the outputs are read.
		doc.NewSolution(false);
		System.Threading.Thread.Sleep(1000);
		doc.WaitForScheduledSolutions(5000);

		foreach (var component in new[] { connect, publish, subscribe })
		{
			Console.WriteLine($"\n{component.GetType().Name}: {component.Message}");
			foreach (var message in component.RuntimeMessageList)
				Console.WriteLine($"  ! {message}");
			foreach (var output in component.Params.Output)
				Console.WriteLine($"  {output.Name}: " + string.Join(" | ", output.VolatileData.AllData(true).Select(d => d.ToString())));
		}

		doc.RemoveObject(connect, false);
		return 0;
	}

	/// <summary>
	/// GetType returns null for a name that is not in the plug-in, which makes CreateInstance
	/// throw; the false passed to AddObject skips an immediate update and leaves solving to
	/// NewSolution.
	/// </summary>
	static GH_Component Place(GH_Document doc, Assembly plugin, string type)
	{
		var component = (GH_Component)Activator.CreateInstance(plugin.GetType(type));
		doc.AddObject(component, false);
		return component;
	}
}
