/*
 * Yes/No confirmation dialog that shows the LINK_CONFIRMATION text wrapped at 24 characters, with
 * the default button labelled Yes and the close button labelled No.
 */
using UnityEngine;

public class SureExit : UIInteractiveWindow
{
    public TextMesh sureText;

    protected override void Start()
    {
        base.Start();
        sureText.text = Locale.GetWrappedString("LINK_CONFIRMATION", 24);
        defaultButton.SetText(Locale.GetString("YES"));
        closeButton.SetText(Locale.GetString("NO"));
    }
}
