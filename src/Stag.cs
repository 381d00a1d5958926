/*
 * Animal that randomly switches between two idle animations and plays a poke animation when
 * tapped; timer, change_anim_time, the idle-time bounds and animator are inherited.
 */
using UnityEngine;

public class Stag : Pokeable
{
	public int idle_2_percent = 25;
    protected override void Start()
    {
        base.Start();
        if (this.animator != null)
        {
            this.animator.SetBool("idle_2", false);
        }
    }

    protected override void Update()
    {
        base.Update();

        // Each time timer reaches change_anim_time, a new random wait is drawn and idle_2 is
        // cleared, then set again with idle_2_percent chance; with 25, draws 0 to 24 out of 0 to
        // 99 set it.
        timer += Time.deltaTime;
        if (timer >= change_anim_time)
        {
            change_anim_time = UnityEngine.Random.Range(min_idle_time, max_idle_time);
            timer = 0;

            if (this.animator != null)
            {
                this.animator.SetBool("idle_2", false);
            }

			int r = UnityEngine.Random.Range(0, 100);
            if (r < idle_2_percent && this.animator != null)
            {
                this.animator.SetBool("idle_2", true);
            }
        }

        if (this.animator != null)
        {
            // Clears idle_2 whenever layer 0 is not in the idle_01 state.
            bool stillPlayingIdle2 = this.animator.GetCurrentAnimatorStateInfo(0).IsName("idle_01");
            if (!stillPlayingIdle2)
            {
                this.animator.SetBool("idle_2", false);
            }
        }
    }

    public override void OnTapped()
    {
        if (this.animator != null)
        {
            this.animator.SetBool("poke", true);
        }
    }
}
