/*
 * Plain data for the animated character model: the chosen facial features, a queued animation
 * request, and the XML-serialized state of AnimModelComponent. Its constructor starts an empty
 * queue at full dress, so both a fresh state and a deserialized one have them set.
 */
using System.Collections.Generic;
using GLib;
using UnityEngine;

namespace Solrelix
{
	public class Face
	{
		public GameDBPointer<GameDBFacialFeature> m_eyes;
		public GameDBPointer<GameDBFacialFeature> m_glasses;
		public GameDBPointer<GameDBFacialFeature> m_hair;
		public GameDBPointer<GameDBFacialFeature> m_beard;
		public GameDBPointer<GameDBFacialFeature> m_wrinkles;
		public GameDBPointer<GameDBFacialFeature> m_nose;
		public GameDBPointer<GameDBFacialFeature> m_mouth;
	}

	public class AnimationPlaybackInstance
	{
		/// <summary>
		/// Names an animation in the controller's sets; m_force makes Update start it without
		/// waiting.
		/// </summary>
		public string m_animationName;
		public bool m_looping;
		public bool m_force;
	}

	// Manages animations and rendering of animation characters
	[System.Xml.Serialization.XmlRoot]
	public class AnimModelComponentPersistentData
	{
		public Vector3 m_colorSkin;
		public Vector3 m_colorHair;
		public Direction m_direction;
		public GameDBPointer<GameDBAnimatedModel8DirController> m_gameDBAnimatedModelController;
		public Face m_face;
		public Clothes m_defaultClothes;
		public Clothes m_clothes;
		public List<AnimationPlaybackInstance> m_animationQueue;
		/// <summary>
		/// Playback time of the current animation, used to resume it after a load.
		/// </summary>
		public float m_animationTime;
		public DressLevel m_dressLevel;
		public FadeState m_fadeState;
		public float m_currentFadeTime = 0;
		public float m_fadeTime = 0.0f;
		public float m_fadeOpacity = 0.0f;
		public string m_currentAnimationID;
		public bool m_currentAnimationLooping;
		public bool m_currentAnimationLying;

		public AnimModelComponentPersistentData()
		{
			m_animationQueue = new List<AnimationPlaybackInstance>();
			m_dressLevel = DressLevel.FULL;
		}
	}
}
