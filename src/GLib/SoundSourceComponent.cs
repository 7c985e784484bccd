/*
 * Attaches a positioned audio emitter to an entity. It owns a GameObject parented under the sound
 * engine, registers with SoundEngine when constructed, and plays database sound events through
 * shared sound buses. Each SoundEngineUpdate call first recomputes requested volume, low-pass
 * cutoff and pan. For isometric sources these come from the position relative to the Listener; for
 * ambience sources they come from the listener's indoor/outdoor ratio. It then eases the applied
 * values toward those requests and drops finished events. Playing an event first asks its bus for
 * room by priority, then requires a non-zero computed volume and an active GameObject. Destroy
 * unregisters the component and destroys the GameObject.
 */
using GLib;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GLib
{
	public class SoundSourceComponent : Component
	{
		public GameObject m_gameObject;

		/// <summary>
		/// Created lazily by GetSoundSourceForOneshotSounds together with m_audioLowPassFilter;
		/// other methods treat null as meaning no audio has been set up yet.
		/// </summary>
		public AudioSource m_audioSourceForOneshotSounds = null;
		private AudioLowPassFilter m_audioLowPassFilter = null;

        private bool m_outdoors;
		private int m_floorIndex;

		private readonly UnityEngine.Audio.AudioMixer m_mixer;

		public readonly List<SoundEvent> m_soundEvents;

		/// <summary>
		/// Normalized distance from the listener's view centre, clamped to 0 to 1 by isometric
		/// positioning. It drives gain, priority and low-pass cutoff.
		/// </summary>
		public float m_relativeDistanceFromCenter;

		/// <summary>
		/// Priority passed to the sound bus when a new event asks to play. Isometric positioning
		/// keeps it between 80 and 100, higher when nearer the centre.
		/// </summary>
		private float m_currentPriority;

		private Vector2f m_worldPosition = Vector2f.ZERO_VECTOR;

		/// <summary>
		/// The m_requested values are targets set by positioning; InterpolateState moves the
		/// applied values declared below toward them.
		/// </summary>
		private float m_requestedPitchMultiplier = 1.0f;
		public float m_requestedVolumeMultiplier = 1.0f;
		/// <summary>
		/// Extra factor applied on top of the requested volume during interpolation; PlaySoundEvent
		/// resets it to 1 on each call.
		/// </summary>
		public float m_scriptedVolumeMultiplier = 1.0f;
		/// <summary>
		/// Cutoff target in Hz for the low-pass filter. It starts at 44100 while the applied
		/// m_lowPass starts at 1, so eased updates open the filter over several calls.
		/// </summary>
		private float m_requestedLowPass = 44100;

		public float m_pitchMultiplier = 1.0f;
		public float m_volumeMultiplier = 1.0f;
		public float m_lowPass = 1.0f;

		public float m_gameStateVolumeMultiplier = 1.0f;

		private readonly SoundPositioning m_soundPositioning;

		private GameDBSoundConfig m_soundConfig;

		/// <summary>
		/// Set by PlaySoundEvent; until then the debug label stays empty.
		/// </summary>
		private bool m_wasEverActive;

		public bool m_persistent;

		public bool m_isRoom;

		/// <summary>
		/// Lets a non-room source stay audible on other floors at reduced gain instead of being
		/// deactivated.
		/// </summary>
		public bool m_allFloors;

		public SoundSourceComponent(Entity entity, SoundPositioning soundPositioning)
			: base(entity)
		{
			m_soundPositioning = soundPositioning;

			// A null entity is labelled "NULL", and an entity with an empty name uses its type
			// name instead.
			var name = entity == null ? "NULL" : entity.Name;

			if (entity != null && string.IsNullOrEmpty(name))
			{
				name = entity.GetType().Name;
			}
			
			m_gameObject = new GameObject("SoundSource-" + name);

			m_gameObject.transform.SetParent(SoundEngine.Instance.m_gameObject.transform);

			m_mixer = Resources.Load("AudioMixer/MasterMixer") as UnityEngine.Audio.AudioMixer;

			m_soundEvents = new List<SoundEvent>();

			if (SettingsManager.Instance.m_debugSettings.m_debugSounds.m_value)
			{
				AddDebugComponents();
			}

			// Takes the first sound config entry; if the list is empty, the index throws.
			m_soundConfig = Database.Instance.GetEntries<GameDBSoundConfig>()[0];

			m_isRoom = entity is Solrelix.Room;

			SoundEngine.Instance.AddSoundSource(this);
		}

		private void AddDebugComponents()
		{
			m_gameObject.AddComponent<TextMesh>().text = "SND";
			m_gameObject.GetComponent<TextMesh>().fontSize = 10;
			m_gameObject.GetComponent<TextMesh>().characterSize = 0.25f;
			m_gameObject.GetComponent<TextMesh>().color = Color.black;
		}

		public AudioSource GetSoundSourceForOneshotSounds()
		{
			if (m_audioSourceForOneshotSounds == null)
			{
				// spatialBlend 0 makes the source fully 2D, so pan and volume come from this
				// component rather than from Unity's 3D attenuation. The low-pass filter is added
				// at the same time, giving InterpolateState a filter to drive.
				m_audioSourceForOneshotSounds = m_gameObject.AddComponent<AudioSource>();
				m_audioSourceForOneshotSounds.spatialBlend = 0;
				m_audioSourceForOneshotSounds.GetComponent<AudioSource>().playOnAwake = false;

				m_audioLowPassFilter = m_gameObject.AddComponent<AudioLowPassFilter>();
			}

			return m_audioSourceForOneshotSounds;
		}

		public void SetPosition(Vector2f position, bool outdoors, int floorIndex)
		{
			// Stores the world position, outdoor flag and floor for later positioning updates. It
			// also places the GameObject right away at the camera-adjusted isometric point, raised
			// by the floor height.
			m_worldPosition = position;
            m_outdoors = outdoors;
			m_floorIndex = floorIndex;

			var rotatedPositionInverse = IsometricCameraUtils.GetRotatedPositionInverse(position.m_x, position.m_y);

			var isometricCoords = IsometricUtils.WorldToIsometric(new Vector3(rotatedPositionInverse.m_x, rotatedPositionInverse.m_y, 0));
			
			m_gameObject.transform.position = new Vector3(isometricCoords.x, isometricCoords.y + floorIndex * IsometricUtils.FLOOR_HEIGHT, isometricCoords.z);
		}

		public void SetPitchMultiplier(float pitchMultiplier)
		{
			m_requestedPitchMultiplier = pitchMultiplier;
			// Pitch is set on both the target and the applied value, because InterpolateState
			// copies it without easing. PlaySoundEvent reads it when building new events.
			m_pitchMultiplier = pitchMultiplier;
		}
		
		/// <summary>
		/// Left empty; per-frame work happens in SoundEngineUpdate.
		/// </summary>
		public override void Update(float deltaTime)
		{
		}

		public void SoundEngineUpdate(float deltaTime)
		{
			switch (m_soundPositioning)
			{
				case SoundPositioning.Isometric:
					// Isometric positioning is skipped while no events are queued, so an idle
					// source keeps its previous volume and activation.
					if (m_soundEvents.Count > 0)
					{
						UpdateIsometricPositioning();
					}

					if (SettingsManager.Instance.m_debugSettings.m_debugSounds.m_value)
					{
						if (m_gameObject.GetComponent<TextMesh>() == null)
						{
							AddDebugComponents();
						}

						var tileObject = m_entity as Solrelix.TileObject;
						var soundEventId = tileObject != null ? tileObject.m_state.m_gameDBObject.Entry.DatabaseID.ToString() : string.Empty;
						// The label stays blank until something has played. After that it shows
						// the tile object's database ID (empty for other entities), the distance
						// and the gain, and it turns blue while any event plays.
						m_gameObject.GetComponent<TextMesh>().text = !m_wasEverActive ? string.Empty : "SND " + soundEventId + "\nDist:" + m_relativeDistanceFromCenter.ToString("0.00") + "\nGain:" + m_volumeMultiplier.ToString("0.00");
						m_gameObject.GetComponent<TextMesh>().color = IsAnySoundPlaying() ? Color.blue : Color.black;
					}

					break;
				case SoundPositioning.IsometricAmbience:
				case SoundPositioning.IsometricAmbienceNegative:
					UpdateIsometricAmbiencePositioning();
					break;
				default:
					break;
			}

			// Easing runs after positioning so that it uses this update's targets.
			InterpolateState();
			UpdateSoundEvents(deltaTime);
		}

		private void UpdateIsometricPositioning()
		{
			var listenerPosition = Listener.Instance.m_position;
			var listenerHeight = Listener.Instance.m_height;

			// The view width is derived from the height with a 16:9 ratio, so horizontal and
			// vertical offsets are normalized separately before the distance is taken.
			var listenerWidth = Listener.Instance.m_height * 16.0f / 9.0f;

			var rotatedPositionInverse = IsometricCameraUtils.GetRotatedPositionInverse(m_worldPosition.m_x, m_worldPosition.m_y);

			var isometricCoords = IsometricUtils.WorldToIsometric(new Vector3(rotatedPositionInverse.m_x, rotatedPositionInverse.m_y, 0));
			var position = new Vector3(isometricCoords.x, isometricCoords.y + m_floorIndex * IsometricUtils.FLOOR_HEIGHT, isometricCoords.z);

			var translatedPosition = position - listenerPosition;

			// Example: a listener height of 9 gives a width of 16. An offset of (8, 0) then gives
			// x 0.5 and a distance of 0.5, which means priority 90, a distance factor of 0.5 on
			// gain, and a cutoff halfway between LowPassCenter and LowPassEdge.
			var x = translatedPosition.x / listenerWidth;
			var y = translatedPosition.y / listenerHeight;

			m_relativeDistanceFromCenter = Mathf.Clamp((float)Math.Sqrt(x * x + y * y), 0.0f, 1.0f);

			var virtualGain = 1.0f;

			// When the listener is on another floor, a room is silenced at once, a source flagged
			// m_allFloors plays at a third of its gain, and any other source is deactivated. The
			// early returns leave pan, priority and low-pass at their previous values.
			if (m_floorIndex != Listener.Instance.m_floorIndex)
			{
				if (m_isRoom == false)
				{
					if (m_allFloors)
					{
						virtualGain = 0.333f;

						m_gameObject.SetActive(true);
					}
					else
					{
						m_gameObject.SetActive(false);
						return;
					}
				}
				else
				{
					m_requestedVolumeMultiplier = 0.0f;
					m_volumeMultiplier = 0.0f;
					return;
				}
			}

			// Nearer sources get higher priority: 100 at the centre, down to 80 at the edge.
			m_currentPriority = Math.Abs(100 - (20 * m_relativeDistanceFromCenter));

			if (m_audioSourceForOneshotSounds != null)
			{
				// Pan follows the normalized horizontal offset, which is not clamped the way the
				// distance is.
				m_audioSourceForOneshotSounds.panStereo = x;
			}

			if (m_relativeDistanceFromCenter > 1.0f)
			{
				m_requestedVolumeMultiplier = 0.0f;
				m_volumeMultiplier = 0.0f;
			}
			else
			{
				// Zoom blends between the zoomed-in and zoomed-out decibel levels before
				// conversion to gain. The distance factor never drops below 0.05, so a source at
				// the edge keeps 5% of that gain.
				var volumeMultiplier = SoundUtils.DecibelsToGain(Listener.Instance.m_relativeZoom * m_soundConfig.VolumeDBZoomOut + (1.0f - Listener.Instance.m_relativeZoom) * m_soundConfig.VolumeDBZoomIn);
				m_requestedVolumeMultiplier = volumeMultiplier * Math.Max(0.05f, (1.0f - m_relativeDistanceFromCenter)) * virtualGain;
			}
			
			m_requestedLowPass = m_soundConfig.LowPassEdge * m_relativeDistanceFromCenter + m_soundConfig.LowPassCenter * (1.0f - m_relativeDistanceFromCenter);

			if (m_audioSourceForOneshotSounds != null)
			{
				// Indexing [0] needs the mixer to contain these reverb groups; an empty match
				// array throws.
				m_audioSourceForOneshotSounds.outputAudioMixerGroup = m_outdoors ? m_mixer.FindMatchingGroups("Reverb/ReverbOutdoor")[0] : m_mixer.FindMatchingGroups("Reverb/ReverbIndoor")[0];
			}

			if (SettingsManager.Instance.m_debugSettings.m_debugDisableSounds.m_value)
			{
				m_gameObject.SetActive(false);
			}
			else
			{
				m_gameObject.transform.position = IsometricUtils.WorldToIsometric(new Vector3(rotatedPositionInverse.m_x, rotatedPositionInverse.m_y, 0));
				m_gameObject.SetActive(true);
			}
		}

		private void UpdateIsometricAmbiencePositioning()
		{
			if (SettingsManager.Instance.m_debugSettings.m_debugDisableSounds.m_value)
			{
				m_gameObject.SetActive(false);
			}
			else
			{
				var indoorOutdoorRatio = Listener.Instance.m_indoorOutdoorRatio;

				if (m_soundPositioning == SoundPositioning.IsometricAmbience)
				{
					// IsometricAmbience gets louder as the listener's ratio falls, while
					// IsometricAmbienceNegative follows the ratio directly. With a ratio of 0.25
					// they get 0.75 and 0.25 of the SFX volume.
					indoorOutdoorRatio = 1.0f - indoorOutdoorRatio;
				}

				m_requestedVolumeMultiplier = indoorOutdoorRatio * SettingsManager.Instance.m_soundSettings.m_volumeSFX.m_value;

				m_gameObject.SetActive(true);
			}
		}

		public void InterpolateState(bool immediate = false)
		{
			// Pitch always snaps straight to its target.
			m_pitchMultiplier = m_requestedPitchMultiplier;

			if (immediate)
			{
				m_volumeMultiplier = m_requestedVolumeMultiplier * m_scriptedVolumeMultiplier;
				m_lowPass = m_requestedLowPass;
			}
			else
			{
				// Eased updates close a quarter of the remaining gap per call: going from 0 toward
				// a target of 1, the volume goes 0.25, 0.4375, 0.578.
				m_volumeMultiplier -= (m_volumeMultiplier - m_requestedVolumeMultiplier * m_scriptedVolumeMultiplier) * 0.25f;
				m_lowPass -= (m_lowPass - m_requestedLowPass) * 0.25f;
			}
			
			if (m_audioLowPassFilter != null)
			{
				// The filter exists only after GetSoundSourceForOneshotSounds has run; until then
				// the low-pass value is tracked but not applied.
				m_audioLowPassFilter.cutoffFrequency = m_lowPass;
			}
		}

		private bool IsAnySoundPlaying()
		{
			foreach (var soundEvent in m_soundEvents)
			{
				if (soundEvent.IsPlaying())
				{
					return true;
				}
			}

			return false;
		}

		private List<SoundEvent> m_finishedSoundEvents;

		private void UpdateSoundEvents(float deltaTime)
		{
			if (m_soundEvents.Count > 0)
			{
				// The finished list is created once, then cleared and reused on later calls.
				if (m_finishedSoundEvents == null)
				{
					m_finishedSoundEvents = new List<SoundEvent>();
				}
				else
				{
					m_finishedSoundEvents.Clear();
				}

				// Finished events are collected first and removed afterwards, because removing
				// from m_soundEvents inside this foreach would throw.
				foreach (var soundEvent in m_soundEvents)
				{
					soundEvent.Update(deltaTime);

					if (soundEvent.IsPlaying() == false)
					{
						m_finishedSoundEvents.Add(soundEvent);
					}
				}

				foreach (var f in m_finishedSoundEvents)
				{
					m_soundEvents.Remove(f);
					// Each removed event is also passed to its bus's RemoveEvent, pairing the
					// AddEvent call made when it started.
					f.m_soundBus.RemoveEvent(f);
				}
			}
		}

		public override void Destroy()
		{
			base.Destroy();

			if (m_audioSourceForOneshotSounds != null)
			{
				m_audioSourceForOneshotSounds.Stop();
			}

			if (m_gameObject != null)
			{
				// DestroyImmediate removes the GameObject together with the AudioSource and filter
				// on it. A second Destroy call finds the reference null and only logs a warning.
				UnityEngine.Object.DestroyImmediate(m_gameObject);
				m_gameObject = null;
			}
			else
			{
				m_entity.LogWarning("Destroying sound source component twice?");
			}

			m_audioSourceForOneshotSounds = null;
			m_audioLowPassFilter = null;

			m_soundEvents.Clear();

			// Unregisters from SoundEngine, matching the AddSoundSource call in the constructor.
			SoundEngine.Instance.RemoveSoundSource(this);
		}

		public override object GetPersistentData()
		{
			return null;
		}

		public void PlaySoundEvent(string databaseID, SoundEventCategory soundEventCategory = SoundEventCategory.SFX, float pitch = 1.0f, float volumeDB = 0.0f, bool oneshot = true, bool loop = false)
		{
			// Marks the source active even if nothing ends up playing, and the SoundEvent returned
			// by the other overload is discarded.
			m_wasEverActive = true;

			var soundEvent = Database.Instance.GetEntry<GameDBSoundEvent>(databaseID);

			PlaySoundEvent(soundEvent, soundEventCategory, pitch, volumeDB, oneshot, loop);
		}

		public SoundEvent PlaySoundEvent(GameDBSoundEvent gameDBSoundEvent, SoundEventCategory soundEventCategory, float pitch = 1.0f, float volumeDB = 0.0f, bool oneshot = true, bool loop = false)
		{
			// While the debug setting that disables sounds is on, isometric sources refuse to
			// play, but ambience and other sources still do.
			if (SettingsManager.Instance.m_debugSettings.m_debugDisableSounds.m_value && m_soundPositioning == SoundPositioning.Isometric)
			{
				return null;
			}

			m_wasEverActive = true;

			var categoryVolumeMultiplier = 1.0f;
			// Resetting the scripted multiplier means each new event clears any reduction set
			// earlier.
			m_scriptedVolumeMultiplier = 1.0f;
			
			// The category picks which user volume setting scales the event; a value outside the
			// four known categories throws.
			switch (soundEventCategory)
			{
				case SoundEventCategory.SFX:
					categoryVolumeMultiplier = SettingsManager.Instance.m_soundSettings.m_volumeSFX.m_value;
					break;

				case SoundEventCategory.MUSIC:
					categoryVolumeMultiplier = SettingsManager.Instance.m_soundSettings.m_volumeMusic.m_value;
					break;

				case SoundEventCategory.UI:
					categoryVolumeMultiplier = SettingsManager.Instance.m_soundSettings.m_volumeUI.m_value;
					break;

				case SoundEventCategory.DIALOGUE:
					categoryVolumeMultiplier = SettingsManager.Instance.m_soundSettings.m_volumeDialogue.m_value;
					break;

				default:
					throw new ArgumentOutOfRangeException("soundEventCategory", soundEventCategory, null);
			}

			var soundBus = SoundEngine.Instance.GetSoundBus(gameDBSoundEvent);

			// m_currentPriority here comes from the last positioning update, because positioning
			// for this call is refreshed only after the bus check. Looping events skip the bus
			// limit entirely.
			if (soundBus.CanPlayEvent(m_currentPriority) || loop)
			{
				// Example: volumeDB -6 with an event defined at 0 dB gives a volume gain of about
				// 0.501.
				var soundEvent = new SoundEvent
				{
					m_soundEvent = gameDBSoundEvent,
					m_soundEventCategory = soundEventCategory,
					m_soundBus = soundBus,
					m_priority = m_currentPriority,
					m_pitch = pitch * m_pitchMultiplier,
					m_volume = SoundUtils.DecibelsToGain(volumeDB + gameDBSoundEvent.VolumeDB),
					m_categoryVolume = categoryVolumeMultiplier
				};
				
				if (soundBus.m_gameDBSoundBus.MixerGroup != null)
				{
					// Routes the one-shot source to the bus's mixer group, creating the source if
					// needed. For isometric sources, the positioning call below then reassigns the
					// output to the indoor or outdoor reverb group.
					GetSoundSourceForOneshotSounds().outputAudioMixerGroup = m_mixer.FindMatchingGroups(soundBus.m_gameDBSoundBus.MixerGroup)[0];
				}

				if (m_soundPositioning == SoundPositioning.Isometric)
				{
					// Positioning is refreshed and applied immediately, so the volume check below
					// uses the current distance and floor instead of the eased value.
					UpdateIsometricPositioning();

					InterpolateState(true);
				}
				else
				{
					// Non-isometric sources pass the volume check by being forced to full volume.
					m_volumeMultiplier = 1.0f;
				}

				// A room silenced on another floor, or a GameObject deactivated by positioning,
				// gets null back and nothing is added.
				if (m_volumeMultiplier > 0.0f && m_gameObject.activeInHierarchy)
				{
					soundEvent.PlayOn(this, soundEventCategory, oneshot, loop);

					// The event is tracked both here and on its bus, so later it can be removed
					// from both.
					m_soundEvents.Add(soundEvent);
					soundBus.AddEvent(soundEvent);

					if (SettingsManager.Instance.m_debugSettings.m_debugSounds.m_value)
					{
						if (m_entity == null)
						{
							Debug.Log("Sound event: " + gameDBSoundEvent.DatabaseID + " at " + m_volumeMultiplier);
						}
						else
						{
							m_entity.Log("Sound event: " + gameDBSoundEvent.DatabaseID + " at " + m_volumeMultiplier);
						}
					}

					return soundEvent;
				}
				else
				{
					return null;
				}
			}
			else
			{
				if (SettingsManager.Instance.m_debugSettings.m_debugSounds.m_value)
				{
					if (m_entity == null)
					{
						Debug.Log("Playback limit reached!");
					}
					else
					{
						m_entity.Log("Playback limit reached!");
					}
				}
			}
			
			return null;
		}

		public void Stop()
		{
			// Acts only once the one-shot AudioSource exists; events are taken off their buses
			// before the list is cleared.
			if (m_audioSourceForOneshotSounds != null)
			{
				m_audioSourceForOneshotSounds.Stop();

				foreach (var soundEvent in m_soundEvents)
				{
					soundEvent.m_soundBus.RemoveEvent(soundEvent);
				}

				m_soundEvents.Clear();
			}
		}

		public void FadeOutAll(float time)
		{
			foreach (var soundEvent in m_soundEvents)
			{
				soundEvent.FadeOut(time);
			}
		}

		public void SetPaused(bool paused)
		{
			foreach (var soundEvent in m_soundEvents)
			{
				// Events without their own AudioSource are skipped.
				if (soundEvent.m_audioSource != null)
				{
					if (paused)
					{
						soundEvent.m_audioSource.Pause();
					}
					else
					{
						soundEvent.m_audioSource.UnPause();
					}
				}
			}
		}
	}

	public class SoundUtils
	{
		public static float GainToDecibels(float gain)
		{
			// Example: a gain of 0.5 gives about -6.02 dB, and a gain of 0 gives negative infinity
			// from Math.Log10.
			return 20.0f * (float)Math.Log10(gain);
		}

		public static float DecibelsToGain(float db)
		{
			// Inverse of GainToDecibels: -6 dB gives about 0.501, and 0 dB gives 1.
			return (float)Math.Pow(10.0f, 0.05f * db);
		}
	}
}
