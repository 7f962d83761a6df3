/*
 * Holds one serializable user pose. Position, forward and upward arrays describe the viewer, and
 * an optional right and left set of the same three arrays describes two hand-held points.
 * Alongside these are a field of view, a scale and the Point, Active and Follow flags. The three
 * Mesh previews are marked IgnoreMember, so they exist only locally. CreatePreview builds them
 * from Utils template meshes. It scales each template about the world origin first and then moves
 * it onto a plane built from that pose, so each preview is a fresh duplicate and the templates
 * stay unchanged. Scale is stored here but not read by CreatePreview; the caller passes the scale
 * as an argument. The hand arrays stay null unless the sender supplies them, and CreatePreview
 * treats a non-null RightPosition as the signal that all six hand arrays are present.
 */
using MessagePack;
using Rhino.Geometry;

namespace CalleVik.Stream
{
    [MessagePackObject(false)]
    public class StreamUser : IStream
    {
        private int name;
        [Key(0)] public int Name { get { return this.name; } set { this.name = value; } }

        private float[] position = null;
        [Key(1)] public float[] Position { get { return this.position; } set { this.position = value; } }
        
        private float[] forward = null;
        [Key(2)] public float[] Forward { get { return this.forward; } set { this.forward = value; } }

        private float[] upward = null;
        [Key(3)] public float[] Upward { get { return this.upward; } set { this.upward = value; } }

        private float fov;
        /// <summary>
        /// No default is given, so this is 0 until the sender sets it.
        /// </summary>
        [Key(4)] public float FOV { get { return this.fov; } set { this.fov = value;  } }

        private bool point = false;
        [Key(5)] public bool Point { get { return this.point; } set { this.point = value; } }

        private float scale;
        [Key(6)] public float Scale { get { return this.scale; } set { this.scale = value; } }

        private bool active = true;
        /// <summary>
        /// A new user starts active, while Point and Follow start false.
        /// </summary>
        [Key(7)] public bool Active { get { return this.active; } set { this.active = value; } }

        private bool follow = false;
        [Key(8)] public bool Follow { get { return this.follow; } set { this.follow = value; } }

        private float[] rightPosition = null;
        /// <summary>
        /// All three right-hand arrays and all three left-hand arrays are used together with their
        /// viewer counterparts. Each array is read as exactly three components: x, y and z.
        /// </summary>
        [Key(9)] public float[] RightPosition { get { return this.rightPosition; } set { this.rightPosition = value; } }

        private float[] rightForward = null;
        [Key(10)] public float[] RightForward { get { return this.rightForward; } set { this.rightForward = value; } }

        private float[] rightUpward = null;
        [Key(11)] public float[] RightUpward { get { return this.rightUpward; } set { this.rightUpward = value; } }

        private float[] leftPosition = null;
        [Key(12)] public float[] LeftPosition { get { return this.leftPosition; } set { this.leftPosition = value; } }

        private float[] leftForward = null;
        [Key(13)] public float[] LeftForward { get { return this.leftForward; } set { this.leftForward = value; } }

        private float[] leftUpward = null;
        [Key(14)] public float[] LeftUpward { get { return this.leftUpward; } set { this.leftUpward = value; } }

        private int size;
        [IgnoreMember] public int Size { get { return this.size; } set { this.size = value; } }

        private Mesh preview;
        /// <summary>
        /// This is only a display helper: it is rebuilt by CreatePreview and is never sent.
        /// </summary>
        [IgnoreMember] public Mesh Preview { get { return this.preview; } set { this.preview = value; } }

        private Mesh previewRight;
        [IgnoreMember] public Mesh PreviewRight { get { return this.previewRight; } set { this.previewRight = value; } }

        private Mesh previewLeft;
        [IgnoreMember] public Mesh PreviewLeft { get { return this.previewLeft; } set { this.previewLeft = value; } }

        public void CreatePreview(float scaleIn, float receiveUnit)
        {
            // Example: a scaleIn of 2 gives 0.5, so each preview is drawn at half the template's
            // size. A scaleIn of 0 gives infinity.
            float invScale = 1.0f / scaleIn;

            this.Preview = Utils.PreviewViewerMesh.DuplicateMesh();
            // Mesh.Scale scales about the world origin, so the scaling has to happen before the
            // move. Otherwise the distance to the position would be scaled as well.
            this.Preview.Scale(invScale);

            // Only positions are converted by this ratio. The vectors and the mesh size are not,
            // so the ratio moves the preview without resizing it.
            float convertUnits = receiveUnit / Utils.UnitScale;
            // Plane.WorldZX has world Z as its first axis and world X as its second. The
            // template's Z axis is therefore turned to face the negated forward vector, and its X
            // axis to face upward, with the origin at the converted position.
            Transform orientMesh = Transform.PlaneToPlane(Plane.WorldZX, new Plane(new Point3d(this.Position[0], this.Position[1], this.Position[2]) * convertUnits, new Vector3d(this.Forward[0], this.Forward[1], this.Forward[2]) * -1, new Vector3d(this.Upward[0], this.Upward[1], this.Upward[2])));
            this.Preview.Transform(orientMesh);

            // Only RightPosition is checked. A non-null RightPosition with any other hand array
            // null throws when that array is read.
            if (this.RightPosition != null)
            {
                this.PreviewRight = Utils.PreviewControllerMesh.DuplicateMesh();
                this.PreviewLeft = Utils.PreviewControllerMesh.DuplicateMesh();

                this.PreviewRight.Scale(invScale);
                this.PreviewLeft.Scale(invScale);

                // Each hand uses the same orientation rule and the same unit conversion as the
                // viewer. The transform variable is reused, so each Transform call has to come
                // before the next assignment.
                orientMesh = Transform.PlaneToPlane(Plane.WorldZX, new Plane(new Point3d(this.RightPosition[0], this.RightPosition[1], this.RightPosition[2]) * convertUnits, new Vector3d(this.RightForward[0], this.RightForward[1], this.RightForward[2]) * -1, new Vector3d(this.RightUpward[0], this.RightUpward[1], this.RightUpward[2])));
                this.PreviewRight.Transform(orientMesh);
                orientMesh = Transform.PlaneToPlane(Plane.WorldZX, new Plane(new Point3d(this.LeftPosition[0], this.LeftPosition[1], this.LeftPosition[2]) * convertUnits, new Vector3d(this.LeftForward[0], this.LeftForward[1], this.LeftForward[2]) * -1, new Vector3d(this.LeftUpward[0], this.LeftUpward[1], this.LeftUpward[2])));
                this.PreviewLeft.Transform(orientMesh);
            }
        }
    }
}
