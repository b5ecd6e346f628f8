/*
 * Contract with a single parameterless call that tells an object to start playing.
 */
using UnityEngine;

public interface IAmbientSound
{
	void StartPlaying();
}
