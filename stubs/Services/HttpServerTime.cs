// Plain stand-in for the time server the game asks for a trusted clock, written for headless runs.
// It makes no network call: the time server's clock is this machine's clock.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Trusted clock. A request is answered at once with this machine's clock, so a caller that waits
/// for the reply within the same frame gets it.
/// </summary>
public class HttpServerTime : Singleton<HttpServerTime>
{
	/// <summary>
	/// Addresses of the time servers to ask.
	/// </summary>
	public List<string> timeServers = new List<string>();

	private bool received;

	public void InitTimeServerList(string url)
	{
		if (!timeServers.Contains(url))
		{
			timeServers.Add(url);
		}
	}

	/// <summary>
	/// Asks for the time. The answer comes at once, read from this machine's clock.
	/// </summary>
	public void RequestServerTime()
	{
		received = true;
		Debug.Log("HttpServerTime: time taken from this machine's clock: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
	}

	/// <summary>
	/// Forgets the last answer; HasReceivedServerTime is false until the next request.
	/// </summary>
	public void ResetServerTime()
	{
		received = false;
	}

	public bool HasReceivedServerTime()
	{
		return received;
	}

	/// <summary>
	/// The current time as the server tells it: this machine's clock.
	/// </summary>
	public DateTime GetServerTime()
	{
		return DateTime.Now;
	}

	/// <summary>
	/// The current time from an answered request only; callers check HasReceivedServerTime first.
	/// </summary>
	public DateTime GetRealServerTime()
	{
		if (!received)
		{
			Debug.LogWarning("HttpServerTime: GetRealServerTime called before any answer");
		}
		return DateTime.Now;
	}
}
