using System;
using System.Collections.Generic;

namespace GLib
{
    /// <summary>
    /// The animations registered for one model name (AnimationController keys them by the model
    /// file name, renamed per direction), shared by every instance of that model.
    /// </summary>
    public class AnimationManager
    {
        private static readonly Dictionary<string, AnimationManager> sm_animationManagers = new Dictionary<string, AnimationManager>();

        private readonly Dictionary<string, Animation> m_animations = new Dictionary<string, Animation>();

        /// <summary>
        /// The manager for a model name, made on first use.
        /// </summary>
        public static AnimationManager GetAnimationManager(string modelName)
        {
            AnimationManager animationManager;
            if (!sm_animationManagers.TryGetValue(modelName, out animationManager))
            {
                animationManager = new AnimationManager();
                sm_animationManagers[modelName] = animationManager;
            }
            return animationManager;
        }

        public bool HasAnimation(string ID)
        {
            return m_animations.ContainsKey(ID);
        }

        /// <summary>
        /// The key frame poses are indexed for the model's skeleton here, once, rather than on the
        /// first frame played.
        /// </summary>
        public void AddAnimation(string ID, Animation animation, AnimModelSkeletonInstance skeletonInstance)
        {
            m_animations[ID] = animation;
            foreach (KeyFrame keyFrame in animation.m_keyFrames)
            {
                keyFrame.m_pose.buildBoneIndices(skeletonInstance.m_skeleton);
            }
        }

        public Animation GetAnimation(string ID)
        {
            Animation animation;
            m_animations.TryGetValue(ID, out animation);
            return animation;
        }
    }
}
