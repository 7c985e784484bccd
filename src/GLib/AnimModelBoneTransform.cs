using System;

namespace GLib
{
    /// <summary>
    /// The transform of one bone. In a pose it is a change to the bone's rest transform: rotation
    /// and translation are added, scale multiplies, the texture offset moves the frames of the
    /// bone's slices (in slice sizes, as AnimModelInstance.setSliceOffset does), order is added to
    /// the slices' draw order, and hidden leaves the bone's slices undrawn. The neutral values are
    /// 0, zero, zero, one, 0 and false. In a skeleton instance it also holds the bone and its world
    /// matrix for the last update.
    /// </summary>
    public class AnimModelBoneTransform
    {
        public float m_rotation;
        public Vector2f m_translation;
        public Vector2f m_textureOffset;
        public Vector2f m_scale;
        public int m_order;
        public bool m_hidden;
        public Matrix3x3fMutable m_matrix;
        public AnimModelBone m_bone;

        public AnimModelBoneTransform(float rotation, Vector2f translation, Vector2f textureOffset, Vector2f scale, int order, bool hidden, Matrix3x3fMutable matrix, AnimModelBone bone)
        {
            m_rotation = rotation;
            m_translation = translation;
            m_textureOffset = textureOffset;
            m_scale = scale;
            m_order = order;
            m_hidden = hidden;
            m_matrix = matrix;
            m_bone = bone;
        }

        public AnimModelBoneTransform(AnimModelBoneTransform transform)
        {
            m_rotation = transform.m_rotation;
            m_translation = transform.m_translation;
            m_textureOffset = transform.m_textureOffset;
            m_scale = transform.m_scale;
            m_order = transform.m_order;
            m_hidden = transform.m_hidden;
            m_matrix = null;
            m_bone = transform.m_bone;
        }

        public void setToNeutral()
        {
            m_rotation = 0.0f;
            m_translation = Vector2f.ZERO_VECTOR;
            m_textureOffset = Vector2f.ZERO_VECTOR;
            m_scale = Vector2f.UNIT_VECTOR;
            m_order = 0;
            m_hidden = false;
        }
    }
}
