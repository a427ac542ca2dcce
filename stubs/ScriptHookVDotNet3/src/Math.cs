// Stands in for GTA V's .NET script hook (v3 API): the vector and rotation math its scripts use.
using System;

namespace GTA.Math
{
    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static Vector3 Zero => new Vector3(0f, 0f, 0f);
        public static Vector3 WorldNorth => new Vector3(0f, 1f, 0f);
        public static Vector3 WorldSouth => new Vector3(0f, -1f, 0f);
        public static Vector3 WorldDown => new Vector3(0f, 0f, -1f);

        public float Length() => (float)System.Math.Sqrt(X * X + Y * Y + Z * Z);

        public Vector3 Normalized
        {
            get { var v = this; v.Normalize(); return v; }
        }

        public void Normalize()
        {
            float l = Length();
            if (l > 0f) { X /= l; Y /= l; Z /= l; }
        }

        public float DistanceTo(Vector3 v) => (this - v).Length();

        /// <summary>A point at a random angle on the horizontal circle of that radius.</summary>
        public Vector3 Around(float distance)
        {
            double a = new Random().NextDouble() * 2 * System.Math.PI;
            return this + new Vector3((float)System.Math.Cos(a) * distance, (float)System.Math.Sin(a) * distance, 0f);
        }

        public static Vector3 Subtract(Vector3 a, Vector3 b) => a - b;
        public static float Dot(Vector3 a, Vector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.X, -a.Y, -a.Z);
        public static Vector3 operator *(Vector3 a, float s) => new Vector3(a.X * s, a.Y * s, a.Z * s);
        public static Vector3 operator *(float s, Vector3 a) => a * s;
        public static Vector3 operator /(Vector3 a, float s) => new Vector3(a.X / s, a.Y / s, a.Z / s);
        public static bool operator ==(Vector3 a, Vector3 b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object obj) => obj is Vector3 v && v == this;
        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode() << 2 ^ Z.GetHashCode() >> 2;
        public override string ToString() => $"X:{X} Y:{Y} Z:{Z}";
    }

    public struct Vector2
    {
        public float X, Y;

        public Vector2(float x, float y) { X = x; Y = y; }
    }

    public enum EulerRotationOrder { XYZ, XZY, YXZ, YZX, ZXY, ZYX }

    public struct Quaternion
    {
        public float X, Y, Z, W;

        public Quaternion(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }

        /// <summary>Rotation from angles in degrees about X, Y and Z, applied in the given order.</summary>
        public static Quaternion Euler(float x, float y, float z, EulerRotationOrder order = EulerRotationOrder.YXZ)
        {
            Quaternion qx = Axis(1, 0, 0, x), qy = Axis(0, 1, 0, y), qz = Axis(0, 0, 1, z);
            switch (order)
            {
                case EulerRotationOrder.XYZ: return qz * qy * qx;
                case EulerRotationOrder.XZY: return qy * qz * qx;
                case EulerRotationOrder.YZX: return qx * qz * qy;
                case EulerRotationOrder.ZXY: return qy * qx * qz;
                case EulerRotationOrder.ZYX: return qx * qy * qz;
                default: return qz * qx * qy;
            }
        }

        private static Quaternion Axis(float x, float y, float z, float degrees)
        {
            double half = degrees * System.Math.PI / 360.0;
            float s = (float)System.Math.Sin(half);
            return new Quaternion(x * s, y * s, z * s, (float)System.Math.Cos(half));
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
            a.W * b.Y - a.X * b.Z + a.Y * b.W + a.Z * b.X,
            a.W * b.Z + a.X * b.Y - a.Y * b.X + a.Z * b.W,
            a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var r = q * new Quaternion(v.X, v.Y, v.Z, 0f) * new Quaternion(-q.X, -q.Y, -q.Z, q.W);
            return new Vector3(r.X, r.Y, r.Z);
        }
    }
}
