/*
 * Animates a pointer sprite along a path of local positions, fading in, moving, fading out and
 * repeating without end. Callers Init the path length, fill it with SetPoint, then call Restart;
 * Freeze pins the pointer at a world position and Disable hides it. One UpdateMovement coroutine
 * drives the loop, and each entry point stops running coroutines first so two loops don't run at
 * once.
 */
using System.Collections;
using UnityEngine;

public class TutorialPointer : MonoBehaviour
{
	public ParticleSystem sparks;
	public bool freezed = false;
	public float speed = 0.02f;
	public float fadeTime = 0.5f;

	private const float timeStep = 0.01f;

	protected Vector3[] path;
	protected bool circular;

	protected int currentPoint = 0;

	public void Init(int count)
	{
		path = new Vector3[count];
		// Sparks stay off until a movement loop starts.
		this.sparks.enableEmission = false;
		this.sparks.Stop();
	}
	
	public void SetPoint(int idx, Vector3 point)
	{
		path[idx] = point;
	}
	
	public void Restart()
	{
		this.freezed = false;
		this.StopAllCoroutines();
		this.gameObject.SetActive(true);
		this.currentPoint = 0;
		if(path.Length > 0)
		{
			this.transform.localPosition = path[currentPoint];		
			this.StartCoroutine(UpdateMovement());
			this.sparks.enableEmission = true;
		}
	}
	
	public void Disable()
	{
		this.StopAllCoroutines();
		this.gameObject.SetActive(false);
		this.sparks.enableEmission = false;
		this.freezed = false;
	}
	
	public void Freeze(Vector3 position)
	{
		this.StopAllCoroutines();
		this.transform.position = position;
		this.sparks.enableEmission = true;
		this.sparks.Play();
		this.freezed = true;
	}
	
	void Start()
	{
		this.StopAllCoroutines();
		this.gameObject.SetActive(true);
		this.currentPoint = 0;
		
		// A frozen pointer keeps the position Freeze gave it.
		if(!freezed)
			this.transform.localPosition = path[currentPoint];
			
		this.StartCoroutine(UpdateMovement());
		this.sparks.enableEmission = true;
	}
	
	IEnumerator UpdateMovement()
	{
		var sr = this.GetComponent<SpriteRenderer>();
		var wait = new WaitForSeconds(timeStep);
		while(true)
		{
			this.currentPoint = 0;
			if(!freezed)
				this.transform.localPosition = path[currentPoint];
			
			this.sparks.enableEmission = true;
			this.sparks.Play();
			
			// With the defaults, 0.5 / 0.01 gives 50 steps, so alpha rises from 0 to 0.98.
			int steps = (int)(fadeTime/timeStep);
			var c = Color.white;
			for(int step = 0; step < steps; ++step)
			{
				c.a = (float)step / (float)steps;
				sr.GetComponent<Renderer>().material.color = c;
				yield return wait;
			}
			
			if(!freezed)
			{		
				for(int i = 1; i < path.Length; ++i)
				{
					Vector3 target = path[i];
					Vector3 dir = target - this.transform.localPosition;
					// Turns the sparks so their up axis points along the segment being travelled.
					this.sparks.transform.localRotation = Quaternion.FromToRotation(Vector3.up, dir);
					
					// Steps are truncated, so the pointer may stop up to one speed short of the
					// target. The next segment's direction is taken from the actual position, so
					// the shortfall doesn't build up.
					steps = (int)(dir.magnitude / speed);
					for(int step = 0; step < steps; ++step)
					{
						this.transform.localPosition += (dir.normalized * speed);
						yield return wait;
					}
				}
			}
			
			this.sparks.enableEmission = false;
			this.sparks.Stop();
			
			steps = (int)(fadeTime/timeStep);
			for(int step = 0; step < steps; ++step)
			{
				// Alpha falls from 1 down to 1/steps.
				c.a = (float)(steps - step) / (float)steps;
				sr.GetComponent<Renderer>().material.color = c;
				yield return wait;
			}
			
			if(!freezed)
			{
				this.currentPoint = 0;
				this.transform.localPosition = path[currentPoint];
			}
		}
	}
}
