/*
 * Plays and cross-fades animations on one animated model instance. Animations are registered by
 * ID. On first play, each ID gets a cached AnimationInstance built from the AnimationManager
 * animation for the model name chosen by direction. One instance is current and another may be
 * blending in. update advances the blend clock and both instances, swapping the blending one in
 * once the blend time passes, and getCurrentPose mixes the two linearly and adds an optional
 * one-bone rotation.
 */
using System;
using System.Collections.Generic;

namespace GLib
{
  public class AnimationController
  {
    /// <summary>
    /// Animations by ID; membership here gates every play and blend call.
    /// </summary>
    private readonly Dictionary<string, Animation> m_animations;
    /// <summary>
    /// Instances are cached per ID on first use. The direction passed at that first use fixes which
    /// model's animation backs the instance, and later directions for the same ID are ignored.
    /// </summary>
    private readonly Dictionary<string, AnimationInstance> m_animationInstances;
    private readonly AnimModelInstance m_animModelInstance;
    private AnimationInstance m_animationInstance;
    private AnimationInstance m_animationInstanceBlendingIn;
    /// <summary>
    /// Blend duration and the time elapsed since the blend started; the elapsed time grows on every
    /// update, even when no blend is running.
    /// </summary>
    private float m_blendTime, m_currentBlendTime;
    private bool m_looping;
    /// <summary>
    /// Null until setAdditiveRotation is called; once set, it is added onto every pose returned.
    /// </summary>
    private AnimModelPose m_rotationAdditivePose;

    public AnimationController(AnimModelInstance animModelInstance)
    {
      m_animations = new Dictionary<string, Animation>();
      m_animationInstances = new Dictionary<string, AnimationInstance>();
      m_animModelInstance = animModelInstance;
    }

    public void setAdditiveRotation(string boneID, float rotation)
    {
      // Replaces any previous additive pose, so only the latest bone and rotation apply. Bone
      // indices are built against this model's skeleton.
      m_rotationAdditivePose = new AnimModelPose();
      m_rotationAdditivePose.m_boneTransforms[boneID] = new AnimModelBoneTransform(rotation, Vector2f.ZERO_VECTOR, Vector2f.ZERO_VECTOR, Vector2f.UNIT_VECTOR, 0, false, null, null);
      m_rotationAdditivePose.buildBoneIndices(m_animModelInstance.m_animModelSkeletonInstance.m_skeleton);
    }

    public void addAnimation(string ID, Animation animation, Direction direction)
    {
      // A repeated ID overwrites the local entry, while the manager keeps the first animation
      // registered for that model and ID.
      m_animations[ID] = animation;

      string modelName = GetDirectionalModelName(direction);
      if (!(AnimationManager.GetAnimationManager(modelName).HasAnimation(ID)))
      {
        AnimationManager.GetAnimationManager(modelName).AddAnimation(ID, animation, m_animModelInstance.m_animModelSkeletonInstance);
      }
    }

    public string GetDirectionalModelName(Direction direction)
    {
      // Example: for a file name containing _sw_, SE and LyingSE turn it into _se_. NW swaps _ne_
      // for _nw_, and LyingNW swaps _bed_ for _bed_nw_. Other directions, or names without the
      // substring, come back unchanged.
      string modelName = m_animModelInstance.m_animModel.m_filename;
      if (direction == Direction.SE)
        modelName = modelName.Replace("_sw_", "_se_");
      if (direction == Direction.NW)
        modelName = modelName.Replace("_ne_", "_nw_");
      if (direction == Direction.LyingSE)
        modelName = modelName.Replace("_sw_", "_se_");
      if (direction == Direction.LyingNW)
        modelName = modelName.Replace("_bed_", "_bed_nw_");

      return modelName;
    }

    public bool hasAnimation(string ID)
    {
      return m_animations.ContainsKey(ID);
    }

