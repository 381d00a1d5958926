/*
 * Scrolls the material's main texture over time at speedU and speedV per second, measured from the
 * offset the texture had at Start.
 */
using UnityEngine;

public class ScrollableTexture : MonoBehaviour
{		
	public float speedU = 1.0f;
	public float speedV = 0.0f;
	
	private Vector2 initialOffset;

	void Start()
	{
		initialOffset = GetComponent<Renderer>().material.GetTextureOffset("_MainTex");
	}

	float _fract(float v)
	{
		// Keeps only the fractional part, so 2.3 becomes 0.3 and -0.2 becomes 0.8.
		return v - Mathf.Floor(v);
	}
	
	void Update()
	{
		Vector2 offset = new Vector2(Time.timeSinceLevelLoad * speedU, Time.timeSinceLevelLoad * speedV) + initialOffset;
		
		offset.x = _fract(offset.x);
		offset.y = _fract(offset.y);
		
		GetComponent<Renderer>().material.SetTextureOffset("_MainTex", offset);
	}
}
