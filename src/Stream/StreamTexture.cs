/*
 * Holds one serializable texture record. There are four maps (diffuse, alpha, bump and
 * reflection), each an optional byte array at keys 2, 4, 6 and 8, and each paired with a float
 * scale at the next key. Id at key 1 can stay null, and Size is not serialized. Unlike the sound,
 * transform and view records, this class sets Name only through its property and starts it at 0.
 */
using MessagePack;

namespace CalleVik.Stream
{
    [MessagePackObject(false)]
    public class StreamTexture : IStream
    {
        private int name;
        [Key(0)] public int Name { get { return this.name; } set { this.name = value; } }

        private string id = null;
        [Key(1)] public string Id { get { return this.id; } set { this.id = value; } }

        /// <summary>
        /// Null means the map is absent. The bytes are stored and serialized as given, without any
        /// processing here.
        /// </summary>
        private byte[] diffuse = null;
        [Key(2)] public byte[] Diffuse { get { return this.diffuse; } set { this.diffuse = value; } }

        private float diffuseScale;
        [Key(3)] public float DiffuseScale { get { return this.diffuseScale; } set { this.diffuseScale = value; } }

        private byte[] alpha = null;
        [Key(4)] public byte[] Alpha { get { return this.alpha; } set { this.alpha = value; } }

        private float alphaScale;
        [Key(5)] public float AlphaScale { get { return this.alphaScale; } set { this.alphaScale = value; } }

        private byte[] bump = null;
        [Key(6)] public byte[] Bump { get { return this.bump; } set { this.bump = value; } }

        private float bumpScale;
        [Key(7)] public float BumpScale { get { return this.bumpScale; } set { this.bumpScale = value; } }

        private byte[] reflection = null;
        [Key(8)] public byte[] Reflection { get { return this.reflection; } set { this.reflection = value; } }

        private float reflectionScale;
        [Key(9)] public float ReflectionScale { get { return this.reflectionScale; } set { this.reflectionScale = value; } }

        private int size;
        [IgnoreMember] public int Size { get { return this.size; } set { this.size = value; } }
    }
}
