/*
 * A goal tile on the last active row removes itself with a drop sound, unless the board reports a
 * portal entrance in its cell; in every other case it falls normally.
 */
using UnityEngine;

public class GoalTile : NormalTile
{
	public override void UpdateSprite()
	{
	}
	
	protected override bool CheckForFall(bool heavy = false)
	{
		int lastActiveRow = board.StartActiveRows + board.ActiveRows - 1;
		if(GridPos.row == lastActiveRow && !(board.TileAt(GridPos) is PortalTileIn))
		{
			Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.drop_tile_remove_sfx);
			FinalDestruction();
			return true;
		}
		return base.CheckForFall(heavy);
	}	
}
