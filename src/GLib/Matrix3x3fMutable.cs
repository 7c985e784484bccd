/*
 * Holds a 3x3 affine matrix for 2D points as nine floats that change in place, with conversions to
 * and from the immutable Matrix3x3f. In m_valueCR the first digit is the column and the second the
 * row, so m_value20 and m_value21 are the translation and transform computes x' = x*m00 + y*m10 +
 * m20. A matrix starts as identity or from given values, and setTo, setToScale, copyFrom and
 * multiplyBy reshape it; inverse, toLocal and copy return new values. Every constructor reports
 * itself to AllocStats.
 */
using System;
using UnityEngine;

namespace GLib
{
    /* Mutable version of the Matrix3x3f class. */
    public class Matrix3x3fMutable
    {
        private float m_value00;
        private float m_value10;
        private float m_value20;
        private float m_value01;
        private float m_value11;
        private float m_value21;
        private float m_value02;
        private float m_value12;
        private float m_value22;

        /// <summary>
        /// False only for a matrix from the parameterless constructor that no setter, copyFrom or
        /// valued constructor has touched; multiplyBy leaves it unchanged.
        /// </summary>
        public bool set = false;

        public Matrix3x3fMutable()
        {
            // Identity: transform returns its input unchanged, and set stays false.
            m_value00 = 1;
            m_value10 = 0;
            m_value20 = 0;
            m_value01 = 0;
            m_value11 = 1;
            m_value21 = 0;
            m_value02 = 0;
            m_value12 = 0;
            m_value22 = 1;

            // Counts one allocation against the runtime type of this object.
            AllocStats.GetInstance().TrackAlloc(GetType());
        }

        public Matrix3x3fMutable(float value00, float value10, float value20,
                                 float value01, float value11, float value21,
                                 float value02, float value12, float value22)
        {
            m_value00 = value00;
            m_value10 = value10;
            m_value20 = value20;
            m_value01 = value01;
            m_value11 = value11;
            m_value21 = value21;
            m_value02 = value02;
            m_value12 = value12;
            m_value22 = value22;
            set = true;

            AllocStats.GetInstance().TrackAlloc(GetType());
        }

        public Matrix3x3fMutable(float x, float y, float rotation)
        {
            // c -s a
            // s c b
            m_value00 = (float) Math.Cos(rotation);
            // Same layout as setTo: the matrix rotates by rotation and then translates by (x, y).
            m_value10 = (float) Math.Sin(rotation);
            m_value20 = x;
            m_value01 = -(float) Math.Sin(rotation);
            m_value11 = (float) Math.Cos(rotation);
            m_value21 = y;
            m_value02 = 0;
            m_value12 = 0;
            m_value22 = 1;
            set = true;

            AllocStats.GetInstance().TrackAlloc(GetType());
        }

        /* Copy the values from matrix. */
        public void copyFrom(Matrix3x3f matrix)
        {
            m_value00 = matrix.m_value00;
            m_value10 = matrix.m_value10;
            m_value20 = matrix.m_value20;
            m_value01 = matrix.m_value01;
            m_value11 = matrix.m_value11;
            m_value21 = matrix.m_value21;
            m_value02 = matrix.m_value02;
            m_value12 = matrix.m_value12;
            m_value22 = matrix.m_value22;
            set = true;
        }

        /* Copy the values from matrix. */
        public void copyFrom(Matrix3x3fMutable matrix)
        {
            m_value00 = matrix.m_value00;
            m_value10 = matrix.m_value10;
            m_value20 = matrix.m_value20;
            m_value01 = matrix.m_value01;
            m_value11 = matrix.m_value11;
            m_value21 = matrix.m_value21;
            m_value02 = matrix.m_value02;
            m_value12 = matrix.m_value12;
            m_value22 = matrix.m_value22;
            set = true;
        }

        /* Set the matrix to a translation and rotation. NOTE there is no scaling. */
        public void setTo(float x, float y, float rotation)
        {
            // c -s a
            // s c b
            m_value00 = (float) Math.Cos(rotation);
            // With rotation π/2, cos is 0 and sin is 1, so transform maps (1, 0) to (0, -1) before
            // translation, the opposite turn to Vector2f.rotate for the same angle; getRotation
            // recovers π/2 from these two entries.
            m_value10 = (float) Math.Sin(rotation);
            m_value20 = x;
            m_value01 = -(float) Math.Sin(rotation);
            m_value11 = (float) Math.Cos(rotation);
            m_value21 = y;
            m_value02 = 0;
            m_value12 = 0;
            m_value22 = 1;
            set = true;
        }

