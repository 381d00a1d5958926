using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the sound effects and the background music. The effect clips come from the SoundList
/// prefab, loaded when the manager wakes; music tracks are picked by name from Resources/Music.
/// The player's sound and music switches are kept in PlayerPrefs. While the device's own music
/// player is playing, the game's music keeps quiet.
/// </summary>
public class AudioManager : Singleton<AudioManager>
{
	private const string SoundListPath = "Sounds/SoundList";
	private const string MusicFolder = "Music/";
	private const string SfxEnabledKey = "SfxEnabled";
	private const string MusicEnabledKey = "MusicEnabled";

	/// <summary>Effects that can sound at once; a new one past this cuts the oldest.</summary>
	private const int MaxSfxVoices = 8;

	/// <summary>The effect clips; null until a manager has woken.</summary>
	public static SoundList SoundList;

	private AudioSource musicSource;
	/// <summary>Effect voices, the one started longest ago first.</summary>
	private readonly List<AudioSource> sfxVoices = new List<AudioSource>();

	private string musicName;
	private bool musicRequested;
	private bool musicPaused;
	private bool userMusicPlaying;

	private void Awake()
	{
		GameObject prefab = Resources.Load<GameObject>(SoundListPath);
		SoundList = prefab != null ? prefab.GetComponent<SoundList>() : null;
		if (SoundList == null)
		{
			Debug.LogWarning("AudioManager: no sound list at Resources/" + SoundListPath);
		}

		musicSource = gameObject.AddComponent<AudioSource>();
		musicSource.playOnAwake = false;
		musicSource.loop = true;

		userMusicPlaying = IsUserMusicPlaying();
	}

	public bool SfxEnabled
	{
		get { return PlayerPrefs.GetInt(SfxEnabledKey, 1) != 0; }
		set
		{
			PlayerPrefs.SetInt(SfxEnabledKey, value ? 1 : 0);
			PlayerPrefs.Save();
			if (!value)
			{
				foreach (AudioSource voice in sfxVoices)
				{
					voice.Stop();
				}
			}
		}
	}

	public bool MusicEnabled
	{
		get { return PlayerPrefs.GetInt(MusicEnabledKey, 1) != 0; }
		set
		{
			PlayerPrefs.SetInt(MusicEnabledKey, value ? 1 : 0);
			PlayerPrefs.Save();
			UpdateMusic();
		}
	}

	/// <summary>
	/// Plays an effect at the given volume when effects are on. With restart, a clip that is
	/// still sounding is cut and started again on the same voice instead of adding another
	/// (step sounds repeated in quick succession).
	/// </summary>
	public void PlaySfx(AudioClip clip, bool restart = false, float volume = 1f)
	{
		if (clip == null || !SfxEnabled)
		{
			return;
		}
		AudioSource voice = null;
		if (restart)
		{
			voice = sfxVoices.Find(v => v.clip == clip && v.isPlaying);
		}
		if (voice == null)
		{
			voice = FreeVoice();
		}
		sfxVoices.Remove(voice);
		sfxVoices.Add(voice);
		voice.Stop();
		voice.clip = clip;
		voice.loop = false;
		voice.volume = volume;
		voice.Play();
	}

	/// <summary>Chooses the music track by name ("game_music", "map_music_1"...); a track already chosen keeps playing.</summary>
	public void SetMusic(string name)
	{
		if (name == musicName)
		{
			return;
		}
		musicName = name;
		musicSource.Stop();
		musicSource.clip = Resources.Load<AudioClip>(MusicFolder + name);
		UpdateMusic();
	}

	/// <summary>Starts the chosen track (it sounds only while music is on and the device's music is silent).</summary>
	public void PlayMusic()
	{
		musicRequested = true;
		musicPaused = false;
		UpdateMusic();
	}

	/// <summary>Holds the music where it is, for example while a video ad plays.</summary>
	public void PauseMusic()
	{
		musicPaused = true;
		UpdateMusic();
	}

	/// <summary>Continues the music held by PauseMusic.</summary>
	public void ResumeMusic()
	{
		musicPaused = false;
		UpdateMusic();
	}

	/// <summary>
	/// Polled every frame: when the device's own music starts or stops, the game's music is held
	/// or continued and the open options menu is told, so it can grey out its music switch.
	/// </summary>
	public void CheckUserMusic()
	{
		bool playing = IsUserMusicPlaying();
		if (playing == userMusicPlaying)
		{
			return;
		}
		userMusicPlaying = playing;
		UpdateMusic();
		if (BaseOptionsMenu.onScreenMenu != null)
		{
			BaseOptionsMenu.onScreenMenu.OnUserMusicStatusChanged(playing);
		}
	}

	/// <summary>
	/// Whether the device's own music player is playing. This build reaches no device music
	/// player, so it never is.
	/// </summary>
	public bool IsUserMusicPlaying()
	{
		return false;
	}

	/// <summary>Makes the music source play or hold to match the switches and requests.</summary>
	private void UpdateMusic()
	{
		if (musicSource == null)
		{
			return;
		}
		bool shouldPlay = musicRequested && !musicPaused && MusicEnabled && !userMusicPlaying;
		if (shouldPlay && !musicSource.isPlaying)
		{
			musicSource.Play();
		}
		else if (!shouldPlay && musicSource.isPlaying)
		{
			musicSource.Pause();
		}
	}

	/// <summary>A voice that is silent, a new one while there are fewer than MaxSfxVoices, else the oldest.</summary>
	private AudioSource FreeVoice()
	{
		foreach (AudioSource voice in sfxVoices)
		{
			if (!voice.isPlaying)
			{
				return voice;
			}
		}
		if (sfxVoices.Count < MaxSfxVoices)
		{
			AudioSource voice = gameObject.AddComponent<AudioSource>();
			voice.playOnAwake = false;
			return voice;
		}
		return sfxVoices[0];
	}
}
