/*
 * Picks a random idle animation for a deer whenever the timer set by its Pokeable base runs out,
 * and plays the eat animation when tapped. Each choice sets one animator bool, and all four bools
 * are cleared again once the animator leaves idle_base.
 */
using UnityEngine;

public class Deer : Pokeable
{
    public int eat_percent = 25;

    public int idle_head_percent = 25;

    public int look_left_percent = 25;

    public int look_right_percent = 25;

    protected override void Start()
    {
        base.Start();
        if (animator != null)
        {
            animator.SetBool("eat", value: false);
            animator.SetBool("look_left", value: false);
            animator.SetBool("look_right", value: false);
            animator.SetBool("idle_head", value: false);
        }
    }

    protected override void Update()
    {
        base.Update();
        timer += Time.deltaTime;
        if (timer >= change_anim_time)
        {
            // The next wait is drawn between min_idle_time and max_idle_time, and the flags from
            // the previous choice are cleared first.
            change_anim_time = Random.Range(min_idle_time, max_idle_time);
            timer = 0f;
            if (animator != null)
            {
                animator.SetBool("eat", value: false);
                animator.SetBool("look_left", value: false);
                animator.SetBool("look_right", value: false);
                animator.SetBool("idle_head", value: false);
            }
            // The percentages are added up as thresholds. With all four at 25: rolls 0-24 eat,
            // 25-49 idle_head, 50-74 look_left, and 75-99 look_right. look_right takes every roll
            // left over, so its own field is not read here.
            int roll = Random.Range(0, 100);
            if (roll < eat_percent)
            {
                if (animator != null)
                {
                    animator.SetBool("eat", value: true);
                }
            }
            else if (roll < eat_percent + idle_head_percent)
            {
                if (animator != null)
                {
                    animator.SetBool("idle_head", value: true);
                }
            }
            else if (roll < eat_percent + idle_head_percent + look_left_percent)
            {
                if (animator != null)
                {
                    animator.SetBool("look_left", value: true);
                }
            }
            else if (animator != null)
            {
                animator.SetBool("look_right", value: true);
            }
        }
        // Clearing every flag as soon as the state is not idle_base means a flag stays set only
        // until the animator has moved away from idle_base.
        if (animator != null && !animator.GetCurrentAnimatorStateInfo(0).IsName("idle_base"))
        {
            animator.SetBool("eat", value: false);
            animator.SetBool("look_left", value: false);
            animator.SetBool("look_right", value: false);
            animator.SetBool("idle_head", value: false);
        }
    }

    public override void OnTapped()
    {
        if (animator != null)
        {
            animator.SetBool("eat", value: true);
        }
    }
}
