using System;
using UnityEngine;

public enum GK_InviteRecipientResponse {
	Accepted,			// They accepted the request and were connected to the game.
	Declined,			// The user declined the invitation.
	Failed,				// The invitation request failed.
	Incompatible,		// Their game version was incompatible.
	UnableToConnect,	// They couldn't be connected to the game.
	NoAnswer			// Did not response at all.
}



/// <summary>
/// Values run TODAY 0, WEEK 1, ALL_TIME 2, the reverse of declaration order, so keep them explicit.
/// </summary>
public enum GK_TimeSpan {
	ALL_TIME = 2,
	WEEK = 1,
	TODAY = 0
}

/// <summary>
/// FRIENDS is zero, so a default GK_CollectionType means friends, not global.
/// </summary>
public enum GK_CollectionType {
	GLOBAL = 1,
	FRIENDS = 0
}

public enum GK_MatchType {
	TurnBased = 0,
	RealTime = 1
}


public enum GK_MatchSendDataMode {
	RELIABLE = 0,
	UNRELIABLE = 1
}


public enum GK_PhotoSize {
	GKPhotoSizeSmall = 0,
	GKPhotoSizeNormal = 1
}

public enum GK_PlayerConnectionState
{
	Unknown,
	Connected,
	Disconnected	
}

public enum GK_TurnBasedMatchStatus
{
	Unknown	= 0,
	Open	= 1,
	Ended 	= 2,
	Matching = 3
};


/**
 * Flags that describe the status of a player within a turn-based match.
 */

public enum GK_TurnBasedParticipantStatus
	{
	Unknown =0,
	Invited =1,
	Declined =2,
	Matching =3,
	Active =4,
	Done =5
};
