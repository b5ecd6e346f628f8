/*
 * Action kinds are numbered from zero and event stages from one, so the default event value
 * matches no stage.
 */
using UnityEngine;

public enum ISN_SoomlaAction {
	
	UPDATE_STATUS 			= 0, 
	UPDATE_STORY			= 1,
	UPLOAD_IMAGE			= 2, 
	GET_CONTACTS			= 3, 
	GET_FEED				= 4
}

public enum ISN_SoomlaEvent {
	STARTED			= 1, 
	FINISHED		= 2,
	CANCELLED 		= 3, 
	FAILED 			= 4
}
