/*
 * Describes a titled frame given by position, forward and upward vectors, plus an action byte and
 * a duration. CreateNameHash folds all of these into Name, and AddHash can then fold in a
 * reference id or point.
 */
using System;
using Rhino.Geometry;

namespace CalleVik.Stream {
  [MessagePack.MessagePackObject()]
  public class StreamSection : IStream {
    public StreamSection() { }
    [MessagePack.Key(0)]
    public int Name { get => name; set => name = value; }
    [MessagePack.Key(1)]
    public string Title { get => title; set => title = value; }
    [MessagePack.Key(2)]
    public float[] Position { get => position; set => position = value; }
    [MessagePack.Key(3)]
    public float[] Forward { get => forward; set => forward = value; }
    [MessagePack.Key(4)]
    public float[] Upward { get => upward; set => upward = value; }
    [MessagePack.Key(5)]
    public byte Action { get => action; set => action = value; }
    [MessagePack.Key(6)]
    public float Duration { get => duration; set => duration = value; }
    [MessagePack.IgnoreMember]
    public int Size { get => size; set => size = value; }

    int name = Utils.PrimeInit; // Prevent name zero
    string title;
    /// <summary>
    /// The defaults place the frame at the origin, facing +X with +Y up.
    /// </summary>
    float[] position = new float[] { 0F, 0F, 0F }; // X Y Z
    float[] forward = new float[] { 1F, 0F, 0F }; // X Y Z
    float[] upward = new float[] { 0F, 1F, 0F }; // X Y Z
    byte action;
    float duration = 0.3F;
    int size = 1;

    /// <summary>
    /// Title must be non-null. Vector elements are folded in array order, so swapping axes changes
    /// Name.
    /// </summary>
    public void CreateNameHash() {
      Name = (Name * Utils.Prime) + Title.GetHashCode();
      for (int i = 0; i < Position.Length; i++) {
        Name = (Name * Utils.Prime) + Position[i].GetHashCode();
      }

      for (int i = 0; i < Forward.Length; i++) {
        Name = (Name * Utils.Prime) + Forward[i].GetHashCode();
      }

      for (int i = 0; i < Upward.Length; i++) {
        Name = (Name * Utils.Prime) + Upward[i].GetHashCode();
      }

      Name = (Name * Utils.Prime) + Action;
      Name = (Name * Utils.Prime) + Duration.GetHashCode();
    }

    /// <summary>
    /// Folds into the current Name, so the result depends on whether and when CreateNameHash ran.
    /// </summary>
    public void AddHash(Guid referenceId) {
      Name = (Name * Utils.Prime) + referenceId.GetHashCode();
    }

    /// <summary>
    /// Folds the coordinates in X, Y, Z order.
    /// </summary>
    public void AddHash(Point3d referencePoint) {
      Name = (Name * Utils.Prime) + referencePoint.X.GetHashCode();
      Name = (Name * Utils.Prime) + referencePoint.Y.GetHashCode();
      Name = (Name * Utils.Prime) + referencePoint.Z.GetHashCode();
    }
  }
}
