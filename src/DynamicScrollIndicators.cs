/*
 * Each frame, shows the left or right glow on this scroll view only while the content extends past
 * that edge of the view.
 */
using UnityEngine;

public class DynamicScrollIndicators : MonoBehaviour
{
	public ShoeGlow indicatorLeft;
	public ShoeGlow indicatorRight;
	private RectTransform content;

	void Start()
	{
		content = GetComponent<UnityEngine.UI.ScrollRect>().content;
	}

	void Update()
	{
		indicatorLeft.minValue = 1.0f;
		indicatorRight.minValue = 1.0f;

		if (content.anchoredPosition.x < -5.0f )
		{
			indicatorLeft.minValue = 0.2f;
		}

		RectTransform transform = GetComponent<RectTransform>();
		float maximumX = transform.rect.width;
		// Right overflow example: content x -100 plus width 900 gives 800, which exceeds a
		// 700-wide view, so the right glow shows.
		if (content.anchoredPosition.x + content.rect.width > maximumX)
		{
			indicatorRight.minValue = 0.2f;
		}

		indicatorLeft.gameObject.SetActive(indicatorLeft.minValue < 0.999f);
		indicatorRight.gameObject.SetActive(indicatorRight.minValue < 0.999f);
	}
}
