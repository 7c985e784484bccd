using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Solrelix;

/**
 * Manages all (most) UI sounds in the game. 
 * Also everything that is mostly constant and not tied to one gameplay element or alike, but more of a Scene-template. E.g. music.
 * Cannot be used for anything that specifically is an event or sound of a doctor or patient, since it does NOT use the Spatial Sound Source.
 */

public class UISoundManager : MonoBehaviour{

    /// <summary>
    /// Single surviving instance across scene loads; Awake destroys any later duplicate GameObject.
    /// </summary>
    public static UISoundManager sm_instance;

    public GLib.SoundSourceComponent m_UISoundSource;
    public GLib.SoundSourceComponent m_musicSoundSourceTitleScreen;
    public GLib.SoundSourceComponent m_musicSoundSourceIngame;
    public GLib.SoundSourceComponent m_musicSoundSourceEvents;	// outlines handled by music transitions
    public GLib.SoundSourceComponent m_musicSoundSourceNight;
    bool m_initialized = false;
    // The way its set up right now: Only one background music at a time. Always crossfading or fading in and out. 
    // Ideally all UIs would have an appropriate background music, but fading out and in always makes sense at least
    public MenuMusicState m_titleScreenMusicState = MenuMusicState.TITLE_SCREEN_MUSIC_REQUESTED;
    Coroutine m_musicLoadCoroutine;
    /// <summary>
    /// Seconds since the last music state change; the transition checks compare it against the fade
    /// constants, so every state switch must reset it to 0.
    /// </summary>
    float m_timeInState = 0;

    /// <summary>
    /// Keys are sound event IDs played in the current frame; Update clears it first, so each ID
    /// plays at most once per frame no matter how many callers request it.
    /// </summary>
    public Dictionary<string, bool> m_eventsTriggeredThisFrame;

    const float TITLE_MUSIC_FADEOUT = 4;    // the time the Music needs to fade out to get to the level
    const float EVENT_MUSIC_CROSSFADE = 4;
    /// <summary>
    /// Day/night fades take 10 seconds; the next track only starts once m_timeInState passes this,
    /// so the two never overlap at full volume.
    /// </summary>
    const float MUSIC_DAY_NIGHT_TRANSITION = 10;

