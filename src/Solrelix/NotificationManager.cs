using System;
using System.Collections.Generic;
using UnityEngine;
using GLib;
using System.Xml.Serialization;

namespace Solrelix
{
	/// <summary>
	/// This class encapsulates a floating notification displayed in the world.
	/// </summary>
	public class IngameNotification
	{
		public string m_text;
		public float m_age;
		public bool m_idle;
		public Vector3 m_worldPosition;
		public int m_floorIndex;
		public bool m_fromBuilding;

		public Color m_color;
		
		public IngameNotification()
		{
			m_idle = true;
		}

		public void SetNotification(string text,
		                            Vector3 worldPosition,
		                            int floorIndex,
		                            Color color,
		                            bool fromBuilding)
		{
			m_text = text;
			m_worldPosition = worldPosition;
			m_floorIndex = floorIndex;
			m_color = color;
			m_fromBuilding = fromBuilding;
			
			m_age = 0.0f;
			m_idle = false;
		}
		
		/// <summary>
		/// Age and height both grow by updateCount times deltaTime, and the text rises 0.4 units
		/// per second.
		/// </summary>
		public void Update(int updateCount, float deltaTime)
		{
			m_age += updateCount * deltaTime;
			m_worldPosition.y += updateCount * deltaTime * 0.4f;
			
			// idle bool update
			if (this.m_age > 5.0f)
			{
				// After five seconds the slot counts as idle and can be reused for a new
				// notification.
				this.m_idle = true;
			}
		}
	}
	
	/// <summary>
	/// This class encapsulates the NotificationManager's persistent data.
	/// </summary>
	[XmlRoot]
	public class NotificationManagerPersistentData
	{

	}	