    public void playAnimation(string ID, bool looping, Direction direction)
    {
      if (m_animations.ContainsKey(ID))
      {
        if (!m_animationInstances.ContainsKey(ID))
        {
          string modelName = GetDirectionalModelName(direction);
          m_animationInstances[ID] = new AnimationInstance(AnimationManager.GetAnimationManager(modelName).GetAnimation(ID), looping, m_animModelInstance.m_animModelSkeletonInstance);
        }
        // Restarts from zero even if this ID is already playing, and cancels any blend in
        // progress.
        m_animationInstance = m_animationInstances[ID];
        m_animationInstance.m_currentTime = 0f;
        m_animationInstance.m_looping = looping;
        m_animationInstanceBlendingIn = null;
        m_looping = looping;
      }
      else
      {
        // Only this play method logs a missing ID; the other play and blend methods return
        // silently.
        UnityEngine.Debug.LogWarning("[Animlib] [AnimationController] - missing anim " + ID);
      }
    }

    public void playAnimationFrom(string ID, float position, bool looping, Direction direction)
    {
      if (m_animations.ContainsKey(ID))
      {
        if (!m_animationInstances.ContainsKey(ID))
        {
          string modelName = GetDirectionalModelName(direction);
          m_animationInstances[ID] = new AnimationInstance(AnimationManager.GetAnimationManager(modelName).GetAnimation(ID), looping, m_animModelInstance.m_animModelSkeletonInstance);
        }
        m_animationInstance = m_animationInstances[ID];
        m_animationInstance.m_currentTime = 0f;
        m_animationInstance.m_looping = looping;
        // Reaches the start position by stepping from zero, so it goes through the same step logic
        // as normal playback.
        m_animationInstance.step(position);
        m_animationInstanceBlendingIn = null;
        m_looping = looping;
      }
    }

    public void playAnimationFromRandomPosition(string ID, bool looping, Direction direction)
    {
      if (m_animations.ContainsKey(ID))
      {
        if (!m_animationInstances.ContainsKey(ID))
        {
          string modelName = GetDirectionalModelName(direction);
          m_animationInstances[ID] = new AnimationInstance(AnimationManager.GetAnimationManager(modelName).GetAnimation(ID), looping, m_animModelInstance.m_animModelSkeletonInstance);
        }
        m_animationInstance = m_animationInstances[ID];
        m_animationInstance.m_currentTime = 0f;
        m_animationInstance.m_looping = looping;
        // Random.Range on floats includes both ends, so the start is anywhere from 0 to the full
        // length. Any blend in progress is left running.
        m_animationInstance.step(m_animationInstance.m_animation.m_length * UnityEngine.Random.Range(0.0f, 1.0f));
        m_looping = looping;
      }
    }

    public void blendAnimation(string ID, float blendTime, bool looping, Direction direction)
    {
      if (m_animations.ContainsKey(ID))
      {
        if (!m_animationInstances.ContainsKey(ID))
        {
          string modelName = GetDirectionalModelName(direction);
          m_animationInstances[ID] = new AnimationInstance(AnimationManager.GetAnimationManager(modelName).GetAnimation(ID), looping, m_animModelInstance.m_animModelSkeletonInstance);
        }
        // The current instance keeps playing underneath until update swaps this one in.
        m_animationInstanceBlendingIn = m_animationInstances[ID];
        m_animationInstanceBlendingIn.m_currentTime = 0f;
        m_animationInstanceBlendingIn.m_looping = looping;
        m_blendTime = blendTime;
        // Resetting the clock starts the blend weight at zero.
        m_currentBlendTime = 0f;
        m_looping = looping;
      }
    }

    public void blendAnimationFrom(string ID, float position, float blendTime, bool looping, Direction direction)
    {
      if (m_animations.ContainsKey(ID))
      {
        if (!m_animationInstances.ContainsKey(ID))
        {
          string modelName = GetDirectionalModelName(direction);
          m_animationInstances[ID] = new AnimationInstance(AnimationManager.GetAnimationManager(modelName).GetAnimation(ID), looping, m_animModelInstance.m_animModelSkeletonInstance);
        }
        m_animationInstanceBlendingIn = m_animationInstances[ID];
        m_animationInstanceBlendingIn.m_currentTime = 0f;
        m_animationInstanceBlendingIn.m_looping = looping;
        m_animationInstanceBlendingIn.step(position);
        m_blendTime = blendTime;
        m_currentBlendTime = 0f;
        m_looping = looping;
      }
    }

