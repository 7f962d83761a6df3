/*
 * Holds one serializable sound source: an audio id, an optional file path, a position, maximum and
 * minimum values and an action byte. Name starts at Utils.PrimeInit and serves as a running hash.
 * CreateNameHash folds every serialized field into it, and the AddHash overloads fold in a
 * reference Guid or point afterwards. Each step multiplies the current Name by Utils.Prime and
 * adds one hash, so the result depends on the order of the calls and on Name's value beforehand.
 * Calling a method twice folds the same values in again.
 */
using System.Security.Cryptography;
using MessagePack;
using Rhino.Geometry;

namespace CalleVik.Stream
{
    [MessagePackObject(false)]
    public class StreamSound : IStream
    {
        /// <summary>
        /// The seed for the running hash; a Name that does not start here gives a different result
        /// for the same fields.
        /// </summary>
        private int name = Utils.PrimeInit;

        [Key(0)] public int Name { get { return this.name; } set { this.name = value; } }

        private int audio = 0;
        [Key(1)] public int Audio { get { return this.audio; } set { this.audio = value; } }

        private string path = null;
        [Key(2)] public string Path { get { return this.path; } set { this.path = value; } }

        /// <summary>
        /// Three components by default, and CreateNameHash folds in as many components as the array
        /// holds.
        /// </summary>
        private double[] position = new double[3];
        [Key(3)] public double[] Position { get { return this.position; } set { this.position = value; } }

        private float maximum = 10.0f;
        [Key(4)] public float Maximum { get { return this.maximum; } set { this.maximum = value; } }

        private float minimum = 5.0f;
        [Key(5)] public float Minimum { get { return this.minimum; } set { this.minimum = value; } }

        private byte action;
        [Key(6)] public byte Action { get { return this.action; } set { this.action = value; } }

        private int size = 1;
        [IgnoreMember] public int Size { get { return this.size; } set { this.size = value; } }

        [IgnoreMember] public string Dot = "Sound";

        public void CreateNameHash()
        {
            // Hashing starts with the current Name, so the first step gives Name = PrimeInit *
            // Prime + Audio when Name still holds its initial value. In C#'s default unchecked
            // context, products that overflow int wrap around.
            this.Name = this.Name * Utils.Prime + this.Audio;
            // A null Path adds no step, so the hash does not change for a missing path.
            if (this.Path != null) this.Name = this.Name * Utils.Prime + this.Path.GetHashCode();

            for (int i = 0; i < this.Position.Length; i++) this.Name = this.Name * Utils.Prime + this.Position[i].GetHashCode();

            this.Name = this.Name * Utils.Prime + this.Maximum.GetHashCode();
            this.Name = this.Name * Utils.Prime + this.Minimum.GetHashCode();

            // The byte is widened to int and added directly, without GetHashCode.
            this.Name = this.Name * Utils.Prime + this.Action;
        }

        public void AddHash(System.Guid referenceId)
        {
            // Changes Name whenever it is called, so callers that compare names need to apply the
            // same references in the same order.
            this.Name = this.Name * Utils.Prime + referenceId.GetHashCode();
        }

        public void AddHash(Point3d referencePoint)
        {
            // The X, Y and Z coordinates are folded in that order, one multiply-and-add each.
            this.Name = this.Name * Utils.Prime + referencePoint.X.GetHashCode();
            this.Name = this.Name * Utils.Prime + referencePoint.Y.GetHashCode();
            this.Name = this.Name * Utils.Prime + referencePoint.Z.GetHashCode();
        }
    }
}
