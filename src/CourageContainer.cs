/*
 * Shows a closed box and its button until a star count reaches a target, then hides both; the text
 * stays hidden in either state.
 */
using UnityEngine;

public class CourageContainer : MonoBehaviour
{
    public UIButton button;

    public GameObject box;

    public TextMesh text;

    public bool opened;

    public void SetOpened()
    {
        opened = true;
        box.gameObject.SetActive(value: false);
        text.gameObject.SetActive(value: false);
        button.gameObject.SetActive(value: false);
    }

    public void SetClosed()
    {
        opened = false;
        box.gameObject.SetActive(value: true);
        text.gameObject.SetActive(value: false);
        button.gameObject.SetActive(value: true);
    }

    public void SetNumbers(int stars, int target_stars)
    {
        // Reaching the target exactly counts as opened, so 10 stars against a target of 10 opens
        // it.
        if (stars >= target_stars)
        {
            SetOpened();
        }
        else
        {
            SetClosed();
        }
    }
}
