using UnityEngine;

/// <summary>
/// The Google Play part of Options: a sign-in button while signed out, sign-out and saved-game
/// buttons while signed in.
/// </summary>
public class GooglePlayOptionsPanel : MonoBehaviour
{
	public GameObject signInButton;
	public GameObject signOutButton;
	public GameObject saveGameButton;

	/// <summary>
	/// Shows the panel (or hides it) with the buttons that fit the sign-in state.
	/// </summary>
	public void UpdatePanel(bool show)
	{
		gameObject.SetActive(show);
		bool signedIn = SocialManager.Instance().IsAuthenticated();
		signInButton.SetActive(!signedIn);
		signOutButton.SetActive(signedIn);
		saveGameButton.SetActive(signedIn);
	}

	public void OnSignIn()
	{
		SocialManager.Instance().Authenticate(success => UpdatePanel(true));
	}

	/// <summary>
	/// Signing out is remembered, so the next start does not sign in again until the player does.
	/// </summary>
	public void OnSignOut()
	{
		SocialManager.Instance().SignOut();
		GameController.instance.settings.SkipSignIn = true;
		GameController.instance.settings.SavePreferences();
		UpdatePanel(true);
	}
}