	/// <summary>
	/// This class holds messages for the player.
	/// </summary>
	public class NotificationManager
		: GLib.Entity
	{
		//------------------------------------------------------------
		// GLOBAL INSTANCE					
		//------------------------------------------------------------
		private static NotificationManager sm_instance;
		
		//------------------------------------------------------------
		// MESSAGES
		//------------------------------------------------------------
		/// <summary>
		/// Holds all notifications and messages ever posted.
		/// </summary>
		public List<NotificationMessage> m_messages;
		
		/// <summary>
		/// Index of the last shown message in UI.
		/// </summary>
		public int m_lastShownMessageIndex;
		
		/// <summary>
		/// Notifications shown as popups. These form a subset of m_messages.
		/// </summary>
		public List<NotificationMessage> m_popups;

		
		//------------------------------------------------------------
		// INGAME NOTIFICATION
		//------------------------------------------------------------
		public const int NOTIFICATION_COUNT = 50;
		/// <summary>
		/// This is a fixed pool of 50 slots; when every slot is busy, new floating texts are
		/// dropped.
		/// </summary>
		public IngameNotification[] m_ingameNotifications;
		
		//------------------------------------------------------------
		// PERSISTENT DATA
		//------------------------------------------------------------
		NotificationManagerPersistentData m_persistentData;

		/// <summary>
		/// Stores whether and how the game is paused.
		/// </summary>
		public NotificationPauseState m_pauseState;

		

		//------------------------------------------------------------
		// INITIALIZATION
		//------------------------------------------------------------
		/// <summary>
		/// Initializes a new instance of this class.
		/// </summary>
		NotificationManager()
		{
			// The persistent data class has no fields, so this object carries no state between
			// saves.
			m_persistentData = new NotificationManagerPersistentData();

			m_messages = new List<NotificationMessage>();
			m_popups = new List<NotificationMessage>();

			m_ingameNotifications = new IngameNotification[NOTIFICATION_COUNT];
			for (int i = 0; i < NOTIFICATION_COUNT; i++)
			{
				m_ingameNotifications[i] = new IngameNotification();
			}
		} // constructor

		public static void InitInstance()
		{
			// This must run before GetInstance is called, or GetInstance returns null.
			sm_instance = new NotificationManager();
		} // InitInstance()

		//------------------------------------------------------------
		// GET INSTANCE
		//------------------------------------------------------------
		public static NotificationManager GetInstance()
		{
			return sm_instance;
		} // GetInstance()

		//------------------------------------------------------------
		// PERSISTENCE
		//------------------------------------------------------------
		/// <summary>
		/// Gets the persistent data object of the NotificationManager.
		/// </summary>
		/// <returns>The persistent data.</returns>
		public override object GetPersistentData()
		{
			return m_persistentData;
		} // GetPersistentData()

		/// <summary>
		/// Restores the persistent data of the NotificationManager.
		/// </summary>
		/// <param name="persistentData">Saved data.</param>
		public void SetPersistentData(NotificationManagerPersistentData persistentData)
		{
			m_persistentData = persistentData;

		} // SetPersistentData()

		//------------------------------------------------------------
		// RESET
		//------------------------------------------------------------
		public void Reset()
		{
			m_messages.Clear();
			m_popups.Clear();

			for (int i = 0; i < NOTIFICATION_COUNT; i++)
			{
				// Slots are replaced rather than marked idle, which clears the text, age and
				// position of every notification.
				m_ingameNotifications[i] = new IngameNotification();
			}
			
			m_lastShownMessageIndex = 0;
		}

		//------------------------------------------------------------
		// NOTIFICATION
		//------------------------------------------------------------
		/// <summary>
		/// Adds a one-time message (notification).
		/// </summary>
		/// <param name="character">Character who posted the message.</param>
		/// <param name="titleLocID">ID of the notification in the game DB.</param>
		/// <param name="textParameter">Optional first parameter for the text.</param>
		/// <param name="textParameter2">Optional second parameter for the text.</param>
		/// <param name="textParameter3">Optional third parameter for the text.</param>
		/// <param name="iconOverride">Index of build menu icon to display instead of the GameDB entry, or 0 to do nothing.</param>
		/// <param name="x">The x coordinate where the message appeared.</param>
		/// <param name="y">The y coordinate where the message appeared.</param>
		/// <param name="floorIndex">Floor index of the position.</param>
		/// <param name="iconOverrideAssetID">Override icon with a cute face.</param>
		/// <param name="soundEventOverride">Override the notification's default sound.</param>
		public void AddMessage(GLib.Entity character,
                               string titleLocID,
							   string textParameter = "",
                               string textParameter2 = "",
							   string textParameter3 = "",
		                       int iconOverride = 0, int x = 0, int y = 0,
		                       int floorIndex = 0,
		                       string iconOverrideAssetID = null,
							   string soundEventOverride = null)
		{
			// An ID that is not in the database is logged and ignored, and the scroll index is
			// left unchanged.
			GameDBNotification notification = Database.Instance.GetEntry<GameDBNotification>(titleLocID);
			if (notification == null)
			{
				UnityEngine.Debug.LogError("Missing notification in game DB: " + titleLocID);
				return;
			}
			// check if the notification should be displayed
			if (PlayerProfile.Instance.GetNotificationLevel(notification.DatabaseID.ToString()) > NotificationLevel.NONE)
			{
                NotificationMessage message
                    = new NotificationMessage
                {
                    m_character = character,
                    m_textTitleLocID = titleLocID,
                    m_textLocID = notification.TextLocID,
					m_textParameter = textParameter,
					m_textParameter2 = textParameter2,
					m_textParameter3 = textParameter3,
                    m_actionButtonA = notification.PopupButtonActionA,
                    m_actionButtonB = notification.PopupButtonActionB,
                    m_actionButtonC = notification.PopupButtonActionC,
                    m_color = notification.DefaultColorRef.Entry,
                    m_position = new Vector2i(x, y),
                    m_floorIndex = floorIndex,
                    m_unClosable = notification.UnClosable,
                    m_iconOverrideAssetID = iconOverrideAssetID,
                };

				// override image if override is given
				if (iconOverride > 0)
				{
					// A positive override wins over the default icon; when neither is set, the
					// icon stays at 0.
					message.m_iconOverride = iconOverride;
				}
				// use notification's default icon if defined
				else if (notification.IconIndex > 0)
				{
					message.m_iconOverride = notification.IconIndex;
				}

				// check notification level
				if (PlayerProfile.Instance.GetNotificationLevel(notification.DatabaseID.ToString()) == NotificationLevel.LOG && !notification.UnClosable)
				{
					// notification level log: display in log only
					m_messages.Add(message);
				}
				else
				{
					// notification level popup: display popup

					m_popups.Add(message);
					// Popups are also added to the log, so m_popups always stays a subset of
					// m_messages.
					m_messages.Add(message);

					// stop if fast-forwarding
					DayTime.Instance.ResetFastForwardTime();

					// pause game
					if (GameTimeController.Instance.TimeMultiplier == 0 && m_pauseState != NotificationPauseState.GAME_PAUSED_BY_POPUP)
					{
						// user paused
						m_pauseState = NotificationPauseState.GAME_PAUSED;
					}
					else
					{
						// notification paused
						m_pauseState = NotificationPauseState.GAME_PAUSED_BY_POPUP;
					}
					// Any popup stops the game clock. The state records whether the player had
					// already paused, so resuming can tell the two cases apart.
					GameTimeController.Instance.TimeMultiplier = 0;
				}

				// play sound
				if (soundEventOverride != null)
				{
					// A non-null empty override plays no sound at all, unlike null, which falls
					// back to the default sounds.
					if (!string.IsNullOrEmpty(soundEventOverride))
					{
						UISoundManager.sm_instance.PlaySoundEvent(soundEventOverride, 1.0f);
					}
				}
				else if (notification.SoundEventRef != null)
				{
					UISoundManager.sm_instance.PlaySoundEvent(
						notification.SoundEventRef.Entry.DatabaseID.ToString(), 1.0f);
				}
				else
				{
					UISoundManager.sm_instance.PlayPopup(1.0f);
				}
			} // notification should be displayed?

			// This runs even when the notification level is OFF; with an empty log the index
			// becomes -1.
			m_lastShownMessageIndex = m_messages.Count - 1;
		} // AddMessage()

		/// <summary>
		/// Removes the top popup from the list(s).
		/// </summary>
		public void RemoveTopPopup()
		{
			// This throws if there are no popups; callers must check first.
			m_popups.RemoveAt(0);
		} // RemoveTopPopup()

		/// <summary>
		/// Shows a log message as popup.
		/// </summary>
		/// <param name="index">Index of the message in the log.</param>
		public void ShowLogMessageAsPopup(int index)
		{
			NotificationMessage message = m_messages[index];

			// An existing copy is removed first so that the message is not shown twice, then the
			// message is moved to the front.
			if (m_popups.Contains(m_messages[index]))
			{
				m_popups.Remove(m_messages[index]);
			}

			m_popups.Insert(0, message);
			
			// pause speech sounds
		    SoundEngine.Instance.SetPaused(true);
		}


	
		//------------------------------------
		// INGAME NOTIFICATION
		//------------------------------------

		/// <summary>
		/// Adds a floating ingame notification above a character
		/// with an orthogonal UI text.
		/// </summary>
		/// <param name="character">Character.</param>
		/// <param name="text">Text.</param>
		/// <param name="color">Color.</param>
		public void AddFloatingIngameNotification(GLib.Entity character, 
		                                          string text,
		                                          Color color)
		{
			// Returns silently without showing anything when the pool is full.
			IngameNotification note = FindFreeIngameNotificationSlot();
			if (note != null)
			{
				// The character's walk position is turned back from the rotated camera view before
				// the isometric projection.
				Vector2f pos = IsometricCameraUtils.
					GetRotatedPositionInverse(
						character.GetComponent<WalkComponent>().m_state.m_currentPosition.m_x,
						character.GetComponent<WalkComponent>().m_state.m_currentPosition.m_y);
				
				// Character notifications start 2.5 units above the projected position, and
				// building notifications start 1 unit above.
				note.SetNotification(
					text, 
					IsometricUtils.WorldToIsometric(new Vector3(pos.m_x, pos.m_y, -1)) + new Vector3(0,2.5f,0), 
					character.GetComponent<WalkComponent>().GetFloorIndex(),
					color, 
					false);
			}
		} // AddFloatingIngameNotification()

		/// <summary>
		/// Adds a floating ingame notification at a position in the world
		/// with orthogonal UI text. 
		/// </summary>
		/// <param name="position">Position in world coordinates.</param>
		/// <param name="text">Text.</param>
		/// <param name="color">Color.</param>
		public void AddFloatingIngameNotification(Vector2i position,
		                                          string text,
		                                          Color color)
		{
			IngameNotification note = FindFreeIngameNotificationSlot();
			if (note != null)
			{
				note.SetNotification(
					text, 
					IsometricUtils.WorldToIsometric(
					         new Vector3(position.m_x, position.m_y, -1.5f)) + new Vector3(0,1,0), 
					Hospital.Instance.m_currentFloorIndex,
					color, 
					true);
			}
		} // AddFloatingIngameNotification()
		
		// helper method
		// find free ingame notification slot
		private IngameNotification FindFreeIngameNotificationSlot()
		{
			// Returns the first idle slot, so lower slots are reused first.
			foreach (IngameNotification note in m_ingameNotifications)
			{
				if (note.m_idle)
				{
					return note;
				}
			}
			
			return null;
		} // FindFreeIngameNotificationSlot()

		/// <summary>
		/// Clears all ingame notifications.
		/// </summary>
		public void ClearIngameNotifications()
		{
			foreach (IngameNotification note in m_ingameNotifications)
			{
				note.m_idle = true;
			}
		} // ClearIngameNotifications()


		//------------------------------------
		// DELETE
		//------------------------------------

		/// <summary>
		/// Clears a message.
		/// </summary>
		/// <param name="index">Index of message.</param>
		public void ClearMessage(int index)
		{
			// remove at this index
			if (m_messages.Count > index)
			{
				// A negative index is not guarded against, and RemoveAt would throw for it.
				m_messages.RemoveAt(index);
			}

			// remove index range: should also be within the range
			if (m_lastShownMessageIndex > m_messages.Count - 1)
			{
				// When the log becomes empty this clamps the index to -1.
				m_lastShownMessageIndex = m_messages.Count - 1;
			}
		} // ClearMessage()

		/// <summary>
		/// Clears the message.
		/// </summary>
		/// <param name="message">Message.</param>
		public void ClearMessage(NotificationMessage message)
		{
			// Removing a message that is not in the log does nothing, but the index is still
			// clamped.
			m_messages.Remove(message);
			
			// remove indix range: should also be within the range
			if (m_lastShownMessageIndex > m_messages.Count - 1)
			{
				m_lastShownMessageIndex = m_messages.Count - 1;
			}
		} // ClearMessage()

		/// <summary>
		/// Clears all the messages.
		/// </summary>
		public void ClearAllMessages()
		{
			// The popups list is left as it is, so popups that are showing can refer to messages
			// already cleared from the log.
			m_messages.Clear();

			// update the index range: zero indices
			m_lastShownMessageIndex = 0;
		} // ClearAllMessages()

		//------------------------------------
		// UPDATE
		//------------------------------------

		/// <summary>
		/// Updates this instance every game iteration.
		/// </summary>
		/// <param name="updateCount">Sim update count.</param>
        /// <param name="deltaTime">Delta time.</param>
		public override void Update(int updateCount, float deltaTime)
		{
			foreach (IngameNotification note in m_ingameNotifications)
			{
				// building bound notification: always updated
				if (note.m_fromBuilding)
				{
					// Building notifications advance even when there were no sim updates, for
					// example while the game is paused.
					note.Update(1, deltaTime);
				}
				// floating notification bound to character:
				// updated only when there was a sim update
				else if (updateCount > 0)
				{
					// Each note steps by a single deltaTime, whatever the sim update count.
					note.Update(1, deltaTime);
				}
			}
		} // Update()

		//------------------------------------
		// SCROLL
		//------------------------------------
		/// <summary>
		/// Scrolls "down", increasing index range.
		/// </summary>
		public void ScrollDown()
		{
			m_lastShownMessageIndex++;

			// last shown must stay within bounds
			if (m_lastShownMessageIndex > m_messages.Count - 1)
			{
				m_lastShownMessageIndex = m_messages.Count - 1;
			}
			
			FixScrollRange();
		} // ScrollDown()

		/// <summary>
		/// Scrolls "up", decreasing index range.
		/// </summary>
		public void ScrollUp()
		{
			m_lastShownMessageIndex--;
			
			// last shown must stay within bounds
			if (m_lastShownMessageIndex < 0)
			{
				m_lastShownMessageIndex = 0;
			}
			
			FixScrollRange();			
		} // ScrollUp()

		/// <summary>
		/// Fixes the scroll index range bounds to display
		/// exactly 8 (current count threshold) chronologically
		/// newest notifications.
		/// </summary>
		public void FixScrollRange()
		{
			if (m_messages.Count < 8)
			{
				// With fewer than 8 messages the view always shows the newest; with none, the
				// index becomes -1.
				m_lastShownMessageIndex = m_messages.Count - 1;
			}
			else
			{
				// The index is kept at 7 or more so that a full page of 8 messages, from index 0
				// to 7, stays in view.
				m_lastShownMessageIndex = Math.Max(m_lastShownMessageIndex, 7);
			}
		} // FixScrollRange()

		/// <summary>
		/// Cycles the notification color.
		/// </summary>
		public static void CycleNotificationColor(string messageID)
		{
			GameDBNotificationColor color = PlayerProfile.Instance.GetNotificationColorLevel(messageID);
			
			int index = 0;
			// find the index of current notification color
			foreach (GameDBNotificationColor entry in Database.Instance.GetEntries<GameDBNotificationColor>())
			{
				// Compares by reference, so the profile must hold the same database instance.
				if (object.ReferenceEquals(entry, color))
				{
					break;
				}
				
				index++;
			}
			
			index++;
			
			// Wraps to the first colour. If the current colour is not found, the index ends up
			// past the end and wraps to 0 as well.
			if (index >= Database.Instance.GetEntries<GameDBNotificationColor>().Length)
				index = 0;
			
			GameDBNotificationColor newColor = Database.Instance.GetEntries<GameDBNotificationColor>()[index];
			
			PlayerProfile.Instance.SetNotificationColorLevel(messageID, newColor);

			PlayerProfile.Instance.Save();
		} // CycleNotificationColor()


	} // class NotificationManager

