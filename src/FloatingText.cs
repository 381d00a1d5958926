/*
 * Animates a floating text label: StartAnim sets the text, colour and outline, then raises it 0.5
 * units over timer seconds while it scales in from zero, fades it during the second half, and
 * passes the object to ObjectPoolManager.Destroy when the rise ends.
 */
using UnityEngine;
using System.Collections;

public class FloatingText : MonoBehaviour {

    public float timer;
    public float speed;
    Transform cachedTransform;

    [HideInInspector]
    public Color color;

    void Awake()
    {
        cachedTransform = transform;
        color = GetComponent<Renderer>().material.GetColor("_Color");
    }

    public void OnComplete ()
    {
        ObjectPoolManager.Instance.Destroy(PoolId.FloatingText, gameObject);
    }

    public void StartAnim(string text, Color c)
    {
        GetComponent<TextMesh>().text = text;
        color = c;
        GetComponent<Renderer>().material.SetColor("_Color", c);
        // Coloured text gets a white outline, and white text gets a black one.
        if(c != Color.white)
        {
            GetComponent<Renderer>().material.SetColor("_OutlineColor", Color.white);
        }
        else
        {
            GetComponent<Renderer>().material.SetColor("_OutlineColor", Color.black);
        }
        

        transform.localScale = Vector3.zero;

        LeanTween.moveY(gameObject, transform.position.y+0.5f, timer).setOnComplete(() => {
            OnComplete();
        });
        LeanTween.scale(gameObject, Vector3.one, timer/2).setEase(LeanTweenType.easeOutBack);

        StartCoroutine(UpdateTextAnim());
    }

    public IEnumerator UpdateTextAnim()
    {
        yield return new WaitForSeconds(timer/2);

        Color c = color;

        for (int i = 0; i < 5; ++i)
        {
            // After a timer/2 wait, alpha goes 1, 0.8, 0.6, 0.4, 0.2 at timer/10 steps, so the
            // last step ends with the rise and alpha never reaches zero.
            c.a = 1 - i/5.0f;
            GetComponent<Renderer>().material.SetColor("_Color", c);
            yield return new WaitForSeconds(timer/10);    
        }
    }
}
