// Stand-in for the Unity engine: its math types, with Unity's conventions (left-handed, +z forward,
// Quaternion.Euler turning about z, then x, then y, in degrees). System.Numerics does the arithmetic.
using System;
using Num = System.Numerics;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;

		public Vector2(float x, float y) { this.x = x; this.y = y; }

		public static Vector2 zero => new Vector2(0, 0);
		public static Vector2 right => new Vector2(1, 0);
		public float sqrMagnitude => x * x + y * y;
		public float magnitude => MathF.Sqrt(sqrMagnitude);

		public static float Angle(Vector2 from, Vector2 to)
		{
			var denominator = MathF.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
			if (denominator < 1e-15f) return 0.0f;
			return MathF.Acos(Mathf.Clamp((from.x * to.x + from.y * to.y) / denominator, -1, 1)) / Mathf.Deg2Rad;
		}

		public static Vector2 Lerp(Vector2 a, Vector2 b, float t) => a + (b - a) * Mathf.Clamp01(t);

		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
		public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
		public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
		public static bool operator ==(Vector2 a, Vector2 b) => (a - b).sqrMagnitude < 1e-10f;
		public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
		public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
		public static implicit operator Vector4(Vector2 v) => new Vector4(v.x, v.y, 0, 0);
		public override bool Equals(object other) => other is Vector2 v && x == v.x && y == v.y;
		public override int GetHashCode() => HashCode.Combine(x, y);
		/// <summary>
		/// Prints up to three decimals with trailing zeros dropped, as (1, 0.5) here, where Unity
		/// prints a fixed number of decimals. Vector3 below prints the same way.
		/// </summary>
		public override string ToString() => $"({x:0.###}, {y:0.###})";
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		internal Num.Vector3 N => new Num.Vector3(x, y, z);
		internal static Vector3 From(Num.Vector3 v) => new Vector3(v.X, v.Y, v.Z);

		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 one => new Vector3(1, 1, 1);
		public static Vector3 right => new Vector3(1, 0, 0);
		public static Vector3 up => new Vector3(0, 1, 0);
		public static Vector3 forward => new Vector3(0, 0, 1);
		public float sqrMagnitude => x * x + y * y + z * z;
		public float magnitude => MathF.Sqrt(sqrMagnitude);

		public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
		public static Vector3 Min(Vector3 a, Vector3 b) => From(Num.Vector3.Min(a.N, b.N));
		public static Vector3 Max(Vector3 a, Vector3 b) => From(Num.Vector3.Max(a.N, b.N));

		public static Vector3 ProjectOnPlane(Vector3 vector, Vector3 planeNormal)
		{
			var sqrMag = planeNormal.sqrMagnitude;
			if (sqrMag < 1e-15f) return vector;
			return vector - planeNormal * (Num.Vector3.Dot(vector.N, planeNormal.N) / sqrMag);
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
		public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
		public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
		public static implicit operator Vector4(Vector3 v) => new Vector4(v.x, v.y, v.z, 0);
		public override bool Equals(object other) => other is Vector3 v && x == v.x && y == v.y && z == v.z;
		public override int GetHashCode() => HashCode.Combine(x, y, z);
		public override string ToString() => $"({x:0.###}, {y:0.###}, {z:0.###})";
	}

	public struct Vector4
	{
		public float x, y, z, w;

		public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
	}

	public struct Quaternion
	{
		public float x, y, z, w;

		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		internal Num.Quaternion N => new Num.Quaternion(x, y, z, w);
		static Quaternion From(Num.Quaternion q) => new Quaternion(q.X, q.Y, q.Z, q.W);
		static Num.Quaternion Turn(Num.Vector3 axis, float degrees) => Num.Quaternion.CreateFromAxisAngle(axis, degrees * Mathf.Deg2Rad);

		public static Quaternion identity => new Quaternion(0, 0, 0, 1);

		public static Quaternion Euler(float x, float y, float z) => From(Turn(Num.Vector3.UnitY, y) * Turn(Num.Vector3.UnitX, x) * Turn(Num.Vector3.UnitZ, z));
		public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

		/// <summary>
		/// The angles that Euler turns back into this rotation, each in 0..360.
		/// </summary>
		public Vector3 eulerAngles
		{
			get
			{
				var m = Num.Matrix4x4.CreateFromQuaternion(N);
				// Numerics stores the rotated axes as rows, so Mij here is element (j, i) of the
				// rotation R = Ry * Rx * Rz: R12 = -sin(x), R02 / R22 give y, R10 / R11 give z.
				var sinX = Mathf.Clamp(-m.M32, -1, 1);
				var ex = MathF.Asin(sinX);
				float ey, ez;
				if (MathF.Abs(sinX) < 0.9999f)
				{
					ey = MathF.Atan2(m.M31, m.M33);
					ez = MathF.Atan2(m.M12, m.M22);
				}
				else
				{
					ey = MathF.Atan2(-m.M13, m.M11);
					ez = 0.0f;
				}
				return new Vector3(Mathf.Repeat(ex / Mathf.Deg2Rad, 360), Mathf.Repeat(ey / Mathf.Deg2Rad, 360), Mathf.Repeat(ez / Mathf.Deg2Rad, 360));
			}
		}

		public static Quaternion Inverse(Quaternion rotation) => From(Num.Quaternion.Inverse(rotation.N));

		public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

		/// <summary>
		/// A zero forward, or one parallel to upwards, gives NaN components here, while Unity still
		/// returns a rotation (identity for a zero forward).
		/// </summary>
		public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
		{
			var f = Num.Vector3.Normalize(forward.N);
			var r = Num.Vector3.Normalize(Num.Vector3.Cross(upwards.N, f));
			var u = Num.Vector3.Cross(f, r);
			return From(Num.Quaternion.CreateFromRotationMatrix(new Num.Matrix4x4(r.X, r.Y, r.Z, 0, u.X, u.Y, u.Z, 0, f.X, f.Y, f.Z, 0, 0, 0, 0, 1)));
		}

		public static Quaternion operator *(Quaternion a, Quaternion b) => From(a.N * b.N);
		public static Vector3 operator *(Quaternion rotation, Vector3 point) => Vector3.From(Num.Vector3.Transform(point.N, rotation.N));
	}

	public struct Matrix4x4
	{
		// Numerics' row-vector convention: a point p maps to Vector3.Transform(p, m).
		internal Num.Matrix4x4 m;

		internal Matrix4x4(Num.Matrix4x4 m) { this.m = m; }

		public static Matrix4x4 identity => new Matrix4x4(Num.Matrix4x4.Identity);

		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) => new Matrix4x4(Num.Matrix4x4.CreateScale(s.N) * Num.Matrix4x4.CreateFromQuaternion(q.N) * Num.Matrix4x4.CreateTranslation(pos.N));

		// As in Unity, a * b applies b first.
		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => new Matrix4x4(b.m * a.m);

		public Vector3 MultiplyPoint3x4(Vector3 point) => Vector3.From(Num.Vector3.Transform(point.N, m));
	}

	public static class Mathf
	{
		public const float PI = MathF.PI;
		public const float Deg2Rad = PI / 180.0f;

		public static float Max(float a, float b) => MathF.Max(a, b);
		public static int Max(int a, int b) => Math.Max(a, b);
		public static int Min(int a, int b) => Math.Min(a, b);
		public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
		public static float Clamp01(float value) => Clamp(value, 0, 1);
		public static float Abs(float f) => MathF.Abs(f);
		public static float Floor(float f) => MathF.Floor(f);
		public static float Round(float f) => MathF.Round(f);
		public static int RoundToInt(float f) => (int)MathF.Round(f);
		public static float Sin(float f) => MathF.Sin(f);
		public static float Cos(float f) => MathF.Cos(f);
		public static float Pow(float f, float p) => MathF.Pow(f, p);
		public static float Repeat(float t, float length) => Clamp(t - MathF.Floor(t / length) * length, 0, length);

		/// <summary>
		/// Gradient noise over the plane, 0..1: a pseudo-random unit gradient at each whole
		/// coordinate, blended with a quintic fade.
		/// </summary>
		public static float PerlinNoise(float x, float y)
		{
			// The coordinate hash and gradient angles are this stub's own. Values fall in roughly
			// Unity's 0..1 range but differ from Unity's noise at the same point.
			int xi = (int)MathF.Floor(x), yi = (int)MathF.Floor(y);
			float xf = x - xi, yf = y - yi, u = Fade(xf), v = Fade(yf);
			var bottom = Lerp(Gradient(xi, yi, xf, yf), Gradient(xi + 1, yi, xf - 1, yf), u);
			var top    = Lerp(Gradient(xi, yi + 1, xf, yf - 1), Gradient(xi + 1, yi + 1, xf - 1, yf - 1), u);
			return Clamp01(Lerp(bottom, top, v) * 0.7071f + 0.5f);
		}

		static float Fade(float t) => t * t * t * (t * (t * 6 - 15) + 10);
		static float Lerp(float a, float b, float t) => a + (b - a) * t;

		static float Gradient(int ix, int iy, float dx, float dy)
		{
			var h = unchecked((uint)(ix * 374761393 + iy * 668265263));
			h = unchecked((h ^ (h >> 13)) * 1274126177);
			var angle = (h ^ (h >> 16)) / (float)uint.MaxValue * 2 * PI;
			return dx * MathF.Cos(angle) + dy * MathF.Sin(angle);
		}
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a = 1.0f) { this.r = r; this.g = g; this.b = b; this.a = a; }

		public static Color white => new Color(1, 1, 1);
		public static Color black => new Color(0, 0, 0);
		public static Color red => new Color(1, 0, 0);
	}

	public struct Bounds
	{
		public Vector3 center, size;

		public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }

		public Vector3 min => center - size / 2;
		public Vector3 max => center + size / 2;

		public void Encapsulate(Vector3 point)
		{
			var newMin = Vector3.Min(min, point);
			var newMax = Vector3.Max(max, point);
			center = (newMin + newMax) / 2;
			size   = newMax - newMin;
		}
	}

	public struct Ray
	{
		public Vector3 origin, direction;

		/// <summary>
		/// A zero direction divides by zero and gives NaN here, while Unity's normalization leaves
		/// a zero vector.
		/// </summary>
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction / direction.magnitude; }
	}
}
