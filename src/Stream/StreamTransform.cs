/*
 * Holds one serializable transform command: a float matrix, a content string, an action byte, a
 * duration and an item number. Name starts at Utils.PrimeInit, and GenerateNameHash folds every
 * serialized field into it by repeatedly multiplying by Utils.Prime and adding a field hash.
 * Action defaults to 224 and Duration to 0, and Size is not serialized.
 */
using MessagePack;

namespace CalleVik.Stream
{
    [MessagePackObject(false)]
    public class StreamTransform : IStream
    {
        private int name = Utils.PrimeInit;

        [Key(0)] public int Name { get { return this.name; } set { this.name = value; } }

        private float[] matrix = null;
        [Key(1)] public float[] Matrix { get { return this.matrix; } set { this.matrix = value; } }

        private string content;
        [Key(2)] public string Content { get { return this.content; } set { this.content = value; } }

        private byte action = 224;
        [Key(3)] public byte Action { get { return this.action; } set { this.action = value; } }

        private float duration = 0;
        [Key(4)] public float Duration { get { return this.duration; } set { this.duration = value; } }

        private int item;
        [Key(5)] public int Item { get { return this.item; } set { this.item = value; } }

        private int size;
        [IgnoreMember] public int Size { get { return this.size; } set { this.size = value; } }

        // Transform command name, used for comparison
        public void GenerateNameHash()
        {
            // Matrix and Content have to be assigned first, because a null for either throws here.
            // Each matrix element adds one step, so a 16-element matrix contributes 16 steps
            // before Content.
            for (int i = 0; i < this.Matrix.Length; i++) this.Name = this.Name * Utils.Prime + this.Matrix[i].GetHashCode();
            this.Name = this.Name * Utils.Prime + this.Content.GetHashCode();
            // A byte's hash is its own value, so this step adds the same as adding Action
            // directly.
            this.Name = this.Name * Utils.Prime + this.Action.GetHashCode();
            this.Name = this.Name * Utils.Prime + this.Duration.GetHashCode();
            this.Name = this.Name * Utils.Prime + this.Item.GetHashCode();
        }
    }
}
