/// <summary>
/// The options window opened from the map, beside OptionsMenu1 of the main menu: sound, music, how
/// to play and about.
/// </summary>
public class OptionsMenu2 : OptionsMenu
{
	protected override void Start()
	{
		base.Start();
		base.menuType = "OptionsMenu2";
	}
}