    public void Awake(){
		if (sm_instance == null){
			sm_instance = this;
		}
		else if (sm_instance != this){
			// A duplicate still runs the rest of Awake after Destroy is queued, so it also builds
			// its own dictionary and calls DontDestroyOnLoad before it is removed.
			Destroy(gameObject);
		}

		m_eventsTriggeredThisFrame = new Dictionary<string, bool>();

		DontDestroyOnLoad(gameObject);
	}
    public void Start(){
        
    }
    public void Update(){
        // Cleared before any gameplay code can call Beep or PlaySoundEvent this frame, so requests
        // from the previous frame never suppress new ones.
        m_eventsTriggeredThisFrame.Clear();
        // initialize the UI Sound system once the Audio Database is ready
        m_timeInState += Time.deltaTime;
        // Sound sources are built only once the database has loaded, because the clip lookups
        // below need its entries. Until then every source is null, which is why the updates and
        // transitions below check for null.
        if(!m_initialized && StreamingAssetManager.GetInstance() && Database.Instance.Loaded){
            m_initialized = true;   // required to be after the auto generated GameDatabase Instance class is ready

            m_UISoundSource = new GLib.SoundSourceComponent(null, GLib.SoundPositioning.UI2D);
            m_musicSoundSourceTitleScreen = new GLib.SoundSourceComponent(null, GLib.SoundPositioning.UI2D); // = Music is currently not spatial
            m_musicSoundSourceTitleScreen.m_persistent = true;
            m_musicSoundSourceIngame = new GLib.SoundSourceComponent(null, GLib.SoundPositioning.UI2D);
            m_musicSoundSourceIngame.m_persistent = true;
            m_musicSoundSourceEvents = new GLib.SoundSourceComponent(null, GLib.SoundPositioning.UI2D);
            m_musicSoundSourceEvents.m_persistent = true;
            m_musicSoundSourceNight = new GLib.SoundSourceComponent(null, GLib.SoundPositioning.UI2D);
            m_musicSoundSourceNight.m_persistent = true;

            // Menu MUSIC
            GameDBSoundEvent titleMusicID = Database.Instance.GetEntry<GameDBSoundEvent>("MUS_TITLE_SCREEN");
            // Only the first clip of each event is queued for loading; events with more clips load
            // just that one here.
            StreamingAssetManager.GetInstance().m_audioClipsToLoad.Add(titleMusicID.AudioClips[0]);

            // + Beep ingame
            GameDBSoundEvent beepID = Database.Instance.GetEntry<GameDBSoundEvent>("SFX_MEDICAL_BEEP");
            StreamingAssetManager.GetInstance().m_audioClipsToLoad.Add(beepID.AudioClips[0]);
         
            // + UI beep title Screen 
            GameDBSoundEvent UIbeepID = Database.Instance.GetEntry<GameDBSoundEvent>("SFX_UI_BEEP");
            StreamingAssetManager.GetInstance().m_audioClipsToLoad.Add(UIbeepID.AudioClips[0]);

            // + Forbidden UI Sound
            GameDBSoundEvent forbidden = Database.Instance.GetEntry<GameDBSoundEvent>("SFX_UI_FORBIDDEN");
            StreamingAssetManager.GetInstance().m_audioClipsToLoad.Add(forbidden.AudioClips[0]);

            // + Flatline Sound
            GameDBSoundEvent flatline = Database.Instance.GetEntry<GameDBSoundEvent>("SFX_MEDICAL_FLATLINE");
            StreamingAssetManager.GetInstance().m_audioClipsToLoad.Add(flatline.AudioClips[0]);


            // Audio loads over several frames; the title music waits for m_audioReady instead of
            // starting here.
            m_musicLoadCoroutine = StartCoroutine(StreamingAssetManager.GetInstance().LoadAudio());
        }
        // Runs every frame while the state is REQUESTED, so the title music starts on the first
        // frame the audio is ready, and only once because the state then moves to PLAYING.
        if(m_titleScreenMusicState == MenuMusicState.TITLE_SCREEN_MUSIC_REQUESTED && StreamingAssetManager.GetInstance().m_audioReady){
            m_titleScreenMusicState = MenuMusicState.TITLE_SCREEN_MUSIC_PLAYING;
            PlayMusic();
        }

        // update all SoundSources
        if(m_UISoundSource != null){
            m_UISoundSource.SoundEngineUpdate(Time.deltaTime);
        }
        if(m_musicSoundSourceTitleScreen != null){
            m_musicSoundSourceTitleScreen.SoundEngineUpdate(Time.deltaTime);
        }
        if(m_musicSoundSourceIngame != null){
            m_musicSoundSourceIngame.SoundEngineUpdate(Time.deltaTime);
        }
        if(m_musicSoundSourceNight != null){
            m_musicSoundSourceNight.SoundEngineUpdate(Time.deltaTime);
        }
        if(m_musicSoundSourceEvents != null){
            m_musicSoundSourceEvents.SoundEngineUpdate(Time.deltaTime);
        }

        // check state change in music

        // menu to ingame
        if (m_musicSoundSourceIngame != null && m_timeInState > TITLE_MUSIC_FADEOUT && m_titleScreenMusicState == MenuMusicState.TITLE_SCREEN_MUSIC_FADEDOUT){
            if(DayTime.Instance.GetShift() == Shift.DAY) {
                m_musicSoundSourceIngame.PlaySoundEvent("MUS_GAMEPLAY", GLib.SoundEventCategory.MUSIC, 1, 0, false, true);
                m_musicSoundSourceEvents.PlaySoundEvent("MUS_EVENTS", GLib.SoundEventCategory.MUSIC, 1, 0, false, true);
                // Event music starts in sync with the day track but silent; the crossfade block
                // below raises it when events or collapsed patients appear.
                m_musicSoundSourceEvents.m_requestedVolumeMultiplier = 0;   // outlines will be handled separately
            }
            else{
                m_musicSoundSourceNight.PlaySoundEvent("MUS_GAMEPLAY_NIGHT", GLib.SoundEventCategory.MUSIC, 1, 0, false, true);
            }
            
            m_titleScreenMusicState = DayTime.Instance.GetShift() == Shift.DAY ? MenuMusicState.INGAME_MUSIC_PLAYING : MenuMusicState.NIGHT_MUSIC_PLAYING;
            m_timeInState = 0;
        }
        // ingame to night (also handles menu to night, in case we're in the night shift and start an emergency script from the main menu. )
        if (m_musicSoundSourceNight != null && m_timeInState > MUSIC_DAY_NIGHT_TRANSITION && m_titleScreenMusicState == MenuMusicState.INGAME_MUSIC_FADEOUT){
            m_musicSoundSourceNight.PlaySoundEvent("MUS_GAMEPLAY_NIGHT", GLib.SoundEventCategory.MUSIC, 1, 0, false, true);
            m_titleScreenMusicState = MenuMusicState.NIGHT_MUSIC_PLAYING;
            m_timeInState = 0;
        }
        // The reverse of the night switch: day and event music restart after the night source has
        // faded out.
        if(m_musicSoundSourceIngame != null && m_timeInState > MUSIC_DAY_NIGHT_TRANSITION && m_titleScreenMusicState == MenuMusicState.NIGHT_MUSIC_FADEOUT){
            m_musicSoundSourceIngame.PlaySoundEvent("MUS_GAMEPLAY", GLib.SoundEventCategory.MUSIC, 1, 0, false, true);
            m_musicSoundSourceEvents.PlaySoundEvent("MUS_EVENTS", GLib.SoundEventCategory.MUSIC, 1, 0, false, true);
            m_titleScreenMusicState = MenuMusicState.INGAME_MUSIC_PLAYING;
            m_timeInState = 0;
        }

        // during ingame, check if there are events with special music - if so, fade in. otherwise fade out. 
        if (m_musicSoundSourceIngame != null && m_titleScreenMusicState == MenuMusicState.INGAME_MUSIC_PLAYING){

            float targetVolumeOutline = 1;
            float targetVolumeMusic = 0;
            // Any running global event or collapsed patient swaps the gameplay track for the event
            // track.
            if (GlobalScriptManager.GetInstance().GetEventCount() > 0 || Hospital.Instance.GetCollapsedPatientCount() > 0){
                targetVolumeOutline = 0;
                targetVolumeMusic = 1;
            }
            else{
                targetVolumeOutline = 1;
                targetVolumeMusic = 0;
            }
            if(m_musicSoundSourceIngame.m_requestedVolumeMultiplier > targetVolumeOutline){
                m_musicSoundSourceIngame.m_requestedVolumeMultiplier -= Time.deltaTime / EVENT_MUSIC_CROSSFADE;
            }
            else if(m_musicSoundSourceIngame.m_requestedVolumeMultiplier < targetVolumeOutline){
                m_musicSoundSourceIngame.m_requestedVolumeMultiplier += Time.deltaTime / EVENT_MUSIC_CROSSFADE;
            }

            if (m_musicSoundSourceEvents.m_requestedVolumeMultiplier > targetVolumeMusic){
                m_musicSoundSourceEvents.m_requestedVolumeMultiplier -= Time.deltaTime / EVENT_MUSIC_CROSSFADE;
            }
            else if (m_musicSoundSourceEvents.m_requestedVolumeMultiplier < targetVolumeMusic){
                m_musicSoundSourceEvents.m_requestedVolumeMultiplier += Time.deltaTime / EVENT_MUSIC_CROSSFADE;
            }
        }

    }

