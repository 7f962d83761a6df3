using MessagePack;

namespace CalleVik.Stream
{
    /// <summary>
    /// A record inside a StreamPack. The union keys follow the pack type numbers (Utils.TypeFlag,
    /// 5 command, 17 texture, 18 sequence) and are part of the wire layout.
    /// </summary>
    [Union(0, typeof(StreamUser))]
    [Union(1, typeof(StreamMesh))]
    [Union(2, typeof(StreamCurve))]
    [Union(3, typeof(StreamPointCloud))]
    [Union(4, typeof(StreamMaterial))]
    [Union(5, typeof(StreamCommand))]
    [Union(6, typeof(StreamView))]
    [Union(7, typeof(StreamSection))]
    [Union(8, typeof(StreamTransform))]
    [Union(9, typeof(StreamAnimation))]
    [Union(10, typeof(StreamAudio))]
    [Union(11, typeof(StreamSound))]
    [Union(12, typeof(StreamControl))]
    [Union(13, typeof(StreamParameter))]
    [Union(14, typeof(StreamReference))]
    [Union(15, typeof(StreamAsset))]
    [Union(16, typeof(StreamScenario))]
    [Union(17, typeof(StreamTexture))]
    [Union(18, typeof(StreamSequence))]
    public interface IStream
    {
        int Name { get; set; }
        int Size { get; set; }
    }
}
