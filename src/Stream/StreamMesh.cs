/*
 * Carries meshes and batches of stream items in MessagePack form, keyed by integer indices.
 * StreamMesh stores a mesh as flat number arrays. Create turns them into a Rhino Mesh scaled by
 * receiveUnit / Utils.UnitScale. CreateNameHash folds the same arrays and flags into the integer
 * Name, which AddHash can extend with a reference id or point. StreamPack is a Grasshopper goo
 * that wraps session fields and a list of IStream items; Duplicate builds on Clone.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace CalleVik.Stream {
  [MessagePack.MessagePackObject()]
  public class StreamMesh : IStream {
    /// <summary>
    /// Key numbers fix each member's position in the MessagePack array, so changing or reusing one
    /// breaks data written with the old layout.
    /// </summary>
    [MessagePack.Key(0)]
    public int Name { get => name; set => name = value; }
    [MessagePack.Key(1)]
    public float[] Vertice { get => vertice; set => vertice = value; }
    [MessagePack.Key(2)]
    public float[] Uv { get => uv; set => this.uv = value; }
    [MessagePack.Key(3)]
    public float[] Normal { get => normal; set => normal = value; }
    [MessagePack.Key(4)]
    public int[] Face { get => face; set => face = value; }
    [MessagePack.Key(5)]
    public string MaterialId { get => materialId; set => materialId = value; }
    [MessagePack.Key(6)]
    public int[] Color { get => color; set => color = value; }
    /// <summary>
    /// Groups of four values per vertex; Create uses elements 1 to 3 of each group, and when this
    /// is set Color is ignored.
    /// </summary>
    [MessagePack.Key(7)]
    public int[] VertexColor { get => vertexColor; set => vertexColor = value; }
    [MessagePack.Key(8)]
    public bool Collision { get => collision; set => collision = value; }
    [MessagePack.Key(9)]
    public bool Render { get => render; set => render = value; }
    [MessagePack.Key(10)]
    public bool Mask { get => mask; set => mask = value; }
    [MessagePack.Key(11)]
    public bool RigidBody { get => rigidBody; set => rigidBody = value; }
    [MessagePack.Key(12)]
    public bool Gravity { get => gravity; set => gravity = value; }
    /// <summary>
    /// Size and Geometry are IgnoreMember, so they are never serialized, and Geometry stays null
    /// until Create runs.
    /// </summary>
    [MessagePack.IgnoreMember]
    public int Size { get => size; set => size = value; }
    [MessagePack.IgnoreMember]
    public Mesh Geometry { get => geometry; set => geometry = value; }

    int name = Utils.PrimeInit; // Prevent name zero
    float[] vertice;
    float[] uv;
    float[] normal;
    int[] face;
    string materialId;
    int[] color;
    int[] vertexColor;
    bool collision;
    bool render;
    bool mask;
    bool rigidBody;
    bool gravity;
    int size;
    Mesh geometry;

    public StreamMesh() { }
    /// <summary>
    /// Vertice, Uv, Normal and Face must be non-null (empty arrays are fine); only Color and
    /// VertexColor are checked for null. Positions are multiplied by deUnit, while normals and
    /// texture coordinates are copied unscaled.
    /// </summary>
    public void Create(float receiveUnit) {

      var deUnit = receiveUnit / Utils.UnitScale;
      var mesh = new Mesh();

      // Each step reads indices i to i+2, so Vertice length must be a multiple of three; for
      // example, six values give two vertices.
      for (var i = 0; i < Vertice.Length; i = i + 3) {
        mesh.Vertices.Add(new Point3d(Vertice[i], Vertice[i + 1], Vertice[i + 2]) * deUnit);

        // With a single Color and no VertexColor, every vertex gets Color[1], Color[2], Color[3];
        // Color[0] is not read.
        if (Color != null && VertexColor == null) {
          mesh.VertexColors.Add(Color[1], Color[2], Color[3]);
        }
      }

      if (VertexColor != null) {
        // Example: eight values give two colors, taken from indices 1-3 and 5-7.
        for (var i = 0; i < VertexColor.Length; i = i + 4) {
          mesh.VertexColors.Add(VertexColor[i + 1], VertexColor[i + 2], VertexColor[i + 3]);
        }
      }

      // Texcoords
      for (var i = 0; i < Uv.Length; i = i + 2) {
        mesh.TextureCoordinates.Add(new Point2f(Uv[i], Uv[i + 1]));
      }

      // Normals
      for (var i = 0; i < Normal.Length; i = i + 3) {
        mesh.Normals.Add(new Vector3d(Normal[i], Normal[i + 1], Normal[i + 2]));
      }

      // Each triple of vertex indices becomes one triangle face.
      for (var i = 0; i < Face.Length; i = i + 3) {
        mesh.Faces.AddFace(new MeshFace(Face[i], Face[i + 1], Face[i + 2]));
      }

      // Replaces the normals added above with ones recomputed from the faces.
      mesh.RebuildNormals();
      Geometry = mesh;
    }

    /// <summary>
    /// Starts from the current Name (Utils.PrimeInit on a new object) and folds each value as Name
    /// * Prime + value, relying on int wraparound. Floats and the material id contribute their
    /// GetHashCode, while ints are added directly. Calling it twice on the same object gives a
    /// different Name.
    /// </summary>
    public void CreateNameHash() {
      for (int i = 0; i < Vertice.Length; i++) {
        Name = (Name * Utils.Prime) + Vertice[i].GetHashCode();
      }

      for (int i = 0; i < Uv.Length; i++) {
        Name = (Name * Utils.Prime) + Uv[i].GetHashCode();
      }

      for (int i = 0; i < Normal.Length; i++) {
        Name = (Name * Utils.Prime) + Normal[i].GetHashCode();
      }

      for (int i = 0; i < Face.Length; i++) {
        Name = (Name * Utils.Prime) + Face[i];
      }

      if (MaterialId != null) {
        Name = (Name * Utils.Prime) + MaterialId.GetHashCode();
      }

      if (Color != null) {
        for (int i = 0; i < Color.Length; i++) {
          Name = (Name * Utils.Prime) + Color[i];
        }
      }

      if (VertexColor != null) {
        for (int i = 0; i < VertexColor.Length; i++) {
          Name = (Name * Utils.Prime) + VertexColor[i];
        }
      }

      // Flags are added as separate constants without a further multiply; for example, Collision
      // and Render together add 16.
      Name += Collision ? 3 : 0;
      Name += Render ? 13 : 0;
      Name += Mask ? 23 : 0;
      Name += RigidBody ? 43 : 0;
      Name += Gravity ? 53 : 0;
    }

    /// <summary>
    /// Adds one more fold to the current Name, so the result depends on whether CreateNameHash ran
    /// first.
    /// </summary>
    public void AddHash(Guid referenceId) {
      Name = (Name * Utils.Prime) + referenceId.GetHashCode();
    }

    public void AddHash(Point3d referencePoint) {
      Name = (Name * Utils.Prime) + referencePoint.X.GetHashCode();
      Name = (Name * Utils.Prime) + referencePoint.Y.GetHashCode();
      Name = (Name * Utils.Prime) + referencePoint.Z.GetHashCode();
    }
  }

  [MessagePack.MessagePackObject()]
  public class StreamPack : IGH_Goo, GH_IO.GH_ISerializable {
    [MessagePack.Key(0)]
    public string Session { get => session; set => session = value; }
    [MessagePack.Key(1)]
    public byte Platform { get => platform; set => platform = value; }
    [MessagePack.Key(2)]
    public float Unit { get => unit; set => unit = value; }
    [MessagePack.Key(3)]
    public string Nick { get => nick; set => nick = value; }
    [MessagePack.Key(4)]
    public byte Type { get => type; set => type = value; }
    [MessagePack.Key(5)]
    public byte Action { get => action; set => action = value; }
    [MessagePack.Key(6)]
    public string Owner { get => owner; set => owner = value; }
    [MessagePack.Key(7)]
    public int[] Expire { get => expire; set => expire = value; }
    [MessagePack.Key(8)]
    public List<IStream> Create { get => create; set => create = value; }
    [MessagePack.Key(9)]
    public bool Share { get => share; set => share = value; }
    [MessagePack.Key(10)]
    public bool Save { get => save; set => save = value; }
    [MessagePack.IgnoreMember]
    public bool IsValid => true;
    [MessagePack.IgnoreMember]
    public string IsValidWhyNot => string.Empty;
    [MessagePack.IgnoreMember]
    public string TypeName => "CalleVik Pack";
    [MessagePack.IgnoreMember]
    public string TypeDescription => "A rii stream pack";
    string session;
    byte platform;
    float unit;
    string nick;
    byte type;
    byte action;
    string owner;
    int[] expire;
    List<IStream> create;
    bool share;
    bool save;

    public StreamPack() { }
    public override string ToString() {
      // Shows the Type flag name and the item count, or Text.Unknown when Create is null.
      return string.Format(Text.PackCreate, ((Utils.TypeFlag) Type).ToString(), Create?.Count.ToString() ?? Text.Unknown);
    }

    /// <summary>
    /// The copy's list is new but holds the same IStream objects, so changes to an item show in
    /// both packs while adding or removing items does not; Expire gets its own array copy.
    /// </summary>
    public IGH_Goo Duplicate() {
      var copy = Clone();
      copy.Create = Create == null ? null : new List<IStream>(Create);
      copy.Expire = (int[]) Expire?.Clone();
      return copy;
    }

    /// <summary>
    /// Copies only the scalar and string fields; Create is a fresh empty list and Expire stays
    /// null.
    /// </summary>
    public StreamPack Clone() {
      return new StreamPack() {
        Session = this.Session,
        Platform = this.Platform,
        Unit = this.Unit,
        Nick = this.Nick,
        Type = this.Type,
        Action = this.Action,
        Owner = this.Owner,
        Create = new List<IStream>(),
        Share = this.Share,
        Save = this.Save
      };
    }

    public IGH_GooProxy EmitProxy() { return null; }
    public bool CastFrom(object source) { return false; }
    public bool CastTo<Q>(out Q target) { target = default; return true; }
    public object ScriptVariable() { return this; }
    public bool Write(GH_IO.Serialization.GH_IWriter writer) { return false; }
    public bool Read(GH_IO.Serialization.GH_IReader reader) { return false; }
  }
}
