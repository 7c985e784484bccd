using System;
using System.Collections.Generic;

namespace GLib
{
    /// <summary>
    /// Playback of one Animation on one skeleton: the current time, looping or stopping at the end,
    /// the pose at that time, and the events passed over by the last step.
    /// </summary>
    public class AnimationInstance
    {
        public Animation m_animation;
        public float m_currentTime;
        public bool m_looping;

        private readonly AnimModelSkeletonInstance m_skeletonInstance;
        private readonly AnimModelPose m_pose;
        /// <summary>
        /// Events whose time the last step passed; kept until the next step or until consumed.
        /// </summary>
        private readonly List<AnimationEvent> m_passedEvents;

        public AnimationInstance(Animation animation, bool looping, AnimModelSkeletonInstance skeletonInstance)
        {
            m_animation = animation;
            m_looping = looping;
            m_currentTime = 0.0f;
            m_skeletonInstance = skeletonInstance;
            m_pose = new AnimModelPose();
            m_passedEvents = new List<AnimationEvent>();
        }

        /// <summary>
        /// Advances the time. A looping animation wraps past its length, e.g. 0.9s plus 0.3s of a
        /// 1s loop gives 0.2s; otherwise the time stops at the length. Events from the old time
        /// (included) to the new time (excluded) are kept for getFirstEvent, across the wrap, and
        /// an event at the very end is passed when the end is reached.
        /// </summary>
        public void step(float deltaTime)
        {
            m_passedEvents.Clear();
            float length = m_animation.m_length;
            float previousTime = m_currentTime;
            m_currentTime += deltaTime;

            if (m_currentTime < length)
            {
                addPassedEvents(previousTime, m_currentTime, false);
            }
            else if (m_looping && length > 0.0f)
            {
                addPassedEvents(previousTime, length, false);
                m_currentTime -= length;
                while (m_currentTime >= length)
                {
                    addPassedEvents(0.0f, length, false);
                    m_currentTime -= length;
                }
                addPassedEvents(0.0f, m_currentTime, false);
            }
            else
            {
                if (previousTime < length)
                {
                    addPassedEvents(previousTime, length, true);
                }
                m_currentTime = length;
            }
        }

        private void addPassedEvents(float from, float to, bool includeEnd)
        {
            foreach (AnimationEvent animationEvent in m_animation.m_events)
            {
                if (animationEvent.m_time >= from && (animationEvent.m_time < to || (includeEnd && animationEvent.m_time <= to)))
                {
                    m_passedEvents.Add(animationEvent);
                }
            }
        }

        /// <summary>
        /// Rebuilds the pose for the current time from the key frames around it. A looping
        /// animation blends from its last key frame back to its first across the end.
        /// </summary>
        public void interpolatePose()
        {
            List<KeyFrame> keyFrames = m_animation.m_keyFrames;
            if (keyFrames.Count == 0)
            {
                m_pose.setToInterpolation(null, null, 0.0f, Interpolation.LINEAR, m_skeletonInstance.m_skeleton);
                return;
            }

            float length = m_animation.m_length;
            int index = -1;
            while (index + 1 < keyFrames.Count && keyFrames[index + 1].m_fTime <= m_currentTime)
            {
                index++;
            }

            KeyFrame from;
            KeyFrame to;
            float fromTime;
            float toTime;
            if (index < 0)
            {
                to = keyFrames[0];
                toTime = to.m_fTime;
                from = m_looping ? keyFrames[keyFrames.Count - 1] : to;
                fromTime = m_looping ? from.m_fTime - length : toTime;
            }
            else if (index == keyFrames.Count - 1)
            {
                from = keyFrames[index];
                fromTime = from.m_fTime;
                to = m_looping ? keyFrames[0] : from;
                toTime = m_looping ? to.m_fTime + length : fromTime;
            }
            else
            {
                from = keyFrames[index];
                to = keyFrames[index + 1];
                fromTime = from.m_fTime;
                toTime = to.m_fTime;
            }

            float ratio = toTime > fromTime ? (m_currentTime - fromTime) / (toTime - fromTime) : 0.0f;
            m_pose.setToInterpolation(from.m_pose, to.m_pose, ratio, from.m_interpolation, m_skeletonInstance.m_skeleton);
        }

        public AnimModelPose getPose()
        {
            return m_pose;
        }

        /// <summary>
        /// The first event of the type passed by the last step, or null; consume removes it so it is
        /// reported once.
        /// </summary>
        public AnimationEvent getFirstEvent(int eventType, bool consume)
        {
            for (int i = 0; i < m_passedEvents.Count; i++)
            {
                if (m_passedEvents[i].m_type == eventType)
                {
                    AnimationEvent animationEvent = m_passedEvents[i];
                    if (consume)
                    {
                        m_passedEvents.RemoveAt(i);
                    }
                    return animationEvent;
                }
            }
            return null;
        }
    }
}
