using UnityEngine;

/// <summary>
/// The lives shop opened from the map's lives button. Its store buttons sell the lives packs;
/// dustCounter is the map's fairy-dust button, which the shop shows the balance on.
/// </summary>
public class BuyLifes : UIInteractiveWindow
{
	public GameObject dustCounter;
}
