using System;
using System.Collections.Generic;

namespace GLib
{
    /// <summary>
    /// The posed skeleton of one model instance: per bone, the transform last applied and its world
    /// matrix (model units, y up), by bone ID and by bone index.
    /// </summary>
    public class AnimModelSkeletonInstance
    {
        public AnimModelSkeleton m_skeleton;
        public Dictionary<string, AnimModelBoneTransform> m_boneTransforms;
        public AnimModelBoneTransform[] m_boneTransformsByIndex;
        /// <summary>
        /// World scale of each bone, the product of the scales down the hierarchy; a negative x
        /// means the bone is mirrored.
        /// </summary>
        public Vector2f[] m_worldScales;

        public AnimModelSkeletonInstance(AnimModelSkeleton skeleton)
        {
            m_skeleton = skeleton;
            m_boneTransforms = new Dictionary<string, AnimModelBoneTransform>();
            m_boneTransformsByIndex = new AnimModelBoneTransform[skeleton.m_bones.Count];
            m_worldScales = new Vector2f[skeleton.m_bones.Count];
            for (int i = 0; i < skeleton.m_bones.Count; i++)
            {
                AnimModelBone bone = skeleton.m_bones[i];
                AnimModelBoneTransform boneTransform = new AnimModelBoneTransform(bone.m_rotation, bone.m_position, Vector2f.ZERO_VECTOR, bone.m_scale, 0, false, new Matrix3x3fMutable(), bone);
                m_boneTransforms[bone.m_id] = boneTransform;
                m_boneTransformsByIndex[i] = boneTransform;
                m_worldScales[i] = Vector2f.UNIT_VECTOR;
            }
        }
    }
}
