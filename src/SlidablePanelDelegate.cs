/*
 * Callback contract that receives which panel finished animating and whether it is visible.
 */
using UnityEngine;

public interface SlidablePanelDelegate
{
	void PanelAnimationComplete(SlidablePanel panel, bool isVisible);
}
