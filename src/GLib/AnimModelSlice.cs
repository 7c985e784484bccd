using System;

namespace GLib
{
    /// <summary>
    /// A textured quad carried by a bone. Position and rotation are relative to the bone; width and
    /// height are in model units, which are texture pixels, so the texture rectangle starts at
    /// (m_textureX, m_textureY) (pixels from the top left) and has the same size. Slices with a
    /// higher m_order are drawn over lower ones.
    /// </summary>
    public class AnimModelSlice
    {
        public string m_id;
        public string m_parentBoneID;
        public int m_parentBoneIndex;
        /// <summary>
        /// Position in the model's slice list, used to keep the file order between equal orders.
        /// </summary>
        public int m_index;
        public Vector2f m_position;
        public float m_rotation;
        public float m_width;
        public float m_height;
        public float m_textureX;
        public float m_textureY;
        public int m_order;
    }
}
