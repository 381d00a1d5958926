/// <summary>
/// Tells the player the wheel prize was fairy dust.
/// </summary>
public class YouWonFairyDust : UIInteractiveWindow
{
}
