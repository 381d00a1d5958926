using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Reward burst: on Explode every child of this object (or the object itself when it has none)
/// flies out to a random point within explosionRadius, then is pulled into bigMassObjectPosition
/// with growing speed, as if by gravity, arriving when duration has passed. OnTrailStarted is
/// called with the start of each pull and OnHitTarget with the target at each arrival, so a
/// handler is called once per particle.
/// </summary>
public class ExplodeWithGravityPull : MonoBehaviour
{
	public float explosionRadius = 1f;
	public float duration = 1.5f;
	public Vector3 bigMassObjectPosition;

	/// <summary>
	/// Share of duration spent flying out before the pull begins.
	/// </summary>
	public float burstShare = 0.3f;

	public Action<Vector3> OnHitTarget;
	public Action<Vector3> OnTrailStarted;

	protected List<Transform> particles;
	protected List<Vector3> particleStartPositions;

	public void Explode()
	{
		StopAllCoroutines();
		if (particles == null)
		{
			// The children's first local positions are kept, so a reused effect starts from
			// the same layout every time.
			particles = new List<Transform>();
			particleStartPositions = new List<Vector3>();
			foreach (Transform child in transform)
			{
				particles.Add(child);
				particleStartPositions.Add(child.localPosition);
			}
		}

		if (particles.Count == 0)
		{
			StartCoroutine(Fly(transform, transform.position));
			return;
		}
		for (int i = 0; i < particles.Count; i++)
		{
			Transform p = particles[i];
			if (p == null)
			{
				continue;
			}
			p.localPosition = particleStartPositions[i];
			p.gameObject.SetActive(true);
			StartCoroutine(Fly(p, p.position));
		}
	}

	protected IEnumerator Fly(Transform p, Vector3 origin)
	{
		Vector2 offset = UnityEngine.Random.insideUnitCircle * explosionRadius;
		Vector3 burstPos = origin + new Vector3(offset.x, offset.y, 0f);
		float burstTime = duration * burstShare;
		float pullTime = duration - burstTime;

		// Out: fast at first, slowing down at the burst point.
		float t = 0f;
		while (t < burstTime)
		{
			t += Time.deltaTime;
			float u = Mathf.Clamp01(t / burstTime);
			p.position = Vector3.Lerp(origin, burstPos, 1f - (1f - u) * (1f - u));
			yield return null;
		}
		p.position = burstPos;

		if (OnTrailStarted != null)
		{
			OnTrailStarted(burstPos);
		}

		// In: the distance covered grows with the square of the time, as in a free fall.
		t = 0f;
		while (t < pullTime)
		{
			t += Time.deltaTime;
			float u = Mathf.Clamp01(t / pullTime);
			p.position = Vector3.Lerp(burstPos, bigMassObjectPosition, u * u);
			yield return null;
		}
		p.position = bigMassObjectPosition;

		if (OnHitTarget != null)
		{
			OnHitTarget(bigMassObjectPosition);
		}
		if (p != transform)
		{
			p.gameObject.SetActive(false);
		}
	}
}