    // Here the actual useful methods that every other class would use follow. 
    public void Beep(float pitch = 1){
        // Debounced per frame: if several UI elements beep in the same frame, only one sound
        // plays.
        if (!m_eventsTriggeredThisFrame.ContainsKey("SFX_UI_BEEP")){
            m_UISoundSource.PlaySoundEvent("SFX_UI_BEEP", GLib.SoundEventCategory.UI, pitch, 0, true);
            m_eventsTriggeredThisFrame["SFX_UI_BEEP"] = true;
        }
    }

    public void PlayPopup(float pitch = 1){
        if (!m_eventsTriggeredThisFrame.ContainsKey("SFX_UI_POPUP")){
            m_UISoundSource.PlaySoundEvent("SFX_UI_POPUP", GLib.SoundEventCategory.UI, pitch, 0, true);
            m_eventsTriggeredThisFrame["SFX_UI_POPUP"] = true;
        }
    }

    public void PlaySoundEvent(string soundEventDatabaseID, float pitch = 1){
        if(!m_eventsTriggeredThisFrame.ContainsKey(soundEventDatabaseID)){
            m_UISoundSource.PlaySoundEvent(soundEventDatabaseID, GLib.SoundEventCategory.UI, pitch, 0, true);
            m_eventsTriggeredThisFrame[soundEventDatabaseID] = true;
        }
    }

