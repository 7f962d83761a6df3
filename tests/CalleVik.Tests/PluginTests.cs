/*
 * Checks the plugin assembly as a whole: its info object, and that every concrete GH_Component can
 * be created without arguments and has its own ComponentGuid. A StreamPack holding mixed stream
 * kinds must survive both Duplicate and a MessagePack round trip with each stream's concrete type
 * intact.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using MessagePack;
using CalleVik.Stream;
using Xunit;

namespace CalleVik.Tests
{
    public class PluginTests
    {
        [Fact]
        public void PluginLoadsWithItsInfoAndComponents()
        {
            var plugin = typeof(CalleVikInfo).Assembly;
            var info = new CalleVikInfo();
            Assert.NotEqual(Guid.Empty, info.Id);
            Assert.False(string.IsNullOrEmpty(info.Name));

            // Activator.CreateInstance throws for a component without a public parameterless
            // constructor, which fails the test.
            var components = plugin.GetTypes().Where(t => typeof(GH_Component).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (GH_Component)Activator.CreateInstance(t)).ToList();
            // The count pins the number of components, and distinct ComponentGuid values mean no
            // two components share an id.
            Assert.Equal(29, components.Count);
            Assert.Equal(components.Count, components.Select(c => c.ComponentGuid).Distinct().Count());
        }

        [Fact]
        public void StreamPackRoundTripsSeveralStreamKindsThroughIStream()
        {
            var pack = new StreamPack
            {
                Session = "s", Type = (byte)Utils.TypeFlag.MESH, Action = (byte)Utils.ActionFlag.INIT, Owner = "o",
                Create = new List<IStream>
                {
                    new StreamMesh { Name = 1, Vertice = new float[] { 0, 0, 0 }, Face = new[] { 0, 0, 0 } },
                    new StreamCurve { Name = 2, Point = new double[] { 1, 2, 3 } },
                    new StreamCommand { Name = 3, Command = "hi" },
                    new StreamSequence { Name = 4 },
                },
                Expire = new[] { 9 },
            };
            var duplicate = (StreamPack)pack.Duplicate();
            Assert.Equal(pack.Create, duplicate.Create);
            Assert.Equal(new[] { 9 }, duplicate.Expire);

            // Create is typed as IStream, so the concrete kinds must come back from the serialized
            // bytes alone, as the type assertions below check.
            var copy = MessagePackSerializer.Deserialize<StreamPack>(MessagePackSerializer.Serialize(pack));

            Assert.Equal(new[] { typeof(StreamMesh), typeof(StreamCurve), typeof(StreamCommand), typeof(StreamSequence) }, copy.Create.Select(s => s.GetType()));
            Assert.Equal(new[] { 1, 2, 3, 4 }, copy.Create.Select(s => s.Name));
            Assert.Equal("hi", ((StreamCommand)copy.Create[2]).Command);
            Assert.Equal(new double[] { 1, 2, 3 }, ((StreamCurve)copy.Create[1]).Point);
        }
    }
}
