/*
 * Holds one named value, made up of bool, float and int fields plus a type byte, for MessagePack
 * transfer; CreateNameHash derives Name from all of these fields.
 */
using System;
using System.Windows.Forms;
using Eto.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace CalleVik.Stream {
  [MessagePack.MessagePackObject()]
  public class StreamParameter : IStream {
    [MessagePack.Key(0)]
    public int Name { get => name; set => name = value; }
    [MessagePack.Key(1)]
    public byte Type { get => type; set => type = value; }
    [MessagePack.Key(2)]
    public string Nick { get => nick; set => nick = value; }
    [MessagePack.Key(3)]
    public bool Boolean { get => boolean; set => boolean = value; }
    [MessagePack.Key(4)]
    public float Float { get => flt; set => flt = value; }
    [MessagePack.Key(5)]
    public int Integer { get => integer; set => integer = value; }
    [MessagePack.IgnoreMember]
    public int Size { get => size; set => size = value; }

    int name = Utils.PrimeInit; // Prevent name zero
    byte type;
    string nick = Text.VariableName;
    bool boolean;
    float flt;
    int integer;
    int size;

    public StreamParameter() { }
    /// <summary>
    /// Boolean adds 3 before the next fold multiplies by Prime, so it still shifts the final value.
    /// Nick defaults to Text.VariableName; if Nick is set to null, GetHashCode throws.
    /// </summary>
    public void CreateNameHash() {
      Name = (Name * Utils.Prime) + Type;
      Name = (Name * Utils.Prime) + Nick.GetHashCode();
      Name = Name + (Boolean ? 3 : 0);
      Name = (Name * Utils.Prime) + Float.GetHashCode();
      Name = (Name * Utils.Prime) + Integer;
    }
  }
}
