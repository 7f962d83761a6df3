/*
 * Carries one animation record as a MessagePack object: position, forward and up vectors, field of
 * view, content scale values, a scale, an action code, a duration and a content string. The
 * integer keys fix each member's slot in the packed data. CreateNameHash folds every keyed field
 * except Name into Name, starting from Name's current value. The AddHash overloads can then fold
 * in a Guid or a point, so the final Name depends on the order of these calls.
 */
using System;
using MessagePack;

namespace CalleVik.Stream
{
  /// <summary>
  /// Stream Animation Object
  /// </summary>
  [MessagePackObjectAttribute]
  public class StreamAnimation : IStream
  {
    [Key(0)]
    //Unique name
    public int Name { get => name; set => name = value; }
    /// <summary>
    /// Starts at Utils.PrimeInit and is the running value that every hash method multiplies and
    /// adds onto.
    /// </summary>
    int name = Utils.PrimeInit;

    [Key(1)]
    //Title
    public string Title { get => title; set => title = value; }
    string title = CalleVikRes.Animation;

    [Key(2)]
    //Position 3
    public float[] Position { get => position; set => position = value; }
    float[] position;

    [Key(3)]
    //Forward vector 3
    public float[] Forward { get => forward; set => forward = value; }
    float[] forward;

    [Key(4)]
    //Upward vector 3
    public float[] Upward { get => upward; set => upward = value; }
    float[] upward;

    [Key(5)]
    //Field of view
    public float[] FOV { get => fov; set => fov = value; }
    float[] fov;

    [Key(6)]
    //Content scale values
    public float[] ContentScale { get => contentScale; set => contentScale = value; }
    float[] contentScale;

    [Key(7)]
    //Content scale
    public float Scale { get => scale; set => scale = value; }
    float scale = 1F;

    [Key(8)]
    //Action
    public byte Action { get => action; set => action = value; }
    byte action = 0;

    [Key(9)]
    //Animation playback duration
    public float Duration { get => duration; set => duration = value; }
    float duration = 0.3F;

    [Key(10)]
    //Content
    public string Content { get => content; set => content = value; }
    string content;

    /// <summary>
    /// Marked IgnoreMember, so it is never packed with the other keys.
    /// </summary>
    [IgnoreMember]
    public int Size { get => size; set => size = value; }
    int size;

    public StreamAnimation()
    {
    }

    /// <summary>
    /// Create unique name based on animation content
    /// </summary>
    public void CreateNameHash()
    {
      // Each step is Name = Name * Prime + h, so field order matters. From a start n with title
      // hash t, Name becomes n*Prime + t before the first position value is folded in. Title and
      // all five arrays must be non-null here, or the access throws.
      Name = (Name * Utils.Prime + Title.GetHashCode());
      for (int i = 0; i < Position.Length; i++)
        Name = (Name * Utils.Prime + Position[i].GetHashCode());
      for (int i = 0; i < Forward.Length; ++i)
        Name = (Name * Utils.Prime) + Forward[i].GetHashCode();
      for (int i = 0; i < Upward.Length; ++i)
        Name = (Name * Utils.Prime) + Upward[i].GetHashCode();
      for (int i = 0; i < FOV.Length; ++i)
        Name = (Name * Utils.Prime) + FOV[i].GetHashCode();
      for (int i = 0; i < ContentScale.Length; ++i)
        Name = (Name * Utils.Prime) + ContentScale[i].GetHashCode();
      Name = (Name * Utils.Prime) + Scale.GetHashCode();
      Name = (Name * Utils.Prime) + Action;
      Name = (Name * Utils.Prime) + Duration.GetHashCode();
      // Content is the only member allowed to be null; it is then left out instead of throwing.
      if (Content != null)
        Name = (Name * Utils.Prime) + Content.GetHashCode();
    }

    /// <summary>
    /// Add GUID to unique name
    /// </summary>
    /// <param name="referenceId"></param>
    public void AddHash(Guid referenceId)
    {
      // Folds the Guid in on top of whatever Name already holds, so calling this twice changes
      // Name twice.
      Name = (Name * Utils.Prime) + referenceId.GetHashCode();
    }

    /// <summary>
    /// Add Point3d to unique name
    /// </summary>
    /// <param name="referencePoint"></param>
    public void AddHash(Rhino.Geometry.Point3d referencePoint)
    {
      // X, Y and Z are folded in that order, so swapping coordinates gives a different name.
      Name = (Name * Utils.Prime) + referencePoint.X.GetHashCode();
      Name = (Name * Utils.Prime) + referencePoint.Y.GetHashCode();
      Name = (Name * Utils.Prime) + referencePoint.Z.GetHashCode();
    }
  }
}
