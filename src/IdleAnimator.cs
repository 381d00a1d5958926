/*
 * Every two seconds, when an Animator is present, sets its idleanim parameter to a random integer
 * from 0 to idle_anims inclusive.
 */
using UnityEngine;

public class IdleAnimator : MonoBehaviour
{
	protected Animator animator;
	public int idle_anims = 2;
	private float timer;

	void Awake()
	{
		animator = GetComponent<Animator>();
		timer = 0.0f;
	}

	void Update ()
	{
		if(animator != null)
		{
			timer += Time.deltaTime;
			if(timer > 2.0f)
			{
				animator.SetInteger("idleanim", Random.Range(0, idle_anims+1));
				timer -= 2.0f;
			}
		}
	}
}
