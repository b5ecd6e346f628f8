/*
 * Serializable pair of level number and objective id, plus unlock kinds with None as the default.
 */
using System;
using UnityEngine;

[Serializable]
public struct ZeppelinSkinUnlock
{
	public int levelNumber;
	public int objectiveId;
}

public enum ZeppelinSkinUnlockType
{
	None,
	Objectives,
	Blimp,
	Bruiser
}
