/*
 * A mystery tile that, when triggered, starts its animators, waits 0.8 seconds, destroys itself
 * and spawns a randomly chosen replacement in its cell. The choice is a weighted roll against the
 * board's chance for each entry. Line, cross and butterfly entries go through EggTile hatching or
 * a color bomb, while the others spawn blockers whose strength comes from the entry's position in
 * SpawnList. During the wait the board is marked scrolling and the tile cannot be moved.
 */
using UnityEngine;
using System.Collections;

public class MysteryTile : NormalTile
{
    private bool spawnPending;
    /// <summary>
    /// Entry order matters: the board's chance list is indexed by these values, and the Web and
    /// Cinder strengths are computed from offsets within their runs. Last only bounds the roll.
    /// </summary>
    public enum SpawnList {
        Vertical,
        Horizontal,
        Cross,
        Butterfly,
        Pumpkin,
        Paw,
        Spider,
        Web1,
        Web2,
        Web3,
        Cinder1,
        Cinder2,
        Cinder3,
        Cinder4,
        Cinder5,
        Last,
    };
    
    public override void TriggerDestroy(bool silent = false)
    {

        // spawnPending blocks repeat triggers during the 0.8-second delay, before the base class
        // has set isBeingDestroyed.
        if (!canBeDestroyed || isBeingDestroyed || spawnPending) return;

        Animator[] animators = GetComponentsInChildren<Animator>();
        for (int i = 0; i < animators.Length; i++)
        {
            //First Change the animator bool of all animators
            animators[i].SetBool("Start", true);
        }

        spawnPending = true;
        StartCoroutine(SpawnStuff());
    }

    IEnumerator SpawnStuff()
    {
        canBeMoved = false;
        baseBoard.scrolling = true;
        teleportingTile = true;
        yield return new WaitForSeconds(0.8f);
        spawnPending = false;

        // The base call starts destruction, but Unity defers Destroy to the end of the frame, so
        // the spawning below still runs and still reads GridPos and TileColor.
        base.TriggerDestroy();

        SpawnList tileType = ((SpawnList)SelectRandomTile());

        switch (tileType)
        {
            case SpawnList.Vertical:
                EggTile verticalEggTile = baseBoard.SpawnTile<EggTile>(GridPos.row, GridPos.col, TileColors.None, true);
                // The egg inherits the mystery tile's color, so Hatch spawns a colored tile with a
                // vertical line effect rather than a color bomb.
                verticalEggTile.spawnColor = this.TileColor;
                verticalEggTile.SetDirections(true, false);
                verticalEggTile.Hatch();
                break;
            case SpawnList.Horizontal:
                EggTile horizontalEggTile = baseBoard.SpawnTile<EggTile>(GridPos.row, GridPos.col, TileColors.None, true);
                horizontalEggTile.spawnColor = this.TileColor;
                horizontalEggTile.SetDirections(false, true);
                horizontalEggTile.Hatch();
                break;
            case SpawnList.Cross:
                EggTile crossEggTile = baseBoard.SpawnTile<EggTile>(GridPos.row, GridPos.col, TileColors.None, true);
                crossEggTile.spawnColor = this.TileColor;
                crossEggTile.SetDirections(true, true);
                crossEggTile.Hatch();
                break;
            case SpawnList.Butterfly:
                baseBoard.SpawnTile<ColorBombTile>(GridPos.row, GridPos.col, TileColors.None, true);
                break;
            case SpawnList.Pumpkin:
                PumpkinTile pt = baseBoard.SpawnTile<PumpkinTile>(GridPos.row, GridPos.col, TileColors.None, true);
                break;
            case SpawnList.Paw:
                SpreaderTile cub = baseBoard.SpawnTile<SpreaderTile>(GridPos.row, GridPos.col, TileColors.None, true);
                break;
            case SpawnList.Spider:
                SpiderTile newTile = baseBoard.SpawnTile<SpiderTile>(GridPos.row, GridPos.col, TileColors.None, true);
                Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.spider_enter_and_move_sfx);
                newTile.webs = 1;
                newTile.level = 1;
                newTile.just_spawned = true;
                newTile.UpdateSprite();
                newTile.ShowLevel();
                break;
            case SpawnList.Web1:
            case SpawnList.Web2:
            case SpawnList.Web3: {
                    TrappedTile webTile = baseBoard.SpawnTile<TrappedTile>(GridPos.row, GridPos.col, this.TileColor, true);
                    Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.spider_web[1]);
                    // Strength is the offset from Web1 plus one: Web1 gives 1 and Web3 gives 3.
                    webTile.trapCount = ((int)tileType) - ((int)SpawnList.Web1) + 1;
                    webTile.attachedEffect = attachedEffect;
                    webTile.UpdateSprite();
                }
                break;
            case SpawnList.Cinder1:
            case SpawnList.Cinder2:
            case SpawnList.Cinder3:
            case SpawnList.Cinder4:
            case SpawnList.Cinder5: {
                    BlockerBreakTile bbt = baseBoard.SpawnTile<BlockerBreakTile>(GridPos.row, GridPos.col, TileColors.None, true);
                    // Cinder1 gives 1 hit point and Cinder5 gives 5.
                    bbt.hitPoints = ((int)tileType) - ((int)SpawnList.Cinder1) + 1;
                    bbt.UpdateSprite();
                }
                break;
        }

        baseBoard.scrolling = false;
        teleportingTile = false;
    }

    private int SelectRandomTile()
    {
        // Cumulative roll over 0 to 99: with chances 10, 20 and so on, a roll of 25 passes sum 10,
        // stops at sum 30 and returns 1 (Horizontal). If the chances add up to no more than the
        // roll, 0 (Vertical) is returned.
        int rnd = Random.Range(0, 100);
        int sum = 0;

        for (int i = 0; i < (int)SpawnList.Last; i++)
        {
            sum += baseBoard.GetMysteryTileChances()[i];
            if (rnd < sum)
            {
                return i;
            }
        }            

        return 0;
    }
}
