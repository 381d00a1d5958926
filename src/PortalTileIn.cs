/*
 * Entrance half of a portal pair. It holds a reference to its exit tile, which is set and read
 * through the link methods. Start caches boardVisuals from the scene object named Board, which
 * must carry a ConnectGame. UpdateSprite drives only the butterfly overlay and leaves out
 * NormalTile's glow.
 */
using UnityEngine;

public class PortalTileIn : NormalTile
{
    public bool reflected = false;

    BoardVisuals boardVisuals;
    PortalTileOut portalOutLink = null;

    /// <summary>
    /// Cache the board visual component for the tile direction values.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        boardVisuals = GameObject.Find("Board").GetComponent<ConnectGame>().boardVisuals;
    }

    public override void UpdateSprite()
    {
        if (gameObject == null) return;
        if (selectedButterfly != null)
        {
            selectedButterfly.GetComponent<SpriteRenderer>().enabled = isSelected;
            selectedButterfly.GetComponent<Animator>().enabled = isSelected;
            selectedButterfly.GetComponent<Animator>().SetTrigger("flap");
        }
    }

    public void SetPortalOutLink(PortalTileOut tileOut)
    {
        // Only this side is set; the exit's link back must be set through its own SetPortalInLink.
        this.portalOutLink = tileOut;
    }

    public PortalTileOut GetPortalTileOutLink()
    {
        return this.portalOutLink;
    }
}
