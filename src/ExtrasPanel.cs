using UnityEngine;

/// <summary>
/// The extras menu under the main menu: it leads to the zeppelin skins and the power-up list, and
/// back to the main menu.
/// </summary>
public class ExtrasPanel : SlidablePanel
{
	public MainMenu mainMenu;
	public SlidablePanel zeppelinPanel;
	public PowerupInfoPanel powerupInfoPanel;

	public void OnZeppelinsPressed()
	{
		Hide(true);
		zeppelinPanel.Show(true);
	}

	public void OnPowerupsPressed()
	{
		powerupInfoPanel.Show();
	}

	public void OnBackPressed()
	{
		Hide(true);
		mainMenu.BackFromExtras();
	}
}