    /// <summary>
    /// Fades out any ingame music and the previous title music over 2 seconds while the new title
    /// track starts.
    /// </summary>
    public void PlayMusic(){
        m_musicSoundSourceIngame.FadeOutAll(2);
        m_musicSoundSourceTitleScreen.FadeOutAll(2);    // Crossfade with main menu still

        m_musicSoundSourceTitleScreen.PlaySoundEvent("MUS_TITLE_SCREEN", GLib.SoundEventCategory.MUSIC, 1, 0, false, true);
    }

    /// <summary>
    /// Despite its name, this also realigns day/night music with the current shift when ingame
    /// music is already playing. Every path resets m_timeInState.
    /// </summary>
    public void StopTitleMusic() {
        if(m_titleScreenMusicState == MenuMusicState.INGAME_MUSIC_PLAYING){
            if(DayTime.Instance.GetShift() == Shift.NIGHT){
                SwitchToNightMusic();
            }
        }
        else if(m_titleScreenMusicState == MenuMusicState.NIGHT_MUSIC_PLAYING){
            if(DayTime.Instance.GetShift() == Shift.DAY){
                SwitchToDayMusic();
            }
        }
        else if(m_titleScreenMusicState == MenuMusicState.TITLE_SCREEN_MUSIC_PLAYING){  // this is practically only relevant when the main menu is skipped
            m_titleScreenMusicState = MenuMusicState.TITLE_SCREEN_MUSIC_FADEDOUT;
            m_musicSoundSourceTitleScreen.FadeOutAll(TITLE_MUSIC_FADEOUT);
        }
        m_timeInState = 0;
    }
    // call before switching sounds right after fading out a special event, in case its still playing and gameplay music needs to fade back in
    public void SwitchToNightMusic(){
        if(m_titleScreenMusicState == MenuMusicState.TITLE_SCREEN_MUSIC_PLAYING){
            m_musicSoundSourceTitleScreen.FadeOutAll(TITLE_MUSIC_FADEOUT);
        }

        // While in INGAME_MUSIC_FADEOUT, Update starts the night track once
        // MUSIC_DAY_NIGHT_TRANSITION has passed.
        m_titleScreenMusicState = MenuMusicState.INGAME_MUSIC_FADEOUT; // ingame music is not really playing all thing but handled in an extra state afterwards
        m_musicSoundSourceIngame.FadeOutAll(MUSIC_DAY_NIGHT_TRANSITION);
        m_musicSoundSourceEvents.FadeOutAll(MUSIC_DAY_NIGHT_TRANSITION);
        m_timeInState = 0;
    }
    public void SwitchToDayMusic(){
        m_titleScreenMusicState = MenuMusicState.NIGHT_MUSIC_FADEOUT;
        m_musicSoundSourceNight.FadeOutAll(MUSIC_DAY_NIGHT_TRANSITION);
        m_timeInState = 0;

    }

    public void StopIngameMusic() {
        // NONE matches none of the transitions in Update, so no music restarts until a switch
        // method sets a new state.
        m_titleScreenMusicState = MenuMusicState.NONE;
        m_musicSoundSourceIngame.FadeOutAll(TITLE_MUSIC_FADEOUT);
        m_musicSoundSourceEvents.FadeOutAll(TITLE_MUSIC_FADEOUT);
        m_musicSoundSourceNight.FadeOutAll(TITLE_MUSIC_FADEOUT);
        m_timeInState = 0;
    }

    // MUSIC STATE MACHINE

    public enum MenuMusicState { 
        NONE,
        TITLE_SCREEN_MUSIC_REQUESTED,   // very temporary state before music is ready and has started playing. 
        TITLE_SCREEN_MUSIC_PLAYING,
        TITLE_SCREEN_MUSIC_FADEDOUT,
        INGAME_MUSIC_PLAYING,
        INGAME_MUSIC_FADEOUT,
        NIGHT_MUSIC_PLAYING,
        NIGHT_MUSIC_FADEOUT,
    }

}
