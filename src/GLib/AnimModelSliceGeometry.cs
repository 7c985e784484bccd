using System;

namespace GLib
{
    /// <summary>
    /// Where one slice is drawn after the last AnimModelInstance.update: its four corners in model
    /// units (y up), its texture rectangle as UVs (v up, so the top left has the larger v), the
    /// x scale of its bone (negative when mirrored) and its draw order.
    /// </summary>
    public class AnimModelSliceGeometry
    {
        public AnimModelSlice m_slice;
        public Vector2f m_topLeft;
        public Vector2f m_topRight;
        public Vector2f m_bottomLeft;
        public Vector2f m_bottomRight;
        public Vector2f m_texCoordsTopLeft;
        public Vector2f m_texCoordsBottomRight;
        public float m_scaleX;
        public int m_order;

        public AnimModelSliceGeometry(AnimModelSlice slice)
        {
            m_slice = slice;
        }
    }
}
