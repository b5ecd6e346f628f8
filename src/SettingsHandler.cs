/*
 * Keeps two kinds of player state: device preferences (audio, control layout, sign-in skip, save
 * name) in PlayerPrefs, and game progress (levels, scores, bananas, powerups, skin, flags) in a
 * SaveGameContainerV2 written to a file under persistentDataPath and pushed to CloudSaveManager.
 * Load reads the prefs, then the file, lets a valid cloud save replace that, and builds the
 * unlocked powerup list last. Progress setters and score methods change the container and call
 * WriteScoreFile, which stamps the time, encodes the inner save, writes the file and updates the
 * cloud. Preference setters only change fields and audio until SavePreferences stores them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

using System.Xml;
using System.Xml.Serialization;

public class SettingsHandler
{
	/// <summary>
	/// Written to new and converted containers and to PlayerPrefs; DeserializeSaveGame treats any
	/// container with version 1 or lower as the old layout and converts it.
	/// </summary>
	const int SAVE_VERSION = 2;
	const string saveFileName = "savegame.dat";

	//internal variables
	private bool _playSounds;
	private bool _playMusic;
	private bool _dialogueText;
	private bool _dialogueVoice;

	/// <summary>
	/// Load assigns these fields directly, so the AudioListener and AudioController calls in the
	/// Volume and MusicVolume setters do not run when settings are loaded.
	/// </summary>
	private float _volume;
	private float _musicVolume;
	private float _dialogueVolume;

	private int _lastLevelIndex;

	private float _controlOpacity;
	private bool _floatingStick;
	private bool _floatingBombButton;

	private bool _skipSignIn;

	private string _saveGameName;

	/// <summary>
	/// Loaded from Resources by whichever method needs it first and reused afterwards.
	/// </summary>
	private PowerupData powerupData;
	/// <summary>
	/// Descriptions matching the ids in the save's unlockedPowerups; rebuilt by BuildPowerupList
	/// and appended to by UnlockPowerup.
	/// </summary>
	private List<PowerupDescription> unlockedPowerups;

	/// <summary>
	/// When set, UnlockedPowerups reports every powerup and UnlockPowerup does nothing.
	/// </summary>
	public static bool powerupsUnlockedDebug = false;

	/// <summary>
	/// Replaced wholesale by ReadScoreFile, CheckCloudSave and ResetScores, so a reference taken
	/// from SavedGame before one of those points at the discarded container.
	/// </summary>
	private SaveGameContainerV2 saveGameContainer;
	public SaveGameContainerV2 SavedGame { get { return saveGameContainer; } }

	#region properties
	public float Volume
	{
		get
		{
			return _volume;
		}
		set
		{
			_volume = value;
			AudioListener.volume = _volume;
		}
	}
	
	public float MusicVolume
	{
		get
		{
			return _musicVolume;
		}
		set
		{
			_musicVolume = value;
			AudioController.instance.SetMusicVolume(_musicVolume);
		}
	}
	
	public float DialogueVolume
	{
		get
		{
			return _dialogueVolume;
		}
		set
		{
			_dialogueVolume = value;
		}
	}
	
	public bool PlaySounds
	{
		get
		{
			return _playSounds;
		}
		// Muting or pausing here only reaches AudioController; the value is stored in PlayerPrefs
		// only when SavePreferences runs.
		set
		{
			_playSounds = value;
			if( _playSounds )
				AudioController.instance.UnMuteSounds();
			else
				AudioController.instance.MuteSounds();
		}
	}
	
	public bool PlayMusic
	{
		get
		{
			return _playMusic;
		}
		set
		{
			_playMusic = value;
			if( _playMusic )
				AudioController.instance.UnPauseMusic();
			else
				AudioController.instance.PauseMusic();
		}
	}
	
	public bool ShowDialogueText
	{
		get
		{
			return _dialogueText;
		}
		set
		{
			_dialogueText = value;
		}
	}
	
	public bool PlayDialogueVoice
	{
		get
		{
			return _dialogueVoice;
		}
		set
		{
			_dialogueVoice = value;
		}
	}
	
	/// <summary>
	/// Unlike the preference properties, these progress flags live in the save container, and each
	/// assignment writes the file and the cloud at once.
	/// </summary>
	public bool TutorialPlayed
	{
		get { return saveGameContainer.save.tutorialPlayed; }
		set
		{
			saveGameContainer.save.tutorialPlayed = value;
			WriteScoreFile();
		}
	}

	public bool IntroMoviePlayed
	{
		get { return saveGameContainer.save.introPlayed; }
		set
		{
			saveGameContainer.save.introPlayed = value;
			WriteScoreFile();
		}
	}

	public float ControlOpacity
	{
		get { return _controlOpacity; }
		set { _controlOpacity = value; }
	}

	public bool FloatingStick
	{
		get { return _floatingStick; }
		set { _floatingStick = value; }
	}

	public bool FloatingBombButton
	{
		get { return _floatingBombButton; }
		set { _floatingBombButton = value; }
	}

	public bool SkipSignIn
	{
		get { return _skipSignIn; }
		set { _skipSignIn = value; }
	}

	public string SaveGameName
	{
		get { return _saveGameName; }
		set { _saveGameName = value; }
	}
	
	public int LastPlayedLevel
	{
		get { return saveGameContainer.save.lastPlayedLevelIndex; }
		set 
		{
			saveGameContainer.save.lastPlayedLevelIndex = value;
			WriteScoreFile();
		}
	}

	/// <summary>
	/// This setter does not write; the new id reaches disk and cloud with the next WriteScoreFile.
	/// </summary>
	public string ZeppelinSkin
	{
		get { return saveGameContainer.save.zeppelinSkinId; }
		set { saveGameContainer.save.zeppelinSkinId = value; }
	}

	/// <summary>
	/// Outside debug mode this is the live internal list, so a caller that adds to it changes what
	/// the handler holds; in debug mode a fresh list of every powerup in PowerupData is built on
	/// each call.
	/// </summary>
	public List<PowerupDescription> UnlockedPowerups
	{
		get 
		{ 
			if(!powerupsUnlockedDebug)
				return unlockedPowerups;

			// return all of them
			List<PowerupDescription> list = new List<PowerupDescription>();
			if(powerupData == null)
				powerupData = Resources.Load("PowerupData") as PowerupData;

			foreach (PowerupDescription desc in powerupData.powerups) 
			{
				list.Add(desc);
			}

			return list;
		}
	}

	/// <summary>
	/// Kept in the save container rather than PlayerPrefs, so the choice follows a cloud save that
	/// replaces the container.
	/// </summary>
	public bool AnalyticsEnabled 
	{ 
		get { return saveGameContainer.save.analyticsEnabled; }
		set 
		{
			saveGameContainer.save.analyticsEnabled = value;
			WriteScoreFile();
			GameController.instance.EnableAnalytics(value);
		} 
	}

	#endregion
	
	/// <summary>
	/// Encodes in two passes: the inner save is serialized to XML, passed through Encrypt and
	/// stored in container.data, then the whole container is serialized. The argument's data field
	/// is overwritten as a side effect.
	/// </summary>
	public static string SerializeSaveGame(SaveGameContainerV2 container) 
	{
		//For security, I have hidden container contents in information and then saved it.
		XmlSerializer encryptionSerializer = new XmlSerializer(typeof(EncryptedSaveData));
		string containerXml;
		using (StringWriter sw = new StringWriter())
		{
			using (XmlWriter writer = XmlWriter.Create(sw))
			{
				encryptionSerializer.Serialize(writer, container.save);
			}
			containerXml = sw.ToString(); // Your XML
		}
		
		container.data = Encrypt(containerXml);


		XmlSerializer serializer = new XmlSerializer(typeof(SaveGameContainerV2));
		string result;
		using (StringWriter sw = new StringWriter())
		{
			using (XmlWriter writer = XmlWriter.Create(sw))
			{
				serializer.Serialize(writer, container);
			}
			result = sw.ToString(); // Your XML
		}

		return result;
	}

	/// <summary>
	/// Reverses SerializeSaveGame by reading the outer container and decoding data back into save.
	/// A container of version 0 or 1 is parsed again from the same text as the old
	/// SaveGameContainer layout and converted, and imported is set so the caller can rewrite the
	/// file in the new format. Malformed XML or Base64 throws to the caller.
	/// </summary>
	public static SaveGameContainerV2 DeserializeSaveGame(String data, ref bool imported) 
	{
		XmlSerializer xmlSerializer = new XmlSerializer(typeof(SaveGameContainerV2));
		SaveGameContainerV2 saveContainer = null;

		using (StringReader sr = new StringReader(data))
		{
			saveContainer = xmlSerializer.Deserialize(sr) as SaveGameContainerV2;

			if(saveContainer.version <= 1) // Version 0 and 1 saves are considered obsolete
			{
				saveContainer = ImportFromV1Save(data);
				imported = true;
			}
			else
			{
				//Assign local save to data
				String decryptedData = Decrypt(saveContainer.data);
				XmlSerializer saveDataSerializer = new XmlSerializer(typeof(EncryptedSaveData));

				using (StringReader sr2 = new StringReader(decryptedData))
				{
					saveContainer.save = saveDataSerializer.Deserialize(sr2) as EncryptedSaveData;
				}
			}
		}

		return saveContainer; 
	}


	
//	PLAYER PREFS	 	PLAYER PREFS	 	PLAYER PREFS	 	PLAYER PREFS	 	PLAYER PREFS
//	PLAYER PREFS	 	PLAYER PREFS	 	PLAYER PREFS	 	PLAYER PREFS	 	PLAYER PREFS
//	PLAYER PREFS	 	PLAYER PREFS	 	PLAYER PREFS	 	PLAYER PREFS	 	PLAYER PREFS	

	public void Initialize()
	{
		// listen for the cloud settings
		if(CloudSaveManager.Instance != null)
			CloudSaveManager.Instance.onCloudSaveReceived = OnCloudSaveReceived;
	}

	/// <summary>
	/// The file is read before the cloud check so that valid cloud data replaces it, and the
	/// powerup list is built only after the container is final. With no stored prefs, sound volume
	/// starts at 0.75, music and dialogue at 1, control opacity at 0.5.
	/// </summary>
	public void Load() 
	{
		//Prefs
		this._volume = PlayerPrefs.GetFloat("AudioVolumeValue", 0.75f);
		this._musicVolume = PlayerPrefs.GetFloat("MusicVolumeValue", 1f);
		this._dialogueVolume = PlayerPrefs.GetFloat("DialogueVolumeValue", 1f);
		// Booleans are stored as ints; Convert.ToBoolean maps 0 to false and any other value to
		// true.
		this._playSounds = Convert.ToBoolean(PlayerPrefs.GetInt("PlaySounds", 1));
		this._playMusic = Convert.ToBoolean(PlayerPrefs.GetInt("PlayMusic", 1));
		this._dialogueText = Convert.ToBoolean(PlayerPrefs.GetInt("ShowDialogueText", 1));
		this._dialogueVoice = Convert.ToBoolean(PlayerPrefs.GetInt("PlayDialogueVoice", 1));
		this._controlOpacity = PlayerPrefs.GetFloat("ControlOpacity", 0.5f);
		this._floatingStick = Convert.ToBoolean(PlayerPrefs.GetInt("FloatingStick", 1));
		this._floatingBombButton = Convert.ToBoolean(PlayerPrefs.GetInt("FloatingBombButton", 1));
		this._skipSignIn = Convert.ToBoolean(PlayerPrefs.GetInt("SkipSignIn", 0));
		this._saveGameName = PlayerPrefs.GetString("SaveGameName", string.Empty);

		// Files
		this.ReadScoreFile();

		this.CheckCloudSave();

		this.BuildPowerupList();
	}
	
	/// <summary>
	/// Writes every preference field plus SaveVersion and flushes with PlayerPrefs.Save; no setter
	/// calls this, so preference changes are not stored until it runs.
	/// </summary>
	public void SavePreferences() 
	{
		PlayerPrefs.SetInt("SaveVersion", SAVE_VERSION);
		PlayerPrefs.SetInt("PlaySounds", Convert.ToInt32(this._playSounds));
		PlayerPrefs.SetInt("PlayMusic", Convert.ToInt32(this._playMusic));
		PlayerPrefs.SetInt("ShowDialogueText", Convert.ToInt32(this._dialogueText));
		PlayerPrefs.SetInt("PlayDialogueVoice", Convert.ToInt32(this._dialogueVoice));
		PlayerPrefs.SetFloat("AudioVolumeValue", this._volume);
		PlayerPrefs.SetFloat("MusicVolumeValue", this._musicVolume);
		PlayerPrefs.SetFloat("DialogueVolumeValue", this._dialogueVolume);
		PlayerPrefs.SetFloat("ControlOpacity", this._controlOpacity);
		PlayerPrefs.SetInt("FloatingStick", Convert.ToInt32(this._floatingStick));
		PlayerPrefs.SetInt("FloatingBombButton", Convert.ToInt32(this._floatingBombButton));
		PlayerPrefs.SetInt("SkipSignIn", Convert.ToInt32(this._skipSignIn));

		PlayerPrefs.SetString("SaveGameName", this._saveGameName);

		PlayerPrefs.Save();
	}

	/// <summary>
	/// Uses WriteScoreFile's defaults, so the cloud copy is updated as well.
	/// </summary>
	public void SaveGame()
	{
		this.WriteScoreFile();
	}

	/// <summary>
	/// When CheckCloudSave adopts the cloud container, the powerup list is rebuilt from it and
	/// onSaveGameChanged listeners learn that the save was replaced.
	/// </summary>
	public void OnCloudSaveReceived()
	{
		if(CheckCloudSave())
		{
			BuildPowerupList();

			if (onSaveGameChanged != null)
				onSaveGameChanged();
		}
	}

	/// <summary>
	/// Returns true only when the manager exists and reports valid data; then the current container
	/// is replaced by the cloud one, or by an empty current-version container when the cloud holds
	/// none. The local file is not rewritten here.
	/// </summary>
	bool CheckCloudSave()
	{
		if(CloudSaveManager.Instance == null)
			return false;

		if( CloudSaveManager.Instance.HasValidData )
		{
			var cloudData = CloudSaveManager.Instance.GetCloudSave();

			if( cloudData == null )
			{
				// this is the first time the game has ever been played
				cloudData = new SaveGameContainerV2();
				cloudData.version = SAVE_VERSION;
			}

			saveGameContainer = cloudData;

			return true;
		}
		else
		{
			return false;
		}
	}

	
//	READ WRITE SAVE	 	READ WRITE SAVE	 	READ WRITE SAVE	 	READ WRITE SAVE	
//	READ WRITE SAVE	 	READ WRITE SAVE	 	READ WRITE SAVE	 	READ WRITE SAVE	
//	READ WRITE SAVE	 	READ WRITE SAVE	 	READ WRITE SAVE	 	READ WRITE SAVE

	String GetSaveFilePath() 
	{
		return Path.Combine(Application.persistentDataPath, SettingsHandler.saveFileName);
	}


	/// <summary>
	/// Copies the old layout's progress fields into a fresh container stamped with the current
	/// version; fields the old layout lacks, such as analyticsEnabled, keep the new container's
	/// defaults.
	/// </summary>
	static SaveGameContainerV2 ImportFromV1Save(string data)
	{
		XmlSerializer serializer = new XmlSerializer(typeof(SaveGameContainer));
		SaveGameContainerV2 newContainer = new SaveGameContainerV2();
		newContainer.version = SettingsHandler.SAVE_VERSION;

		using (StringReader sr = new StringReader (data)) 
		{
			SaveGameContainer oldContainer = serializer.Deserialize (sr) as SaveGameContainer;

			newContainer.save.timestamp = oldContainer.timestamp;
			newContainer.save.tutorialPlayed = oldContainer.tutorialPlayed;
			newContainer.save.introPlayed = oldContainer.introPlayed;
			newContainer.save.lastPlayedLevelIndex = oldContainer.lastPlayedLevelIndex;
			newContainer.save.zeppelinSkinId = oldContainer.zeppelinSkinId;
			newContainer.save.levels = oldContainer.levels;
			newContainer.save.unlockedPowerups = oldContainer.unlockedPowerups;
			newContainer.save.usedPowerups = oldContainer.usedPowerups;
		}

		return newContainer;
	}

	/// <summary>
	/// Any failure, whether the file is missing, unreadable or fails to decode, leaves a new empty
	/// container at the current version instead of throwing. A converted old-format save is written
	/// back at once, which also pushes it to the cloud.
	/// </summary>
	void ReadScoreFile()
	{

		try {
			bool imported = false;

			using(FileStream fs = new FileStream(this.GetSaveFilePath(), FileMode.Open)) 
			using (StreamReader sr = new StreamReader(fs)) 
			{
				string data = sr.ReadToEnd();

				saveGameContainer = DeserializeSaveGame(data, ref imported);
			}

			if (imported)
				WriteScoreFile();
		} 
		catch(Exception)
		{
			// empty container
			saveGameContainer = new SaveGameContainerV2();
			saveGameContainer.version = SAVE_VERSION;
		}
	}
	
	// Write score file to Disk, Cloud if update is required
	void WriteScoreFile(bool updateCloud = true, bool isReset = false)
	{
		// Stamped before serializing so the file and the cloud copy carry the same time.
		saveGameContainer.save.timestamp = System.DateTime.Now;

		try 
		{
			string data = SerializeSaveGame(saveGameContainer);

			// Serialization happens before the file is opened, so an exception there leaves the
			// previous file untouched.
			using(FileStream fs = new FileStream(this.GetSaveFilePath(), FileMode.Create))
			using (StreamWriter sw = new StreamWriter(fs)) 
			{
				sw.Write(data);
			}

			// Reached only after the disk write succeeds; exceptions anywhere in the try are
			// logged, not rethrown.
			if(updateCloud && CloudSaveManager.Instance != null)
			{
				CloudSaveManager.Instance.UpdateCloudSave(saveGameContainer, isReset);
			}
		}
		catch(Exception e)
		{
			Debug.LogException(e);
		}
	}

	/// <summary>
	/// Maps each saved id to its PowerupData description in the save's order, dropping ids with no
	/// match. Example: saved ids [b, a] with data [a, b, c] give [b, a].
	/// </summary>
	void BuildPowerupList()
	{
		unlockedPowerups = new List<PowerupDescription>();

		if(powerupData == null)
			powerupData = Resources.Load("PowerupData") as PowerupData;
		
		foreach (string id in saveGameContainer.save.unlockedPowerups) 
		{
			foreach (PowerupDescription desc in powerupData.powerups) 
			{
				if(desc.id == id)
				{
					unlockedPowerups.Add(desc);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Returns a usable skin id and stores it: a null or empty id becomes the first skin in the
	/// list, and a stored skin that IsZeppelinSkinUnlocked rejects is replaced by that first skin.
	/// Skins are loaded from Resources when none are passed, and nothing is written to disk here.
	/// </summary>
	public string ValidateZeppelinSkin(ZeppelinSkinData skins = null) 
	{
		if(skins == null)
			skins = Resources.Load("ZeppelinSkins") as ZeppelinSkinData;

		// if no id then assume default one
		if(saveGameContainer.save.zeppelinSkinId == null || saveGameContainer.save.zeppelinSkinId == string.Empty)
		{
			ZeppelinSkin sk = skins.zeppelinSkins[0];
			ZeppelinSkin = sk.id;

			return ZeppelinSkin;
		}
		// otherwise check to see if it is available, if not then set it to default one
		else
		{
			ZeppelinSkin sk = skins.Get(saveGameContainer.save.zeppelinSkinId);
			
			if(!IsZeppelinSkinUnlocked(sk))
			{
				// reset to default
				sk = skins.zeppelinSkins[0];
				ZeppelinSkin = sk.id;
			}

			return ZeppelinSkin;
		}
	}

	/// <summary>
	/// Skins with unlock type None are always available; other types are checked against current
	/// progress on every call.
	/// </summary>
	public bool IsZeppelinSkinUnlocked(ZeppelinSkin skin)
	{
		if(skin.unlockType == ZeppelinSkinUnlockType.None)
			return true;

		bool unlocked = false;

		List<LevelDescription> levels = GameController.instance.LevelData;

		switch(skin.unlockType)
		{
		// Counts listed (level, objective) pairs whose banana is set; levelNumber indexes
		// GameController's LevelData and objectiveId indexes that level's banana array. Example:
		// three pairs listed, two collected, numberOfObjectivesToUnlock 2, so unlocked.
		case ZeppelinSkinUnlockType.Objectives:
			int banCount = 0;
			for (int i = 0; i < skin.unlockObjectives.Length; i++) 
			{
				bool[] bananas = GetLevelBananas(levels[skin.unlockObjectives[i].levelNumber].sceneName);
				if(bananas[skin.unlockObjectives[i].objectiveId] == true)
					banCount++;
			}

			if(banCount >= skin.numberOfObjectivesToUnlock)
				unlocked = true;
			break;

		// Needs ten levels with all five bananas, checking only indices 1 to Count-2, so the first
		// and last LevelData entries never count. Example: 14 levels leave indices 1 to 12 to
		// choose from.
		case ZeppelinSkinUnlockType.Blimp:
			int levelCount = 0;

			// ignore train, dojo and race
			for (int i = 1; i < levels.Count - 1; i++) 
			{
				// 5 bananas on this level?
				if(GetNumberOfBananas(levels[i].sceneName) == 5)
					levelCount++;
			}

			if(levelCount >= 10)
				unlocked = true;

			break;

		// Needs at least 95 bananas summed over every saved level.
		case ZeppelinSkinUnlockType.Bruiser:
			if(GetTotalBananas() >= 95)
				unlocked = true;
			break;
		}

		return unlocked;
	}

	
//	SCORE HANDLING	 	SCORE HANDLING	 	SCORE HANDLING	 	SCORE HANDLING	 	SCORE HANDLING
//	SCORE HANDLING	 	SCORE HANDLING	 	SCORE HANDLING	 	SCORE HANDLING	 	SCORE HANDLING
//	SCORE HANDLING	 	SCORE HANDLING	 	SCORE HANDLING	 	SCORE HANDLING	 	SCORE HANDLING

	// Erase the file, use for testing purposes
	public void ResetScores(bool updateCloud = true) 
	{
		// Replaces the whole container, so tutorialPlayed, analyticsEnabled and the skin id return
		// to defaults along with scores.
		saveGameContainer = new SaveGameContainerV2();
		saveGameContainer.version = SAVE_VERSION;
		saveGameContainer.save.timestamp = System.DateTime.Now;

		GameController.instance.ResetTimePlayed();

		// isReset is passed through to the cloud update, and the powerup list is then rebuilt from
		// the new container.
		WriteScoreFile(updateCloud, true);

		BuildPowerupList();
	}


	// Get the level's data
	SavedLevelData GetLevelData (string sceneName) 
	{
		// Linear search by scene name; if a name appears twice the first record wins.
		foreach (SavedLevelData levelData in saveGameContainer.save.levels) 
		{
			if (levelData.sceneName == sceneName) 
				return levelData;
		}
		// no level was found, return null
		return null;
	}

	// Get the level's score
	public int GetLevelScore(string levelName) 
	{
		SavedLevelData levelData = GetLevelData(levelName);
		// A level never saved reads as 0.
		return levelData != null ? levelData.score : 0;
	}

	// Returns true if this is a new score, forces a full save to disk if true
	public bool SetLevelScore(string levelName, int score, bool save = true, bool overrideHighScore = false) 
	{
		SavedLevelData levelData = GetLevelData(levelName);

		// A first result for a level is always stored and reported as new whatever its value, and
		// the record starts with five cleared bananas.
		if (levelData == null) 
		{
			// new level
			levelData = new SavedLevelData();
			levelData.sceneName = levelName;
			levelData.score = score;
			levelData.bananas = new bool[5]; //Five collectibles per level.
			saveGameContainer.save.levels.Add(levelData);

			if (save)
				WriteScoreFile();

			return true;
		}

		// Ties are not new: stored 300 and score 300 returns false, while overrideHighScore true
		// stores even a lower 250 and returns true.
		if (score <= levelData.score && !overrideHighScore)
			return false;

		levelData.score = score;

		if (save)
			WriteScoreFile();

		return true;
	}

	//This creates a secure way to get the current level's bananas, to avoid null references. Use this.
	public bool[] GetLevelBananas(string levelName) 
	{
		// Returns the stored array itself, so writing into it changes the save in memory; an
		// unknown level gets a new all-false five-slot array that is not kept.
		SavedLevelData levelData = GetLevelData(levelName);

		if (levelData != null) 
		{
			return levelData.bananas;
		}

		return new bool[5];
	}

	public int GetNumberOfBananas(string levelName) 
	{
		bool[] bananas = GetLevelBananas(levelName);

		if (bananas == null)
			return 0;

		int count = 0;

		// Only the first five slots are counted, the size SetLevelScore creates.
		for (int i = 0; i < 5; i++) 
		{
			if (bananas[i])
				count++;
		}

		return count;
	}

	/// <summary>
	/// Defaults to the current container when none is passed; each level adds up to five.
	/// </summary>
	public int GetTotalBananas(SaveGameContainerV2 container = null) 
	{
		if(container == null)
			container = saveGameContainer;

		int count = 0;

		foreach (SavedLevelData levelData in container.save.levels) 
		{
			for (int i = 0; i < 5; i++) 
			{
				if (levelData.bananas[i])
					count++;
			}
		}

		return count;
	}

	public int GetTotalScore(SaveGameContainerV2 container = null) 
	{
		if(container == null)
			container = saveGameContainer;

		int total = 0;
		
		foreach (SavedLevelData levelData in container.save.levels) 
		{
			total += levelData.score;
		}
		
		return total;
	}
	
	//When find a new banana it stores the updated bool[] array in this collection.
	public void SetLevelBananas(string levelName, bool[] bananas) 
	{
		// Only an existing record is updated; for a level with no saved score the array is
		// dropped, yet the file is still written.
		SavedLevelData levelData = GetLevelData(levelName);
		
		if (levelData != null) 
		{
			levelData.bananas = bananas;
		}

		WriteScoreFile();
	}
	
	public bool CheckBanana(string levelName, int index) 
	{
		SavedLevelData levelData = GetLevelData(levelName);

		if (levelData == null) 
		{
			return false;
		}

		// For a saved level, index must lie in 0 to 4; an unknown level reads as false.
		return levelData.bananas[index];
	}

	/// <summary>
	/// Linear lookup by id in PowerupData; null when nothing matches.
	/// </summary>
	public PowerupDescription GetPowerup(string id) 
	{
		if(powerupData == null)
			powerupData = Resources.Load("PowerupData") as PowerupData;
		
		foreach (PowerupDescription desc in powerupData.powerups) 
		{
			if(desc.id == id)
				return desc;
		}

		return null;
	}

	/// <summary>
	/// Unlocks at most one powerup per call: the first in PowerupData order that is still locked
	/// and whose threshold is at or below bananas, added to the saved ids and the in-memory list,
	/// then written. Example: thresholds 5, 10, 20, none unlocked, bananas 12: the first call
	/// unlocks 5, a second unlocks 10.
	/// </summary>
	public PowerupDescription UnlockPowerup(int bananas) 
	{
		if(powerupsUnlockedDebug)
			return null;

		if(powerupData == null)
			powerupData = Resources.Load("PowerupData") as PowerupData;

		foreach (PowerupDescription desc in powerupData.powerups) 
		{
			if(!saveGameContainer.save.unlockedPowerups.Contains(desc.id) && bananas >= desc.bananasToUnlock)
			{
				saveGameContainer.save.unlockedPowerups.Add(desc.id);
				unlockedPowerups.Add(desc);

				WriteScoreFile();

				return desc;
			}
		}

		return null;
	}

	/// <summary>
	/// Reports whether the id was used before and records first use: the first call for an id
	/// returns false and writes the file, later calls return true without writing.
	/// </summary>
	public bool PowerupUsed(string powerupId) 
	{
		if(saveGameContainer.save.usedPowerups.Contains(powerupId))
			return true;

		// add to list
		saveGameContainer.save.usedPowerups.Add(powerupId);

		// save it out
		WriteScoreFile();

		return false;
	}

	/// <summary>
	/// Returns the lowest threshold among locked powerups still above the current total, not the
	/// shortfall, or -1 when none. Example: total 12, locked thresholds 10, 20, 30 give 20; 10 is
	/// already within reach and waits for UnlockPowerup.
	/// </summary>
	public int BananasToNextPowerup() 
	{
		if(powerupData == null)
			powerupData = Resources.Load("PowerupData") as PowerupData;

		var bananasNum = GetTotalBananas();
		var nextLowest = 100000;
		var hasOne = false;
		foreach (PowerupDescription desc in powerupData.powerups) 
		{
			if(!saveGameContainer.save.unlockedPowerups.Contains(desc.id) && bananasNum < desc.bananasToUnlock)
			{
				nextLowest = Mathf.Min(nextLowest, desc.bananasToUnlock);
				hasOne = true;
			}
		}

		return hasOne ? Mathf.Max(0, nextLowest) : -1;
	}

	/// <summary>
	/// Raised by OnCloudSaveReceived after a cloud save replaces the container.
	/// </summary>
	public System.Action onSaveGameChanged;

	#region Encrypting
	/// <summary>
	/// XORs each character with the key character at the same index modulo the key length; applying
	/// it twice restores the input, which is why Decrypt reuses it.
	/// </summary>
	static string Obfuscate(string data) 
	{
		string secret = "SAVE_OBFUSCATION_KEY_PLACEHOLDER";
		StringBuilder encoded = new StringBuilder();
		for (int i = 0; i < data.Length; i++)
		{
			encoded.Append((char) (data[i] ^ (secret[i % secret.Length])));
		}
		return encoded.ToString();
	}
	/// <summary>
	/// The XOR result becomes UTF-8 bytes and then Base64, giving text that fits in an XML element.
	/// </summary>
	static string Encrypt(string toEncrypt)
	{
		Byte[] ret = Encoding.UTF8.GetBytes(SettingsHandler.Obfuscate(toEncrypt));
		return Convert.ToBase64String(ret, 0, ret.Length);
	}
	
	/// <summary>
	/// Undoes Encrypt in reverse: Base64 to bytes, bytes to a string, then the same XOR.
	/// </summary>
	static string Decrypt(string toDecrypt)
	{
		Byte[] bytes = Convert.FromBase64String(toDecrypt);
		
		string decrypted = Encoding.UTF8.GetString(bytes);
		
		return SettingsHandler.Obfuscate(decrypted);
	}
	#endregion
}
