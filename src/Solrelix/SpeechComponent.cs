/*
 * Keeps the state of a speech bubble on an entity: either a bubble from the game database or a raw
 * texture index, optionally with an icon index or icon asset, plus an optional countdown. The
 * SetBubble overloads write that state. Update counts the display time down and clears the bubble
 * when it runs out, and the getters and IsActive read the state for display. A negative display
 * time keeps the bubble until HideBubble is called.
 */
using System.Xml.Serialization;
using GLib;

namespace Solrelix
{
	[XmlRootAttribute]
	public class SpeechComponentPersistentData
	{
		[XmlElementAttribute]
		public string m_bubbleIconAssetID;
		[XmlElementAttribute]
		public GameDBPointer<GameDBSpeechBubble> m_speechBubble;

		[XmlElementAttribute]
		public int m_bubbleTextureIndex = -1;
		[XmlElementAttribute]
		public int m_bubbleIconIndex = -1;
		[XmlElementAttribute]
		public float m_displayTime = -1.0f;
	}

	public class SpeechComponent : Component
	{
		SpeechComponentPersistentData m_state;

		public SpeechComponent(Entity parent) : base(parent)
		{
			m_state = new SpeechComponentPersistentData();
		}

		public SpeechComponent(Entity parent, SpeechComponentPersistentData state) : base(parent)
		{
			m_state = state;
		}

		public override System.Object GetPersistentData()
		{
			return m_state;
		}

		public override void Update(float deltaTime)
		{
			// The countdown runs only from a non-negative start and stops once below zero, so the
			// clear happens once. With 2.0 set and 0.5-second frames, it fires on the fifth frame,
			// at -0.5.
			if (m_state.m_displayTime >= 0.0f)
			{
				m_state.m_displayTime -= deltaTime;
				if (m_state.m_displayTime < 0.0f)
				{
					// On expiry the icon index is left as it is.
					m_state.m_speechBubble = null;
					m_state.m_bubbleTextureIndex = -1;
					m_state.m_bubbleIconAssetID = null;
				}
			}
		}

		public void SetBubble(string databaseID, float displayTime = -1.0f)
		{
			// The texture index is left as it was; while a database bubble is set it is ignored
			// anyway.
			m_state.m_speechBubble = Database.Instance.GetEntry<GameDBSpeechBubble>(databaseID);
			m_state.m_bubbleIconIndex = -1;
			m_state.m_bubbleIconAssetID = null;
			m_state.m_displayTime = displayTime;
		}

		/// <summary>
		/// m_speechBubble is left untouched, so a bubble set earlier still takes precedence over
		/// this index in GetBubbleTextureIndex.
		/// </summary>
		public void SetBubble(int iconIndex, float displayTime = -1.0f)
		{
			m_state.m_bubbleTextureIndex = iconIndex;
			m_state.m_bubbleIconIndex = -1;
			m_state.m_bubbleIconAssetID = null;
			m_state.m_displayTime = displayTime;
		}

		public void SetBubble(string databaseID, int iconIndex, float displayTime = -1.0f)
		{
			m_state.m_speechBubble = Database.Instance.GetEntry<GameDBSpeechBubble>(databaseID);
			m_state.m_bubbleIconIndex = iconIndex;
			m_state.m_bubbleIconAssetID = null;
			m_state.m_displayTime = displayTime;
		}

		public void SetBubble(string databaseID, string bubbleIconAssetID, float displayTime = -1.0f)
		{
			m_state.m_speechBubble = Database.Instance.GetEntry<GameDBSpeechBubble>(databaseID);
			m_state.m_bubbleIconIndex = -1;
			m_state.m_bubbleIconAssetID = bubbleIconAssetID;
			m_state.m_displayTime = displayTime;
		}

		/// <summary>
		/// Display time is not reset, so a running countdown keeps ticking down.
		/// </summary>
		public void HideBubble()
		{
			m_state.m_bubbleTextureIndex = -1;
			m_state.m_bubbleIconAssetID = null;
			m_state.m_speechBubble = null;
		}

		public int GetBubbleTextureIndex()
		{
			// A database bubble overrides any stored texture index.
			if (m_state.m_speechBubble != null)
			{
				return m_state.m_speechBubble.Entry.TextureID;
			}
			else
			{
				return m_state.m_bubbleTextureIndex;
			}
		}

		public int GetBubbleIconIndex()
		{
			return m_state.m_bubbleIconIndex;
		}

		public string GetBubbleIconAssetID()
		{
			return m_state.m_bubbleIconAssetID;
		}

		public bool IsActive()
		{
			// An icon index on its own does not count as active.
			return m_state.m_speechBubble != null || m_state.m_bubbleTextureIndex != -1 || m_state.m_bubbleIconAssetID != null;
		}

		public void PlayDialogue(string dialougueID)
		{
			// The entity needs both a sound source and a personal info component; the dialogue ID
			// is mapped to a gender-specific sound event before playing.
			m_entity.GetComponent<SoundSourceComponent>().PlaySoundEvent(m_entity.GetComponent<CharacterPersonalInfoComponent>().GetGenderSpecificSoundEvent(dialougueID), SoundEventCategory.DIALOGUE, 1.0f, 0.0f, true, false);
		}	
	}
}
