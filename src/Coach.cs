/*
 * Counts down a number of connections on a board tile and, when the count reaches zero, plays a
 * reveal in which a slipper flies to the board centre and then on to a final board position.
 * SubstractConnections commits the count and starts Reveal once. The Temp methods only rewrite the
 * number text as a preview, and EndTempSubstractConnections restores the text from the committed
 * count. Reveal locks the board and uses the shared baseBoard.coach_destroing flag so that reveals
 * from several coaches run one after another. It then calls Jump and FinalDestruction, adds
 * start_connection_numbers to baseBoard.coach_connections, and unlocks the board.
 */
using UnityEngine;
using System.Collections;

public class Coach : NormalTile
{
    /// <summary>
    /// Committed count, clamped at zero by SubstractConnections; reaching zero starts the reveal.
    /// </summary>
    public int connection_numbers;
    /// <summary>
    /// This value, not the remaining count, is added to baseBoard.coach_connections when Reveal
    /// ends.
    /// </summary>
    public int start_connection_numbers;
    /// <summary>
    /// Preview count, reset to connection_numbers whenever the real count changes or a preview
    /// ends.
    /// </summary>
    public int temp_connection_numbers;
    /// <summary>
    /// Subtracted from the preview count only when the displayed number is built.
    /// </summary>
    public int temp_lde_bonus;
    public SpriteRenderer glowColor;
    public GameObject glow;
    public GameObject slipper;
    public GameObject slipper_mask;
    public GameObject slipper_model;
    public ParticleSystem shine1;
    public ParticleSystem shine2;
    public TextMesh number;
    public SpriteRenderer number_support;
    public SpriteRenderer flat_slipper;
    public Sprite[] sprites;

    protected override void Start()
    {
        base.Start();
        // shine1 is activated but stopped here, so Jump only needs to call Play on it.
        slipper_model.GetComponent<RotateMe>().enabled = true;
        shine1.gameObject.SetActive(true);
        shine1.gameObject.GetComponent<RotateMe>().enabled = true;
        shine1.Stop();
    }


    override public void UpdateSprite()
    {
        // Colour enum value n selects sprites[n - 1]; for example, value 1 uses sprites[0].
        glowColor.sprite = sprites[(int)this.TileColor - 1];
        if (connection_numbers > 0)
        {
            number.text = connection_numbers.ToString();
        }
        else
        {
            // At zero the number and its backing are deactivated, and this method never turns them
            // back on.
            number.gameObject.SetActive(false);
            number_support.gameObject.SetActive(false);
        }
    }


    /// <summary>
    /// Left empty, so the standard destroy trigger does not remove a coach; it leaves through
    /// Reveal once its count reaches zero.
    /// </summary>
    public override void TriggerDestroy(bool silent = false)
    {
      
    }

    public override void Fade()
    {
        // Fade and UnFade do nothing for a coach that cannot be destroyed; otherwise they toggle
        // shineEnabled and tint the glow over 0.25 s.
        if (!canBeDestroyed) return;

        shineEnabled = false;
        myTween.Instance.SpriteColorFade(glow, fadeColor, 0.25f, 0);
    }


    public override void UnFade()
    {
        if (!canBeDestroyed) return;

        shineEnabled = true;
        myTween.Instance.SpriteColorFade(glow, Color.white, 0.25f, 0);
    }

    public void SubstractConnections(int connections)
    {
        // For example, 3 minus 5 gives -2, which is clamped to 0 and so starts the reveal.
        this.connection_numbers -= connections;
        if (this.connection_numbers < 0)
        {
            this.connection_numbers = 0;
        }
        // Syncing the preview count here makes later Temp calls start from the committed value.
        this.temp_connection_numbers = this.connection_numbers;
        this.UpdateSprite();
        if (this.connection_numbers == 0)
        {
            // Stops a second call at zero from starting another Reveal.
            if (this.isBeingDestroyed) return;
            this.isBeingDestroyed = true;
            StartCoroutine(Reveal());
        }
    }

