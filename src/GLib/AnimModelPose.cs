using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using UnityEngine;

namespace GLib
{
    /// <summary>
    /// Per-bone changes to a model's rest transforms, keyed by bone ID (see AnimModelBoneTransform).
    /// Bones a pose does not name stay at rest. A pose is read from a Pose file (the body-type
    /// morphs) or from the Bone elements of an animation key frame.
    /// </summary>
    public class AnimModelPose
    {
        public Dictionary<string, AnimModelBoneTransform> m_boneTransforms;

        /// <summary>
        /// The same transforms by bone index of one skeleton, built by buildBoneIndices. The count
        /// tells when bones were added since.
        /// </summary>
        private AnimModelBoneTransform[] m_indexedBoneTransforms;
        private AnimModelSkeleton m_indexedSkeleton;
        private int m_indexedCount;

        private static readonly AnimModelBoneTransform NEUTRAL = new AnimModelBoneTransform(0.0f, Vector2f.ZERO_VECTOR, Vector2f.ZERO_VECTOR, Vector2f.UNIT_VECTOR, 0, false, null, null);

        public AnimModelPose()
        {
            m_boneTransforms = new Dictionary<string, AnimModelBoneTransform>();
        }

        /// <summary>
        /// Reads the Bone elements of a Pose file; the path is relative to StreamingAssets.
        /// </summary>
        public AnimModelPose(string file)
        {
            m_boneTransforms = new Dictionary<string, AnimModelBoneTransform>();

            string filePath = Application.streamingAssetsPath + "/" + file;
            XmlReader xmlReader = XmlReader.Create(new StringReader(File.ReadAllText(filePath)));
            xmlReader.ReadToDescendant("Pose");
            readBoneTransforms(xmlReader);
        }

        public AnimModelPose(AnimModelPose pose)
        {
            m_boneTransforms = new Dictionary<string, AnimModelBoneTransform>();
            foreach (KeyValuePair<string, AnimModelBoneTransform> boneTransform in pose.m_boneTransforms)
            {
                m_boneTransforms[boneTransform.Key] = new AnimModelBoneTransform(boneTransform.Value);
            }
        }

        /// <summary>
        /// Reads the Bone elements inside the element the reader is on, and leaves the reader on
        /// that element's end (or on the element itself when it is empty).
        /// </summary>
        public void readBoneTransforms(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }

