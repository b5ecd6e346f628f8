/*
 * Picker modes numbered from one, so the zero default matches no named mode.
 */
using UnityEngine;

public enum IOSDateTimePickerMode {	
	Time			= 1, 
	Date			= 2, 
	DateAndTime		= 3, 
	CountdownTimer	= 4
}
