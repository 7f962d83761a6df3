/*
 * Carries a point cloud as flat double triples with optional colors. Create rebuilds a Rhino
 * PointCloud scaled by receiveUnit / Utils.UnitScale, and CreateNameHash folds points and colors
 * into Name.
 */
using Rhino.Geometry;

namespace CalleVik.Stream {
  [MessagePack.MessagePackObject()]
  public class StreamPointCloud : IStream {
    [MessagePack.Key(0)]
    public int Name { get => name; set => name = value; }
    [MessagePack.Key(1)]
    public double[] Point { get => point; set => this.point = value; }
    [MessagePack.Key(2)]
    public int[] Color { get => color; set => color = value; }
    [MessagePack.Key(3)]
    public double[] Normal { get => normal; set => normal = value; }
    [MessagePack.IgnoreMember]
    public int Size { get => size; set => size = value; }
    [MessagePack.IgnoreMember]
    public PointCloud Geometry { get => geometry; set => geometry = value; }

    int name = Utils.PrimeInit; // Prevent name zero
    double[] point;
    int[] color;
    double[] normal;
    int size;
    PointCloud geometry;

    public StreamPointCloud() { }

    public void Create(float receiveUnit) {
      var deUnit = receiveUnit / Utils.UnitScale;
      var points = new PointCloud();

      // The default is white with alpha 0, and it is used for every point when Color is null.
      var pointColor = System.Drawing.Color.FromArgb(0, 255, 255, 255);
      for (int i = 0; i < Point.Length; i += 3) {
        var p = new Point3d(Point[i] * deUnit, Point[i + 1] * deUnit, Point[i + 2] * deUnit);
        if (Color != null) {
          // Color is indexed with the same i as Point, so it must hold one r, g, b triple per
          // point; for example, the second point reads Color[3] to Color[5].
          pointColor = System.Drawing.Color.FromArgb(0, Color[i], Color[i + 1], Color[i + 2]);
        }

        points.Add(p, pointColor);
      }
      Geometry = points;
    }

    /// <summary>
    /// Point must be non-null, while Color is optional.
    /// </summary>
    public void CreateNameHash() {
      for (int i = 0; i < Point.Length; i++) {
        Name = (Name * Utils.Prime) + Point[i].GetHashCode();
      }

      if (Color != null) {
        for (int i = 0; i < Color.Length; i++) {
          Name = (Name * Utils.Prime) + Color[i];
        }
      }
    }
  }
}
