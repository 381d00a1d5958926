/*
 * Moves a particle trail toward a target point and can burst it near the end. StartMoving begins a
 * LeanTween move. Its per-frame callback shortens drop lifetime as the target nears and fires a
 * one-time explosion once within a random burst distance. The completion callback stops the drops
 * and returns the object to its pool after half a second.
 */
using System;
using System.Collections;
using UnityEngine;

public class ButterflyTrail : MonoBehaviour
{
    #region Public Properties

    public ParticleSystem dropEmitter;
    public ParticleSystem explosionParticles;
    public ParticleSystem flashParticles;
    public Transform butterflyContainer;
    public GameObject butterfly;
    public Transform cachedTransform;

    public float burstDistanceMin = 1.0f;
    public float burstDistanceMax = 2.0f;
    public float travelTime = 1.5f;

    public float dropEmissionRate = 15;

    #endregion Public Properties

    #region Private Properties

    protected float burstDistance;
    private bool explode = false;
    private Vector3 targetPos;
    private float initialDistance;

    #endregion Private Properties

    #region Unity

    void Awake()
    {
        cachedTransform = transform;
        explosionParticles.enableEmission = false;
        explosionParticles.enableEmission = false; ;
        flashParticles.enableEmission = false;
        dropEmitter.enableEmission = false;

        // Picked once per Awake, so each instance bursts at its own distance between
        // burstDistanceMin and burstDistanceMax.
        burstDistance = UnityEngine.Random.Range(burstDistanceMin, burstDistanceMax);
        explode = false;
    }

    #endregion Unity

    #region Event Handle

    void OnTweenFinished()
    {
        dropEmitter.enableEmission = false;
        StartCoroutine(DelayedDestroy());
    }

    IEnumerator DelayedDestroy()
    {
        yield return new WaitForSeconds(0.5f);
        ObjectPoolManager.Instance.Destroy(PoolId.ButterflyTrail, gameObject);
    }

    void OnTweenUpdate(float t)
    {
        // Remaining distance to the target
        float curDistance = (targetPos - cachedTransform.position).magnitude;

        // Lifetime scales with the fraction of distance left: with travelTime 1.5, being halfway
        // there gives 1.5 * 0.5 + 0.15 = 0.9 seconds.
        dropEmitter.startLifetime = travelTime * (curDistance / initialDistance) + 0.15f;

        // Bursts once the remaining distance falls below burstDistance.
        if (curDistance < burstDistance && explode)
        {
            explosionParticles.enableEmission = true;
            explosionParticles.Emit(30);

            flashParticles.enableEmission = true;
            flashParticles.Emit(1);

            if (butterfly != null)
                Destroy(butterfly.gameObject);

            // Clearing the flag limits the burst and the butterfly removal to at most once per
            // trip.
            explode = false;
        }
    }

    #endregion Event Handle

    #region Public Methods

    public void StartMoving(Vector3 target, bool lowParticleCount = true , bool destroy = true,float time = 1.5f)

    {
        travelTime = time;
        targetPos = target;
        initialDistance = (targetPos - cachedTransform.position).magnitude;

        // A low particle count cuts the drop rate to a third, which is 5 per second with the
        // default of 15.
        if (lowParticleCount)
            dropEmitter.emissionRate = dropEmissionRate / 3f;

        dropEmitter.enableEmission = true;
        dropEmitter.startLifetime = travelTime;
        LeanTween.move(gameObject, target, travelTime).
            setOnUpdate((t) => { OnTweenUpdate(t); }).
            setOnComplete(() => { OnTweenFinished(); }
                          );

        // The burst only happens when destroy is true.
        explode = destroy;
        return;
    }

    #endregion Public Methods
}
