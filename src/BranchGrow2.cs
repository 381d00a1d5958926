/*
 * Grows a branch piece by piece: Start records each child's scale and hides the children, and
 * StartAnim later reactivates them in order, scaling each back to its recorded size while fading
 * it in, and finishing one before starting the next.
 */
using UnityEngine;
using System.Collections;

public class BranchGrow2 : MonoBehaviour
{
    Vector3[] localScalings;
    public float pieceGrowDuration = 0.6f;

    void Start()
    {
        localScalings = new Vector3[transform.childCount];

        for (int i = 0; i < transform.childCount; i++)
        {
            localScalings[i] = transform.GetChild(i).transform.localScale;
        }

        _Reset();
    }

    public void _Reset()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).transform.localScale = Vector3.one * 0.0001f;
            
            // The child is shrunk to a near-zero scale and faded to zero alpha almost instantly,
            // so the grow tween starts from nothing.
            myTween.Instance.SpriteAlphaFade(transform.GetChild(i).gameObject, 0,0.00001f);
        }

        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(false);
        }
    }

    IEnumerator _StartAnim(float delay)
    {
        yield return new WaitForSeconds(delay);

        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(true);
            
            // Each piece gets its own duration of 0.8 to 1.2 times pieceGrowDuration, which is
            // 0.48 to 0.72 seconds at the default.
            float dur = pieceGrowDuration * Random.Range(0.8f,1.2f);
            LeanTween.scale(transform.GetChild(i).gameObject, localScalings[i], dur);
            myTween.Instance.SpriteAlphaFade(transform.GetChild(i).gameObject, 1, dur);

            yield return new WaitForSeconds(dur);
        }
    }

    public void StartAnim(float delay = 0)
    {
        StartCoroutine(_StartAnim(delay));
    }

    void Update()
    {
    }
}