        /* Set the matrix to a scaling. NOTE there is no translation or rotation. */
        public void setToScale(float x, float y)
        {
            // x 0 0
            // 0 y 0
            m_value00 = x;
            // Replaces the whole matrix, so any earlier rotation or translation is lost;
            // setToScale(2, 3) maps (1, 1) to (2, 3).
            m_value10 = 0;
            m_value20 = 0;
            m_value01 = 0;
            m_value11 = y;
            m_value21 = 0;
            m_value02 = 0;
            m_value12 = 0;
            m_value22 = 1;
            set = true;
        }

        /* Return a transformed vector. */
        public Vector2f transform(Vector2f vector)
        {
            // Treats the vector as a point, so the translation m_value20, m_value21 is added; the
            // bottom row is not used.
            return new Vector2f(
                vector.m_x * m_value00 + vector.m_y * m_value10 + m_value20,
                vector.m_x * m_value01 + vector.m_y * m_value11 + m_value21);
        }

        public Vector2f transform(float x, float y)
        {
            return new Vector2f(
                x * m_value00 + y * m_value10 + m_value20,
                x * m_value01 + y * m_value11 + m_value21);
        }

        /* Return a rotated vector, ignoring scale and translation values. NOTE use toLocalRotation if you want
         * to use the inverse matrix */
        public Vector2f rotate(Vector2f vector)
        {
            // Uses only the upper-left 2x2 part, so it suits directions: scale from setToScale
            // applies but translation does not.
            return new Vector2f(
                vector.m_x * m_value00 + vector.m_y * m_value10,
                vector.m_x * m_value01 + vector.m_y * m_value11);
        }

        public Vector2f toLocal(Vector2f vector)
        {
            // Subtracts the translation first and then passes the result to the inverse's rotate;
            // a fresh inverse is computed on every call.
            Vector2f localCoordinates = vector.subtract(getTranslation());
            Matrix3x3f inverseMatrix = inverse();
            return inverseMatrix.rotate(localCoordinates);
        }

        public Vector2f toLocalRotation(Vector2f vector)
        {
            // Computes a full inverse on each call; for a pure rotation from setTo, the inverse
            // undoes the turn.
            Matrix3x3f inverseMatrix = inverse();
            return inverseMatrix.rotate(vector);
        }

        /* Multiply this matrix by matrix. */
        public void multiplyBy(Matrix3x3f matrix)
        {
            // Computes this times matrix, each entry being a row of this dotted with a column of
            // matrix; since transform multiplies the point on the right, the new matrix applies
            // matrix first and the old this second.
            float q00 = m_value00 * matrix.m_value00 + m_value10 * matrix.m_value01 + m_value20 * matrix.m_value02;
            float q10 = m_value00 * matrix.m_value10 + m_value10 * matrix.m_value11 + m_value20 * matrix.m_value12;
            float q20 = m_value00 * matrix.m_value20 + m_value10 * matrix.m_value21 + m_value20 * matrix.m_value22;
            float q01 = m_value01 * matrix.m_value00 + m_value11 * matrix.m_value01 + m_value21 * matrix.m_value02;
            float q11 = m_value01 * matrix.m_value10 + m_value11 * matrix.m_value11 + m_value21 * matrix.m_value12;
            float q21 = m_value01 * matrix.m_value20 + m_value11 * matrix.m_value21 + m_value21 * matrix.m_value22;
            float q02 = m_value02 * matrix.m_value00 + m_value12 * matrix.m_value01 + m_value22 * matrix.m_value02;
            float q12 = m_value02 * matrix.m_value10 + m_value12 * matrix.m_value11 + m_value22 * matrix.m_value12;
            float q22 = m_value02 * matrix.m_value20 + m_value12 * matrix.m_value21 + m_value22 * matrix.m_value22;

            // All nine products come from the old values before any field is written; writing the
            // fields as they are computed would feed half-updated entries into later sums.
            m_value00 = q00;
            m_value10 = q10;
            m_value20 = q20;
            m_value01 = q01;
            m_value11 = q11;
            m_value21 = q21;
            m_value02 = q02;
            m_value12 = q12;
            m_value22 = q22;
        }

