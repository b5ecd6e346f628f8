using UnityEngine;
using System.Text;
using GooglePlayGames;
using GooglePlayGames.BasicApi.SavedGame;

/// <summary>
/// Keeps the save container in Google Play Games saved games. Once the player signs in, the saved
/// game is opened and read; onCloudSaveReceived is raised when its data arrives, and HasValidData
/// says whether that copy is at least as new as the local save, so that SettingsHandler adopts it.
/// Every local write goes up to the cloud while signed in.
/// </summary>
public class CloudSaveManager : MonoBehaviour
{
	const string defaultSaveName = "savegame";

	private static CloudSaveManager instance;

	public System.Action onCloudSaveReceived;

	private bool initialized;
	private bool hasValidData;
	private SaveGameContainerV2 cloudSave;
	private ISavedGameMetadata openedGame;
	private byte[] pendingData;

	/// <summary>
	/// Made on first use, and kept across scene loads.
	/// </summary>
	public static CloudSaveManager Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject("CloudSaveManager");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<CloudSaveManager>();
			}
			return instance;
		}
	}

	public static CloudSaveManager GetInstance()
	{
		return instance;
	}

	/// <summary>
	/// The player is signed in, so the cloud is there to wait for.
	/// </summary>
	public bool IsInitialized
	{
		get { return initialized; }
	}

	public bool HasValidData
	{
		get { return hasValidData; }
	}

	public void Awake()
	{
		SocialManager.Instance().onAuthentication += OnAuthentication;
	}

	public void OnDestroy()
	{
		if (SocialManager.GetInstance() != null)
		{
			SocialManager.GetInstance().onAuthentication -= OnAuthentication;
		}
	}

	void OnAuthentication(bool success)
	{
		if (success)
		{
			initialized = true;
			Open();
		}
	}

	void Open()
	{
		string saveName = GameController.instance.settings.SaveGameName;
		if (saveName == string.Empty)
		{
			saveName = defaultSaveName;
		}
		PlayGamesPlatform.Instance.SavedGame.Open(saveName, (status, game) => {
			if (status != SavedGameRequestStatus.Success)
			{
				return;
			}
			openedGame = game;
			PlayGamesPlatform.Instance.SavedGame.ReadBinaryData(game, (readStatus, data) => {
				if (readStatus == SavedGameRequestStatus.Success)
				{
					Received(data);
				}
			});
		});
	}

	void Received(byte[] data)
	{
		SaveGameContainerV2 local = GameController.instance.settings.SavedGame;
		cloudSave = null;
		if (data.Length > 0)
		{
			bool imported = false;
			cloudSave = SettingsHandler.DeserializeSaveGame(Encoding.UTF8.GetString(data), ref imported);
		}

		// An empty cloud is as old as a save that was never written.
		System.DateTime cloudTime = cloudSave != null ? cloudSave.save.timestamp : System.DateTime.MinValue;
		hasValidData = local == null || cloudTime >= local.save.timestamp;
		if (!hasValidData || pendingData != null)
		{
			// The local save is newer, or changed while the cloud was opening: it goes up.
			UpdateCloudSave(local, false);
		}

		if (onCloudSaveReceived != null)
		{
			onCloudSaveReceived();
		}
	}

	public SaveGameContainerV2 GetCloudSave()
	{
		return cloudSave;
	}

	/// <summary>
	/// Holds the container as the cloud's copy and writes it to the saved game while signed in; a
	/// write made before the game is open goes up once it is. HasValidData is left as the last read
	/// set it, so that a local save sent up is not taken for a cloud save to adopt.
	/// </summary>
	public void UpdateCloudSave(SaveGameContainerV2 data, bool isReset)
	{
		cloudSave = data;
		if (!initialized)
		{
			return;
		}
		byte[] bytes = Encoding.UTF8.GetBytes(SettingsHandler.SerializeSaveGame(data));
		if (openedGame == null)
		{
			pendingData = bytes;
			return;
		}
		pendingData = null;
		PlayGamesPlatform.Instance.SavedGame.CommitUpdate(openedGame, bytes, (status, game) => {
			if (status == SavedGameRequestStatus.Success)
			{
				openedGame = game;
			}
		});
	}

	/// <summary>
	/// The Options screen's saved-game button: signs in if needed, then loads the Google Play save.
	/// </summary>
	public void ChooseGPSave()
	{
		SocialManager social = SocialManager.Instance();
		if (social.IsAuthenticated())
		{
			Open();
		}
		else
		{
			social.Authenticate(success => { });
		}
	}
}
