// Stand-in for Grasshopper's conversion rules (GH_Convert), not the real library: wraps plain values
// into goo and reads goo back as a wanted type.
using System;
using System.Globalization;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
	public static class GH_Convert
	{
		/// <summary>Wraps a plain value into its goo type; a goo stays as it is, null stays null.</summary>
		public static IGH_Goo ToGoo(object data)
		{
			switch (data)
			{
				case null: return null;
				case IGH_Goo goo: return goo;
				case double d: return new GH_Number(d);
				case float f: return new GH_Number(f);
				case decimal m: return new GH_Number((double)m);
				case int i: return new GH_Integer(i);
				case short s: return new GH_Integer(s);
				case byte b: return new GH_Integer(b);
				case bool v: return new GH_Boolean(v);
				case string s: return new GH_String(s);
				case Mesh mesh: return new GH_Mesh(mesh);
				case Curve curve: return new GH_Curve(curve);
				case Circle circle: return new GH_Circle(circle);
				case Transform t: return new GH_Transform(t);
				case Plane plane: return new GH_Plane(plane);
				case Box box: return new GH_Box(box);
				case Brep brep: return new GH_Brep(brep);
				case Surface surface: return new GH_Surface(surface);
				case MeshingParameters mp: return new GH_MeshingParameters(mp);
				default: return new GH_ObjectWrapper(data);
			}
		}

		/// <summary>
		/// Reads a goo as T: the goo itself, its value, its own CastTo, a new T goo cast from the
		/// value, or a numeric/text conversion of the value.
		/// </summary>
		public static bool TryCast<T>(IGH_Goo goo, out T target)
		{
			target = default;
			if (goo == null) return false;
			if (goo is T self) { target = self; return true; }
			object value = goo.ScriptVariable();
			if (value is T v) { target = v; return true; }
			if (TryNumeric(value, typeof(T), out object n)) { target = (T)n; return true; }
			if (typeof(IGH_Goo).IsAssignableFrom(typeof(T)) && !typeof(T).IsAbstract && !typeof(T).IsInterface
				&& typeof(T).GetConstructor(Type.EmptyTypes) != null)
			{
				var fresh = (IGH_Goo)Activator.CreateInstance(typeof(T));
				if (fresh.CastFrom(value) || fresh.CastFrom(goo)) { target = (T)fresh; return true; }
			}
			if (!typeof(IGH_Goo).IsAssignableFrom(typeof(T)) && goo.CastTo(out T c) && c != null) { target = c; return true; }
			return false;
		}

		/// <summary>Converts between double, float, int, long, short, byte, bool, decimal and string.</summary>
		public static bool TryNumeric(object value, Type type, out object result)
		{
			result = null;
			if (value == null || !(value is IConvertible) || value is char || value is DateTime) return false;
			if (!(type == typeof(double) || type == typeof(float) || type == typeof(int) || type == typeof(long) || type == typeof(short)
				|| type == typeof(byte) || type == typeof(bool) || type == typeof(decimal) || type == typeof(string)))
				return false;
			try
			{
				if (value is string s && type == typeof(bool))
					result = bool.Parse(s.Trim());
				else
					result = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
