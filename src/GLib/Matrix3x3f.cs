/*
 * Holds an immutable 2D affine transform as a 3x3 matrix. The first digit of each field is the
 * column and the second is the row, so row 0 is (m_value00, m_value10, m_value20) and the
 * translation sits in m_value20 and m_value21. Every operation returns a new instance. toLocal and
 * toLocalRotation work through inverse and rotate, and interpolate rebuilds its result through the
 * rotation constructor.
 */
using System;

namespace GLib
{
    public class Matrix3x3f
    {
        public readonly float m_value00, m_value10, m_value20;
        public readonly float m_value01, m_value11, m_value21;
        public readonly float m_value02, m_value12, m_value22;

        /// <summary>
        /// Arguments are given row by row. Each instance built by this constructor or by the
        /// rotation constructor is reported to AllocStats.
        /// </summary>
        public Matrix3x3f(float value00, float value10, float value20, float value01, float value11, float value21, float value02, float value12, float value22) {
		    m_value00 = value00;
		    m_value10 = value10;
		    m_value20 = value20;
		    m_value01 = value01;
		    m_value11 = value11;
		    m_value21 = value21;
		    m_value02 = value02;
		    m_value12 = value12;
		    m_value22 = value22;

            AllocStats.GetInstance().TrackAlloc(GetType());
        }

	/// <summary>
	/// Builds a rotation followed by a translation, with the angle in radians. With rotation π/2
	/// and no translation, transform maps (1, 0) to roughly (0, -1).
	/// </summary>
	public Matrix3x3f(float x, float y, float rotation)
	{
		m_value00 = (float)Math.Cos(rotation);
		m_value10 = (float)Math.Sin(rotation);
		m_value20 = x;
		m_value01 = -(float)Math.Sin(rotation);
		m_value11 = (float)Math.Cos(rotation);
		m_value21 = y;
		m_value02 = 0.0f;
		m_value12 = 0.0f;
		m_value22 = 1.0f;

        AllocStats.GetInstance().TrackAlloc(GetType());
    }

	public Matrix3x3f(float scaleX, float scaleY)
	{
		// Pure scale with no translation and a bottom row of (0, 0, 1).
		m_value00 = scaleX;
		m_value10 = 0.0f;
		m_value20 = 0.0f;
		m_value01 = 0.0f;
		m_value11 = scaleY;
		m_value21 = 0.0f;
		m_value02 = 0.0f;
		m_value12 = 0.0f;
		m_value22 = 1.0f;
	}
	
    public Vector2f transform(Vector2f vector) {
        // Treats the vector as a point with an implied third coordinate of 1, so the translation
        // column is added.
        float x = vector.m_x * m_value00 + vector.m_y * m_value10 + 1 * m_value20;
        float y = vector.m_x * m_value01 + vector.m_y * m_value11 + 1 * m_value21;

		return new Vector2f(x, y);
	}
	
	public Vector2f rotate(Vector2f vector) {
        // Treats the vector as a direction: only the 2x2 part is applied and translation is
        // ignored.
        float x = vector.m_x * m_value00 + vector.m_y * m_value10;
        float y = vector.m_x * m_value01 + vector.m_y * m_value11;

		return new Vector2f(x, y);
	}
	
	public Vector2f toLocal(Vector2f vector) {
		// Taking off the translation first and then applying only the inverse's 2x2 part undoes
		// transform for rotation-plus-translation matrices. Each call computes a full inverse.
		Vector2f translated = vector.subtract(getTranslation());
		Matrix3x3f inverse = this.inverse();

        return inverse.rotate(translated);
	}
	
	public Vector2f toLocalRotation(Vector2f vector) {
		Matrix3x3f inverse = this.inverse();

		return inverse.rotate(vector);
	}
	
