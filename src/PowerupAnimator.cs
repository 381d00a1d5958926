/*
 * Sets the child Animator's Left flag at random, true and false each half the time.
 */
using UnityEngine;

public class PowerUpAnimator : MonoBehaviour
{
	public void SetRandom()
	{
		Animator animator = GetComponentInChildren<Animator>();
		
		if (Random.Range(0, 100) < 50) animator.SetBool("Left", false);
		else animator.SetBool("Left", true);
	}
}
