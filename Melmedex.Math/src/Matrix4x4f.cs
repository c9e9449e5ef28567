/*
 * Holds a 4x4 single-precision matrix in a 16-float column-major array and builds affine
 * transforms (rotation, scale, translation, mirror, axis system) that callers combine with the
 * in-place methods or operators and then apply to points with Transform. Every constructor and
 * factory starts from the identity and overwrites only the entries it needs, so the bottom row
 * stays 0,0,0,1 unless a caller writes it. Element (row, column) lives at row + column * 4, so
 * entries 12, 13 and 14 hold the translation. Multiplication and Transform ignore the bottom row,
 * while Determinant and Invert use all sixteen entries.
 */
using System;

namespace Melmedex.Math
{
    public class Matrix4x4f
    {
        // Data are stored in column major order.
        private float[] _entries = new float[16];

        /// <summary>
        /// Template that every identity-based construction copies from; the shown code only ever
        /// reads it.
        /// </summary>
        private static readonly float[] IdentityEntries =
            new float[16]
            {
                1, 0, 0, 0,
                0, 1, 0, 0,
                0, 0, 1, 0,
                0, 0, 0, 1
            };

        // A new identity matrix each time, so that no caller can change the one the constructors start from.
        public static Matrix4x4f Identity
        {
            get { return new Matrix4x4f(IdentityEntries); }
        }

        /// <summary>
        /// The default matrix is the identity, not all zeros.
        /// </summary>
        public Matrix4x4f()
        {
            IdentityEntries.CopyTo(_entries, 0);
        }

        /// <summary>
        /// An array shorter than 16 fills only the first entries and leaves the rest at zero, so
        /// new Matrix4x4f(new float[4]) is all zeros; a null or over-long array yields the identity
        /// instead. Values are copied, so later changes to the caller's array do not reach the
        /// matrix.
        /// </summary>
        public Matrix4x4f(float[] entries)
        {
            if (entries == null || entries.Length > 16)
            {
                IdentityEntries.CopyTo(_entries, 0);
            }
            else
            {
                entries.CopyTo(_entries, 0);
            }
        }

        /// <summary>
        /// A null source gives the identity; otherwise the sixteen entries are copied, so the two
        /// matrices change independently.
        /// </summary>
        public Matrix4x4f(Matrix4x4f m44)
        {
            if (m44 == null)
            {
                IdentityEntries.CopyTo(_entries, 0);
            }
            else
            {
                m44._entries.CopyTo(_entries, 0);
            }
        }

        /// <summary>
        /// Builds the rotation from the unit quaternion (axis * sin(a/2), cos(a/2)); the doubled
        /// components x2, y2, z2 fold the factor 2 of the quaternion-to-matrix formula into each
        /// product. Only the upper 3x3 is written, so there is no translation. Example: axis
        /// (0,0,1), angle PI/2 gives z2 ≈ 1.414, zz = 1 and wz = 1, so entries 0, 1, 4, 5 become 0,
        /// 1, -1, 0, turning the x axis onto the y axis.
        /// </summary>
        public static Matrix4x4f CreateRotate(Vector3f rotationAxis, float rotationRadians)
        {
            Matrix4x4f newMat = new Matrix4x4f();
            // The axis is normalized first so that the quaternion has unit length and the formula
            // below yields a pure rotation.
            rotationAxis.Normalize();
            float sin = (float)System.Math.Sin(rotationRadians * 0.5);
            float cos = (float)System.Math.Cos(rotationRadians * 0.5);

            float x = rotationAxis.X * sin;
            float y = rotationAxis.Y * sin;
            float z = rotationAxis.Z * sin;

            float x2 = x + x;
            float y2 = y + y;
            float z2 = z + z;

            float xx = x * x2;
            float xy = x * y2;
            float xz = x * z2;

            float yy = y * y2;
            float yz = y * z2;
            float zz = z * z2;

            float wx = cos * x2;
            float wy = cos * y2;
            float wz = cos * z2;

            newMat._entries[0] = 1.0f - (yy + zz);
            newMat._entries[1] = xy + wz;
            newMat._entries[2] = xz - wy;
            newMat._entries[4] = xy - wz;
            newMat._entries[5] = 1.0f - (xx + zz);
            newMat._entries[6] = yz + wx;
            newMat._entries[8] = xz + wy;
            newMat._entries[9] = yz - wx;
            newMat._entries[10] = 1.0f - (xx + yy);

            return newMat;
        }

