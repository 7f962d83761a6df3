/*
 * Viewer control state serialized with MessagePack: locking, loading, clearing, camera pose,
 * display toggles, weather and location settings, origin placement, background and a list of
 * content packs. Keys 0 to 27 fix the serialized order, while Size and the Preview mesh stay
 * local. CreatePreview places a copy of a template viewer mesh at the camera pose. CreateNameHash
 * folds the settings and the names of the content items into Name.
 */
using MessagePack;
using System.Collections.Generic;
using Rhino.Geometry;

namespace CalleVik.Stream {
  [MessagePackObject]
  public class StreamControl : IStream {
    // Portable Properties
    [Key(0)] public int Name { get; set; } = Utils.PrimeInit;
    [Key(1)] public bool Lock { get; set; }
    [Key(2)] public string Load { get; set; }
    [Key(3)] public bool Clear { get; set; }
    [Key(4)] public float Scale { get; set; } = 1.0f;
    [Key(5)] public bool Follow { get; set; }
    [Key(6)] public float[] Position { get; set; }
    [Key(7)] public float[] Forward { get; set; }
    [Key(8)] public float[] Upward { get; set; }
    [Key(9)] public bool Fly { get; set; }
    [Key(10)] public bool Grid { get; set; } = true;
    [Key(11)] public bool Origin { get; set; } = true;
    [Key(12)] public float FOV { get; set; }
    [Key(13)] public float TOD { get; set; } = 10.0f;
    [Key(14)] public int Weather { get; set; }
    [Key(15)] public int Year { get; set; } = 2020;
    [Key(16)] public int TOY { get; set; } = 100;
    [Key(17)] public bool Daylight { get; set; }
    [Key(18)] public float Latitude { get; set; } = 56.16226f;
    [Key(19)] public float Longtitude { get; set; } = 10.215382f;
    [Key(20)] public string Title { get; set; }
    [Key(21)] public float Duration { get; set; } = 60.0f;
    [Key(22)] public IList<StreamPack> Content { get; set; }
    [Key(23)] public bool Label { get; set; } = true;
    [Key(24)] public float[] OriginPosition { get; set; } = new float[3] { 0.0f, 0.0f, 0.0f };
    [Key(25)] public float[] OriginRotation { get; set; } = new float[3] { 0.0f, 0.0f, 90.0f };
    [Key(26)] public bool Background { get; set; }
    [Key(27)] public int[] BackgroundColor { get; set; } = new int[3] { 200, 125, 0 };

    // Nonserializable Properties
    [IgnoreMember] public int Size { get; set; }
    [IgnoreMember] public Mesh Preview { get; set; }

    public StreamControl() {
    }

    /// <summary>
    /// MemberwiseClone is shallow, so the arrays, the Content list and the Preview mesh are shared
    /// with the original; writing into Position[0] of the clone also changes the source.
    /// </summary>
    public StreamControl Clone() {
      return (StreamControl)MemberwiseClone();
    }

    /// <summary>
    /// Without Position or Forward there is no pose, so any previous Preview is cleared. Otherwise
    /// the template mesh is duplicated so the shared template stays untouched. The copy is then
    /// mapped from the world ZX plane onto a plane at Position whose x axis is the reversed Forward
    /// and whose y axis is Upward.
    /// </summary>
    public void CreatePreview() {
      if (Position == null || Forward == null) {
        Preview = null;
        return;
      }

      Mesh previewViewer = Utils.PreviewViewerMesh.DuplicateMesh();
      Transform orientMesh = Transform.PlaneToPlane(Plane.WorldZX,
                                                    new Plane(new Point3d(Position[0], Position[1], Position[2]),
                                                              new Vector3d(Forward[0], Forward[1], Forward[2]) * -1.0,
                                                              new Vector3d(Upward[0], Upward[1], Upward[2])));
      previewViewer.Transform(orientMesh);
      Preview = previewViewer;
    }

    /// <summary>
    /// Booleans add a distinct constant only when false, floats and arrays are multiplied in with
    /// Utils.Prime, and Weather, Year and TOY are simply added. Name is not reset first, so the
    /// result depends on its starting value and repeated calls keep changing it.
    /// </summary>
    public void CreateNameHash() {
      Name = Name + (Lock ? 0 : 3);
      if (Load != null) {
        Name = Name * Utils.Prime + Load.GetHashCode();
      }

      Name = Name + (Clear ? 0 : 13);
      Name = Name * Utils.Prime + Scale.GetHashCode();
      Name = Name + (Follow ? 0 : 23);
      if (Position != null) {
        for (int i = 0; i < Position.Length; ++i) {
          Name = Name * Utils.Prime + Position[i].GetHashCode();
        }
      }

      if (Forward != null) {
        for (int i = 0; i < Forward.Length; ++i) {
          Name = Name * Utils.Prime + Forward[i].GetHashCode();
        }
      }

      if (Upward != null) {
        for (int i = 0; i < Upward.Length; ++i) {
          Name = Name * Utils.Prime + Upward[i].GetHashCode();
        }
      }

      Name = Name + (Fly ? 0 : 43);
      Name = Name + (Grid ? 0 : 53);
      Name = Name + (Origin ? 0 : 73);
      Name = Name * Utils.Prime + FOV.GetHashCode();
      Name = Name * Utils.Prime + TOD.GetHashCode();
      Name += Weather;
      Name += Year;
      Name += TOY;
      Name = Name + (Daylight ? 0 : 83);
      Name = Name * Utils.Prime + Latitude.GetHashCode();
      Name = Name * Utils.Prime + Longtitude.GetHashCode();
      Name = Name * Utils.Prime + Duration.GetHashCode();
      // Each created item adds its Name, and each pack whose Create is null or empty adds 1. For a
      // pack with items named 5 and 7 plus one empty pack, Name grows by 13 whatever the pack
      // order.
      if (Content != null && Content.Count > 0) {
        foreach (StreamPack pack in Content) {
          if (pack.Create != null && pack.Create.Count > 0) {
            foreach (IStream content in pack.Create) {
              Name += content.Name;
            }
          } else {
            ++Name;
          }
        }
      }

      Name = Name + (Label ? 0 : 103);
      if (OriginPosition != null) {
        for (int i = 0; i < OriginPosition.Length; ++i) {
          Name = Name * Utils.Prime + OriginPosition[i].GetHashCode();
        }
      }

      if (OriginRotation != null) {
        for (int i = 0; i < OriginRotation.Length; ++i) {
          Name = Name * Utils.Prime + OriginRotation[i].GetHashCode();
        }
      }

      Name = Name + (Background ? 0 : 113);
      if (BackgroundColor != null) {
        for (int i = 0; i < BackgroundColor.Length; ++i) {
          // Colour components go in as raw ints rather than through GetHashCode.
          Name = Name * Utils.Prime + BackgroundColor[i];
        }
      }
    }
  }
}
