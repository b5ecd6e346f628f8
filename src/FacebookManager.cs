/*
 * Wraps the Facebook SDK for this Unity object. Awake initialises the SDK once, or just logs app
 * activation if it is already running. Login stores a callback that runs only after a successful
 * login, and Share posts a link to shareUrl, logging in first if needed. Game time pauses while
 * the SDK hides the game.
 */
using UnityEngine;
using System.Collections.Generic;
using Facebook.Unity;
using System;

public class FacebookManager : MonoBehaviour
{
	public string shareUrl;

	private Action loginCallback;

	public void Awake()
	{
		if (!FB.IsInitialized)
		{
			// first call, init Facebook SDK
			FB.Init(OnInit, OnHideUnity);
		}
		else
		{
			FB.ActivateApp();
		}
	}

	public void Login(Action onComplete)
	{
		List<string> permissions = new List<string>() { "public_profile", "email", "user_friends" };
		// Only one pending callback is held, so a second Login before the first completes replaces
		// it.
		loginCallback = onComplete;
		FB.LogInWithReadPermissions(permissions, AuthCallback);
	}

	public void Share(string title, string description)
	{
		if (FB.IsLoggedIn)
		{
			DoShare(title, description);
		}
		else
		{
			Login(() =>
			      {
				DoShare(title, description);
			});
		}
	}

	private void DoShare(string title, string description)
	{
		FB.FeedShare(
			string.Empty,
			new Uri(shareUrl),
			title,
			description,
			null,
			null,
			string.Empty,
			ShareCallback);
	}

	private void ShareCallback(IResult result)
	{
	}

	private void OnInit()
	{
		if (FB.IsInitialized)
		{
			FB.ActivateApp();
		}
	}

	private void AuthCallback(ILoginResult result)
	{
		if (FB.IsLoggedIn)
		{
			if (loginCallback != null)
			{
				loginCallback();
			}
			// Cleared after success so it runs once; after a failed login it stays stored.
			loginCallback = null;
		}
	}

	private void OnHideUnity(bool isGameShown)
	{
		if (!isGameShown)
		{
			Time.timeScale = 0;
		}
		else
		{
			Time.timeScale = 1;
		}
	}
}