        /// <summary>
        /// Sets the diagonal only, so CreateScale(2, 3, 4) maps (1,1,1) to (2,3,4).
        /// </summary>
        public static Matrix4x4f CreateScale(float x, float y, float z)
        {
            Matrix4x4f newMat = new Matrix4x4f();
            newMat._entries[0] = x;
            newMat._entries[5] = y;
            newMat._entries[10] = z;

            return newMat;
        }

        /// <summary>
        /// Writes the translation column, so CreateTranslate(1, 2, 3) maps the origin to (1,2,3).
        /// </summary>
        public static Matrix4x4f CreateTranslate(float x, float y, float z)
        {
            Matrix4x4f newMat = new Matrix4x4f();
            newMat._entries[12] = x;
            newMat._entries[13] = y;
            newMat._entries[14] = z;

            return newMat;
        }

        /// <summary>
        /// Reflects across the plane normal · p = d with the upper 3x3 I - 2nnᵀ plus translation
        /// 2d·n; the normal is used as given, so it must be unit length for a true reflection.
        /// Example: normal (0,0,1), d = 1 maps z to 2 - z, so the origin goes to (0,0,2).
        /// </summary>
        public static Matrix4x4f CreateMirror(Vector3f normal, float d)
        {
            Matrix4x4f newMat = new Matrix4x4f();

            float x = normal.X;
            float y = normal.Y;
            float z = normal.Z;

            float d2 = d * 2.0f;

            float xy = -x * y * 2.0f;
            float xz = -x * z * 2.0f;
            float yz = -y * z * 2.0f;

            newMat._entries[0] = 1.0f - 2.0f * x * x;
            newMat._entries[1] = xy;
            newMat._entries[2] = xz;
            newMat._entries[4] = xy;
            newMat._entries[5] = 1.0f - 2.0f * y * y;
            newMat._entries[6] = yz;
            newMat._entries[8] = xz;
            newMat._entries[9] = yz;
            newMat._entries[10] = 1.0f - 2.0f * z * z;

            newMat._entries[12] = d2 * x;
            newMat._entries[13] = d2 * y;

            newMat._entries[14] = d2 * z;

            return newMat;
        }

        /// <summary>
        /// Places each axis in a column, so Transform maps (1,0,0) to xAxis, (0,1,0) to yAxis and
        /// (0,0,1) to zAxis; translation stays zero.
        /// </summary>
        public static Matrix4x4f CreateSystem(Vector3f xAxis, Vector3f yAxis, Vector3f zAxis)
        {
            Matrix4x4f sysMat = new Matrix4x4f();
            sysMat._entries[0] = xAxis.X;
            sysMat._entries[1] = xAxis.Y;
            sysMat._entries[2] = xAxis.Z;
            sysMat._entries[4] = yAxis.X;
            sysMat._entries[5] = yAxis.Y;
            sysMat._entries[6] = yAxis.Z;
            sysMat._entries[8] = zAxis.X;
            sysMat._entries[9] = zAxis.Y;
            sysMat._entries[10] = zAxis.Z;
            return sysMat;
        }

        /// <summary>
        /// Flat access in storage order; an out-of-range get returns entry 0 and an out-of-range
        /// set is ignored, so neither throws.
        /// </summary>
        public float this[int index]
        {
            get
            {
                if (0 <= index && index < 16)
                {
                    return _entries[index];
                }

                return _entries[0];
            }

            set
            {
                if (0 <= index && index < 16)
                {
                    _entries[index] = value;
                }
            }
        }

        /// <summary>
        /// Column-major lookup: this[1, 3] reads entry 1 + 3 * 4 = 13, the y translation.
        /// Out-of-range indices behave as in the flat indexer.
        /// </summary>
        public float this[int row, int column]
        {
            get
            {
                if (0 <= row && row < 4 && 0 <= column && column < 4)
                {
                    return _entries[row + column * 4];
                }

                return _entries[0];
            }

            set
            {
                if (0 <= row && row < 4 && 0 <= column && column < 4)
                {
                    _entries[row + column * 4] = value;
                }
            }
        }

        /// <summary>
        /// Returns the internal array itself rather than a copy, so writes to it change the matrix.
        /// </summary>
        public static explicit operator float[](Matrix4x4f m44)
        {
            return m44._entries;
        }

        public void Add(Matrix4x4f m44)
        {
            for (int i = 0; i < 16; ++i)
            {
                this._entries[i] += m44._entries[i];
            }
        }

