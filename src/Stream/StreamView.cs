/*
 * Holds one serializable saved view: a title, position, forward and upward arrays, a field of
 * view, a scale, an action byte and a duration. FOV defaults to 60, Scale to 1 and Duration to
 * 0.3. CreatePreview places a copy of Utils.PreviewViewerMesh on the view pose. Unlike StreamUser,
 * it does not scale the mesh or convert units, and it uses the stored position as it is. Name
 * starts at Utils.PrimeInit. CreateNameHash folds the title, every array component, FOV, Scale,
 * Action and Duration into it by multiplying by Utils.Prime and adding each hash. The AddHash
 * overloads can fold in a reference Guid or point afterwards. Every step builds on the current
 * Name, so the order and number of calls decide the final value.
 */
using MessagePack;
using Rhino.Geometry;

namespace CalleVik.Stream
{
    [MessagePackObject(false)]
    public class StreamView : IStream
    {
        private int name = Utils.PrimeInit;
        [Key(0)] public int Name { get { return this.name; } set { this.name = value; } }

        private string title;
        [Key(1)] public string Title { get { return this.title; } set { this.title = value; } }

        private float[] position = null;
        /// <summary>
        /// The position, forward and upward arrays stay null until assigned. Both CreatePreview and
        /// CreateNameHash dereference all three.
        /// </summary>
        [Key(2)] public float[] Position { get { return this.position; } set { this.position = value; } }

        private float[] forward = null;
        [Key(3)] public float[] Forward { get { return this.forward; } set { this.forward = value; } }

        private float fov = 60f;
        [Key(4)] public float FOV { get { return this.fov; } set { this.fov = value; } }

        private float scale = 1.0f;
        [Key(5)] public float Scale { get { return this.scale; } set { this.scale = value; } }

        private float[] upward = null;
        [Key(6)] public float[] Upward { get { return this.upward; } set { this.upward = value; } }

        private byte action = 0;
        [Key(7)] public byte Action { get { return this.action; } set { this.action = value; } }

        private float duration = 0.3f;
        [Key(8)] public float Duration { get { return this.duration; } set { this.duration = value; } }

        private int size;
        [IgnoreMember] public int Size { get { return this.size; } set { this.size = value; } }

        private Mesh preview;
        /// <summary>
        /// This field is local only: it is not serialized, and it is replaced whenever
        /// CreatePreview runs.
        /// </summary>
        [IgnoreMember] public Mesh Preview { get { return this.preview; } set { this.preview = value;  } }

        public void CreatePreview()
        {
            Mesh preview = Utils.PreviewViewerMesh.DuplicateMesh();
            // This uses the same orientation rule as StreamUser: the template's world Z axis goes
            // to the negated forward vector and its world X axis goes to upward.
            Transform orientMesh = Transform.PlaneToPlane(Plane.WorldZX, new Plane(new Point3d(this.Position[0], this.Position[1], this.Position[2]), new Vector3d(this.Forward[0], this.Forward[1], this.Forward[2]) * -1, new Vector3d(this.Upward[0], this.Upward[1], this.Upward[2])));
            preview.Transform(orientMesh);

            // The transformed mesh is assigned only after it is finished, so Preview never holds a
            // partly transformed mesh.
            this.Preview = preview;
        }

        // View name, used for comparison
        public void CreateNameHash()
        {
            // A null Title throws here, before any array is read.
            this.Name = this.Name * Utils.Prime + this.Title.GetHashCode();

            // Each array component adds one step. Three-element position, forward and upward
            // arrays add nine steps between the title and FOV.
            for (int i = 0; i < this.Position.Length; i++) this.Name = this.Name * Utils.Prime + this.Position[i].GetHashCode();
            for (int i = 0; i < this.Forward.Length; i++) this.Name = this.Name * Utils.Prime + this.Forward[i].GetHashCode();
            for (int i = 0; i < this.Upward.Length; i++) this.Name = this.Name * Utils.Prime + this.Upward[i].GetHashCode();
            this.Name = this.Name * Utils.Prime + this.FOV.GetHashCode();
            this.Name = this.Name * Utils.Prime + this.Scale.GetHashCode();

            // The byte is added as its own value.
            this.Name = this.Name * Utils.Prime + this.Action;
            this.Name = this.Name * Utils.Prime + this.Duration.GetHashCode();
        }

        public void AddHash(System.Guid referenceId)
        {
            // This adds one more step on top of the current Name, so a name built with a reference
            // only matches another built with the same reference in the same order.
            this.Name = this.Name * Utils.Prime + referenceId.GetHashCode();
        }

        public void AddHash(Point3d referencePoint)
        {
            // The X, Y and Z coordinates are folded in that order.
            this.Name = this.Name * Utils.Prime + referencePoint.X.GetHashCode();
            this.Name = this.Name * Utils.Prime + referencePoint.Y.GetHashCode();
            this.Name = this.Name * Utils.Prime + referencePoint.Z.GetHashCode();
        }
    }
}