    public void update(float deltaTime)
    {
      m_currentBlendTime += deltaTime;
      // The comparison is strict: with a blend time of 0.5, the swap happens on the first update
      // past 0.5.
      if ((m_animationInstanceBlendingIn != null) && (m_currentBlendTime > m_blendTime))
      {
        // Swapping before stepping means the newly current instance steps once in this frame, not
        // twice.
        m_animationInstance = m_animationInstanceBlendingIn;
        m_animationInstanceBlendingIn = null;
      }

      if (m_animationInstance != null)
        m_animationInstance.step(deltaTime);
      if (m_animationInstanceBlendingIn != null)
        m_animationInstanceBlendingIn.step(deltaTime);
    }

    public AnimModelPose getCurrentPose()
    {
      if (m_animationInstanceBlendingIn == null)
      {
        if (m_animationInstance != null)
        {
          m_animationInstance.interpolatePose();
          if (m_rotationAdditivePose != null)
          {
            // Weight 1 adds the full rotation onto the instance's own pose object.
            m_animationInstance.getPose().setToAddition(m_animationInstance.getPose(), m_rotationAdditivePose, 1f);
          }
          return m_animationInstance.getPose();
        }
      }
      else
      {
        if (m_animationInstance != null)
        {
          m_animationInstance.interpolatePose();
          m_animationInstanceBlendingIn.interpolatePose();
          if (m_rotationAdditivePose != null)
          {
            m_animationInstance.getPose().setToAddition(m_animationInstance.getPose(), m_rotationAdditivePose, 1f);
            m_animationInstanceBlendingIn.getPose().setToAddition(m_animationInstanceBlendingIn.getPose(), m_rotationAdditivePose, 1f);
          }

          // The weight is elapsed time over total blend time; for example, a blend time of 0.5
          // after 0.25 seconds gives 0.5, an even mix of the two poses.
          return AnimModelPose.interpolate(m_animationInstance.getPose(), m_animationInstanceBlendingIn.getPose(), m_currentBlendTime / m_blendTime, Interpolation.LINEAR, m_animModelInstance.m_animModelSkeletonInstance);
        }
        else
        {
          // When something is blending in but nothing is current, the incoming pose is returned
          // unweighted.
          m_animationInstanceBlendingIn.interpolatePose();
          if (m_rotationAdditivePose != null)
          {
            m_animationInstanceBlendingIn.getPose().setToAddition(m_animationInstanceBlendingIn.getPose(), m_rotationAdditivePose, 1f);
          }
          return m_animationInstanceBlendingIn.getPose();
        }
      }

      // Null when no animation has been played or blended.
      return null;
    }

    public float getCurrentAnimationPlaybackPosition()
    {
      // -1 means nothing is playing; this returns the same value as getCurrentAnimationTime.
      if (m_animationInstance == null)
        return -1;
      return m_animationInstance.m_currentTime;
    }

    public float getCurrentAnimationDuration()
    {
      if (m_animationInstance == null)
        return -1;
      return m_animationInstance.m_animation.m_length;
    }

    public bool getCurrentAnimationLooping()
    {
      // Looping flag from the last play or blend call, which may belong to the instance still
      // blending in.
      return m_looping;
    }

    public float getCurrentAnimationTime()
    {
      if (m_animationInstance == null)
        return -1;
      return m_animationInstance.m_currentTime;
    }

    public string getCurrentAnimation()
    {
      if (m_animationInstance == null)
        return null;
      return m_animationInstance.m_animation.m_name;
    }

    public Vector2f getBonePosition(string boneID)
    {
      return m_animModelInstance.m_animModelSkeletonInstance.m_boneTransforms[boneID].m_matrix.getTranslation();
    }

    public AnimationEvent getFirstEvent(int eventType, bool consume)
    {
      // Events come only from the current instance, not from one that is blending in.
      if (m_animationInstance == null)
        return null;

      return m_animationInstance.getFirstEvent(eventType, consume);
    }
  }
}
