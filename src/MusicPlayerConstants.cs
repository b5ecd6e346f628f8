/*
 * Playback states plus repeat and shuffle modes; both mode enums put Default first as the zero
 * value.
 */
using UnityEngine;

public enum MP_MusicPlaybackState{
	Stopped,
	Playing,
	Paused,
	MPMInterrupted,
	SeekingForward,
	SeekingBackward
}

public enum MP_MusicRepeatMode{
	Default,
	None,
	One,
	All
}

public enum MP_MusicShuffleMode{
	Default,
	Off,
	Songs,
	Albums
}
