/*
 * Interactive window subclass that adds nothing to UIInteractiveWindow itself.
 */
using UnityEngine;

public class AnniversaryPopUp : UIInteractiveWindow
{
}
