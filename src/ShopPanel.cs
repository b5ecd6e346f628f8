/*
 * Slidable panel that remembers which panel opened it and, on back, hides itself and shows that
 * panel again.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class ShopPanel : SlidablePanel 
{
	SlidablePanel previousPanel;

	public void Show(SlidablePanel previous, bool animated = true)
	{
		previousPanel = previous;
		base.Show(animated);
	}

	public void OnBackButton()
	{
		this.Hide();
		previousPanel.Show();
	}
}
