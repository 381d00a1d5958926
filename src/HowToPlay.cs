/*
 * Shows the scrollable how-to-play page. Start fills ten wrapped text blocks and stacks the page
 * elements vertically below the first one. GetTextHeight overrides the base height measure with
 * the vertical span of all text and sprite content in the container.
 */
using UnityEngine;
using UnityEngine.UI;

public class HowToPlay : UIScrollableText
{
    public TextMesh[] texts;
    public GameObject[] elements;

    protected override void Start()
    {
        base.Start();

        // texts must hold at least ten entries.
        texts[0].text =  Locale.GetWrappedString("HOW_TO_PLAY_1", 26);
        texts[1].text =  Locale.GetWrappedString("HOW_TO_PLAY_2", 26);
        texts[2].text =  Locale.GetWrappedString("HOW_TO_PLAY_3", 26);
        texts[3].text =  Locale.GetWrappedString("HOW_TO_PLAY_4", 26);
        texts[4].text =  Locale.GetWrappedString("HOW_TO_PLAY_5", 26);
        texts[5].text =  Locale.GetWrappedString("HOW_TO_PLAY_6", 26);
        texts[6].text =  Locale.GetWrappedString("HOW_TO_PLAY_7", 26);
        texts[7].text =  Locale.GetWrappedString("HOW_TO_PLAY_8", 26);
        texts[8].text =  Locale.GetWrappedString("HOW_TO_PLAY_9", 26);
        texts[9].text =  Locale.GetWrappedString("HOW_TO_PLAY_10", 26);

        float separation = 1;
		float diff = - 1.5f;
		// The first element moves 1.5 local units down. Each later element is placed under the
		// previous one's bottom edge, with a one-unit gap, using renderer bounds heights. For
		// example, a first element centred at 0 with height 2 leaves top at -2; a next element of
		// height 3 is centred at -3.5, and top moves to -6.
		elements[0].transform.localPosition = new Vector3 (elements[0].transform.localPosition.x,elements[0].transform.localPosition.y + diff,elements[0].transform.localPosition.z);
        float top = elements[0].transform.position.y - elements[0].GetComponent<Renderer>().bounds.size.y / 2;
        top -= separation;
        for (int i = 1; i < elements.Length; ++i)
        {
            float y = top - elements[i].GetComponent<Renderer>().bounds.size.y / 2;
            elements[i].transform.position = new Vector3(elements[i].transform.position.x, y, elements[i].transform.position.z);
            top -= elements[i].GetComponent<Renderer>().bounds.size.y;
            top -= separation;
        }
    }

    protected override float GetTextHeight()
    {
        // Both extremes start at the container's own y, so the span always includes that point
        // even when all content lies above or below it.
        float maxHeight = textContainer.transform.position.y;
        float minHeight = textContainer.transform.position.y;

        TextMesh[] texts = textContainer.GetComponentsInChildren<TextMesh>();

        for (int i = 0; i < texts.Length; ++i)
        {
            // Uses the transform position plus or minus half the bounds height, which treats each
            // renderer as centred on its transform.
            Bounds textBounds = texts[i].GetComponent<Renderer>().bounds;

            if (texts[i].gameObject.transform.position.y + textBounds.size.y / 2 > maxHeight)
            {
                maxHeight = texts[i].gameObject.transform.position.y + textBounds.size.y / 2;
            }
            if (texts[i].gameObject.transform.position.y - textBounds.size.y / 2 < minHeight)
            {
                minHeight = texts[i].gameObject.transform.position.y - textBounds.size.y / 2;
            }
        }

        SpriteRenderer[] sprites = textContainer.GetComponentsInChildren <SpriteRenderer>();

        for (int i = 0; i < sprites.Length; ++i)
        {
            Bounds spriteBounds = sprites[i].GetComponent<Renderer>().bounds;

            if (sprites[i].gameObject.transform.position.y + spriteBounds.size.y / 2 > maxHeight)
            {
                maxHeight = sprites[i].gameObject.transform.position.y + spriteBounds.size.y / 2;
            }
            if (sprites[i].gameObject.transform.position.y - spriteBounds.size.y / 2 < minHeight)
            {
                minHeight = sprites[i].gameObject.transform.position.y - spriteBounds.size.y / 2;
            }
        }

        return maxHeight - minHeight;
    }
}
