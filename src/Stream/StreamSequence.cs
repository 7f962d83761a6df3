/*
 * Holds one serializable sequence record. MessagePack writes Name, Title, StepTime, the per-step
 * RealTime values, the Step list of StreamPack entries and the Action byte under integer keys 0 to
 * 5, and does not write Size. Title starts as "Default" and Size as 1, while RealTime and Step
 * start null until assigned.
 */
using System.Collections.Generic;
using MessagePack;

namespace CalleVik.Stream
{
    /// <summary>
    /// With the flag false, MessagePack matches members by their Key indices rather than by
    /// property names, so changing an index changes the wire layout.
    /// </summary>
    [MessagePackObject(false)]
    public class StreamSequence : IStream
    {
        private int name;
        [Key(0)] public int Name { get { return this.name; } set { this.name = value; } }

        private string title = "Default";
        [Key(1)] public string Title { get { return this.title; } set { this.title = value; } }

        private int stepTime = 0;
        [Key(2)] public int StepTime { get { return this.stepTime; } set { this.stepTime = value; } }

        private List<int> realTime;
        [Key(3)] public List<int> RealTime { get { return this.realTime; } set { this.realTime = value; } }

        private List<StreamPack> step;
        [Key(4)] public List<StreamPack> Step { get { return this.step; } set { this.step = value; } }

        private byte action;
        [Key(5)] public byte Action { get { return this.action; } set { this.action = value; } }

        private int size = 1;
        [IgnoreMember] public int Size { get { return this.size; } set { this.size = value; } }
    }
}
