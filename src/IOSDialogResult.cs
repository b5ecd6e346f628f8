/*
 * Dialog outcomes from YES to DECLINED; YES is zero, so it is the default.
 */
using UnityEngine;

public enum IOSDialogResult {	
	YES,	
	NO,	
	RATED,	
	REMIND,	
	DECLINED,	
}
