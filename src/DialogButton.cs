/*
 * Sets the text of its child Text label and, when tapped, tints its renderer's material gray for
 * half a second before restoring white.
 */
using UnityEngine;
using System.Collections;

public class DialogButton : MonoBehaviour
{
    public void SetText(string text)
    {
        transform.FindChild("Text").GetComponent<TextMesh>().text = text;
    }

    public void OnTapped()
    {
        StartCoroutine(UdpateTappedVisual());
    }

    IEnumerator UdpateTappedVisual()
    {
        var sr = GetComponent<SpriteRenderer>();
        sr.GetComponent<Renderer>().material.color = Color.gray;
        yield return new WaitForSeconds(0.5f);
        sr.GetComponent<Renderer>().material.color = Color.white;
    }
}