        public void Subtract(Matrix4x4f m44)
        {
            for (int i = 0; i < 16; ++i)
            {
                this._entries[i] -= m44._entries[i];
            }
        }

        /// <summary>
        /// The product is built in a separate matrix and copied back, so no entry is read after
        /// being overwritten; passing this matrix as its own argument therefore squares it.
        /// </summary>
        public void Multiply(Matrix4x4f m44)
        {
            Matrix4x4f results = this * m44;
            results._entries.CopyTo(_entries, 0);
        }

        /// <summary>
        /// Post-multiplies by a scale: the first three columns are scaled, so the scale acts on a
        /// point before the existing transform, and the translation is untouched.
        /// </summary>
        public void Scale(float x, float y, float z)
        {
            _entries[0] *= x;
            _entries[1] *= x;
            _entries[2] *= x;
            _entries[4] *= y;
            _entries[5] *= y;
            _entries[6] *= y;
            _entries[8] *= z;
            _entries[9] *= z;
            _entries[10] *= z;
        }

        /// <summary>
        /// Post-multiplies by a translation: the offset is run through the upper 3x3 and added to
        /// the translation column. Example: on CreateScale(2,2,2), Translate(1,0,0) sets entry 12
        /// to 2.
        /// </summary>
        public void Translate(float x, float y, float z)
        {
            _entries[12] += _entries[0] * x + _entries[4] * y + _entries[8] * z;
            _entries[13] += _entries[1] * x + _entries[5] * y + _entries[9] * z;
            _entries[14] += _entries[2] * x + _entries[6] * y + _entries[10] * z;
        }

        /// <summary>
        /// Swaps each of the six entries above the diagonal with its mirror below; the diagonal
        /// stays in place.
        /// </summary>
        public void Transpose()
        {
            float p = _entries[1];
            _entries[1] = _entries[4];
            _entries[4] = p;

            p = _entries[2];
            _entries[2] = _entries[8];
            _entries[8] = p;

            p = _entries[3];
            _entries[3] = _entries[12];
            _entries[12] = p;

            p = _entries[6];
            _entries[6] = _entries[9];
            _entries[9] = p;

            p = _entries[7];
            _entries[7] = _entries[13];
            _entries[13] = p;

            p = _entries[11];
            _entries[11] = _entries[14];
            _entries[14] = p;
        }

        /// <summary>
        /// Fills m33 row-major with the minor that skips the given row and column, shifting each
        /// index at or past the skipped one up by one, and returns its determinant by the rule of
        /// Sarrus. Callers reuse one buffer across calls.
        /// </summary>
        private double GetSubmatrix3x3AndDeterminant(ref double[] m33, int row, int column)
        {
            for (int i = 0; i < 3; ++i)
            {
                for (int j = 0; j < 3; ++j)
                {
                    int iIdx = (i < row) ? i : (i + 1);
                    int jIdx = (j < column) ? j : (j + 1);

                    m33[i * 3 + j] = _entries[iIdx + jIdx * 4];
                }
            }

            return m33[0] * m33[4] * m33[8] +
                   m33[1] * m33[5] * m33[6] +
                   m33[2] * m33[3] * m33[7] -
                   (m33[2] * m33[4] * m33[6] +
                    m33[1] * m33[3] * m33[8] +
                    m33[0] * m33[5] * m33[7]);
        }

        /// <summary>
        /// Cofactor expansion along row 0: entry i * 4 is row 0, column i, times its minor with
        /// alternating sign, summed in double and cast at the end. Example: CreateScale(2,2,2)
        /// gives 2 * 4 = 8.
        /// </summary>
        public float Determinant
        {
            get
            {
                double[] submat3x3 = new double[9];

                double det4x4 = 0.0;
                int index = 1;
                for (int i = 0; i < 4; ++i)
                {
                    double det3x3 = this.GetSubmatrix3x3AndDeterminant(ref submat3x3, 0, i);
                    det4x4 += _entries[i * 4] * det3x3 * index;
                    index = -index;
                }

                return (float)det4x4;
            }
        }