    public void TempSubstractConnections(int connections)
    {
        // The preview accumulates across calls without touching connection_numbers, so it never
        // starts Reveal. For example, a count of 5 with a preview of 2 and a bonus of 1 shows 2.
        this.temp_connection_numbers -= connections;
        int real_connections = this.temp_connection_numbers - this.temp_lde_bonus;
        if (real_connections < 0) real_connections = 0;
        number.text = real_connections.ToString();

    }

    public void TempLDEBonus(int connections)
    {
        // Replaces any earlier bonus rather than adding to it.
        this.temp_lde_bonus = connections;
        int real_connections = this.temp_connection_numbers - this.temp_lde_bonus;
        if (real_connections < 0) real_connections = 0;
        number.text = real_connections.ToString();

    }

    public void EndTempSubstractConnections()
    {
        this.temp_connection_numbers = this.connection_numbers;
        this.temp_lde_bonus = 0;
        this.UpdateSprite();

    }

    public void EndTempLDEBonus()
    {
        // Clears only the bonus, so a pending preview subtraction stays on screen.
        this.temp_lde_bonus = 0;
        int real_connections = this.temp_connection_numbers - this.temp_lde_bonus;
        if (real_connections < 0) real_connections = 0;
        number.text = real_connections.ToString();

    }


    public void SetColor(TileColors c)
    {
        TileColor = c;
    }


    public IEnumerator Reveal()
    {
        baseBoard.Lock();
        // Polls every 0.03 s while another coach is revealing. No yield occurs between leaving
        // this loop and setting the flag below, so two waiting coaches cannot both pass in the
        // same frame.
        while (baseBoard.coach_destroing)
        {
            yield return new WaitForSeconds(.03f);
        }
            baseBoard.cinderellaCharacter.PlayAnim("twirl");
        Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.slipper_pop);


            var temp_special_effect_pos = new Vector3(this.transform.position.x, this.transform.position.y, this.z_special_effect);
            GameObject temp_special_effect = ObjectPoolManager.Instance.Spawn(PoolId.NormalTileExplosion, temp_special_effect_pos, Quaternion.identity, true);
            TileBreakColors clrs = temp_special_effect.GetComponent<TileBreakColors>();
            clrs.StartEffect(TileColor);

        baseBoard.coach_destroing = true;
        


        // Unparenting keeps the world position; the scale is then made uniform from its x
        // component.
        gameObject.transform.parent = null;

        gameObject.transform.localScale = new Vector3(gameObject.transform.localScale.x,
                                                      gameObject.transform.localScale.x,
                                                      gameObject.transform.localScale.x);


        // Scales are captured before Jump multiplies them by 4, so the final shrink targets a
        // tenth of the original: a scale of 1 grows to 4, then tweens to 0.1.
        Vector3 scale = new Vector3(slipper_model.transform.localScale.x,
                                    slipper_model.transform.localScale.y,
                                    slipper_model.transform.localScale.z);

        Vector3 scale_mask = new Vector3(slipper_mask.transform.localScale.x,
                                         slipper_mask.transform.localScale.y,
                                         slipper_mask.transform.localScale.z);
        LeanTween.alpha(glow, 0.0f, .1f);
        yield return new WaitForSeconds(0.1f);
        glow.SetActive(false);

        slipper_mask.SetActive(true);
        slipper.SetActive(true);
        yield return StartCoroutine(Jump());




        // If no final position is returned, the flight is skipped and the slipper is hidden at
        // once.
        Transform jump_position = baseBoard.boardVisuals.GetCoachFinalPosition(this);

        if (jump_position != null)
        {
            // The arc's control point sits midway between the slipper and the target, raised 2
            // units in y and with z lowered by 10.
            Vector3 medTilePos = new Vector3((slipper.transform.position.x + jump_position.position.x) / 2,
                                                   (slipper.transform.position.y + jump_position.position.y) / 2 + 2,
                                                   slipper.transform.position.z - 10);

            Vector3[] path = new Vector3[3];
            
            path[0] = slipper.transform.position;
            path[1] = medTilePos;
            path[2] = jump_position.position;
            


            float time = 0.9f;

            shine1.gameObject.SetActive(false);
            Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.slipper_objective);


