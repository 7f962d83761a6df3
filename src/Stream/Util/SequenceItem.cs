/*
 * Wraps a StreamSequence and exposes its fields as flat properties, plus an Output flag and a
 * Remove label held only by the wrapper. Reads and writes go straight through to the wrapped
 * sequence, so the wrapper keeps no copy of the sequence's own state. Duration is computed on
 * every read: from the step count times StepTime when StepTime is positive, and from the sum of
 * RealTime otherwise. The Play, Replay, Reverse, Return and Clear flags each map to one bit index
 * of the sequence's Action byte through Utils.GetByteSetting and Utils.SetByteSetting.
 */
namespace CalleVik.Stream.Util
{
    public class SequenceItem
    {
        private bool output;
        public bool Output { get { return this.output; } set { this.output = value; } }
        /// <summary>
        /// This field is public and can be replaced. Every forwarding property dereferences it, so
        /// it has to be non-null.
        /// </summary>
        public StreamSequence StreamSequence;
        public string Title { get { return StreamSequence.Title; } set { StreamSequence.Title = value; } }
        /// <summary>
        /// Negative values are clamped to 0, which switches Duration to the RealTime sum.
        /// </summary>
        public int StepTime { get { return StreamSequence.StepTime; } set { StreamSequence.StepTime = value > 0 ? value : 0; } }

        public string Duration
        {
            get
            {
                if (StreamSequence.StepTime > 0)
                {
                    // Example: 120 steps at a StepTime of 50 give 6000 ms, shown as "00:00:06:00".
                    // The Step list has to be non-null here.
                    System.TimeSpan timeSpan = new System.TimeSpan(0, 0, 0, 0, StreamSequence.Step.Count * StreamSequence.StepTime);
                    // TimeSpan.Hours drops whole days, so totals of 24 hours or more wrap. D2 pads
                    // milliseconds to at least two digits, so 250 ms is shown as "250".
                    return string.Format("{0:D2}:{1:D2}:{2:D2}:{3:D2}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds);
                }
                else
                {
                    int totalMilliSeconds = 0;
                    // Here RealTime has to be non-null. An empty list gives "00:00:00:00".
                    foreach(int step in StreamSequence.RealTime) totalMilliSeconds += step;
                    System.TimeSpan timeSpan = new System.TimeSpan(0, 0, 0, 0, totalMilliSeconds);
                    return string.Format("{0:D2}:{1:D2}:{2:D2}:{3:D2}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds);
                }
            }
        }

        public int Steps { get { return StreamSequence.Step.Count; } }

        public bool Play { get { return Utils.GetByteSetting(StreamSequence.Action, 0); } set { StreamSequence.Action = Utils.SetByteSetting(StreamSequence.Action, 0, value); } }
        /// <summary>
        /// Replay, Return and Clear first overwrite Action with 1, discarding any other bits it
        /// held, and then apply their own bit. Play and Reverse change only their own bit in the
        /// existing byte.
        /// </summary>
        public bool Replay { get { return Utils.GetByteSetting(StreamSequence.Action, 1); } set { StreamSequence.Action = 1; StreamSequence.Action = Utils.SetByteSetting(StreamSequence.Action, 1, value); } }
        public bool Reverse { get { return Utils.GetByteSetting(StreamSequence.Action, 2); } set { StreamSequence.Action = Utils.SetByteSetting(StreamSequence.Action, 2, value); } }
        public bool Return { get { return Utils.GetByteSetting(StreamSequence.Action, 3); } set { StreamSequence.Action = 1; StreamSequence.Action = Utils.SetByteSetting(StreamSequence.Action, 3, value); } }
        public bool Clear { get { return Utils.GetByteSetting(StreamSequence.Action, 4); } set { StreamSequence.Action = 1; StreamSequence.Action = Utils.SetByteSetting(StreamSequence.Action, 4, value); } }

        private string remove = "Remove";
        public string Remove { get { return this.remove; } set { this.remove = value; } }

        /// <summary>
        /// Output defaults to false. The sequence is stored as a reference, so edits made through
        /// this item change the same object the caller holds.
        /// </summary>
        public SequenceItem(StreamSequence streamSequence, bool output = false)
        {
            this.Output = output;
            this.StreamSequence = streamSequence;
        }
    }
}