        /// <summary>
        /// Inverse as adjugate over determinant. Returns 0 after overwriting this with the inverse,
        /// or 1 with the matrix unchanged when |det| is not above 1e-6. Example: CreateScale(2,2,2)
        /// has det 8 and inverts to diagonal 0.5, 0.5, 0.5, 1.
        /// </summary>
        public int Invert()
        {
            double[] submat3x3 = new double[9];
            double[] adj4x4 = new double[16];
            double det4x4 = 0.0;

            int index = 1;

            // first row
            for (int i = 0; i < 4; ++i)
            {
                double det3x3 = this.GetSubmatrix3x3AndDeterminant(ref submat3x3, 0, i);
                // Row 0 cofactors both feed the determinant and fill column 0 of the adjugate, so
                // the determinant is known only once the loop ends.
                adj4x4[i] = det3x3 * index;
                det4x4 += _entries[i * 4] * adj4x4[i];
                index = -index;

                for (int j = 1; j < 4; ++j)
                {
                    det3x3 = this.GetSubmatrix3x3AndDeterminant(ref submat3x3, j, i);
                    // Cofactor (j, i) is stored at j * 4 + i, which is row i, column j, so the
                    // cofactor matrix is transposed as it is written; its sign is + when row +
                    // column is even.
                    if (((j + i) % 2) == 0)
                    {
                        adj4x4[j * 4 + i] = det3x3;
                    }
                    else
                    {
                        adj4x4[j * 4 + i] = -det3x3;
                    }
                }
            }

            // Determinant of 4x4 matrix
            if (System.Math.Abs(det4x4) > 1.0e-6)
            {
                // ok.
                double invDet4x4 = 1.0 / det4x4;
                for (int i = 0; i < 16; ++i)
                {
                    _entries[i] = (float)(adj4x4[i] * invDet4x4);
                }

                return 0;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Applies the matrix to a point with an implied w of 1: the upper 3x3 times (x,y,z) plus
        /// the translation. The bottom row is not read, so there is no division by w.
        /// </summary>
        public Vector3f Transform(Vector3f vec3)
        {
            float x = vec3.X;
            float y = vec3.Y;
            float z = vec3.Z;

            return new Vector3f(x * _entries[0] + y * _entries[4] + z * _entries[8] + _entries[12],
                x * _entries[1] + y * _entries[5] + z * _entries[9] + _entries[13],
                x * _entries[2] + y * _entries[6] + z * _entries[10] + _entries[14]);
        }

        /// <summary>
        /// Affine product a * b: starts from the identity, zeros the diagonal and seeds the
        /// translation with a's, then adds a's 3x3 times each column of b, so column 3 becomes a's
        /// 3x3 times b's translation plus a's translation. Row 3 stays 0,0,0,1 whatever the inputs.
        /// The result applies b first, then a.
        /// </summary>
        public static Matrix4x4f operator*(Matrix4x4f a, Matrix4x4f b)
        {
            Matrix4x4f result = new Matrix4x4f();
            float[] rst = result._entries;
            float[] x = a._entries;
            float[] y = b._entries;

            // Initial result as a's x' y' z'
            rst[0] = rst[5] = rst[10] = 0.0f;
            rst[12] = x[12];
            rst[13] = x[13];
            rst[14] = x[14];

            int k; // column base
            int i, j;
            for (k = 0; k < 4; ++k)
            {
                int jj = k * 4;
                for (j = 0; j < 3; ++j)
                {
                    int i4j = j + jj;
                    for (i = 0; i < 3; ++i)
                    {
                        // Element (j, k) accumulates row j of a times column k of b over the three
                        // rows of the 3x3.
                        rst[i4j] += (x[j + i * 4] * y[jj + i]);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds a new matrix; neither operand is changed.
        /// </summary>
        public static Matrix4x4f operator+(Matrix4x4f a, Matrix4x4f b)
        {
            Matrix4x4f result = new Matrix4x4f(a);
            result.Add(b);
            return result;
        }

        public static Matrix4x4f operator-(Matrix4x4f a, Matrix4x4f b)
        {
            Matrix4x4f result = new Matrix4x4f(a);
            result.Subtract(b);
            return result;
        }

        /// <summary>
        /// Each line reads entries 0, 4, 8, 12 and so on, so it shows one matrix row across the
        /// four columns.
        /// </summary>
        public override string ToString()
        {
            string str = null;

            // formatted matrix
            str += string.Format("| {0}, {1}, {2}, {3} |\n", _entries[0], _entries[4], _entries[8], _entries[12]);
            str += string.Format("| {0}, {1}, {2}, {3} |\n", _entries[1], _entries[5], _entries[9], _entries[13]);
            str += string.Format("| {0}, {1}, {2}, {3} |\n", _entries[2], _entries[6], _entries[10], _entries[14]);
            str += string.Format("| {0}, {1}, {2}, {3} |", _entries[3], _entries[7], _entries[11], _entries[15]);

            return str;
        }
    }
}
