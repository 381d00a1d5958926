/*
 * Options window that turns sound effects and music on or off through AudioManager, shows each
 * state as a localized label and calls UserData.Instance.Save after every toggle. Start hooks both
 * button presses, records the music label's starting colour, draws both labels and then stores
 * this instance in the static onScreenMenu, which OnDestroy clears. While user music is playing,
 * the music label reads OFF, turns gray and has its collider disabled. OnUserMusicStatusChanged
 * lets outside code push that state in directly.
 */
using UnityEngine;

public class BaseOptionsMenu : UIInteractiveWindow
{
	public UITextButton buttonSFX;
	public UITextButton buttonMusic;

	protected string menuType;

	public static BaseOptionsMenu onScreenMenu = null;

	protected Color colorDefault;
	/// <summary>
	/// Mid gray, 140 of 255 on each channel, used for the music label while user music is active.
	/// </summary>
	protected Color colorDisabled = new Color(140f / 255f, 140f / 255f, 140f / 255f);

	protected override void Start()
	{
		base.Start();

		this.buttonSFX.OnPress += this.ToggleSFX;
		this.buttonMusic.OnPress += this.ToggleMusic;

		// Read before SetMusicText runs, so colorDefault holds the label's own colour before any
		// gray is applied.
		TextMesh textMeshContainer = this.buttonMusic.GetComponentInChildren<TextMesh>();

		if (textMeshContainer != null)
		{
			this.colorDefault = textMeshContainer.color;
		}

		this.SetSoundText();
		this.SetMusicText();

		BaseOptionsMenu.onScreenMenu = this;
	}

	public void ToggleSFX()
	{
		AudioManager.Instance.SfxEnabled = !AudioManager.Instance.SfxEnabled;
		this.SetSoundText();
		UserData.Instance.Save();
	}

	public void ToggleMusic()
	{
		AudioManager.Instance.MusicEnabled = !AudioManager.Instance.MusicEnabled;
		this.SetMusicText();
		UserData.Instance.Save();
	}

	private void SetSoundText()
	{
		string localizedSoundChoice = Locale.GetString(AudioManager.Instance.SfxEnabled ? "ON" : "OFF");
		this.buttonSFX.SetText(Locale.GetString("SOUND") + " " + localizedSoundChoice);
	}

	private void SetMusicText()
	{
		bool isUserMusicPlaying = AudioManager.Instance.IsUserMusicPlaying();
		this.SetMusicText_WithUserMusic(isUserMusicPlaying);
	}

	private void SetMusicText_WithUserMusic(bool isUserMusicActive)
	{
		// ON needs music enabled and no user music, so music enabled while user music plays still
		// reads OFF.
		string localizedMusicChoice = Locale.GetString(AudioManager.Instance.MusicEnabled && !isUserMusicActive ? "ON" : "OFF");
		this.buttonMusic.SetText(Locale.GetString("MUSIC") + " " + localizedMusicChoice );

		TextMesh textMeshContainer = this.buttonMusic.GetComponentInChildren<TextMesh>();
		if (textMeshContainer != null)
		{
			textMeshContainer.color = isUserMusicActive ? this.colorDisabled : this.colorDefault;
			// The collider is switched together with the colour, off while user music is active,
			// and only when a TextMesh child was found.
			this.buttonMusic.GetComponent<BoxCollider2D>().enabled = !isUserMusicActive;
		}
	}

	/// <summary>
	/// Takes the user-music state from the caller instead of asking AudioManager again.
	/// </summary>
	public void OnUserMusicStatusChanged(bool isUserMusicActive)
	{
		this.SetMusicText_WithUserMusic(isUserMusicActive);
	}

	protected override void OnDestroy()
	{
		// Clears the static reference set in Start.
		BaseOptionsMenu.onScreenMenu = null;
		base.OnDestroy();
	}
}
