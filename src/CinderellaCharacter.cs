/*
 * Plays a character's idle animations by firing Animator triggers from two timers that grow each
 * frame. When the long timer passes its limit, the character plays "thinking" in tutorial mode or
 * else a random long idle, and both timers reset. Otherwise the short timer plays a random extra
 * idle. Callers use ResetIdleTimer to put idles off.
 */
using UnityEngine;

public class CinderellaCharacter : MonoBehaviour
{
    public float shortIdleTime = 3f;
    public float longIdleTime = 10f;
    protected float shortIdleTimer;
    protected float longIdleTimer;
    public string[] extraIdleAnims = new string[] { "idle1", "idle2", "move_eyes" };
    public string[] longIdleAnims = new string[] { "thinking", "point_powerup" };
    protected Animator animator;
    protected bool tutorialMode;

    private void Start()
    {
        animator = GetComponent<Animator>();
        tutorialMode = false;
        longIdleTimer = 0f;
    }

    public void PlayAnim(string trigger)
    {
        // Triggers are skipped without error if Start found no Animator.
        if (animator!=null)
        {
            animator.SetTrigger(trigger);
        }
    }

    private void PlayRandomAnim(string[] anims)
    {
        if (anims!=null && anims.Length>0)
        {
            // The integer Range excludes its upper bound, so the index stays inside the array.
            int randomIndex = UnityEngine.Random.Range(0, anims.Length);
            PlayAnim(anims[randomIndex]);
        }
    }

    private void Update()
    {
        longIdleTimer += Time.deltaTime;
        shortIdleTimer += Time.deltaTime;

        // The long check runs first and clears both timers, so a short idle cannot follow a long
        // one in the same frame.
        if (longIdleTimer>longIdleTime)
        {
            if (tutorialMode)
            {
                PlayAnim("thinking");
            }
            else
            {
                PlayRandomAnim(longIdleAnims);
            }
            longIdleTimer = 0f;
            shortIdleTimer = 0f;
        }
        else if (shortIdleTimer>shortIdleTime)
        {
            PlayRandomAnim(extraIdleAnims);
            shortIdleTimer = 0f;
        }
    }

    public void ResetIdleTimer()
    {
        longIdleTimer = 0f;
        shortIdleTimer = 0f;
    }

    public void SetTutorialMode(bool value)
    {
        tutorialMode = value;
    }
}
