/*
 * Material description serialized with MessagePack: an Id, colour arrays, reflection and
 * transparency values, a Texture byte with per-channel texture scales, and IOR. Name starts at
 * Utils.PrimeInit, but nothing here folds values into it.
 */
using MessagePack;

namespace CalleVik.Stream {
  [MessagePackObject]
  public class StreamMaterial : IStream {
    // Portable Properties
    [Key(0)] public int Name { get; set; } = Utils.PrimeInit;
    [Key(1)] public string Id { get; set; }
    /// <summary>
    /// Diffuse, Emission and TransmissionColor have no length fixed here and stay null unless
    /// assigned.
    /// </summary>
    [Key(2)] public float[] Diffuse { get; set; }
    [Key(3)] public float Transparency { get; set; }
    [Key(4)] public float Reflection { get; set; }
    [Key(5)] public float Glossiness { get; set; }
    [Key(6)] public float ReflectionGlossiness { get; set; }
    [Key(7)] public float[] Emission { get; set; }
    [Key(8)] public byte Texture { get; set; }
    [Key(9)] public float TextureDiffuseScale { get; set; }
    [Key(10)] public float TextureAlphaScale { get; set; }
    [Key(11)] public float TextureBumpScale { get; set; }
    [Key(12)] public float TextureReflectionScale { get; set; }

    /// <summary>
    /// IOR defaults to 1.0, while the other floats default to zero.
    /// </summary>
    [Key(13)] public float IOR { get; set; } = 1.0f;
    [Key(14)] public float[] TransmissionColor { get; set; }

    // Nonserializable Properties
    [IgnoreMember] public int Size { get; set; }

    public StreamMaterial() {
    }
  }
}
