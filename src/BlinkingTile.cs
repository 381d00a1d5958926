/*
 * A tile that switches between two colors. setBlinkColors sets the pair: the main sprite shows the
 * current color, and the cover sprite holds the first frame of the next one. blinkColor locks the
 * board while ChangeColors moves to the next color, plays its frames on the cover, sets the new
 * color and the last frame, and unlocks.
 */
using UnityEngine;
using System.Collections;

public class BlinkingTile : NormalTile {

    private int curColor = 0;
    public Sprite[] orangeFrames;
    public Sprite[] redFrames;
    public Sprite[] purpleFrames;
    public Sprite[] greenFrames;
    public Sprite[] blueFrames;
    protected Sprite[][] colorChangeFrames;
    private TileColors[] blinkColors = new TileColors[2];
    public SpriteRenderer coverSprite;
    public float animFrameTime = 0.05f;

    protected override void Awake(){
		base.Awake();
        // Indexed by (int)color - 1, so only Orange to Blue work; slot 5 is never filled.
        colorChangeFrames = new Sprite[6][];
        colorChangeFrames[0] = orangeFrames;
        colorChangeFrames[1] = redFrames;
        colorChangeFrames[2] = purpleFrames;
        colorChangeFrames[3] = greenFrames;
        colorChangeFrames[4] = blueFrames;
    }

    public void setBlinkColors(TileColors colorOne, TileColors colorTwo) {
        blinkColors[0] = colorOne;
        blinkColors[1] = colorTwo;

        TileColor = blinkColors[curColor];
        // Index 4 is used as the resting frame, so each frame array needs at least five sprites.
        GetComponent<SpriteRenderer>().sprite = colorChangeFrames[(int)blinkColors[curColor] - 1][4];
        int nextColor = curColor + 1;
        if (nextColor == blinkColors.Length) {
            nextColor = 0;
        }
        coverSprite.sprite = colorChangeFrames[(int)blinkColors[nextColor] - 1][0];
    }

    public void blinkColor()
    {
        baseBoard.Lock();
        StartCoroutine(ChangeColors());
    }

    public IEnumerator ChangeColors() {
        curColor++;
        if (curColor == blinkColors.Length)
        {
            curColor = 0;
            // Sound A plays when the cycle wraps back to the first color, and sound B plays
            // otherwise.
            Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.blink_tile_A_sfx);
        }
        else
        {
            Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.blink_tile_B_sfx);
        }

        Sprite[] frames = colorChangeFrames[(int)blinkColors[curColor] - 1];

		// The last frame is kept for the main sprite. Example: 6 frames hold the lock for 5 * 0.05
		// = 0.25 s.
		for(int i = 0; i < frames.Length - 1; i++) {
            coverSprite.sprite = frames[i];
			yield return new WaitForSeconds(animFrameTime);
		}

        TileColor = blinkColors[curColor];
        GetComponent<SpriteRenderer>().sprite = frames[frames.Length - 1];
        int nextColor = curColor == blinkColors.Length - 1 ? 0 : curColor + 1;
        coverSprite.sprite = colorChangeFrames[(int)blinkColors[nextColor] - 1][0];

        baseBoard.Unlock();
    }

}