        /* Multiply this matrix by matrix. */
        public void multiplyBy(Matrix3x3fMutable matrix)
        {
            // Also correct when matrix is this same object, because every read of matrix happens
            // before the writes below.
            float q00 = m_value00 * matrix.m_value00 + m_value10 * matrix.m_value01 + m_value20 * matrix.m_value02;
            float q10 = m_value00 * matrix.m_value10 + m_value10 * matrix.m_value11 + m_value20 * matrix.m_value12;
            float q20 = m_value00 * matrix.m_value20 + m_value10 * matrix.m_value21 + m_value20 * matrix.m_value22;
            float q01 = m_value01 * matrix.m_value00 + m_value11 * matrix.m_value01 + m_value21 * matrix.m_value02;
            float q11 = m_value01 * matrix.m_value10 + m_value11 * matrix.m_value11 + m_value21 * matrix.m_value12;
            float q21 = m_value01 * matrix.m_value20 + m_value11 * matrix.m_value21 + m_value21 * matrix.m_value22;
            float q02 = m_value02 * matrix.m_value00 + m_value12 * matrix.m_value01 + m_value22 * matrix.m_value02;
            float q12 = m_value02 * matrix.m_value10 + m_value12 * matrix.m_value11 + m_value22 * matrix.m_value12;
            float q22 = m_value02 * matrix.m_value20 + m_value12 * matrix.m_value21 + m_value22 * matrix.m_value22;

            m_value00 = q00;
            m_value10 = q10;
            m_value20 = q20;
            m_value01 = q01;
            m_value11 = q11;
            m_value21 = q21;
            m_value02 = q02;
            m_value12 = q12;
            m_value22 = q22;
        }

        /* Return a matrix that contains the rotation from this matrix. */
        public Matrix3x3f getRotationMatrix()
        {
            // Keeps the 2x2 part and the bottom-row entries m_value02 and m_value12, zeroes the
            // translation and sets m_value22 to 1.
            return new Matrix3x3f(m_value00, m_value10, 0,
                                   m_value01, m_value11, 0,
                                   m_value02, m_value12, 1);
        }

        /* Return the rotation from this matrix. */
        public float getRotation()
        {
            // Returns the angle given to setTo, in the range -π to π; after setToScale(-1, 1) it
            // gives atan2(0, -1) = π.
            return (float) Math.Atan2(m_value10, m_value00);
        }

        /* Return the translation from this matrix. */
        public Vector2f getTranslation()
        {
            return new Vector2f(m_value20, m_value21);
        }

        public Matrix3x3f copy()
        {
            // Same nine values in the same order, as a new immutable Matrix3x3f.
            return new Matrix3x3f(
                m_value00, m_value10, m_value20,
                m_value01, m_value11, m_value21,
                m_value02, m_value12, m_value22);
        }

        /* Return a interpolated matrix between two Matric2x2 and a ratio. */
        public static Matrix3x3f interpolate(Matrix3x3f matrixA, Matrix3x3f matrixB, float ratio)
        {
            // Blends the translations and the rotation angles separately as plain numbers and
            // ignores any scale; ratio 0 gives matrixA's values, 1 gives matrixB's, and angles 3.0
            // and -3.0 blended at 0.5 give 0.
            return new Matrix3x3f(matrixA.getTranslation().m_x * (1.0f - ratio) + matrixB.getTranslation().m_x * ratio,
                                  matrixA.getTranslation().m_y * (1.0f - ratio) + matrixB.getTranslation().m_y * ratio,
                                  matrixA.getRotation() * (1.0f - ratio) + matrixB.getRotation() * ratio);
        }

        /* Return the matrix inverse. */
        public Matrix3x3f inverse()
        {
            // Determinant by cofactor expansion down the first column; a matrix from setTo has
            // cos² + sin² = 1.
            float det = m_value00 * (m_value11 * m_value22 - m_value21 * m_value12) -
                        m_value01 * (m_value10 * m_value22 - m_value12 * m_value20) +
                        m_value02 * (m_value10 * m_value21 - m_value11 * m_value20);
            // A singular matrix such as setToScale(0, 1) has det 0, which makes invDet infinite
            // and the returned entries infinite or NaN.
            float invDet = 1.0f / det;
            // Each entry is a signed 2x2 cofactor scaled by invDet, arranged as the adjugate.
            return new Matrix3x3f((m_value11 * m_value22 - m_value21 * m_value12) * invDet,
                                 -(m_value10 * m_value22 - m_value12 * m_value20) * invDet,
                                  (m_value10 * m_value21 - m_value20 * m_value11) * invDet,
                                 -(m_value01 * m_value22 - m_value02 * m_value21) * invDet,
                                  (m_value00 * m_value22 - m_value02 * m_value20) * invDet,
                                 -(m_value00 * m_value21 - m_value20 * m_value01) * invDet,
                                  (m_value01 * m_value12 - m_value02 * m_value11) * invDet,
                                 -(m_value00 * m_value12 - m_value10 * m_value02) * invDet,
                                  (m_value00 * m_value11 - m_value10 * m_value01) * invDet);
        }
    }
}
