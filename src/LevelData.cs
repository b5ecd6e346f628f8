using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;


[Serializable]
public class LevelDescription
{
    public string sceneName;
    public int bananasToUnlock;
    public bool isEnabled;
    public string title;
    public string description;
    public Sprite levelButtonImage;
    public string gameCenterLeaderboardId;
    public string googlePlayLeaderboardId;
    /// <summary>
    /// Both arrays start with five entries each.
    /// </summary>
    public string[] objectiveDescriptions;      // One per objective (must be same as number of objectives to have a display)
    public Sprite[] objectiveThumbnails;        // One per objective (must be same as number of objectives to have a display)
    public int scoreObjectiveValue;

    public LevelDescription()
    {
        objectiveDescriptions = new string[5];
        objectiveThumbnails = new Sprite[5];
    }
}

[CreateAssetMenu]
public class LevelData : ScriptableObject
{
    /// <summary>
    /// One entry per level, in the order the levels are listed.
    /// </summary>
    public List<LevelDescription> levels;       // Saved to a file and loaded when the game launches
}