	/// <summary>
	/// This class encapsulates a message as will be displayed to the player.
	/// The texts will be looked up when needed, so changes the live language
	/// become recognized immediately.
	/// </summary>
	[XmlRoot]
	public class NotificationMessage
	{
        /// <summary>
        /// Stored as an entity ID pointer rather than the entity itself, so the message can be
        /// serialized.
        /// </summary>
        public EntityIDPointer<GLib.Entity> m_character;    // ID of the character who sent the message.
		public string m_textTitleLocID;	// The title texts' localization IDs.
		public string m_textLocID;	// The notification's localization ID.
		public string m_textParameter; // A parameter for the notification's text, possibly empty string.
		public string m_textParameter2; // A second parameter for the notification's text, possibly an empty string.
		public string m_textParameter3; // A third parameter for the notification's text, possibly an empty string.
		public int m_iconOverride; // Could override the icon that is otherwise defined in the GameDB.
		public PopupButtonAction m_actionButtonA; // First button behavior.
		public PopupButtonAction m_actionButtonB; // Second button behavior.
		public PopupButtonAction m_actionButtonC; // Third button behavior.
		public GameDBPointer<GameDBNotificationColor> m_color; // Color of the notification.
		public Vector2i m_position; // Position of the notification.
		public int m_floorIndex; // Floor index of position.
		/// <summary>
		/// AddMessage never sets this flag; the pause is driven by the notification level.
		/// </summary>
		public bool m_pauseGame; // Whether the game should be paused on popup.

		// If unclosable, the player has no choice but to close this.
		public bool m_unClosable;

		// If this is set, it overrides the icon by a cute face of that character.
		public string m_iconOverrideAssetID;

		/// <summary>
		/// Initializes a new instance of the <see cref="Solrelix.NotificationMessage"/> class
		/// (for serialization only).
		/// </summary>
		public NotificationMessage()
		{
		}

		/// <summary>
		/// Gets the text of this message in the presently selected language.
		/// </summary>
		public string GetLocalizedMessage()
		{
			// The text is resolved on every call, so a change of language shows straight away.
			return StringTable.GetInstance().
				GetLocalizedText(m_textLocID, 
				                 m_textParameter, 
				                 m_textParameter2, 
				                 m_textParameter3);
		} // GetLocalizedMessage()
	} // class NotificationMessage
} // namespace Solrelix
