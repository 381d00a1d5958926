/*
 * Shows a sprite and scrolls its material's _ShineTex offset diagonally in timeSteps steps over
 * totalTime, repeating each pass until StopShine hides it. The started flag turns repeated start
 * or stop calls into no-ops.
 */
using UnityEngine;
using System.Collections;

public class ShineMask : MonoBehaviour
{
	private Vector2 offset = Vector2.zero;

	private bool started = false;

	public float totalTime = 0.5f;
	public int timeSteps = 10;

	public float loopTime = 0.1f;
		
	private void Awake()
	{
		GetComponent<SpriteRenderer>().enabled = false;
		started = false;
	}

	public void StartShine()
	{
		if (started)
		{
			return;
		}

		started = true;
		GetComponent<SpriteRenderer>().enabled = true;
		StopCoroutine("UpdateShine");
		StartCoroutine("UpdateShine");
	}

	public void StopShine()
	{
		if (!started)
		{
			return;
		}

		started = false;
		GetComponent<SpriteRenderer>().enabled = false;
		StopCoroutine("UpdateShine");
	}

	private IEnumerator UpdateShine()
	{
		float timeSlice = totalTime / timeSteps;
		// Over one pass the offset moves by (-1, 1) in total, from (0.6, -0.6) to (-0.4, 0.4);
		// with the defaults each step adds (-0.1, 0.1) every 0.05 seconds.
		Vector2 speed = (Vector2.up - Vector2.right) / timeSteps;

        #pragma warning disable 162
        while (true)
		{
			offset = new Vector2(0.6f, -0.6f);//start offset

			for (int i = 0; i < timeSteps; ++i)
			{
				offset += speed;
				GetComponent<SpriteRenderer>().GetComponent<Renderer>().materials[0].SetTextureOffset("_ShineTex", offset);
				yield return new WaitForSeconds(timeSlice);
			}

			yield return new WaitForSeconds(loopTime - totalTime);
		}
        #pragma warning restore 162
	}
}
