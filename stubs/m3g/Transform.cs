/*
 * Stands in for the M3G Transform: a 4x4 float matrix kept row-major, as get and set exchange it
 * (elements 3, 7 and 11 hold the translation). Each post* call multiplies the matrix from the
 * right; the x forms take 16.16 fixed-point values (65536 is 1.0) and angles in degrees.
 */
using System;

namespace m3g
{
    public class Transform
    {
        /// <summary>
        /// The axis is divided by its length, so a zero axis gives NaN elements in this stub even
        /// when the angle is 0; M3G throws IllegalArgumentException for a zero axis with a nonzero
        /// angle and leaves the matrix unchanged for a zero angle.
        /// </summary>
        private const float F16 = 1.0f / 65536.0f;

        private readonly float[] m_matrix = new float[16];
        private readonly float[] m_temp = new float[16];
        private readonly float[] m_rotation = new float[16];

        public Transform()
        {
            setIdentity();
        }

        public void setIdentity()
        {
            Array.Clear(m_matrix, 0, 16);
            m_matrix[0] = m_matrix[5] = m_matrix[10] = m_matrix[15] = 1.0f;
        }

        public void set(Transform transform)
        {
            Array.Copy(transform.m_matrix, m_matrix, 16);
        }

        public void set(float[] matrix)
        {
            Array.Copy(matrix, m_matrix, 16);
        }

        public void get(ref float[] matrix)
        {
            Array.Copy(m_matrix, matrix, 16);
        }

        public void postMultiply(ref Transform transform)
        {
            postMultiply(transform.m_matrix);
        }

        public void postRotate(float angle, float ax, float ay, float az)
        {
            // The axis is normalised; the angle in degrees is turned counter-clockwise about it.
            float halfAngle = angle * (float)Math.PI / 360.0f;
            float s = (float)Math.Sin(halfAngle) / (float)Math.Sqrt(ax * ax + ay * ay + az * az);
            postRotateQuat(ax * s, ay * s, az * s, (float)Math.Cos(halfAngle));
        }

        public void postRotatex(int angleF, int axF, int ayF, int azF)
        {
            postRotate(angleF * F16, axF * F16, ayF * F16, azF * F16);
        }

        /// <summary>Multiplies by the rotation of the unit quaternion (qx, qy, qz, qw).</summary>
        internal void postRotateQuat(float qx, float qy, float qz, float qw)
        {
            float[] r = m_rotation;
            r[0] = 1 - 2 * (qy * qy + qz * qz);
            r[1] = 2 * (qx * qy - qz * qw);
            r[2] = 2 * (qx * qz + qy * qw);
            r[4] = 2 * (qx * qy + qz * qw);
            r[5] = 1 - 2 * (qx * qx + qz * qz);
            r[6] = 2 * (qy * qz - qx * qw);
            r[8] = 2 * (qx * qz - qy * qw);
            r[9] = 2 * (qy * qz + qx * qw);
            r[10] = 1 - 2 * (qx * qx + qy * qy);
            r[15] = 1;
            postMultiply(r);
        }

        public void postScale(float sx, float sy, float sz)
        {
            for (int row = 0; row < 16; row += 4)
            {
                m_matrix[row] *= sx;
                m_matrix[row + 1] *= sy;
                m_matrix[row + 2] *= sz;
            }
        }

        public void postScalex(int sxF, int syF, int szF)
        {
            postScale(sxF * F16, syF * F16, szF * F16);
        }

        public void postTranslate(float tx, float ty, float tz)
        {
            for (int row = 0; row < 16; row += 4)
            {
                m_matrix[row + 3] += m_matrix[row] * tx + m_matrix[row + 1] * ty + m_matrix[row + 2] * tz;
            }
        }

        public void postTranslatex(int txF, int tyF, int tzF)
        {
            postTranslate(txF * F16, tyF * F16, tzF * F16);
        }

        /// <summary>
        /// Multiplies each 4-component vector (x, y, z, w) of the array by the matrix, in place.
        /// </summary>
        public void transform(ref float[] vectors)
        {
            // Any components after the last full group of four are left unchanged in this stub;
            // M3G throws IllegalArgumentException when the array length is not a multiple of 4.
            for (int v = 0; v + 3 < vectors.Length; v += 4)
            {
                float x = vectors[v], y = vectors[v + 1], z = vectors[v + 2], w = vectors[v + 3];
                for (int row = 0; row < 4; row++)
                {
                    vectors[v + row] = m_matrix[row * 4] * x + m_matrix[row * 4 + 1] * y
                                     + m_matrix[row * 4 + 2] * z + m_matrix[row * 4 + 3] * w;
                }
            }
        }

        /// <summary>
        /// Gauss-Jordan elimination with partial pivoting; a matrix that has no inverse throws
        /// ArithmeticException, as in M3G.
        /// </summary>
        public void invert()
        {
            float[] a = m_temp;
            Array.Copy(m_matrix, a, 16);
            setIdentity();
            for (int col = 0; col < 4; col++)
            {
                int pivot = col;
                for (int row = col + 1; row < 4; row++)
                {
                    if (Math.Abs(a[row * 4 + col]) > Math.Abs(a[pivot * 4 + col])) pivot = row;
                }
                if (a[pivot * 4 + col] == 0) throw new ArithmeticException("Transform is not invertible");
                for (int k = 0; k < 4; k++)
                {
                    float t = a[col * 4 + k]; a[col * 4 + k] = a[pivot * 4 + k]; a[pivot * 4 + k] = t;
                    t = m_matrix[col * 4 + k]; m_matrix[col * 4 + k] = m_matrix[pivot * 4 + k]; m_matrix[pivot * 4 + k] = t;
                }
                float inv = 1.0f / a[col * 4 + col];
                for (int k = 0; k < 4; k++)
                {
                    a[col * 4 + k] *= inv;
                    m_matrix[col * 4 + k] *= inv;
                }
                for (int row = 0; row < 4; row++)
                {
                    float f = a[row * 4 + col];
                    if (row == col || f == 0) continue;
                    for (int k = 0; k < 4; k++)
                    {
                        a[row * 4 + k] -= f * a[col * 4 + k];
                        m_matrix[row * 4 + k] -= f * m_matrix[col * 4 + k];
                    }
                }
            }
        }

        private void postMultiply(float[] b)
        {
            float[] a = m_temp;
            Array.Copy(m_matrix, a, 16);
            for (int row = 0; row < 16; row += 4)
            {
                for (int col = 0; col < 4; col++)
                {
                    m_matrix[row + col] = a[row] * b[col] + a[row + 1] * b[4 + col]
                                        + a[row + 2] * b[8 + col] + a[row + 3] * b[12 + col];
                }
            }
        }
    }
}
