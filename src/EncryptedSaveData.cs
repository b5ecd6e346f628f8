/*
 * Player progress as plain public fields for XmlSerializer, which writes levels as a "Levels"
 * element of "Level" items; analytics starts enabled.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class EncryptedSaveData
{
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
	public bool analyticsEnabled = true;
}
