/*
 * Keeps one animated model instance per facing, built from a GameDBAnimatedModel8DirController
 * definition. The four standing diagonals are always built, and up to four lying facings are built
 * when the definition names their models. Construction sorts the animation sets by direction, then
 * loads each model with a body-type morph, registers its animations and dresses it fully.
 * SetClothing later rewrites texture slice offsets on every instance for face, clothes and dress
 * level. The play methods start an animation across the standing or lying group at once, while
 * Update and the queries address the single instance for one direction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solrelix
{
	public class AnimatedModel8DirController
	{
		public GameDBAnimatedModel8DirController m_animatedModel8DirController;
		/// <summary>
		/// Keyed by (int)GLib.Direction; a lying key exists only when the definition names its
		/// model.
		/// </summary>
		private Dictionary<int, AnimModelInstanceData> m_animModelInstanceData;

		/// <summary>
		/// Fixed iteration orders for the standing and lying groups, used by the play methods.
		/// </summary>
		private readonly GLib.Direction[] m_allFourDirections = new GLib.Direction[] { GLib.Direction.SE, GLib.Direction.SW, GLib.Direction.NE, GLib.Direction.NW };
		private readonly GLib.Direction[] m_allLyingDirections = new GLib.Direction[] { GLib.Direction.LyingSE, GLib.Direction.LyingSW, GLib.Direction.LyingNE, GLib.Direction.LyingNW };

		public AnimatedModel8DirController(GameDBAnimatedModel8DirController controller, Face face, Clothes clothes, GameDBBodyType bodyType)
		{
			m_animatedModel8DirController = controller;

			m_animModelInstanceData = new Dictionary<int, AnimModelInstanceData>();

			var animDataNE = new Dictionary<string, string>();
			var animDataSE = new Dictionary<string, string>();
			var animDataSW = new Dictionary<string, string>();
			var animDataNW = new Dictionary<string, string>();

			var animDataLyingSE = new Dictionary<string, string>();
			var animDataLyingNE = new Dictionary<string, string>();
			var animDataLyingSW = new Dictionary<string, string>();
			var animDataLyingNW = new Dictionary<string, string>();

			// A set adds its animation to a direction only when it names one there; a later set
			// with the same Name overwrites the earlier one in that direction's dictionary.
			foreach (var animSet in controller.AnimationSets)
			{
				if (animSet.AnimNE != null)
				{
					animDataNE[animSet.Name] = animSet.AnimNE;
				}
				if (animSet.AnimSW != null)
				{
					animDataSW[animSet.Name] = animSet.AnimSW;
				}
				if (animSet.AnimSE != null)
				{
					animDataSE[animSet.Name] = animSet.AnimSE;
				}
				if (animSet.AnimNW != null)
				{
					animDataNW[animSet.Name] = animSet.AnimNW;
				}

				if (animSet.AnimLyingNW != null)
				{
					animDataLyingNW[animSet.Name] = animSet.AnimLyingNW;
				}
				if (animSet.AnimLyingSW != null)
				{
					animDataLyingSW[animSet.Name] = animSet.AnimLyingSW;
				}
				if (animSet.AnimLyingSE != null)
				{
					animDataLyingSE[animSet.Name] = animSet.AnimLyingSE;
				}
				if (animSet.AnimLyingNE != null)
				{
					animDataLyingNE[animSet.Name] = animSet.AnimLyingNE;
				}
			}

			// The standing instances are created unconditionally; PlayAnimationFrom and the
			// per-direction getters index these four keys without checking.
			m_animModelInstanceData[(int)GLib.Direction.SW] = CreateInstanceData(m_animatedModel8DirController.ModelSW, animDataSW, m_animatedModel8DirController.MirrorSW, face, clothes, bodyType, GLib.Direction.SW);
			m_animModelInstanceData[(int)GLib.Direction.NW] = CreateInstanceData(m_animatedModel8DirController.ModelNW, animDataNW, m_animatedModel8DirController.MirrorNW, face, clothes, bodyType, GLib.Direction.NW);
			m_animModelInstanceData[(int)GLib.Direction.NE] = CreateInstanceData(m_animatedModel8DirController.ModelNE, animDataNE, m_animatedModel8DirController.MirrorNE, face, clothes, bodyType, GLib.Direction.NE);
			m_animModelInstanceData[(int)GLib.Direction.SE] = CreateInstanceData(m_animatedModel8DirController.ModelSE, animDataSE, m_animatedModel8DirController.MirrorSE, face, clothes, bodyType, GLib.Direction.SE);

			// Lying instances exist only when their model is set, so lying lookups have to check
			// the key first, as PlayLyingAnimation does.
			if (m_animatedModel8DirController.ModelLyingSW != null)
			{
				m_animModelInstanceData[(int)GLib.Direction.LyingSW] = CreateInstanceData(m_animatedModel8DirController.ModelLyingSW, animDataLyingSW, m_animatedModel8DirController.MirrorLyingSW, face, clothes, bodyType, GLib.Direction.LyingSW);
			}

			if (m_animatedModel8DirController.ModelLyingNE != null)
			{
				m_animModelInstanceData[(int)GLib.Direction.LyingNE] = CreateInstanceData(m_animatedModel8DirController.ModelLyingNE, animDataLyingNE, m_animatedModel8DirController.MirrorLyingNE, face, clothes, bodyType, GLib.Direction.LyingNE);
			}

			if (m_animatedModel8DirController.ModelLyingNW != null)
			{
				m_animModelInstanceData[(int)GLib.Direction.LyingNW] = CreateInstanceData(m_animatedModel8DirController.ModelLyingNW, animDataLyingNW, m_animatedModel8DirController.MirrorLyingNW, face, clothes, bodyType, GLib.Direction.LyingNW);
			}

			if (m_animatedModel8DirController.ModelLyingSE != null)
			{
				m_animModelInstanceData[(int)GLib.Direction.LyingSE] = CreateInstanceData(m_animatedModel8DirController.ModelLyingSE, animDataLyingSE, m_animatedModel8DirController.MirrorLyingSE, face, clothes, bodyType, GLib.Direction.LyingSE);
			}
		}

		/// <summary>
		/// Applies the big or slim morph only when the body type is one of those entries; any other
		/// type, or null, gets no pose. Then registers every animation for this direction and
		/// dresses the model at FULL with a null gender.
		/// </summary>
		private AnimModelInstanceData CreateInstanceData(string model, Dictionary<string, string> anims, bool mirrored, Face face, Clothes clothes, GameDBBodyType bodyType, GLib.Direction direction)
		{
			var animModel = StreamingAssetManager.GetInstance().GetAnimModel(model);
			GLib.AnimModelPose pose = null;
			// Casting to object makes these reference comparisons against the database entries
			// rather than calls to any overloaded equality.
			if ((object)bodyType == Database.Instance.GetEntry<GameDBBodyType>("BODYTYPE_BIG"))
			{
				pose = new GLib.AnimModelPose(StreamingAssetManager.GetInstance().m_morphBig);
			}
			else if ((object)bodyType == Database.Instance.GetEntry<GameDBBodyType>("BODYTYPE_SLIM"))
			{
				pose = new GLib.AnimModelPose(StreamingAssetManager.GetInstance().m_morphSkinny);
			}
			AnimModelInstanceData animModelInstanceData = new AnimModelInstanceData(animModel, pose, mirrored);

			foreach (var anim in anims.Keys)
			{
				var animation = StreamingAssetManager.GetInstance().GetAnimation(anims[anim]);
				animModelInstanceData.m_animationController.addAnimation(anim, animation, direction);
			}

			SetClothing(animModelInstanceData, face, clothes, DressLevel.FULL, null);

			return animModelInstanceData;
		}

		/// <summary>
		/// Every direction instance gets the same face, clothes and dress level, so turning never
		/// shows a different outfit.
		/// </summary>
		public void SetClothing(Face face, Clothes clothes, DressLevel dressLevel, GameDBGender gender)
		{
			foreach (var instanceData in m_animModelInstanceData.Values)
			{
				SetClothing(instanceData, face, clothes, dressLevel, gender);
			}
		}

		/// <summary>
		/// The order matters: face offsets come first, then body and arm slices are reset to 0,
		/// then garment offsets, then dress-level overrides, so each later step replaces what an
		/// earlier one set. The bandage levels need clothes; the levels from HALF onward apply even
		/// with null clothes.
		/// </summary>
		private void SetClothing(AnimModelInstanceData animModelInstanceData, Face face, Clothes clothes, DressLevel dressLevel, GameDBGender gender)
		{
			// Set the right slices for face elements and clothes pieces.
			if (face != null)
			{
				SetOffsets(face.m_eyes.Entry, animModelInstanceData);
				if (face.m_nose != (GameDBFacialFeature)null) SetOffsets(face.m_nose.Entry, animModelInstanceData);
				if (face.m_mouth != (GameDBFacialFeature)null) SetOffsets(face.m_mouth.Entry, animModelInstanceData);
				if (face.m_glasses != (GameDBFacialFeature)null)
				{
					SetOffsets(face.m_glasses.Entry, animModelInstanceData);
				}
				else
				{
					// Setting the glasses slice to 0 explicitly keeps glasses from a previous call
					// from staying visible.
					animModelInstanceData.m_animModelInstance.setSliceOffset("glasses", new GLib.Vector2f(0.0f, 0.0f));
				}
				SetOffsets(face.m_hair.Entry, animModelInstanceData);
				SetOffsets(face.m_beard.Entry, animModelInstanceData);
				SetOffsets(face.m_wrinkles.Entry, animModelInstanceData);
			}

			// Resetting these slices before the garments keeps an older garment's texture off any
			// slice the new top does not list.
			foreach (var sliceID in new string[] { "body", "left_arm", "left_forearm", "right_arm", "right_forearm", "left_hand", "right_hand" })
			{
				animModelInstanceData.m_animModelInstance.setSliceOffset(sliceID, new GLib.Vector2f(0.0f, 0.0f));
			}

			if (clothes != null)
			{
				foreach (var offset in clothes.m_top.Entry.TextureOffsets)
				{
					animModelInstanceData.m_animModelInstance.setSliceOffset(offset.SliceID, new GLib.Vector2f(offset.TextureID, 0));
				}

				foreach (var offset in clothes.m_bottom.Entry.TextureOffsets)
				{
					animModelInstanceData.m_animModelInstance.setSliceOffset(offset.SliceID, new GLib.Vector2f(offset.TextureID, 0));
				}

				foreach (var offset in clothes.m_shoes.Entry.TextureOffsets)
				{
					animModelInstanceData.m_animModelInstance.setSliceOffset(offset.SliceID, new GLib.Vector2f(offset.TextureID, 0));
				}
			}

			// Overriding dressing.
			if (clothes != null && dressLevel == DressLevel.FOREARM_BANDAGE)
			{
				// The bandage texture depends on the top: a right_forearm of 0, or none listed,
				// gives 14, and anything else gives 15.
				var textureID = GetTextureOffset(clothes.m_top.Entry.TextureOffsets, "right_forearm");
				animModelInstanceData.m_animModelInstance.setSliceOffset("right_forearm", new GLib.Vector2f(textureID == 0 ? 14 : 15, 0.0f));
			}
			else if (clothes != null && dressLevel == DressLevel.CHEST_BANDAGE)
			{
				animModelInstanceData.m_animModelInstance.setSliceOffset("body", new GLib.Vector2f(14.0f, 0.0f));
				animModelInstanceData.m_animModelInstance.setSliceOffset("hips", new GLib.Vector2f(14.0f, 0.0f));
			    foreach (var sliceID in new string[] { "left_arm", "left_forearm", "right_arm", "right_forearm" })
			    {
			        animModelInstanceData.m_animModelInstance.setSliceOffset(sliceID, new GLib.Vector2f(0.0f, 0.0f));
			    }
			}
			else if (clothes != null && dressLevel == DressLevel.ABDOMEN_BANDAGE)
			{
				animModelInstanceData.m_animModelInstance.setSliceOffset("body", new GLib.Vector2f(15.0f, 0.0f));
				animModelInstanceData.m_animModelInstance.setSliceOffset("hips", new GLib.Vector2f(15.0f, 0.0f));
				foreach (var sliceID in new string[] { "left_arm", "left_forearm", "right_arm", "right_forearm" })
				{
					animModelInstanceData.m_animModelInstance.setSliceOffset(sliceID, new GLib.Vector2f(0.0f, 0.0f));
				}
			}
			else if (clothes != null && dressLevel == DressLevel.HEAD_BANDAGE)
			{
				animModelInstanceData.m_animModelInstance.setSliceOffset("hair", new GLib.Vector2f(13.0f, 0.0f));
				animModelInstanceData.m_animModelInstance.setSliceOffset("hair_back", new GLib.Vector2f(13.0f, 0.0f));
				animModelInstanceData.m_animModelInstance.setSliceOffset("beard", new GLib.Vector2f(15.0f, 0.0f));
			}
			else if (clothes != null && dressLevel == DressLevel.LEG_BANDAGE)
			{
				// A female character whose pants use texture 3 on right_leg gets 11, and everyone
				// else gets 13. From CreateInstanceData the gender is null, which takes the 13
				// branch.
				var textureID = GetTextureOffset(clothes.m_bottom.Entry.TextureOffsets, "right_leg");
				if (textureID == 3 && (object)gender == Database.Instance.GetEntry<GameDBGender>("GENDER_FEMALE"))
				{
					animModelInstanceData.m_animModelInstance.setSliceOffset("right_calf_pants", new GLib.Vector2f(11.0f, 0.0f));
				}
				else
				{
					animModelInstanceData.m_animModelInstance.setSliceOffset("right_calf_pants", new GLib.Vector2f(13.0f, 0.0f));
				}
				animModelInstanceData.m_animModelInstance.setSliceOffset("right_calf", new GLib.Vector2f(0.0f, 0.0f));
			}
			else if (dressLevel == DressLevel.HALF)
			{
				// Only the upper-body slices are cleared and hips set to 14; the legs keep the
				// garment offsets set above.
				foreach (var sliceID in new string[] { "body", "left_arm", "left_forearm", "right_arm", "right_forearm" })
				{
					animModelInstanceData.m_animModelInstance.setSliceOffset(sliceID, new GLib.Vector2f(0.0f, 0.0f));
				}
				animModelInstanceData.m_animModelInstance.setSliceOffset("hips", new GLib.Vector2f(14.0f, 0.0f));
			}
			else if (dressLevel == DressLevel.HALF_TOP)
			{
				foreach (var sliceID in new string[] { "left_leg", "left_calf_pants", "right_leg", "right_calf_pants", "left_foot", "right_foot",  "hips_pants"})
				{
					animModelInstanceData.m_animModelInstance.setSliceOffset(sliceID, new GLib.Vector2f(0.0f, 0.0f));
				}
			}
			else if (dressLevel == DressLevel.UNDERWEAR)
			{
				foreach (var sliceID in new string[] { "body", "hips", "left_arm", "left_forearm", "right_arm", "right_forearm", "left_leg", "left_calf_pants", "right_leg", "right_calf_pants", "left_foot", "right_foot", "hips_pants" })
				{
					animModelInstanceData.m_animModelInstance.setSliceOffset(sliceID, new GLib.Vector2f(0.0f, 0.0f));
				}
			}
			else if (dressLevel == DressLevel.UNDERWEAR_CLOSED_EYES)
			{
				foreach (var sliceID in new string[] { "body", "hips", "left_arm", "left_forearm", "right_arm", "right_forearm", "left_leg", "left_calf_pants", "right_leg", "right_calf_pants", "left_foot", "right_foot", "hips_pants" })
				{
					animModelInstanceData.m_animModelInstance.setSliceOffset(sliceID, new GLib.Vector2f(0.0f, 0.0f));
				}
				// eyes_closed
				animModelInstanceData.m_animModelInstance.setSliceOffset("eyes", new GLib.Vector2f(31.0f, 0.0f));
			}
			else if (dressLevel == DressLevel.UNDERWEAR_CLOSED_EYES_AUTOPSY)
			{
				foreach (var sliceID in new string[] { "hips", "left_arm", "left_forearm", "right_arm", "right_forearm", "left_leg", "left_calf_pants", "right_leg", "right_calf_pants", "left_foot", "right_foot", "hips_pants" })
				{
					animModelInstanceData.m_animModelInstance.setSliceOffset(sliceID, new GLib.Vector2f(0.0f, 0.0f));
				}
				animModelInstanceData.m_animModelInstance.setSliceOffset("eyes", new GLib.Vector2f(31.0f, 0.0f));
				animModelInstanceData.m_animModelInstance.setSliceOffset("body", new GLib.Vector2f(0.0f, 0.0f));
			}
			else if (dressLevel == DressLevel.DOCTOR_NO_STETHOSCOPE)
			{
				foreach (var sliceID in new string[] { "body" })
				{
					animModelInstanceData.m_animModelInstance.setSliceOffset(sliceID, new GLib.Vector2f(4.0f, 0.0f));
				}
			}
			else if (dressLevel == DressLevel.OXYGEN_MASK)
			{
				foreach (var sliceID in new string[] { "head_prop"})
				{
					animModelInstanceData.m_animModelInstance.setSliceOffset(sliceID, new GLib.Vector2f(7.0f, 0.0f)); // oxygen mask frame
				}
			}
		}

		/// <summary>
		/// Linear search by slice ID. A missing slice returns 0, so it is treated the same as a
		/// slice set to 0.
		/// </summary>
		private int GetTextureOffset(GameDBTextureOffset[] textureOffsets, string sliceID)
		{
			foreach (var to in textureOffsets)
			{
				if (to.SliceID == sliceID) return to.TextureID;
			}
			return 0;
		}

		/// <summary>
		/// A null feature leaves the slices untouched.
		/// </summary>
		private void SetOffsets(GameDBFacialFeature feature, AnimModelInstanceData animationInstanceData)
		{
			if (feature != null)
			{
				foreach (var offset in feature.TextureOffsets)
				{
					animationInstanceData.m_animModelInstance.setSliceOffset(offset.SliceID, new GLib.Vector2f(offset.TextureID, 0));
				}
			}
		}

		/// <summary>
		/// Only the instance for the given direction advances; the others keep their own playback
		/// time until they are the one passed here.
		/// </summary>
		public void Update(GLib.Direction direction, float deltaTime)
		{
			m_animModelInstanceData[(int)direction].m_animationController.update(deltaTime);
		}

		public GLib.AnimModelInstance GetAnimModelInstance(GLib.Direction direction)
		{
			return m_animModelInstanceData[(int)direction].m_animModelInstance;
		}

		/// <summary>
		/// Applies the controller's current pose to that direction's model instance; Update only
		/// moves time.
		/// </summary>
		public void UpdateAnimModelInstance(GLib.Direction direction)
		{
			m_animModelInstanceData[(int)direction].m_animModelInstance.update(m_animModelInstanceData[(int)direction].m_animationController.getCurrentPose());
		}

		/// <summary>
		/// Instances without the animation keep playing what they had, so a set that lacks some
		/// directions still plays where present and logs a warning.
		/// </summary>
		public void PlayAnimation(string animationID, bool looping)
		{
			int supportedDirections = 0;
			for (var j = 0; j < m_allFourDirections.Length; j++)
			{
				if (m_animModelInstanceData.ContainsKey((int)m_allFourDirections[j]))
				{
					var animationInstanceData = m_animModelInstanceData[(int)m_allFourDirections[j]];
					if (animationInstanceData.m_animationController.hasAnimation(animationID))
					{
						animationInstanceData.m_animationController.playAnimation(animationID, looping, m_allFourDirections[j]);
						supportedDirections++;
					}
				}
			}

			if (supportedDirections != 4 && supportedDirections != 8)
			{
				if (supportedDirections == 0)
				{
					Debug.LogWarning("No animations in anim set " + animationID);

				}
				else
				{
					Debug.LogWarning("Unexpected number of supported directions: " + supportedDirections + " for anim set " + animationID);
				}
			}
		}

		/// <summary>
		/// Returns true only when all four lying instances exist and have the animation. When it
		/// returns false, the instances that had the animation are still playing it. A shortfall
		/// for an idle_head name is logged at info level, and any other shortfall as an error.
		/// </summary>
		public bool PlayLyingAnimation(string animationID, bool looping)
		{
			int supportedDirections = 0;
			for (var j = 0; j < m_allLyingDirections.Length; j++)
			{
				if (m_animModelInstanceData.ContainsKey((int)m_allLyingDirections[j]))
				{
					var animationInstanceData = m_animModelInstanceData[(int)m_allLyingDirections[j]];
					if (animationInstanceData.m_animationController.hasAnimation(animationID))
					{
						animationInstanceData.m_animationController.playAnimation(animationID, looping, m_allLyingDirections[j]);
						supportedDirections++;
					}
				}
			}

			if (supportedDirections != 4)
			{
				if (animationID.Contains("idle_head"))
				{
					Debug.Log("Unexpected number of supported directions: " + supportedDirections + " for anim set " + animationID);
				}
				else
				{
					Debug.LogError("Unexpected number of supported directions: " + supportedDirections + " for anim set " + animationID);
				}

				return false;
			}

			return true;
		}

		/// <summary>
		/// Indexes the four standing keys directly, relying on the constructor always creating
		/// them.
		/// </summary>
		public void PlayAnimationFrom(string animationID, float time, bool looping)
		{
			foreach (var j in m_allFourDirections)
			{
				m_animModelInstanceData[(int)j].m_animationController.playAnimationFrom(animationID, time, looping, j);
			}
		}

		public float GetScale()
		{
			return m_animatedModel8DirController.Scale;
		}

		public bool IsMirrored(GLib.Direction direction)
		{
			return m_animModelInstanceData[(int)direction].m_mirrored;
		}

		public float GetCurrentAnimationPlaybackPosition(GLib.Direction direction)
		{
			return m_animModelInstanceData[(int)direction].m_animationController.getCurrentAnimationPlaybackPosition();
		}

		public float GetCurrentAnimationDuration(GLib.Direction direction)
		{
			return m_animModelInstanceData[(int)direction].m_animationController.getCurrentAnimationDuration();
		}

		public bool GetCurrentAnimationLooping(GLib.Direction direction)
		{
			return m_animModelInstanceData[(int)direction].m_animationController.getCurrentAnimationLooping();
		}

		public GLib.Vector2f GetBonePosition(string boneID, GLib.Direction direction)
		{
			return m_animModelInstanceData[(int)direction].m_animationController.getBonePosition(boneID);
		}

		/// <summary>
		/// consume is forwarded to the GLib controller; callers that omit it pass true.
		/// </summary>
		public GLib.AnimationEvent GetFirstEvent(int eventType, GLib.Direction direction, bool consume=true)
		{
			return m_animModelInstanceData[(int)direction].m_animationController.getFirstEvent(eventType, consume);
		}
	}
}
