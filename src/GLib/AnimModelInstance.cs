using System;
using System.Collections.Generic;

namespace GLib
{
    /// <summary>
    /// One drawn copy of an AnimModel: its posed skeleton, its own slice frame offsets (clothes,
    /// hair, faces) and an optional morph pose (body type) applied on top of every pose. update
    /// poses the skeleton and lays out the slices for AnimatedModelRenderer.
    /// </summary>
    public class AnimModelInstance
    {
        public AnimModel m_animModel;
        public AnimModelSkeletonInstance m_animModelSkeletonInstance;
        /// <summary>
        /// The visible slices of the last update, back to front.
        /// </summary>
        public List<AnimModelSliceGeometry> m_sortedSliceGeometries;

        private readonly AnimModelPose m_morph;
        private readonly AnimModelSliceGeometry[] m_sliceGeometries;
        private readonly Dictionary<string, Vector2f> m_sliceOffsets;

        // Work matrices, reused so an update allocates nothing.
        private readonly Matrix3x3fMutable m_localMatrix;
        private readonly Matrix3x3fMutable m_scaleMatrix;
        private readonly Matrix3x3fMutable m_sliceMatrix;

        private static readonly Comparison<AnimModelSliceGeometry> sm_drawOrder = delegate(AnimModelSliceGeometry a, AnimModelSliceGeometry b)
        {
            if (a.m_order != b.m_order)
            {
                return a.m_order < b.m_order ? -1 : 1;
            }
            return a.m_slice.m_index.CompareTo(b.m_slice.m_index);
        };

        public AnimModelInstance(AnimModel animModel, AnimModelPose morph)
        {
            m_animModel = animModel;
            m_morph = morph;
            m_animModelSkeletonInstance = new AnimModelSkeletonInstance(animModel.m_skeleton);
            m_sliceGeometries = new AnimModelSliceGeometry[animModel.m_slices.Count];
            for (int i = 0; i < animModel.m_slices.Count; i++)
            {
                m_sliceGeometries[i] = new AnimModelSliceGeometry(animModel.m_slices[i]);
            }
            m_sortedSliceGeometries = new List<AnimModelSliceGeometry>(m_sliceGeometries.Length);
            m_sliceOffsets = new Dictionary<string, Vector2f>();

            m_localMatrix = new Matrix3x3fMutable();
            m_scaleMatrix = new Matrix3x3fMutable();
            m_sliceMatrix = new Matrix3x3fMutable();
        }

        /// <summary>
        /// Shows another frame of a slice: the slice's texture rectangle moves by offset times its
        /// own size, e.g. (3, 0) takes the fourth frame to the right of the one in the model.
        /// </summary>
        public void setSliceOffset(string sliceID, Vector2f offset)
        {
            m_sliceOffsets[sliceID] = offset;
        }

        public void resetSliceOffsets()
        {
            m_sliceOffsets.Clear();
        }

