/*
 * A mutable 3D vector value type with in-place normalization, dot and cross products and
 * component-wise arithmetic; each operator returns a new value, and only Normalize changes the
 * vector it is called on.
 */
using System;

namespace Melmedex.Math
{
    /// <summary>
    /// A vector (or point) in 3D space with single-precision coordinates.
    /// </summary>
    public struct Vector3f
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3f(float x, float y, float z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        /// <summary>
        /// Scales the vector to length 1; a zero vector stays zero.
        /// </summary>
        public void Normalize()
        {
            // Length is the square root of the vector's dot product with itself; for (3, 0, 4)
            // that is 5, so the vector becomes (0.6, 0, 0.8).
            float length = (float)System.Math.Sqrt(this.DotProduct(this));
            if (length > 0)
            {
                this.X /= length;
                this.Y /= length;
                this.Z /= length;
            }
        }

        public float DotProduct(Vector3f vec3)
        {
            return this.X * vec3.X + this.Y * vec3.Y + this.Z * vec3.Z;
        }

        public static Vector3f Cross(Vector3f a, Vector3f b)
        {
            return new Vector3f(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        public static Vector3f operator+(Vector3f a, Vector3f b)
        {
            return new Vector3f(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Vector3f operator-(Vector3f a, Vector3f b)
        {
            return new Vector3f(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        /// <summary>
        /// Only scalar-first multiplication is defined, so 2f * v compiles but v * 2f does not.
        /// </summary>
        public static Vector3f operator*(float s, Vector3f vec3)
        {
            return new Vector3f(s * vec3.X, s * vec3.Y, s * vec3.Z);
        }

        public override string ToString()
        {
            return string.Format("({0}, {1}, {2})", this.X, this.Y, this.Z);
        }
    }
}
