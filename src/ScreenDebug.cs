/*
 * Shows recent log lines on a TextMesh that survives scene loads. Static Log calls reach the most
 * recently awakened instance and do nothing before any Awake has run.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.UI;

public class ScreenDebug : MonoBehaviour
{
	TextMesh internalDebugText;
	public int maxLines = 30;
	private System.Collections.Generic.Queue<string> debugStrings = new System.Collections.Generic.Queue<string>(32);
	
	static private ScreenDebug instance;
	
	void Awake()
	{
		internalDebugText = GetComponent<TextMesh>();
		instance = this;
		
		DontDestroyOnLoad(gameObject);

		Log("Screen debug init");
		Log("Shop app id: " + BuildSettings.ApplicationId);
	}
	
	private void LogInternal(string line)
	{
		// enqueue new text
		debugStrings.Enqueue(line);
		
		// need to limit amount of lines - lets limit to maxLines
		if (debugStrings.Count > maxLines)
		{
			// Only one line is dropped per call, so lowering maxLines at runtime shrinks the queue
			// gradually.
			debugStrings.Dequeue();
		}

		string[] temp = debugStrings.ToArray();
		
		string results = string.Empty;
		
		for (int i = 0; i < debugStrings.Count; ++i)
		{
			results = results + ">" + temp[i] + "\n";
		}
		
		// Pads with empty ">" lines so the block keeps maxLines rows. For example, 2 entries with
		// maxLines 30 add 28 blank rows.
		for (int i = debugStrings.Count; i < maxLines; ++i)
		{
			results = results + ">\n";
		}

		internalDebugText.text = results;
	}
	
	public static void Log(string line)
	{
		if (instance != null)
		{
			instance.LogInternal(line);
		}
	}
	
	public static void LogWarning(string line)
	{
		Log(line);
	}
}
