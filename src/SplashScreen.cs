/*
 * Plays a two-logo splash, then opens the main menu once the cloud save has arrived, the cloud
 * manager is not initialized, or ten seconds have passed. ShowLogo runs the fades, EndLogo enables
 * the rating prompt and starts the deadline, and Update polls each frame until one of those
 * conditions holds, showing the device activity indicator meanwhile. OnButton skips the remaining
 * fades by stopping the coroutine and tweens and calling EndLogo directly.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

using DG.Tweening;

public class SplashScreen : MonoBehaviour 
{
	public float fadeTime;
	public float logoShowDuration;

	public Image background;
	public Image firstLogo;
	public Image secondLogo;
	public GameObject analytics;

	Tweener tweener;
	Tweener bgTweener;
	
	bool fadeEnded;
	bool cloudSaveOk;
	bool showingIndicator;
	float cloudTimeout;
	
	public void Start()
	{
		// When CheckDebugger reports a debugger the app quits and none of the splash work starts.
		if(CheckDebugger.IsDebuggerOn())
		{
			Application.Quit();
		}
		else
		{
			// Started by name so that OnButton's StopCoroutine with the same string can stop it.
			StartCoroutine("ShowLogo");

			// Added to the callback rather than replacing it; OnCloudSaveReceived removes itself
			// after its first call.
			CloudSaveManager.Instance.onCloudSaveReceived += OnCloudSaveReceived;
			
			CheckAnalytics();
		}
	}
	
	IEnumerator ShowLogo()
	{
		yield return new WaitForSeconds(0.5f);

		// fade in
		bgTweener = background.DOColor(Color.white, fadeTime);
		tweener = firstLogo.DOColor(Color.white, fadeTime);
		yield return tweener.WaitForCompletion();

		// sho for a bit
		yield return new WaitForSeconds(logoShowDuration);
		
		// fade out
		tweener = firstLogo.DOFade(0, fadeTime);
		yield return tweener.WaitForCompletion();

		// fade in
		tweener = secondLogo.DOFade(1, fadeTime);
		yield return tweener.WaitForCompletion();

		// fade out
		yield return new WaitForSeconds(logoShowDuration);

		tweener = secondLogo.DOColor(Color.black, fadeTime);
		bgTweener = background.DOColor(Color.black, fadeTime);
		yield return tweener.WaitForCompletion();

		this.EndLogo();
	}

	void EndLogo()
	{
		// try UniRate here
		this.ActivateUniRate();

		fadeEnded = true;

		// give a 10 second timeout for cloud
		cloudTimeout = Time.time + 10;
	}

	void ActivateUniRate()
	{
		UniRate uniRate = GameObject.FindObjectOfType<UniRate>();
		if(uniRate == null)
			return;

		// Reads the installer package name through the Android activity; a name beginning with the
		// checked prefix points the prompt at the Amazon Appstore, and any error from the query
		// keeps the default market.
		using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaObject pm = activity.Call<AndroidJavaObject>("getPackageManager");
			
			try
			{
				string installer = pm.Call<string>("getInstallerPackageName", "com.example.skygame");
				
				if(installer != null && installer.StartsWith("com.amazon"))
					uniRate.marketType = UniRateMarketType.AmazonAppstore;
			}
			catch(System.Exception)
			{
				// nothing
			}
		}
			
		uniRate.enabled = true;
	}
	
	public void OnCloudSaveReceived()
	{
		CloudSaveManager.Instance.onCloudSaveReceived -= OnCloudSaveReceived;
		cloudSaveOk = true;
	}

	void OnDestroy()
	{
		// A splash left before any cloud save came stops listening for one.
		if(CloudSaveManager.GetInstance() != null)
			CloudSaveManager.Instance.onCloudSaveReceived -= OnCloudSaveReceived;
	}

	void CheckAnalytics()
	{
		// if analytics enabled load the prefab
		if(analytics != null && GameController.instance.settings.AnalyticsEnabled)
		{
			analytics.SetActive(true);
		}
	}
	
	void Update()
	{
		if(fadeEnded)
		{					
			if(cloudSaveOk || !CloudSaveManager.Instance.IsInitialized || Time.time > cloudTimeout)
			{
				if(showingIndicator)
				{
					Handheld.StopActivityIndicator();
					showingIndicator = false;
				}

				Application.LoadLevel("MainMenu");
			}
			else
			{
				// show waiting for cloud signal
				if(!showingIndicator)
				{
					Handheld.StartActivityIndicator();
					showingIndicator = true;
				}
			}
		}
	}
	
	public void OnButton()
	{
		// kill the logo coroutine
		this.StopCoroutine("ShowLogo");

		// and tweeners
		if(tweener != null)
			tweener.Kill();
		
		if(bgTweener != null)
			bgTweener.Kill();

		// set logo colour to black
		firstLogo.color = Color.black;
		// Forces the fades' end state so skipping leaves the same black screen as the full
		// sequence.
		secondLogo.color = Color.black;
		background.color = Color.black;

		this.EndLogo();
	}
}
