// Stand-in for RhinoCommon (Rhino 3D's SDK), not the real library: Rhino.Display. Views and viewports keep a
// real camera frame; the display pipeline draws nothing; a view capture is a blank bitmap of the asked size.
using System;
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.Display
{
	/// <summary>
	/// Camera frame shared by RhinoViewport and ViewportInfo: CameraZ points back (minus the direction),
	/// CameraY is the up vector made square to it, CameraX = CameraY x CameraZ.
	/// </summary>
	internal class Camera
	{
		public Point3d Location = new Point3d(0, -10, 0);
		public Vector3d Direction = new Vector3d(0, 1, 0);
		public Vector3d Up = new Vector3d(0, 0, 1);
		public double LensLength = 50;

		public Vector3d Z => (-Direction).Unit();

		public Vector3d Y
		{
			get
			{
				Vector3d z = Z;
				Vector3d y = (Up - z * (Up * z)).Unit();
				if (y.Length == 0)
				{
					Vector3d helper = Math.Abs(z.Z) < 0.9 ? Vector3d.ZAxis : Vector3d.YAxis;
					y = (helper - z * (helper * z)).Unit();
				}
				return y;
			}
		}

		public Vector3d X => Vector3d.CrossProduct(Y, Z);

		public void CopyFrom(Camera other)
		{
			Location = other.Location;
			Direction = other.Direction;
			Up = other.Up;
			LensLength = other.LensLength;
		}

		public void Rotate(double angle, Vector3d axis, Point3d center)
		{
			Transform r = Transform.Rotation(angle, axis, center);
			Location = r * Location;
			Direction = r * Direction;
			Up = r * Up;
		}

		public bool GetAngles(out double halfDiagonal, out double halfVertical, out double halfHorizontal)
		{
			halfVertical = Math.Atan(12.0 / LensLength);
			halfHorizontal = Math.Atan(18.0 / LensLength);
			halfDiagonal = Math.Atan(Math.Sqrt(18.0 * 18.0 + 12.0 * 12.0) / LensLength);
			return LensLength > 0;
		}
	}

	public class RhinoViewport
	{
		internal readonly Camera camera = new Camera();

		public RhinoViewport() { }

		public string Name { get; set; } = "Perspective";
		public Guid Id { get; } = Guid.NewGuid();

		public Point3d CameraLocation => camera.Location;
		public Vector3d CameraDirection => camera.Direction;

		public Vector3d CameraUp
		{
			get => camera.Up;
			set => camera.Up = value;
		}

		public Vector3d CameraX => camera.X;
		public Vector3d CameraY => camera.Y;
		public Vector3d CameraZ => camera.Z;

		public double Camera35mmLensLength
		{
			get => camera.LensLength;
			set => camera.LensLength = value;
		}

		public void SetCameraLocation(Point3d cameraLocation, bool updateTargetLocation)
		{
			camera.Location = cameraLocation;
		}

		public void SetCameraDirection(Vector3d cameraDirection, bool updateTargetLocation)
		{
			if (cameraDirection.Length > 0) camera.Direction = cameraDirection;
		}

		/// <summary>Rotates the camera (location, direction, up) about an axis through a center; angle in radians.</summary>
		public bool Rotate(double angle, Vector3d rotationAxis, Point3d rotationCenter)
		{
			if (rotationAxis.Length == 0) return false;
			camera.Rotate(angle, rotationAxis, rotationCenter);
			return true;
		}

		public bool GetCameraAngles(out double halfDiagonalAngleRadians, out double halfVerticalAngleRadians, out double halfHorizontalAngleRadians)
		{
			return camera.GetAngles(out halfDiagonalAngleRadians, out halfVerticalAngleRadians, out halfHorizontalAngleRadians);
		}
	}

	public class RhinoView
	{
		public RhinoView() { ActiveViewport = new RhinoViewport(); }

		public RhinoViewport ActiveViewport { get; }
		public RhinoViewport MainViewport => ActiveViewport;
		public Size Size { get; set; } = new Size(800, 600);
		public int RedrawCount { get; private set; }

		public void Redraw() { RedrawCount++; }
	}

	/// <summary>Draws nothing (no screen here); present so preview code runs.</summary>
	public class DisplayPipeline
	{
		public DisplayPipeline() { }

		public void DrawMeshShaded(Mesh mesh, DisplayMaterial material) { }
		public void DrawMeshWires(Mesh mesh, Color color) { }
		public void DrawDot(Point3d worldPosition, string text) { }
		public void DrawSphere(Sphere sphere, Color color) { }
		public void DrawArrow(Line line, Color color) { }
		public void DrawCurve(Curve curve, Color color) { }
		public void DrawLine(Line line, Color color, int thickness) { }
		public void DrawLine(Line line, Color color) { }
		public void DrawPointCloud(PointCloud cloud, float size) { }
	}

	public class DisplayMaterial
	{
		public DisplayMaterial() : this(Color.White) { }

		public DisplayMaterial(Color diffuse) : this(diffuse, 0) { }

		public DisplayMaterial(Color diffuse, double transparency)
		{
			Diffuse = diffuse;
			Transparency = transparency;
		}

		public Color Diffuse { get; set; }
		public double Transparency { get; set; }
	}

	public struct Color4f
	{
		public Color4f(float red, float green, float blue, float alpha)
		{
			R = red;
			G = green;
			B = blue;
			A = alpha;
		}

		public Color4f(Color color) : this(color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f) { }

		public float R { get; }
		public float G { get; }
		public float B { get; }
		public float A { get; }

		/// <summary>Luminance of the colour (Rec. 709 weights).</summary>
		public float L => 0.2126f * R + 0.7152f * G + 0.0722f * B;

		public Color AsSystemColor() => Color.FromArgb((int)Math.Round(A * 255), (int)Math.Round(R * 255), (int)Math.Round(G * 255), (int)Math.Round(B * 255));
	}

	/// <summary>Captures a view to a bitmap: here a blank bitmap of Width x Height (the view's size when not set).</summary>
	public class ViewCapture
	{
		public ViewCapture() { }

		public int Width { get; set; }
		public int Height { get; set; }
		public bool ScaleScreenItems { get; set; }
		public bool DrawAxes { get; set; }
		public bool DrawGrid { get; set; }
		public bool DrawGridAxes { get; set; }
		public bool TransparentBackground { get; set; }

		public Bitmap CaptureToBitmap(RhinoView sourceView)
		{
			if (sourceView == null) return null;
			int w = Width > 0 ? Width : sourceView.Size.Width;
			int h = Height > 0 ? Height : sourceView.Size.Height;
			return new Bitmap(w, h);
		}
	}
}
