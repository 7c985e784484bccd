using System;
using System.Collections.Generic;

namespace GLib
{
    /// <summary>
    /// The bone hierarchy of a model. Bones are kept with every parent before its children, so one
    /// pass in order computes all world transforms.
    /// </summary>
    public class AnimModelSkeleton
    {
        public List<AnimModelBone> m_bones;
        public Dictionary<string, int> m_boneIndices;

        public AnimModelSkeleton()
        {
            m_bones = new List<AnimModelBone>();
            m_boneIndices = new Dictionary<string, int>();
        }

        /// <summary>
        /// The parent must already be in the skeleton; an unknown parent makes the bone a root and
        /// is logged.
        /// </summary>
        public void addBone(AnimModelBone bone)
        {
            bone.m_index = m_bones.Count;
            bone.m_parentIndex = -1;
            if (!string.IsNullOrEmpty(bone.m_parentID))
            {
                if (!m_boneIndices.TryGetValue(bone.m_parentID, out bone.m_parentIndex))
                {
                    bone.m_parentIndex = -1;
                    UnityEngine.Debug.LogError("[Animlib] [AnimModelSkeleton] - bone " + bone.m_id + " has no parent " + bone.m_parentID + " before it");
                }
            }
            m_bones.Add(bone);
            m_boneIndices[bone.m_id] = bone.m_index;
        }

        public int getBoneIndex(string boneID)
        {
            int index;
            if (boneID != null && m_boneIndices.TryGetValue(boneID, out index))
            {
                return index;
            }
            return -1;
        }
    }
}
