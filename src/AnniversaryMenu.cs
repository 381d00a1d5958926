/// <summary>
/// The anniversary event's menu window.
/// </summary>
public class AnniversaryMenu : UIInteractiveWindow
{
}
