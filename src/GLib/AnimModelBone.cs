using System;

namespace GLib
{
    /// <summary>
    /// One bone of a model's skeleton with its rest transform relative to its parent bone: position
    /// in model units (y up), rotation in radians as Matrix3x3f takes it, and scale.
    /// </summary>
    public class AnimModelBone
    {
        public string m_id;
        public string m_parentID;
        /// <summary>
        /// Index in AnimModelSkeleton.m_bones; -1 for a root bone.
        /// </summary>
        public int m_index;
        public int m_parentIndex;
        public Vector2f m_position;
        public float m_rotation;
        public Vector2f m_scale;
    }
}
