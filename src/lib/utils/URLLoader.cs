using System;
using System.Collections;
using UnityEngine;

// Loads a URL over WWW in a coroutine, with retries and a time-out for each attempt.
public class URLLoader
{
	public delegate void CallbackDelegate(URLLoader inLoader);

	public event EventHandler LoadSucceededEvent;
	public event EventHandler LoadFailedEvent;

	private string _url;

	// The finished request (also a failed one that answered); null while loading or after a time-out.
	public WWW www { get; private set; }

	public static URLLoader Make()
	{
		return new URLLoader();
	}

	// inDelay waits before each attempt; inNoCache adds a changing query so no cache answers.
	public void Load(string inUrl, int inMaxAttempts = 1, float inDelay = 0f, float inTimeout = 30f, WWWForm inForm = null, bool inNoCache = false)
	{
		_url = inUrl;
		if (inNoCache)
		{
			_url += (_url.Contains("?") ? "&" : "?") + "nocache=" + DateTime.UtcNow.Ticks;
		}
		www = null;
		CoroutineUtility.StartCoroutineImmediate(LoadRoutine(Math.Max(1, inMaxAttempts), inDelay, inTimeout, inForm));
	}

	private IEnumerator LoadRoutine(int inMaxAttempts, float inDelay, float inTimeout, WWWForm inForm)
	{
		for (int attempt = 1; ; attempt++)
		{
			if (inDelay > 0f)
			{
				yield return new WaitForSeconds(inDelay);
			}
			WWW request = inForm != null ? new WWW(_url, inForm) : new WWW(_url);
			float giveUpTime = Time.realtimeSinceStartup + inTimeout;
			do
			{
				yield return null; // as in Unity, an answer comes no sooner than the next frame, never inside the caller's call
			}
			while (!request.isDone && Time.realtimeSinceStartup < giveUpTime);
			bool succeeded = request.isDone && string.IsNullOrEmpty(request.error);
			if (succeeded || attempt >= inMaxAttempts)
			{
				if (request.isDone)
				{
					www = request;
				}
				else
				{
					request.Dispose();
				}
				EventHandler handler = succeeded ? LoadSucceededEvent : LoadFailedEvent;
				if (handler != null)
				{
					handler(this, EventArgs.Empty);
				}
				yield break;
			}
			request.Dispose();
		}
	}

	public override string ToString()
	{
		return "URLLoader " + _url + (www != null && !string.IsNullOrEmpty(www.error) ? " error: " + www.error : string.Empty);
	}
}