	public Matrix3x3f multiplyBy(Matrix3x3f matrix) {
		// result.transform(v) equals this.transform(matrix.transform(v)), so the argument is
		// applied first.
		return new Matrix3x3f(
			m_value00 * matrix.m_value00 + m_value10 * matrix.m_value01 + m_value20 * matrix.m_value02,
			m_value00 * matrix.m_value10 + m_value10 * matrix.m_value11 + m_value20 * matrix.m_value12,
			m_value00 * matrix.m_value20 + m_value10 * matrix.m_value21 + m_value20 * matrix.m_value22,
			
			m_value01 * matrix.m_value00 + m_value11 * matrix.m_value01 + m_value21 * matrix.m_value02,
			m_value01 * matrix.m_value10 + m_value11 * matrix.m_value11 + m_value21 * matrix.m_value12,
			m_value01 * matrix.m_value20 + m_value11 * matrix.m_value21 + m_value21 * matrix.m_value22,
			
			m_value02 * matrix.m_value00 + m_value12 * matrix.m_value01 + m_value22 * matrix.m_value02,
			m_value02 * matrix.m_value10 + m_value12 * matrix.m_value11 + m_value22 * matrix.m_value12,
			m_value02 * matrix.m_value20 + m_value12 * matrix.m_value21 + m_value22 * matrix.m_value22);
	}
	
	public Matrix3x3f getRotationMatrix() {
		// Keeps the 2x2 part and zeroes the translation column.
		return new Matrix3x3f(
			m_value00, m_value10, 0,
			m_value01, m_value11, 0,
			m_value02, m_value12, 1);
	}
	
	public float getRotation() {
		// Recovers the angle from the first row. For matrices from the rotation constructor this
		// gives a value between -π and π.
		return (float)Math.Atan2(m_value10, m_value00);
	}

    public Vector2f getTranslation()
    {
        return new Vector2f(m_value20, m_value21);
    }

    public Matrix3x3f copy()
    {
        return new Matrix3x3f(m_value00, m_value10, m_value20, m_value01, m_value11, m_value21, m_value02, m_value12, m_value22);
    }

    public static Matrix3x3f interpolate(Matrix3x3f matrixA, Matrix3x3f matrixB, float ratio)
    {
        // Translation and angle are blended separately and passed to the rotation constructor, so
        // any scale or shear is dropped. Angles come from getRotation, so blending 3.0 with -3.0
        // at ratio 0.5 gives 0.
        return new Matrix3x3f(
            matrixA.getTranslation().m_x * (1 - ratio) + matrixB.getTranslation().m_x * ratio,
            matrixA.getTranslation().m_y * (1 - ratio) + matrixB.getTranslation().m_y * ratio,
            matrixA.getRotation() * (1 - ratio) + matrixB.getRotation() * ratio);
    }

    public Matrix3x3f inverse()
	{
        // Cofactor expansion along the first column. A zero determinant makes invdet infinite in
        // float arithmetic, so the entries become infinities or NaN instead of throwing.
        var det = m_value00 * (m_value11 * m_value22 - m_value21 * m_value12) -
                m_value01 * (m_value10 * m_value22 - m_value12 * m_value20) +
                m_value02 * (m_value10 * m_value21 - m_value11 * m_value20);

        var invdet = 1.0f / det;

        // Each entry is the matching cofactor of the transposed matrix, scaled by 1 / det.
        return new Matrix3x3f(
			( m_value11 * m_value22 - m_value21 * m_value12 ) * invdet,
			-( m_value10 * m_value22 - m_value12 * m_value20 ) * invdet,
			( m_value10 * m_value21 - m_value20 * m_value11 ) * invdet,
			
			-( m_value01 * m_value22 - m_value02 * m_value21 ) * invdet,
			( m_value00 * m_value22 - m_value02 * m_value20 ) * invdet,
			-( m_value00 * m_value21 - m_value20 * m_value01 ) * invdet,
			
			( m_value01 * m_value12 - m_value02 * m_value11 ) * invdet,
			-( m_value00 * m_value12 - m_value10 * m_value02 ) * invdet,
			( m_value00 * m_value11 - m_value10 * m_value01 ) * invdet);
	}
}
}
