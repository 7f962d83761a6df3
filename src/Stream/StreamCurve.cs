/*
 * Polyline stroke made of a flat coordinate array, a width and an optional colour, serialized with
 * MessagePack. Create turns the coordinates into a Rhino Polyline in receiving units.
 * CreateNameHash and the AddHash overloads fold the geometry and reference values into Name.
 */
using MessagePack;
using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace CalleVik.Stream {
	[MessagePackObject]
	public class StreamCurve : IStream {
    // Portable Properties  
	  	[Key(0)] public int Name { get; set; } = Utils.PrimeInit;
	    [Key(1)] public double[] Point { get; set; }

      [Key(2)] public float Width { get; set; } = 0.15f;
	    [Key(3)] public int[] Color { get; set; }
      
      // Nonserializable Properties
      [IgnoreMember] public int Size { get; set; }
	    [IgnoreMember] public Polyline Geometry { get; set; }

	    public StreamCurve() {
      }

    /// <summary>
    /// Point holds x, y, z triples, so its length must be a multiple of three. If receiveUnit is
    /// twice Utils.UnitScale, a stored 1.5 becomes 3.0.
    /// </summary>
    public void Create(float receiveUnit) {
	      float unitScale = receiveUnit / Utils.UnitScale;

	      List<Point3d> vertices = new List<Point3d>();
	      for (int i = 0; i < Point.Length; i += 3) {
	        vertices.Add(new Point3d(Point[i] * unitScale, Point[i + 1] * unitScale, Point[i + 2] * unitScale));
        }
	      Geometry = new Polyline(vertices);

      }

		/// <summary>
		/// Hashes the unscaled Point values, so Point must be set, while Color is optional. Later
		/// AddHash calls extend the same value, and their order matters.
		/// </summary>
		public void CreateNameHash() {
			for (int i = 0; i < Point.Length; ++i) {
				Name = Name * Utils.Prime + Point[i].GetHashCode();
			}

			Name = Name * Utils.Prime + Width.GetHashCode();
			if (Color != null) {
				for (int i = 0; i < Color.Length; ++i) {
					Name = Name * Utils.Prime + Color[i];
				}
			}
		}

		public void AddHash(Guid referenceId) {
			Name = Name * Utils.Prime + referenceId.GetHashCode();
		}

		public void AddHash(Point3d referencePoint) {
			Name = Name * Utils.Prime + referencePoint.X.GetHashCode();
			Name = Name * Utils.Prime + referencePoint.Y.GetHashCode();
			Name = Name * Utils.Prime + referencePoint.Z.GetHashCode();
		}
	}
}
