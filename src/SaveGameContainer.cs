/*
 * Save root element "SaveGame" holding a version number and the progress fields also found in
 * EncryptedSaveData, without the analytics flag.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

[XmlRoot("SaveGame")]
public class SaveGameContainer
{
	public int version;
	public DateTime timestamp;
	
	public bool tutorialPlayed;
	public bool introPlayed;
	public int lastPlayedLevelIndex;
	public string zeppelinSkinId;
	[XmlArrayItem("Level")]
	[XmlArray("Levels")]
	public List<SavedLevelData> levels = new List<SavedLevelData>();
	public List<string> unlockedPowerups = new List<string>();
	public List<string> usedPowerups = new List<string>();
}
