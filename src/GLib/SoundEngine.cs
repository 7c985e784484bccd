/*
 * Plays game sounds through Unity AudioSources, with bus limits and fades. SoundEngine is a
 * singleton that builds one SoundBus per GameDBSoundBus database entry, keyed by the entry's ID
 * string, and holds the registered SoundSourceComponents, passing them each frame's delta time and
 * applying reset, pause and volume settings across them. Each SoundEvent tracks one playback from
 * PLAYING through FADING_OUT to STOPPED, rewriting its source volume every Update. SoundBus only
 * counts the events added to it and decides, by limit and priority, whether another may start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GLib
{
  /// <summary>
  /// Single shared instance created with the class; callers store the latest listener position,
  /// zoom, indoor ratio and floor through Update.
  /// </summary>
  public class Listener
  {
    public Vector3 m_position;
    public float m_height;
    public float m_relativeZoom;
    public float m_indoorOutdoorRatio;
    public int m_floorIndex;
    private GameObject m_reverbZoneObject;
    private static Listener sm_instance = new Listener();

    private Listener()
    {
    }

    public static Listener Instance
    {
      get
      {
        return sm_instance;
      }
    }

    public void Update(Vector3 position, float height, float relativeZoom, float indoorOutdoorRatio, int floorIndex)
    {
      this.m_position = position;
      this.m_height = height;
      this.m_relativeZoom = relativeZoom;
      this.m_indoorOutdoorRatio = indoorOutdoorRatio;
      this.m_floorIndex = floorIndex;
    }
  }

  public class SoundBus
  {
    public readonly GameDBSoundBus m_gameDBSoundBus;
    /// <summary>
    /// Events currently counted against this bus; callers add and remove them, and the bus never
    /// does so itself.
    /// </summary>
    private readonly List<SoundEvent> m_soundEvents;

    public SoundBus(GameDBSoundBus gameDbSoundBus)
    {
      this.m_gameDBSoundBus = gameDbSoundBus;
      this.m_soundEvents = new List<SoundEvent>();
    }

    public void AddEvent(SoundEvent soundEvent)
    {
      this.m_soundEvents.Add(soundEvent);
    }

    public void RemoveEvent(SoundEvent soundEvent)
    {
      this.m_soundEvents.Remove(soundEvent);
    }

    public void Reset()
    {
      this.m_soundEvents.Clear();
    }

    /// <summary>
    /// Below the playback limit any priority passes. At or above it, the new priority must be
    /// strictly higher than every current event's. Example: with limit 2 and priorities 0.3 and 0.7
    /// playing, 0.5 is refused and 0.8 is allowed. Nothing is evicted here.
    /// </summary>
    public bool CanPlayEvent(float priority)
    {
      if (this.m_soundEvents.Count < this.m_gameDBSoundBus.PlaybackLimit)
        return true;
      float num = 0.0f;
      foreach (SoundEvent soundEvent in this.m_soundEvents)
        num = Math.Max(soundEvent.m_priority, num);
      return (double) priority > (double) num;
    }
  }

  public class SoundEngine
  {
    public GameObject m_gameObject;
    private List<SoundSourceComponent> m_soundSources;
    private Dictionary<string, SoundBus> m_soundBuses;
    private static SoundEngine sm_instance = new SoundEngine();

    /// <summary>
    /// Buses are read from the database once, when the singleton is first created, so the database
    /// must already be loaded then. The GameObject survives scene loads.
    /// </summary>
    private SoundEngine()
    {
      this.m_soundSources = new List<SoundSourceComponent>();
      this.m_gameObject = new GameObject("SoundEngine");
      this.m_soundBuses = new Dictionary<string, SoundBus>();
      foreach (GameDBSoundBus entry in Database.Instance.GetEntries<GameDBSoundBus>())
        this.m_soundBuses[entry.DatabaseID.ToString()] = new SoundBus(entry);
      UnityEngine.Object.DontDestroyOnLoad((UnityEngine.Object) this.m_gameObject);
    }

    public static SoundEngine Instance
    {
      get
      {
        return sm_instance;
      }
    }

    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException if the event's bus ID had no entry when
    /// the buses were built.
    /// </summary>
    public SoundBus GetSoundBus(GameDBSoundEvent gameDBSoundEvent)
    {
      return this.m_soundBuses[gameDBSoundEvent.SoundBusRef.Entry.DatabaseID.ToString()];
    }

    public void AddSoundSource(SoundSourceComponent soundSourceComponent)
    {
      this.m_soundSources.Add(soundSourceComponent);
    }

    public void RemoveSoundSource(SoundSourceComponent soundSourceComponent)
    {
      this.m_soundSources.Remove(soundSourceComponent);
    }

    /// <summary>
    /// A source must not register or unregister from inside SoundEngineUpdate, since that changes
    /// the list being enumerated.
    /// </summary>
    public void Update()
    {
      foreach (SoundSourceComponent soundSource in this.m_soundSources)
        soundSource.SoundEngineUpdate(Time.deltaTime);
    }

    /// <summary>
    /// Clears every bus's event list, then stops and unregisters only the non-persistent sources;
    /// persistent ones stay registered and are not stopped.
    /// </summary>
    public void Reset()
    {
      foreach (SoundBus soundBus in this.m_soundBuses.Values)
        soundBus.Reset();
      // Removals are collected first because removing from m_soundSources inside the foreach would
      // throw.
      List<SoundSourceComponent> soundSourceComponentList = new List<SoundSourceComponent>();
      foreach (SoundSourceComponent soundSource in this.m_soundSources)
      {
        if (!soundSource.m_persistent)
        {
          soundSource.Stop();
          soundSourceComponentList.Add(soundSource);
        }
      }
      foreach (SoundSourceComponent soundSourceComponent in soundSourceComponentList)
        this.m_soundSources.Remove(soundSourceComponent);
    }

    public void SetPaused(bool paused)
    {
      foreach (SoundSourceComponent soundSource in this.m_soundSources)
      {
        if (!soundSource.m_persistent)
          soundSource.SetPaused(paused);
      }
    }

    /// <summary>
    /// Copies the per-category volumes from the settings into every event of every source; the next
    /// SoundEvent.Update folds them into the AudioSource volume. Events in other categories keep
    /// their value.
    /// </summary>
    public void ApplySettings()
    {
      foreach (SoundSourceComponent soundSource in this.m_soundSources)
      {
        foreach (SoundEvent soundEvent in soundSource.m_soundEvents)
        {
          switch (soundEvent.m_soundEventCategory)
          {
            case SoundEventCategory.SFX:
              soundEvent.m_categoryVolume = SettingsManager.Instance.m_soundSettings.m_volumeSFX.m_value;
              continue;
            case SoundEventCategory.MUSIC:
              soundEvent.m_categoryVolume = SettingsManager.Instance.m_soundSettings.m_volumeMusic.m_value;
              continue;
            case SoundEventCategory.UI:
              soundEvent.m_categoryVolume = SettingsManager.Instance.m_soundSettings.m_volumeUI.m_value;
              continue;
            case SoundEventCategory.DIALOGUE:
              soundEvent.m_categoryVolume = SettingsManager.Instance.m_soundSettings.m_volumeDialogue.m_value;
              continue;
            default:
              continue;
          }
        }
      }
    }
  }

  /// <summary>
  /// PlayOn reads m_soundEvent, m_pitch, m_volume and m_categoryVolume, so those must be set first;
  /// Update then advances the state each frame.
  /// </summary>
  public class SoundEvent
  {
    public AudioClip m_audioClip;
    public GameDBSoundEvent m_soundEvent;
    private SoundEventState m_soundEventState;
    public SoundEventCategory m_soundEventCategory;
    public float m_playbackTime;
    public float m_currentFadeTime;
    public float m_fadeTime;
    public float m_duration;
    public float m_priority;
    public float m_pitch;
    public float m_volume;
    public float m_categoryVolume;
    public bool m_loop;
    /// <summary>
    /// Seconds into playback after which a non-looping sound fades over m_release seconds; 0 turns
    /// this off.
    /// </summary>
    public float m_sustain;
    public float m_release;
    public float m_fadeVolume;
    public SoundBus m_soundBus;
    public SoundSourceComponent m_soundSourceComponent;
    public AudioSource m_audioSource;

    public SoundEvent()
    {
    }

    public void Update(float deltaTime)
    {
      if (this.m_soundEventState == SoundEventState.PLAYING)
      {
        this.m_playbackTime += deltaTime;
        // Recomputed every frame, for example 0.8 volume × 0.5 category × 1 × 1 = 0.4. Without its
        // own source, the shared one-shot source only takes the game-state multiplier, since the
        // one-shot scale already holds the rest.
        if ((UnityEngine.Object) this.m_audioSource != (UnityEngine.Object) null)
          this.m_audioSource.volume = this.m_volume * this.m_categoryVolume * this.m_soundSourceComponent.m_volumeMultiplier * this.m_soundSourceComponent.m_gameStateVolumeMultiplier;
        else
          this.m_soundSourceComponent.GetSoundSourceForOneshotSounds().volume = this.m_soundSourceComponent.m_gameStateVolumeMultiplier;
        // Example: a 2 s clip with envelope sustain 0.5 and release 0.25 gets m_sustain 1 and
        // m_release 0.5, so a 0.5 s fade starts once playback passes 1 s.
        if ((double) this.m_sustain > 0.0 && (double) this.m_sustain < (double) this.m_playbackTime && !this.m_loop)
          this.FadeOut(this.m_release);
      }
      else
      {
        // States other than PLAYING and FADING_OUT, such as STOPPED, are left alone.
        if (this.m_soundEventState != SoundEventState.FADING_OUT)
          return;
        this.m_currentFadeTime += deltaTime;
        // Volume falls linearly with the fade. With m_fadeTime 0.5 and 0.2 s elapsed, the factor
        // is 0.3 / 0.5 = 0.6, and it stays at 0 once the time runs out.
        float volume = this.m_volume * this.m_categoryVolume * this.m_soundSourceComponent.m_volumeMultiplier * this.m_soundSourceComponent.m_gameStateVolumeMultiplier * Math.Max(0.0f, this.m_fadeTime - this.m_currentFadeTime) / this.m_fadeTime;
        if ((UnityEngine.Object) this.m_audioSource != (UnityEngine.Object) null)
          this.m_audioSource.volume = volume;
        else
          this.m_soundSourceComponent.GetSoundSourceForOneshotSounds().volume = this.m_soundSourceComponent.m_gameStateVolumeMultiplier * Math.Max(0.0f, this.m_fadeTime - this.m_currentFadeTime) / this.m_fadeTime;
        if ((double) this.m_currentFadeTime <= (double) this.m_fadeTime)
          return;
        this.m_soundEventState = SoundEventState.STOPPED;
        if ((UnityEngine.Object) this.m_audioSource != (UnityEngine.Object) null)
        {
          this.m_audioSource.Stop();
          // The shared one-shot source is only stopped, not destroyed, since the component still
          // holds it in m_audioSourceForOneshotSounds.
          if ((UnityEngine.Object) this.m_audioSource != (UnityEngine.Object) this.m_soundSourceComponent.m_audioSourceForOneshotSounds)
            UnityEngine.Object.Destroy((UnityEngine.Object) this.m_audioSource);
        }
        else
        {
          // A one-shot has no source of its own: the shared one is stopped only when no other
          // event still plays on it.
          if (!((UnityEngine.Object) this.m_soundSourceComponent.m_audioSourceForOneshotSounds != (UnityEngine.Object) null) || this.m_soundSourceComponent.m_soundEvents.Exists(soundEvent => soundEvent != this && soundEvent.IsPlaying()))
            return;
          this.m_soundSourceComponent.GetSoundSourceForOneshotSounds().Stop();
        }
      }
    }

    /// <summary>
    /// On any exception the error is logged and reported, and the state is not set to PLAYING, so
    /// the event keeps its previous state.
    /// </summary>
    public void PlayOn(SoundSourceComponent soundSourceComponent, SoundEventCategory soundEventCategory, bool oneshot = true, bool loop = false)
    {
      try
      {
        this.m_soundSourceComponent = soundSourceComponent;
        // Random.Range with int bounds excludes the maximum, so any clip index from 0 to Length -
        // 1 can be picked.
        AudioClip audioClip = StreamingAssetManager.GetInstance().GetAudioClip(this.m_soundEvent.AudioClips[UnityEngine.Random.Range(0, this.m_soundEvent.AudioClips.Length)]);
        this.m_playbackTime = 0.0f;
        // Duration in real playback seconds: a 3 s clip at pitch 1.5 lasts 2 s.
        this.m_duration = audioClip.length / this.m_pitch;
        this.m_loop = loop;
        // At higher game speed the envelope shortens the sound. SFX uses the fastest envelope
        // above 5x and the fast one above 1x; dialogue uses the fast one above 1x and also halves
        // m_volume. At 1x, sustain and release keep whatever values they had.
        if (soundEventCategory == SoundEventCategory.SFX)
        {
          if (GameTimeController.Instance.TimeMultiplier > 5)
          {
            GameDBSoundEnvelope entry = Database.Instance.GetEntry<GameDBSoundEnvelope>("ENVELOPE_TIME_STEP_FASTEST");
            this.m_sustain = this.m_duration * entry.Sustain;
            this.m_release = this.m_duration * entry.Release;
          }
          else if (GameTimeController.Instance.TimeMultiplier > 1)
          {
            GameDBSoundEnvelope entry = Database.Instance.GetEntry<GameDBSoundEnvelope>("ENVELOPE_TIME_STEP_FAST");
            this.m_sustain = this.m_duration * entry.Sustain;
            this.m_release = this.m_duration * entry.Release;
          }
        }
        else if (soundEventCategory == SoundEventCategory.DIALOGUE && GameTimeController.Instance.TimeMultiplier > 1)
        {
          GameDBSoundEnvelope entry = Database.Instance.GetEntry<GameDBSoundEnvelope>("ENVELOPE_TIME_STEP_FAST");
          this.m_sustain = this.m_duration * entry.Sustain;
          this.m_release = this.m_duration * entry.Release;
          this.m_volume *= 0.5f;
        }
        // One-shots play through PlayOneShot with a volume scale and leave m_audioSource as it
        // was, so for a fresh event Update adjusts the shared source's volume instead. Otherwise
        // the event takes the source returned by GetSoundSourceForOneshotSounds as its own,
        // setting clip, loop and pitch.
        if (oneshot)
        {
          soundSourceComponent.GetSoundSourceForOneshotSounds().PlayOneShot(audioClip, this.m_volume * this.m_categoryVolume * this.m_soundSourceComponent.m_volumeMultiplier);
        }
        else
        {
          this.m_audioSource = this.m_soundSourceComponent.GetSoundSourceForOneshotSounds();
          this.m_audioSource.clip = audioClip;
          this.m_audioSource.loop = loop;
          this.m_audioSource.pitch = this.m_pitch;
          this.m_audioSource.volume = this.m_volume * this.m_categoryVolume * this.m_soundSourceComponent.m_volumeMultiplier;
          this.m_audioSource.Play();
        }
        this.m_fadeVolume = 1f;
        this.m_soundEventState = SoundEventState.PLAYING;
      }
      catch (Exception ex)
      {
        Debug.LogError((object) (ex.GetType().ToString() + ex.StackTrace));
        AnalyticsManager.Instance.ReportException(ex);
      }
    }

    /// <summary>
    /// True while looping, or until m_duration seconds of playback have passed, and never once
    /// STOPPED; fading events still count.
    /// </summary>
    public bool IsPlaying()
    {
      return (this.m_loop || (double) this.m_duration > (double) this.m_playbackTime) && this.m_soundEventState != SoundEventState.STOPPED;
    }

    /// <summary>
    /// Restarts the fade from zero even if one is already running; Update does the ramp and the
    /// stop.
    /// </summary>
    public void FadeOut(float time)
    {
      this.m_soundEventState = SoundEventState.FADING_OUT;
      this.m_fadeTime = time;
      this.m_currentFadeTime = 0.0f;
    }

    /// <summary>
    /// m_volume holds the result of SoundUtils.DecibelsToGain and is the base factor of every
    /// volume product in this class.
    /// </summary>
    public void SetVolume(float volumeDB)
    {
      this.m_volume = SoundUtils.DecibelsToGain(volumeDB);
    }
  }
}
