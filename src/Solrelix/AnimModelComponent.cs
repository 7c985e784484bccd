/*
 * Drives the 8-direction animated sprite model of a character or tile object. It owns an
 * AnimatedModel8DirController and keeps everything needed to rebuild it in
 * AnimModelComponentPersistentData, which GetPersistentData returns for saving. New characters get
 * random colors, a face and clothes in Reset, while the state constructor fills gaps in loaded
 * data, rebuilds the controller and resumes the saved animation. Each Update scales time by
 * walking speed, advances the controller for the camera-rotated facing, plays sound events, starts
 * the next queued animation and steps the fade. The play methods clear the queue and record the
 * current animation so a load can resume it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solrelix
{
    public class AnimModelComponent : GLib.Component
    {
        /// <summary>
        /// Serialized state; the play methods write the current animation here as well as into the
        /// controller, because the controller itself is not saved.
        /// </summary>
        public AnimModelComponentPersistentData m_state;
        /// <summary>
        /// Holds the live model instances per direction; it is not saved and is rebuilt from
        /// m_state in every constructor and in Reset.
        /// </summary>
        AnimatedModel8DirController m_animatedModel8DirController;
        /// <summary>
        /// Raised whenever skin, hair or clothing colors may have changed; this class only ever
        /// sets it and never clears it.
        /// </summary>
        public bool m_colorsDirty;

        /// <summary>
        /// Tile objects get an empty state, a controller from their object definition with no face,
        /// clothes or body type, and the object's orientation. Any other entity is treated as a
        /// character and randomized by Reset, which dereferences its
        /// CharacterPersonalInfoComponent.
        /// </summary>
        public AnimModelComponent(GLib.Entity parent)
            : base(parent)
        {
            if (parent is TileObject)
            {
                m_state = new AnimModelComponentPersistentData();
                m_animatedModel8DirController = new AnimatedModel8DirController((parent as TileObject).m_state.m_gameDBObject.Entry.GameDBAnimatedModel8DirControllerRef.Entry, null, null, null);
                m_state.m_direction = (parent as TileObject).Orientation;
                m_state.m_animationQueue = new List<AnimationPlaybackInstance>();
                m_colorsDirty = true;
            }
            else
            {
                Reset();
            }
        }

        /// <summary>
        /// Rebuilds from saved state. For tile objects the saved state is replaced by a fresh one,
        /// as in the first constructor. For characters, a missing face or missing default clothes
        /// are generated, then the controller is rebuilt and the saved dress level and animation
        /// are reapplied.
        /// </summary>
        public AnimModelComponent(GLib.Entity parent, AnimModelComponentPersistentData state)
            : base(parent)
        {
            m_state = state;
            m_colorsDirty = true;
            if (parent is TileObject)
            {
                m_state = new AnimModelComponentPersistentData();
                m_animatedModel8DirController = new AnimatedModel8DirController((parent as TileObject).m_state.m_gameDBObject.Entry.GameDBAnimatedModel8DirControllerRef.Entry, null, null, null);
                m_state.m_direction = (parent as TileObject).Orientation;
            }
            else
            {
                if (m_state.m_face == null)
                {
                    CreateFace();
                }

                // Default clothes are built from the current ones so that RevertToDefaultClothes
                // has something to return to.
                if (m_state.m_defaultClothes == null)
                {
                    m_state.m_defaultClothes = new Clothes(m_state.m_clothes);
                }

                // Employees always take their default clothes from their clothing style, replacing
                // the value set just above; the current clothes stay as saved.
                if (m_entity.GetComponent<EmployeeComponent>() != null)
                {
                    m_state.m_defaultClothes = new Clothes(m_entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_clothingStyle.Entry);
                }

                // The controller keys its instances only by the four diagonal and four lying
                // directions, so a saved S facing is moved to SW.
                if (m_state.m_direction == GLib.Direction.S)
                {
                    m_state.m_direction = GLib.Direction.SW;
                }

                // Without a saved controller reference, the first
                // GameDBAnimatedModel8DirController entry in the database is used.
                if (m_state.m_gameDBAnimatedModelController != null)
                {
                    m_animatedModel8DirController = new AnimatedModel8DirController(m_state.m_gameDBAnimatedModelController.Entry, m_state.m_face, m_state.m_clothes, parent.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_bodyType.Entry);
                }
                else
                {
                    m_animatedModel8DirController = new AnimatedModel8DirController(Database.Instance.GetEntries<GameDBAnimatedModel8DirController>()[0], m_state.m_face, m_state.m_clothes, parent.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_bodyType.Entry);
                }
                // m_state.m_dressLevel already equals the argument, so no dress or undress sound
                // plays; the call only reapplies slice offsets to the new controller.
                SetClothingLevel(m_state.m_dressLevel);

                // Calls the controller directly so the saved queue and m_animationTime stay
                // untouched. Standing animations continue from m_animationTime, but lying ones
                // restart from their beginning because lying playback takes no start time.
                if (!string.IsNullOrEmpty(m_state.m_currentAnimationID))
                {
                    if (m_state.m_currentAnimationLying)
                    {
                        m_animatedModel8DirController.PlayLyingAnimation(m_state.m_currentAnimationID, m_state.m_currentAnimationLooping);
                    }
                    else
                    {
                        m_animatedModel8DirController.PlayAnimationFrom(m_state.m_currentAnimationID, m_state.m_animationTime, m_state.m_currentAnimationLooping);
                    }
                }
            }
        }

        public override void Destroy()
        {
            base.Destroy();
        }

        /// <summary>
        /// Randomizes a character from its personal info: the controller comes from the gender,
        /// skin and hair colors from race ranges, then a face, then clothes from the clothing
        /// style, which also become the defaults. Any previous state, including the queue and fade,
        /// is discarded.
        /// </summary>
        public void Reset()
        {
            m_state = new AnimModelComponentPersistentData();
            GameDBGender gender = m_entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_gender.Entry;
            m_state.m_gameDBAnimatedModelController = gender.GameDBAnimatedModel8DirControllerRef.Entry;
            GameDBRace race = m_entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_race.Entry;
            GameDBAgeCategory ageCategory = m_entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_ageCategory.Entry;
            // Each of the three color components is drawn from the race's own min–max range.
            m_state.m_colorSkin = new Vector3(UnityEngine.Random.Range(race.SkinHueMin, race.SkinHueMax), UnityEngine.Random.Range(race.SkinSaturationMin, race.SkinSaturationMax), UnityEngine.Random.Range(race.SkinValueMin, race.SkinValueMax));
            // Hair saturation and value use the overlap of the age category and race ranges. For
            // example, race saturation 0.2–0.8 and age 0.0–0.3 give 0.2–0.3. Hue depends only on
            // race.
            m_state.m_colorHair = new Vector3(UnityEngine.Random.Range(race.HairHueMin, race.HairHueMax), UnityEngine.Random.Range(Math.Max(ageCategory.HairSaturationMin, race.HairSaturationMin), Math.Min(ageCategory.HairSaturationMax, race.HairSaturationMax)), UnityEngine.Random.Range(Math.Max(ageCategory.HairValueMin, race.HairValueMin), Math.Min(ageCategory.HairValueMax, race.HairValueMax)));
            CreateFace();
            m_state.m_clothes = new Clothes(m_entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_clothingStyle.Entry);
            m_state.m_defaultClothes = new Clothes(m_state.m_clothes);
            m_animatedModel8DirController = new AnimatedModel8DirController(m_state.m_gameDBAnimatedModelController.Entry, m_state.m_face, m_state.m_clothes, m_entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_bodyType.Entry);
            m_state.m_direction = GLib.Direction.SW;
            m_colorsDirty = true;
        }

        /// <summary>
        /// Appends an entry that Update starts once the current animation has finished and is not
        /// looping. A forced entry first empties the queue, and Update starts it at once. For
        /// example, queuing a and then a forced b leaves only b.
        /// </summary>
        public void QueueAnimation(string animationID, bool looping = false, bool force = false)
        {
            if (force)
            {
                m_state.m_animationQueue.Clear();
            }
            m_state.m_animationQueue.Add(new AnimationPlaybackInstance { m_animationName = animationID, m_looping = looping, m_force = force });
        }

        /// <summary>
        /// Picks each facial feature from the gender's lists, filtered by age and race. Glasses are
        /// rolled against the age category's probability out of 100; they stay null on a failed
        /// roll, as does any feature whose list yields nothing.
        /// </summary>
        void CreateFace()
        {
            CharacterPersonalInfoComponent cpic = m_entity.GetComponent<CharacterPersonalInfoComponent>();
            m_state.m_face = new Face();
            m_state.m_face.m_hair = RandomizeFacialFeature(cpic.m_personalInfo.m_gender.Entry.GameDBFacialFeaturesRef.Entry.HairStyles, cpic.m_personalInfo);
            m_state.m_face.m_eyes = RandomizeFacialFeature(cpic.m_personalInfo.m_gender.Entry.GameDBFacialFeaturesRef.Entry.EyeShapes, cpic.m_personalInfo);
            m_state.m_face.m_nose = RandomizeFacialFeature(cpic.m_personalInfo.m_gender.Entry.GameDBFacialFeaturesRef.Entry.NoseTypes, cpic.m_personalInfo);
            m_state.m_face.m_mouth = RandomizeFacialFeature(cpic.m_personalInfo.m_gender.Entry.GameDBFacialFeaturesRef.Entry.MouthTypes, cpic.m_personalInfo);
            m_state.m_face.m_beard = RandomizeFacialFeature(cpic.m_personalInfo.m_gender.Entry.GameDBFacialFeaturesRef.Entry.BeardStyles, cpic.m_personalInfo);
            m_state.m_face.m_wrinkles = RandomizeFacialFeature(cpic.m_personalInfo.m_gender.Entry.GameDBFacialFeaturesRef.Entry.WrinkleTypes, cpic.m_personalInfo);
            // The int overload of Random.Range excludes its upper bound, so the roll is 0..99; a
            // probability of 25 passes for 0..24, which is 25 of 100 rolls.
            if (UnityEngine.Random.Range(0, 100) < cpic.m_personalInfo.m_ageCategory.Entry.GlassesProbablility)
            {
                m_state.m_face.m_glasses = RandomizeFacialFeature(cpic.m_personalInfo.m_gender.Entry.GameDBFacialFeaturesRef.Entry.Glasses, cpic.m_personalInfo);
            }
        }

        /// <summary>
        /// Pushes the dress level to every direction of the controller. The dress or undress sound
        /// plays only when the level actually changes, and any level other than FULL counts as
        /// undressing. Slices are reapplied even when the level is unchanged.
        /// </summary>
        public void SetClothingLevel(DressLevel dressLevel)
        {
            if (m_state.m_dressLevel != dressLevel)
            {
                if (dressLevel != DressLevel.FULL)
                {
                    m_entity.GetComponent<GLib.SoundSourceComponent>().PlaySoundEvent("SFX_ENV_PATIENT_UNDRESS");
                }
                else
                {
                    m_entity.GetComponent<GLib.SoundSourceComponent>().PlaySoundEvent("SFX_ENV_PATIENT_DRESS");
                }
            }
            m_state.m_dressLevel = dressLevel;
            m_animatedModel8DirController.SetClothing(m_state.m_face, m_state.m_clothes, m_state.m_dressLevel, m_entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_gender.Entry);
        }

        /// <summary>
        /// Returns a random feature after removing those incompatible with the person's age
        /// category or race. Returns null, with a warning, when none remain, and returns null when
        /// the list itself is null.
        /// </summary>
        static GameDBFacialFeature RandomizeFacialFeature(DatabaseEntryRef<GameDBFacialFeature>[] facialFeatures, CharacterPersonalInfo personalInfo)
        {
            if (facialFeatures != null)
            {
                List<GameDBFacialFeature> lol = new List<GameDBFacialFeature>();
                foreach (DatabaseEntryRef<GameDBFacialFeature> def in facialFeatures)
                {
                    lol.Add(def.Entry);
                }

                // Walks the source array rather than lol, so removing entries from lol does not
                // disturb the iteration.
                foreach (GameDBFacialFeature def in facialFeatures)
                {
                    if (def.IncompatibleAgeCategories != null)
                    {
                        foreach (GameDBAgeCategory incompatibleAgeCat in def.IncompatibleAgeCategories)
                        {
                            if (incompatibleAgeCat == personalInfo.m_ageCategory.Entry)
                            {
                                lol.Remove(def);
                                break;
                            }
                        }
                    }
                    if (def.IncompatibleRaces != null)
                    {
                        foreach (GameDBRace incompatibleRace in def.IncompatibleRaces)
                        {
                            if (incompatibleRace == personalInfo.m_race.Entry)
                            {
                                lol.Remove(def);
                                break;
                            }
                        }
                    }
                }
                if (lol.Count == 0)
                {
                    UnityEngine.Debug.LogWarning("No allowed facial feature for " + personalInfo);
                    return null;
                }

                // The int overload excludes the upper bound, so the index always falls in
                // 0..Count-1.
                return lol[UnityEngine.Random.Range(0, lol.Count)];
            }
            return null;
        }

        public override object GetPersistentData()
        {
            return m_state;
        }

        /// <summary>
        /// Queries the instance for the camera-rotated facing and passes the controller's default
        /// consume flag of true.
        /// </summary>
        public GLib.AnimationEvent GetFirstEvent(int type)
        {
            return m_animatedModel8DirController.GetFirstEvent(type, IsometricCameraUtils.GetRotatedDirection(m_state.m_direction));
        }

        /// <summary>
        /// The order matters: the controller advances before events are read and before the queue
        /// check, so both see the playback position after this step.
        /// </summary>
        public override void Update(float deltaTime)
        {
            float animDeltaTime = deltaTime;
            WalkComponent wc = m_entity.GetComponent<WalkComponent>();
            if (wc != null)
            {
                // Walking speed scales only animation time. For example, deltaTime 0.02 at speed
                // 1.5 advances the animation by 0.03, while the fade below uses the unscaled 0.02.
                animDeltaTime = deltaTime * wc.GetAnimationSpeed();
            }
            m_animatedModel8DirController.Update(IsometricCameraUtils.GetRotatedDirection(m_state.m_direction), animDeltaTime);
            // Kept alongside the controller's own clock so a load can resume the animation through
            // PlayAnimationFrom.
            m_state.m_animationTime += animDeltaTime;

            // The id of an event of type 1 is used directly as the sound event name.
            var animEvent = m_animatedModel8DirController.GetFirstEvent(1, IsometricCameraUtils.GetRotatedDirection(m_state.m_direction));
            if (animEvent != null)
            {
                m_entity.GetComponent<GLib.SoundSourceComponent>().PlaySoundEvent(animEvent.m_id);
            }

            // Only the head of the queue is examined, so at most one queued animation starts per
            // frame.
            if (m_state.m_animationQueue.Count > 0)
            {
                var pb = m_state.m_animationQueue[0];
                // A looping current animation never satisfies the first condition, so queued
                // entries wait behind it until a forced entry arrives.
                if ((IsIdle() && !IsLooping()) || pb.m_force)
                {
                    m_animatedModel8DirController.PlayAnimation(pb.m_animationName, pb.m_looping);
                    m_state.m_animationQueue.RemoveAt(0);
                    m_state.m_animationTime = 0;
                    m_state.m_currentAnimationID = pb.m_animationName;
                    m_state.m_currentAnimationLooping = pb.m_looping;
                    m_state.m_currentAnimationLying = false;
                }
            }

            UpdateFade(deltaTime);
        }

        /// <summary>
        /// Update only advances the controller's time; this separate call applies the resulting
        /// pose to the model instance of the rotated facing.
        /// </summary>
        public void UpdateAnim()
        {
            m_animatedModel8DirController.UpdateAnimModelInstance(IsometricCameraUtils.GetRotatedDirection(m_state.m_direction));
        }

        /// <summary>
        /// The direction is stored as given in both movement modes. A None direction is stored as
        /// well and only produces a warning.
        /// </summary>
        public void SetDirection(GLib.Direction direction)
        {
            if (SettingsManager.Instance.m_gameSettings.m_8DirMovement)
            {
                m_state.m_direction = direction;
            }
            else
            {
                m_state.m_direction = direction;
            }
            if (direction == GLib.Direction.None)
            {
                m_entity.LogWarning("Broken direction!");
            }
        }

        /// <summary>
        /// Direction-dependent queries pass the stored facing through
        /// IsometricCameraUtils.GetRotatedDirection, so they answer for the facing under the
        /// current camera rotation.
        /// </summary>
        public GLib.AnimModelInstance GetCurrentAnimModelInstance()
        {
            return m_animatedModel8DirController.GetAnimModelInstance(IsometricCameraUtils.GetRotatedDirection(m_state.m_direction));
        }

        public float GetScale()
        {
            return m_animatedModel8DirController.GetScale();
        }

        public bool IsMirrored()
        {
            return m_animatedModel8DirController.IsMirrored(IsometricCameraUtils.GetRotatedDirection(m_state.m_direction));
        }

        public GLib.Direction GetRotatedDirection()
        {
            return IsometricCameraUtils.GetRotatedDirection(m_state.m_direction);
        }

        public float GetCurrentAnimationPlaybackPosition()
        {
            return m_animatedModel8DirController.GetCurrentAnimationPlaybackPosition(IsometricCameraUtils.GetRotatedDirection(m_state.m_direction));
        }

        public float GetCurrentAnimationDuration()
        {
            return m_animatedModel8DirController.GetCurrentAnimationDuration(IsometricCameraUtils.GetRotatedDirection(m_state.m_direction));
        }

        /// <summary>
        /// Starts a standing animation from its beginning on the standing instances and drops
        /// anything queued. The state fields are updated so a load resumes it.
        /// </summary>
        public void PlayAnimation(string animationID, bool looping = true)
        {
            m_animatedModel8DirController.PlayAnimation(animationID, looping);
            m_state.m_animationQueue.Clear();
            m_state.m_animationTime = 0;
            m_state.m_currentAnimationID = animationID;
            m_state.m_currentAnimationLying = false;
            m_state.m_currentAnimationLooping = looping;
        }

        /// <summary>
        /// Lying counterpart of PlayAnimation; after a load it restarts from the beginning, since
        /// lying playback takes no start time.
        /// </summary>
        public void PlayLyingAnimation(string animationID, bool looping = true)
        {
            m_animatedModel8DirController.PlayLyingAnimation(animationID, looping);
            m_state.m_animationQueue.Clear();
            m_state.m_animationTime = 0;
            m_state.m_currentAnimationID = animationID;
            m_state.m_currentAnimationLying = true;
            m_state.m_currentAnimationLooping = looping;
        }

        /// <summary>
        /// Tries the name with the suffix appended only when the DLC tweakable exists, the suffix
        /// is non-empty and blood is shown. The controller reports success only if all four lying
        /// instances have the suffixed animation. Otherwise the plain name is played on each lying
        /// instance that has it, and that plain name is the one recorded.
        /// </summary>
        public void PlayLyingAnimation(string animationID, string suffix, bool looping = true)
        {
            var dlc = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_TRAUMATOLOGY_ENABLED") != null;
            if (dlc && !string.IsNullOrEmpty(suffix) && SettingsManager.Instance.m_viewSettings.m_showBlood.m_value)
            {
                if (!m_animatedModel8DirController.PlayLyingAnimation(animationID + suffix, looping))
                {
                    m_animatedModel8DirController.PlayLyingAnimation(animationID, looping);
                    m_state.m_currentAnimationID = animationID;
                }
                else
                {
                    m_state.m_currentAnimationID = animationID + suffix;
                }
            }
            else
            {
                m_animatedModel8DirController.PlayLyingAnimation(animationID, looping);
                m_state.m_currentAnimationID = animationID;
            }
            m_state.m_animationQueue.Clear();
            m_state.m_animationTime = 0;
            m_state.m_currentAnimationLying = true;
            m_state.m_currentAnimationLooping = looping;
        }

        /// <summary>
        /// Records the start time as m_animationTime so that the saved position matches what the
        /// controller plays.
        /// </summary>
        public void PlayAnimationFrom(string animationID, float time, bool looping = true)
        {
            m_animatedModel8DirController.PlayAnimationFrom(animationID, time, looping);
            m_state.m_animationQueue.Clear();
            m_state.m_animationTime = time;
            m_state.m_currentAnimationID = animationID;
            m_state.m_currentAnimationLying = false;
            m_state.m_currentAnimationLooping = looping;
        }

        /// <summary>
        /// Counts as idle when nothing is playing (negative position) or the position is within
        /// 0.033 of the end. For example, duration 1.0 and position 0.97 is idle. A looping
        /// animation can also be idle here, which is why Update checks IsLooping too.
        /// </summary>
        public bool IsIdle()
        {
            // The UseComponent check only logs; it does not affect the result.
            if (m_entity.GetComponent<UseComponent>() != null && m_entity.GetComponent<UseComponent>().IsBusy())
            {
                m_entity.LogWarning("Should be probably checking UseComponent activity instead of AnimModelComponent");
            }
            float pos = m_animatedModel8DirController.GetCurrentAnimationPlaybackPosition(IsometricCameraUtils.GetRotatedDirection(m_state.m_direction));
            if (pos < 0.0f || pos >= m_animatedModel8DirController.GetCurrentAnimationDuration(IsometricCameraUtils.GetRotatedDirection(m_state.m_direction)) - 0.033f)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True only when something is playing and the controller marks it as looping.
        /// </summary>
        public bool IsLooping()
        {
            float pos = m_animatedModel8DirController.GetCurrentAnimationPlaybackPosition(IsometricCameraUtils.GetRotatedDirection(m_state.m_direction));
            if (pos >= 0.0f && m_animatedModel8DirController.GetCurrentAnimationLooping(IsometricCameraUtils.GetRotatedDirection(m_state.m_direction)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Bone positions are multiplied by the model definition's scale to match the scaled model.
        /// </summary>
        public GLib.Vector2f GetBonePosition(string boneID)
        {
            return m_animatedModel8DirController.GetBonePosition(boneID, IsometricCameraUtils.GetRotatedDirection(m_state.m_direction)).multiplyBy(m_state.m_gameDBAnimatedModelController.Entry.Scale);
        }

        /// <summary>
        /// A zero or negative time shows the model fully at once, which also keeps UpdateFade from
        /// dividing by zero. Otherwise opacity rises from 0 over fadeTime.
        /// </summary>
        public void FadeIn(float fadeTime)
        {
            if (fadeTime <= 0.0f)
            {
                m_state.m_fadeState = FadeState.IDLE;
                m_state.m_fadeOpacity = 1.0f;
            }
            else
            {
                m_state.m_fadeState = FadeState.FADING_IN;
                m_state.m_currentFadeTime = 0.0f;
                m_state.m_fadeTime = fadeTime;
                m_state.m_fadeOpacity = 0.0f;
            }
        }

        /// <summary>
        /// Falls from full opacity to 0 over fadeTime and ends in FADED_OUT, which holds opacity at
        /// 0 until FadeIn is called.
        /// </summary>
        public void FadeOut(float fadeTime)
        {
            m_state.m_fadeState = FadeState.FADING_OUT;
            m_state.m_currentFadeTime = 0.0f;
            m_state.m_fadeTime = fadeTime;
            m_state.m_fadeOpacity = 1.0f;
        }

        /// <summary>
        /// Opacity is the elapsed fraction of fadeTime, or its complement when fading out. For
        /// example, fadeTime 2 after 0.5 gives 0.25 fading in and 0.75 fading out. Elapsed time is
        /// clamped to fadeTime on the step that passes it, so the final value is exactly 1 or 0.
        /// </summary>
        public void UpdateFade(float deltaTime)
        {
            if (m_state.m_fadeState == FadeState.FADING_IN)
            {
                m_state.m_currentFadeTime += deltaTime;
                if (m_state.m_currentFadeTime > m_state.m_fadeTime)
                {
                    m_state.m_fadeState = FadeState.IDLE;
                    m_state.m_currentFadeTime = m_state.m_fadeTime;
                }
                m_state.m_fadeOpacity = m_state.m_currentFadeTime / m_state.m_fadeTime;
            }
            else if (m_state.m_fadeState == FadeState.FADING_OUT)
            {
                m_state.m_currentFadeTime += deltaTime;
                if (m_state.m_currentFadeTime > m_state.m_fadeTime)
                {
                    m_state.m_fadeState = FadeState.FADED_OUT;
                    m_state.m_currentFadeTime = m_state.m_fadeTime;
                }
                m_state.m_fadeOpacity = 1.0f - (m_state.m_currentFadeTime / m_state.m_fadeTime);
            }
            else if (m_state.m_fadeState == FadeState.IDLE)
            {
                m_state.m_fadeOpacity = 1.0f;
            }
            else if (m_state.m_fadeState == FadeState.FADED_OUT)
            {
                m_state.m_fadeOpacity = 0.0f;
            }
        }

        /// <summary>
        /// Each style ID is applied only if that style lists the character's gender. The loop
        /// continues through all IDs, so the last compatible style wins. A given color's R, G and B
        /// are written to the coat and pants of whatever clothes are current after each ID. The
        /// dress level goes only to the controller; m_state.m_dressLevel keeps its value.
        /// </summary>
        public void ForceClothingStyle(string[] compatibleStyleIDs, GameDBColor colorHSV, DressLevel dressLevel = DressLevel.FULL)
        {
            foreach (string id in compatibleStyleIDs)
            {
                GameDBClothingStyle gdbcs = Database.Instance.GetEntry<GameDBClothingStyle>(id);
                GameDBGender g = m_entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_gender.Entry;

                foreach (GameDBGender gender in gdbcs.CompatibleGenders)
                {
                    if (gender == g)
                    {
                        m_state.m_clothes = new Clothes(gdbcs);
                        m_animatedModel8DirController.SetClothing(m_state.m_face, m_state.m_clothes, dressLevel, m_entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_gender.Entry);
                        break;
                    }
                }

                if (colorHSV != null)
                {
                    m_state.m_clothes.m_colorClothesCoat = new Vector3(colorHSV.R, colorHSV.G, colorHSV.B);
                    m_state.m_clothes.m_colorClothesPants = new Vector3(colorHSV.R, colorHSV.G, colorHSV.B);
                }
            }

            m_colorsDirty = true;
        }

        /// <summary>
        /// Employees first get their department's dress-code colors switched. When colorsOnly is
        /// set, or a world event forces biohazard clothes, the current garments stay and only the
        /// coat, pants and top colors are taken from the defaults. The model is always redrawn at
        /// FULL.
        /// </summary>
        public void RevertToDefaultClothes(bool colorsOnly=false)
        {
            EmployeeComponent ec = m_entity.GetComponent<EmployeeComponent>();
            if (ec != null)
            {
                ec.SwitchDressCodeColors(ec.m_state.m_department.GetEntity(), false);
            }
            if (!colorsOnly && !WorldEventManager.Instance.HasEventForcingBiohazardClothes())
            {
                m_state.m_clothes = new Clothes(m_state.m_defaultClothes);
            }
            else
            {
                m_state.m_clothes.m_colorClothesCoat = m_state.m_defaultClothes.m_colorClothesCoat;
                m_state.m_clothes.m_colorClothesPants = m_state.m_defaultClothes.m_colorClothesPants;
                m_state.m_clothes.m_colorClothesTop = m_state.m_defaultClothes.m_colorClothesTop;
            }
            m_animatedModel8DirController.SetClothing(m_state.m_face, m_state.m_clothes, DressLevel.FULL, m_entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_gender.Entry);
            m_colorsDirty = true;
        }
    }

    /// <summary>
    /// Pairs one model instance with the animation controller that drives it, plus whether that
    /// direction is drawn mirrored.
    /// </summary>
    public class AnimModelInstanceData
    {
        public GLib.AnimModelInstance m_animModelInstance;
        public GLib.AnimationController m_animationController;
        public bool m_mirrored;

        public AnimModelInstanceData(GLib.AnimModel animModel, GLib.AnimModelPose morph, bool mirrored)
        {
            m_mirrored = mirrored;
            m_animModelInstance = new GLib.AnimModelInstance(animModel, morph);
            m_animationController = new GLib.AnimationController(m_animModelInstance);
        }
    }
}
