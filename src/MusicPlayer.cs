using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the title song at launch, fades it out once a game is loaded, then plays the songs in turn
/// with a pause between them. Bypassed songs never play, and songs for advanced towns wait until
/// the town's base reaches advancedTownBaseLevel.
/// </summary>
public class MusicPlayer : MonoBehaviour
{
	public static MusicPlayer Instance;

	public AudioSource audioSource;
	public Song titleSong;
	public List<Song> songs;
	public float secondsBetweenSongs = 60f;
	public float fadeOutSeconds = 4f;
	public int advancedTownBaseLevel = 5;
	public MusicPlayerState state;

	private Song currentSong;
	private int songIndex = -1;
	private float timer;

	void Awake()
	{
		Instance = this;
		state = MusicPlayerState.Initialized;
	}

	void Update()
	{
		switch (state)
		{
			case MusicPlayerState.Playing:
				if (!audioSource.isPlaying)
				{
					state = MusicPlayerState.CountingDown;
					timer = secondsBetweenSongs;
				}
				break;
			case MusicPlayerState.CountingDown:
				timer -= Time.deltaTime;
				if (timer <= 0f)
				{
					PlayNext();
				}
				break;
			case MusicPlayerState.FadingOut:
				timer -= Time.deltaTime;
				audioSource.volume = SongVolume() * Mathf.Clamp01(timer / fadeOutSeconds);
				if (timer <= 0f)
				{
					audioSource.Stop();
					state = MusicPlayerState.CountingDown;
					timer = secondsBetweenSongs;
				}
				break;
		}
	}

	public void BeginForGameLaunch()
	{
		if (titleSong != null)
		{
			Play(titleSong);
		}
		else
		{
			PlayNext();
		}
	}

	public void TryFadeOutTitleSong()
	{
		if (currentSong == titleSong && state == MusicPlayerState.Playing)
		{
			state = MusicPlayerState.FadingOut;
			timer = fadeOutSeconds;
		}
	}

	public void PlayNext()
	{
		PlayFromCurrent(1);
	}

	public void Back()
	{
		PlayFromCurrent(-1);
	}

	/// <summary>
	/// Plays the first playable song found stepping from the current one; with none the player
	/// goes back to waiting.
	/// </summary>
	private void PlayFromCurrent(int step)
	{
		for (int i = 1; i <= songs.Count; i++)
		{
			int index = ((songIndex + step * i) % songs.Count + songs.Count) % songs.Count;
			if (CanPlay(songs[index]))
			{
				songIndex = index;
				Play(songs[index]);
				return;
			}
		}
		state = MusicPlayerState.Initialized;
	}

	private bool CanPlay(Song song)
	{
		if (song.bypass)
		{
			return false;
		}
		return !song.onlyPlayOnAdvancedTowns || GameManager.Instance.baseLevel >= advancedTownBaseLevel;
	}

	private void Play(Song song)
	{
		currentSong = song;
		audioSource.clip = song.clip;
		audioSource.volume = SongVolume();
		audioSource.Play();
		state = MusicPlayerState.Playing;
	}

	/// <summary>
	/// The player's master and music volumes, with the song's own adjustment on top.
	/// </summary>
	private float SongVolume()
	{
		float adjustment = currentSong != null ? currentSong.volumeAdjustment : 0f;
		return Mathf.Clamp01(Preferences.masterVolume * Preferences.musicVolume * (1f + adjustment));
	}

	public void Pause()
	{
		if (state == MusicPlayerState.Playing)
		{
			audioSource.Pause();
			state = MusicPlayerState.Paused;
		}
	}

	public void Resume()
	{
		if (state == MusicPlayerState.Paused)
		{
			audioSource.UnPause();
			state = MusicPlayerState.Playing;
		}
	}

	/// <summary>
	/// Silenced music stops; music turned back up starts the next song.
	/// </summary>
	public void OnVolumePreferencesChanged()
	{
		if (Preferences.masterVolume <= 0f || Preferences.musicVolume <= 0f)
		{
			audioSource.Stop();
			state = MusicPlayerState.Initialized;
		}
		else if (state == MusicPlayerState.Initialized)
		{
			PlayNext();
		}
		else if (state != MusicPlayerState.FadingOut)
		{
			audioSource.volume = SongVolume();
		}
	}
}