            iTween.MoveTo(slipper, iTween.Hash(  "position", jump_position.position,//used when iTween ist local, world position else
                                                  "path",path,
                                                  "islocal",false,
                                                  "movetopath",false,
                                                  "easetype", iTween.EaseType.linear,
                                                  "time", time));

            LeanTween.scale(slipper_model, scale / 10.0f, time);
            LeanTween.scale(slipper_mask, scale_mask / 10.0f, time);

            // Matches the 0.9 s linear flight, so the slipper is hidden only once it arrives.
            yield return new WaitForSeconds(time);
        }
        // The coach is finished before the flag clears and the board unlocks, which releases any
        // coach waiting in the loop above.
        slipper.SetActive(false);
        FinalDestruction();
        baseBoard.coach_connections.Add(start_connection_numbers);
        baseBoard.coach_destroing = false;
        baseBoard.Unlock();
    }

    public IEnumerator Jump()
    {
        // With no board centre, Jump returns at once and Reveal carries on.
        Transform center_position = baseBoard.boardVisuals.boardCenter;
        if (center_position != null)
        {
            Vector3 scale = new Vector3(slipper_model.transform.localScale.x,
                                        slipper_model.transform.localScale.y,
                                        slipper_model.transform.localScale.z);

            Vector3 scale_mask = new Vector3(slipper_mask.transform.localScale.x,
                                             slipper_mask.transform.localScale.y,
                                             slipper_mask.transform.localScale.z);

            Vector3 medTilePos = new Vector3((slipper.transform.position.x + center_position.position.x) / 2,
                                                   (slipper.transform.position.y + center_position.position.y) / 2 + 0.5f,
                                                   slipper.transform.position.z - 10);

            Vector3[] path = new Vector3[3];

            // The path starts at the coach's own position, while the midpoint is computed from the
            // slipper's.
            path[0] = this.gameObject.transform.position;
            path[1] = medTilePos;
            path[2] = center_position.position + Vector3.back*10;



            float time = 0.3f;

            iTween.MoveTo(slipper, iTween.Hash(  "position", center_position.position+(Vector3.back*10),//used when iTween ist local, world position else
                                                  "path",path,
                                                  "islocal",false,
                                                  "movetopath",false,
                                                  "easetype", iTween.EaseType.linear,
                                                  "time", time));


            // Slipper, mask and shine grow fourfold over half the move (0.15 s); the shine takes
            // the slipper model's scale, not its own.
            LeanTween.scale(slipper_model, scale *4, time / 2);
            LeanTween.scale(slipper_mask, scale_mask *4, time / 2);
            LeanTween.scale(shine1.gameObject, scale * 4, time / 2);

            yield return new WaitForSeconds(time/2);


            Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.slipper_spin);

            shine1.Play();
            // The shine plays for 5 × 0.3 = 1.5 s, so Jump lasts about 1.65 s in all.
            yield return new WaitForSeconds(5 * time);
        }


    }

    public IEnumerator ChangeLight()
    {
        bool to_red = true;

        float red = 0;
        float blue = 255;

        float step = 2;

        while (true)
        {
            if (to_red)
            {
                red += step;
                if (blue < 0) blue = 0;

                if (red > 64)
                {
                    red = 64;
                    to_red = false;
                }
            }
            else
            {
                red -= step;
                if (red < 0)
                {
                    red = 0;
                    to_red = true;
                }

                if (blue > 255)
                {
                    blue = 255;
                    to_red = true;
                }
            }



            yield return new WaitForSeconds(0.003f);
        }
    }


    protected void OnDestroy()
    {
        for (int i = 0; i < sprites.Length; i++)
            sprites[i] = null;
    }

}