            int depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "Bone")
                {
                    m_boneTransforms[reader.GetAttribute("ID")] = new AnimModelBoneTransform(
                        AnimModel.GetFloatAttribute(reader, "Rotation", 0.0f),
                        new Vector2f(AnimModel.GetFloatAttribute(reader, "X", 0.0f), AnimModel.GetFloatAttribute(reader, "Y", 0.0f)),
                        new Vector2f(AnimModel.GetFloatAttribute(reader, "TextureOffsetX", 0.0f), AnimModel.GetFloatAttribute(reader, "TextureOffsetY", 0.0f)),
                        new Vector2f(AnimModel.GetFloatAttribute(reader, "ScaleX", 1.0f), AnimModel.GetFloatAttribute(reader, "ScaleY", 1.0f)),
                        (int)AnimModel.GetFloatAttribute(reader, "Order", 0.0f),
                        reader.GetAttribute("Hidden") == "true",
                        null,
                        null);
                }
            }
        }

        public void buildBoneIndices(AnimModelSkeleton skeleton)
        {
            m_indexedSkeleton = skeleton;
            m_indexedCount = m_boneTransforms.Count;
            m_indexedBoneTransforms = new AnimModelBoneTransform[skeleton.m_bones.Count];
            for (int i = 0; i < skeleton.m_bones.Count; i++)
            {
                AnimModelBoneTransform boneTransform;
                m_boneTransforms.TryGetValue(skeleton.m_bones[i].m_id, out boneTransform);
                m_indexedBoneTransforms[i] = boneTransform;
            }
        }

        /// <summary>
        /// The transform of a bone of skeleton, or null when the pose leaves it at rest. Indices are
        /// rebuilt when the pose was indexed for another skeleton or has gained bones.
        /// </summary>
        public AnimModelBoneTransform getBoneTransform(AnimModelSkeleton skeleton, int boneIndex)
        {
            if (m_indexedSkeleton != skeleton || m_indexedCount != m_boneTransforms.Count)
            {
                buildBoneIndices(skeleton);
            }
            return m_indexedBoneTransforms[boneIndex];
        }

        /// <summary>
        /// A new pose between poseA (ratio 0) and poseB (ratio 1) for every bone of the skeleton,
        /// the ratio eased by the interpolation.
        /// </summary>
        public static AnimModelPose interpolate(AnimModelPose poseA, AnimModelPose poseB, float ratio, Interpolation interpolation, AnimModelSkeletonInstance skeletonInstance)
        {
            AnimModelPose pose = new AnimModelPose();
            pose.setToInterpolation(poseA, poseB, ratio, interpolation, skeletonInstance.m_skeleton);
            return pose;
        }

        /// <summary>
        /// Rebuilds this pose between poseA and poseB for every bone of the skeleton, reusing its
        /// transform objects. Rotation, translation and scale are blended; the texture offset,
        /// order and hidden flag are taken from poseA until the ratio reaches 1. A null pose counts
        /// as the rest pose.
        /// </summary>
        public void setToInterpolation(AnimModelPose poseA, AnimModelPose poseB, float ratio, Interpolation interpolation, AnimModelSkeleton skeleton)
        {
            float t = ease(ratio, interpolation);
            for (int i = 0; i < skeleton.m_bones.Count; i++)
            {
                AnimModelBoneTransform a = (poseA != null ? poseA.getBoneTransform(skeleton, i) : null) ?? NEUTRAL;
                AnimModelBoneTransform b = (poseB != null ? poseB.getBoneTransform(skeleton, i) : null) ?? NEUTRAL;

                string boneID = skeleton.m_bones[i].m_id;
                AnimModelBoneTransform result;
                if (!m_boneTransforms.TryGetValue(boneID, out result))
                {
                    result = new AnimModelBoneTransform(NEUTRAL);
                    m_boneTransforms[boneID] = result;
                }

                result.m_rotation = a.m_rotation * (1.0f - t) + b.m_rotation * t;
                result.m_translation = a.m_translation.multiplyBy(1.0f - t).add(b.m_translation.multiplyBy(t));
                result.m_scale = a.m_scale.multiplyBy(1.0f - t).add(b.m_scale.multiplyBy(t));
                AnimModelBoneTransform stepped = t < 1.0f ? a : b;
                result.m_textureOffset = stepped.m_textureOffset;
                result.m_order = stepped.m_order;
                result.m_hidden = stepped.m_hidden;
            }
        }

        /// <summary>
        /// Sets this pose to poseA with poseB added at the given weight: rotations and translations
        /// add, scales multiply, orders add and a bone hidden in either stays hidden. This may be
        /// poseA itself.
        /// </summary>
        public void setToAddition(AnimModelPose poseA, AnimModelPose poseB, float weight)
        {
            if (poseA != this)
            {
                foreach (AnimModelBoneTransform boneTransform in m_boneTransforms.Values)
                {
                    boneTransform.setToNeutral();
                }
            }

            List<string> addedBones = null;
            foreach (KeyValuePair<string, AnimModelBoneTransform> boneTransform in poseA.m_boneTransforms)
            {
                AnimModelBoneTransform b;
                if (!poseB.m_boneTransforms.TryGetValue(boneTransform.Key, out b))
                {
                    b = NEUTRAL;
                }
                AnimModelBoneTransform result;
                if (!m_boneTransforms.TryGetValue(boneTransform.Key, out result))
                {
                    // Added after the loop, since this pose may be the one being walked.
                    if (addedBones == null)
                    {
                        addedBones = new List<string>();
                    }
                    addedBones.Add(boneTransform.Key);
                    continue;
                }
                add(result, boneTransform.Value, b, weight);
            }

            if (addedBones != null)
            {
                foreach (string boneID in addedBones)
                {
                    AnimModelBoneTransform b;
                    if (!poseB.m_boneTransforms.TryGetValue(boneID, out b))
                    {
                        b = NEUTRAL;
                    }
                    AnimModelBoneTransform result = new AnimModelBoneTransform(NEUTRAL);
                    add(result, poseA.m_boneTransforms[boneID], b, weight);
                    m_boneTransforms[boneID] = result;
                }
            }

            // Bones only poseB moves are added to the rest transform.
            foreach (KeyValuePair<string, AnimModelBoneTransform> boneTransform in poseB.m_boneTransforms)
            {
                if (!poseA.m_boneTransforms.ContainsKey(boneTransform.Key))
                {
                    AnimModelBoneTransform result;
                    if (!m_boneTransforms.TryGetValue(boneTransform.Key, out result))
                    {
                        result = new AnimModelBoneTransform(NEUTRAL);
                        m_boneTransforms[boneTransform.Key] = result;
                    }
                    add(result, NEUTRAL, boneTransform.Value, weight);
                }
            }
        }

        private static void add(AnimModelBoneTransform result, AnimModelBoneTransform a, AnimModelBoneTransform b, float weight)
        {
            // Reads all of a before writing, since result may be a.
            float rotation = a.m_rotation + b.m_rotation * weight;
            Vector2f translation = a.m_translation.add(b.m_translation.multiplyBy(weight));
            Vector2f textureOffset = a.m_textureOffset.add(b.m_textureOffset.multiplyBy(weight));
            Vector2f scale = a.m_scale.multiply(new Vector2f(1.0f + (b.m_scale.m_x - 1.0f) * weight, 1.0f + (b.m_scale.m_y - 1.0f) * weight));
            int order = a.m_order + b.m_order;
            bool hidden = a.m_hidden || b.m_hidden;

            result.m_rotation = rotation;
            result.m_translation = translation;
            result.m_textureOffset = textureOffset;
            result.m_scale = scale;
            result.m_order = order;
            result.m_hidden = hidden;
        }

        private static float ease(float ratio, Interpolation interpolation)
        {
            switch (interpolation)
            {
                case Interpolation.SMOOTH_START:
                    return ratio * ratio;
                case Interpolation.SMOOTH_STOP:
                    return 1.0f - (1.0f - ratio) * (1.0f - ratio);
                case Interpolation.SMOOTH_STEP:
                    return ratio * ratio * (3.0f - 2.0f * ratio);
                default:
                    return ratio;
            }
        }
    }
}
