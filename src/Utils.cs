using System;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;

namespace CalleVik
{
    /// <summary>
    /// Shared flags, hash seeds, document handle and small helpers of the plug-in. The string
    /// constants are in Tables/Utils.Strings.cs.
    /// </summary>
    public static partial class Utils
    {
        /// <summary>
        /// INIT is the default, so a publisher's first pack starts the receiver's copy.
        /// </summary>
        public enum ActionFlag : byte { INIT, UPDATE, PUSH, SYNC, CONNECT, DISCONNECT, NONE }

        /// <summary>
        /// Pack types on the wire. 5 is the command pack (PublishMessage) and 18 the sequence pack
        /// (Sequencer), both written as numbers.
        /// </summary>
        public enum TypeFlag : byte { USER = 0, MESH = 1, CURVE = 2, POINTCLOUD = 3, MATERIAL = 4, VIEW = 6, SECTION = 7, TRANSFORM = 8, ANIMATION = 9, AUDIO = 10, SOUND = 11, CONTROL = 12, PARAMETER = 13, REFERENCE = 14, ASSET = 15, SCENARIO = 16 }
        public enum RoleFlag { GUEST, USER, ADMIN }
        public enum RegexFlag { NICK, TOPIC }
        public enum PlatformFlag : byte { RHINO, VIEWER }
        /// <summary>
        /// PropType (sender) and ParameterFlag (receiver) share the same numbers.
        /// </summary>
        public enum PropType { FLOAT, INT, BOOL }
        public enum ParameterFlag { FLOAT, INTEGER, BOOLEAN }

        public static int Prime = 31;
        public static int PrimeInit = 17;
        /// <summary>
        /// Metres per model unit, written to every pack as its Unit.
        /// </summary>
        public static float UnitScale = 1f;
        public static RhinoDoc Doc = RhinoDoc.ActiveDoc;
        /// <summary>
        /// Packs of a scenario are collected type by type in this order; 5 and 18 are the command
        /// and sequence packs, which have no TypeFlag.
        /// </summary>
        public static byte[] SortOrder =
        {
            (byte)TypeFlag.USER, (byte)TypeFlag.SCENARIO, (byte)TypeFlag.CONTROL, (byte)TypeFlag.MATERIAL, (byte)TypeFlag.MESH, (byte)TypeFlag.CURVE, (byte)TypeFlag.POINTCLOUD, (byte)TypeFlag.VIEW,
            (byte)TypeFlag.SECTION, (byte)TypeFlag.TRANSFORM, (byte)TypeFlag.ANIMATION, (byte)TypeFlag.AUDIO, (byte)TypeFlag.SOUND, (byte)TypeFlag.PARAMETER, (byte)TypeFlag.REFERENCE, (byte)TypeFlag.ASSET, 5, 18
        };
        public static float[] scaleOption = { 1f, 0.5f, 0.1f, 0.01f, 0.005f, 0.001f };
        public static Color ButtonWarning = Color.FromArgb(255, 200, 80);
        public static DisplayMaterial saveMaterial = new DisplayMaterial(Color.FromArgb(120, 200, 120), 0.5);
        public static DisplayMaterial previewMaterial = new DisplayMaterial(Color.FromArgb(120, 160, 220), 0.5);
        public static Mesh PreviewViewerMesh = Mesh.CreateFromBox(new Box(new BoundingBox(new Point3d(-0.1, -0.1, -0.1), new Point3d(0.1, 0.1, 0.1))), 1, 1, 1);
        public static Mesh PreviewControllerMesh = Mesh.CreateFromBox(new Box(new BoundingBox(new Point3d(-0.03, -0.03, -0.1), new Point3d(0.03, 0.03, 0.1))), 1, 1, 1);

        public static string CreateOwner() { return Guid.NewGuid().ToString(); }

        /// <summary>
        /// Keeps the last entries of a log, newest first.
        /// </summary>
        public static void CreateLogEntry(ref string[] log, string message)
        {
            log ??= new string[10];
            Array.Copy(log, 0, log, 1, log.Length - 1);
            log[0] = $"{DateTime.Now:HH:mm:ss} {message}";
        }

        public static Control CreateHeader(string text)
        {
            return new Label { Text = text, AutoSize = true, Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold) };
        }

        public static string ConvertToMB(long bytes) { return (bytes / 1048576d).ToString("0.##"); }

        public static T Clamp<T>(T value, T min, T max) where T : IComparable<T>
        {
            return value.CompareTo(min) < 0 ? min : value.CompareTo(max) > 0 ? max : value;
        }

        public static bool GetByteSetting(byte value, int bit) { return (value & (1 << bit)) != 0; }
        public static byte SetByteSetting(byte value, int bit, bool on) { return (byte)(on ? value | (1 << bit) : value & ~(1 << bit)); }

        /// <summary>
        /// Vertical field of view in degrees for a 35 mm lens length; frame is the film height.
        /// </summary>
        public static float LensLengthToFOV(float lens, float frame) { return (float)(2 * Math.Atan(frame / (2 * lens)) * 180 / Math.PI); }
        public static float LensLengthToFOV(RhinoViewport viewport) { return LensLengthToFOV((float)viewport.Camera35mmLensLength, 24f); }
        public static double FOVToLensLength(float fov) { return 24 / (2 * Math.Tan(fov * Math.PI / 360)); }

        public static string GetStringPreToken(string text, string token)
        {
            var i = text.IndexOf(token, StringComparison.Ordinal);
            return i < 0 ? text : text.Substring(0, i);
        }

        public static int CreateUnixTimeStamp() { return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
        public static string ConvertUnixTimeStamp(int time) { return DateTimeOffset.FromUnixTimeSeconds(time).LocalDateTime.ToString("yyyy.MM.dd HH:mm"); }

        public static Bitmap resizeImage(Image image, int width, int height) { return new Bitmap(image, width, height); }

        /// <summary>
        /// Wires a boolean toggle into the input at index, placed left of the component.
        /// </summary>
        public static void AddToggleInput(GH_ComponentParamServer parameters, IGH_Attributes attributes, int index)
        {
            AddSource(parameters, attributes, index, new GH_BooleanToggle());
        }

        public static void AddSliderInput(GH_ComponentParamServer parameters, IGH_Attributes attributes, int index, double max, double min, int decimals, double value)
        {
            var slider = new GH_NumberSlider();
            slider.Slider.Maximum = (decimal)max;
            slider.Slider.Minimum = (decimal)min;
            slider.Slider.DecimalPlaces = decimals;
            slider.SetSliderValue((decimal)value);
            AddSource(parameters, attributes, index, slider);
        }

        static void AddSource(GH_ComponentParamServer parameters, IGH_Attributes attributes, int index, IGH_Param source)
        {
            var input = parameters.Input[index];
            var document = Grasshopper.Instances.ActiveCanvas?.Document;
            if (input.SourceCount > 0 || document == null) return;
            source.CreateAttributes();
            source.Attributes.Pivot = new PointF(attributes.Pivot.X - 200, attributes.Pivot.Y + index * 20);
            document.AddObject(source, false);
            input.AddSource(source);
        }
    }
}