        /// <summary>
        /// Poses the skeleton with pose (null for the rest pose) and the morph, then lays out the
        /// slices. Each bone's local transform is its rest transform changed by both poses,
        /// translation then rotation then scale, and its world matrix is its parent's times that.
        /// </summary>
        public void update(AnimModelPose pose)
        {
            AnimModelSkeleton skeleton = m_animModelSkeletonInstance.m_skeleton;

            for (int i = 0; i < skeleton.m_bones.Count; i++)
            {
                AnimModelBone bone = skeleton.m_bones[i];
                AnimModelBoneTransform boneTransform = m_animModelSkeletonInstance.m_boneTransformsByIndex[i];

                float rotation = bone.m_rotation;
                Vector2f translation = bone.m_position;
                Vector2f scale = bone.m_scale;
                Vector2f textureOffset = Vector2f.ZERO_VECTOR;
                int order = 0;
                bool hidden = false;

                AnimModelBoneTransform poseTransform = pose != null ? pose.getBoneTransform(skeleton, i) : null;
                if (poseTransform != null)
                {
                    rotation += poseTransform.m_rotation;
                    translation = translation.add(poseTransform.m_translation);
                    scale = scale.multiply(poseTransform.m_scale);
                    textureOffset = textureOffset.add(poseTransform.m_textureOffset);
                    order += poseTransform.m_order;
                    hidden |= poseTransform.m_hidden;
                }

                AnimModelBoneTransform morphTransform = m_morph != null ? m_morph.getBoneTransform(skeleton, i) : null;
                if (morphTransform != null)
                {
                    rotation += morphTransform.m_rotation;
                    translation = translation.add(morphTransform.m_translation);
                    scale = scale.multiply(morphTransform.m_scale);
                    textureOffset = textureOffset.add(morphTransform.m_textureOffset);
                    order += morphTransform.m_order;
                    hidden |= morphTransform.m_hidden;
                }

                boneTransform.m_rotation = rotation;
                boneTransform.m_translation = translation;
                boneTransform.m_scale = scale;
                boneTransform.m_textureOffset = textureOffset;
                boneTransform.m_order = order;
                boneTransform.m_hidden = hidden;

                m_localMatrix.setTo(translation.m_x, translation.m_y, rotation);
                m_scaleMatrix.setToScale(scale.m_x, scale.m_y);
                m_localMatrix.multiplyBy(m_scaleMatrix);

                // Parents come before children in the skeleton, so the parent is already posed.
                if (bone.m_parentIndex >= 0)
                {
                    boneTransform.m_matrix.copyFrom(m_animModelSkeletonInstance.m_boneTransformsByIndex[bone.m_parentIndex].m_matrix);
                    boneTransform.m_matrix.multiplyBy(m_localMatrix);
                    m_animModelSkeletonInstance.m_worldScales[i] = m_animModelSkeletonInstance.m_worldScales[bone.m_parentIndex].multiply(scale);
                }
                else
                {
                    boneTransform.m_matrix.copyFrom(m_localMatrix);
                    m_animModelSkeletonInstance.m_worldScales[i] = scale;
                }
            }

            m_sortedSliceGeometries.Clear();
            for (int i = 0; i < m_sliceGeometries.Length; i++)
            {
                AnimModelSliceGeometry sliceGeometry = m_sliceGeometries[i];
                AnimModelSlice slice = sliceGeometry.m_slice;
                if (slice.m_parentBoneIndex < 0)
                {
                    continue;
                }

                AnimModelBoneTransform boneTransform = m_animModelSkeletonInstance.m_boneTransformsByIndex[slice.m_parentBoneIndex];
                if (boneTransform.m_hidden)
                {
                    continue;
                }

                m_sliceMatrix.copyFrom(boneTransform.m_matrix);
                m_localMatrix.setTo(slice.m_position.m_x, slice.m_position.m_y, slice.m_rotation);
                m_sliceMatrix.multiplyBy(m_localMatrix);

                float halfWidth = slice.m_width * 0.5f;
                float halfHeight = slice.m_height * 0.5f;
                sliceGeometry.m_topLeft = m_sliceMatrix.transform(-halfWidth, halfHeight);
                sliceGeometry.m_topRight = m_sliceMatrix.transform(halfWidth, halfHeight);
                sliceGeometry.m_bottomLeft = m_sliceMatrix.transform(-halfWidth, -halfHeight);
                sliceGeometry.m_bottomRight = m_sliceMatrix.transform(halfWidth, -halfHeight);

                Vector2f offset = boneTransform.m_textureOffset;
                Vector2f sliceOffset;
                if (m_sliceOffsets.TryGetValue(slice.m_id, out sliceOffset))
                {
                    offset = offset.add(sliceOffset);
                }

                // Texture rectangles are in pixels from the top left; UV v runs up from the bottom.
                float left = slice.m_textureX + offset.m_x * slice.m_width;
                float top = slice.m_textureY + offset.m_y * slice.m_height;
                sliceGeometry.m_texCoordsTopLeft = new Vector2f(left / m_animModel.m_textureWidth, 1.0f - top / m_animModel.m_textureHeight);
                sliceGeometry.m_texCoordsBottomRight = new Vector2f((left + slice.m_width) / m_animModel.m_textureWidth, 1.0f - (top + slice.m_height) / m_animModel.m_textureHeight);

                sliceGeometry.m_scaleX = m_animModelSkeletonInstance.m_worldScales[slice.m_parentBoneIndex].m_x;
                sliceGeometry.m_order = slice.m_order + boneTransform.m_order;
                m_sortedSliceGeometries.Add(sliceGeometry);
            }

            m_sortedSliceGeometries.Sort(sm_drawOrder);
        }
    }
}
