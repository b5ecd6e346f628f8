using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public partial class LevelEnd {

	/// <summary>
	/// The debriefing once the zeppelin crosses the line: the score and bananas are saved and the
	/// score reported, then the stat screen shows the score, the best score and the bananas, a
	/// power-up is unlocked when the bananas now reach one, and a rating may be asked for.
	/// </summary>
	private IEnumerator LevelComplete() {
		GameController controller = GameController.instance;
		SettingsHandler settings = controller.settings;
		LevelDescription level = controller.LevelData[controller.selectedLevel];
		int score = controller.score;

		AudioController.instance.Play(successSound);

		int bestScore = Mathf.Max(score, settings.GetLevelScore(level.sceneName));
		settings.SetLevelScore(level.sceneName, score);
		if (controller.Bananas != null) {
			controller.SaveBananas();
		}
		controller.Social.ReportScore(controller.selectedLevel, score);

		yield return new WaitForSeconds(waitBeforeDebriefing);

		Transform screen = levelEndStatScreen.transform;
		levelEndStatScreen.SetActive(true);
		screen.SetAsLastSibling();
		HidePowerupPanel();
		screen.Find("Score").GetComponent<Text>().text = score.ToString();
		screen.Find("BestScore").GetComponent<Text>().text = bestScore.ToString();

		screen.Find("QuitButton").GetComponent<Button>().onClick.AddListener(OnQuit);
		screen.Find("RestartButton").GetComponent<Button>().onClick.AddListener(OnRestart);
		screen.Find("ContinueButton").GetComponent<Button>().onClick.AddListener(OnContinue);
		screen.Find("ShareButton").GetComponent<Button>().onClick.AddListener(OnFacebookShare);
		leaderboardButton = screen.Find("LeaderboardButton").GetComponent<Button>();
		leaderboardButton.onClick.AddListener(OnLeaderboard);

		ObjectiveLayout objectives = screen.Find("ObjectiveLayout").GetComponent<ObjectiveLayout>();
		objectives.Initialize(bananaSplatSound);
		objectives.SetLevelData(level);
		bool[] bananas = controller.Bananas ?? settings.GetLevelBananas(level.sceneName);
		objectives.SetBananas(bananas, true);
		// The set bananas drop in 0.4 s apart.
		yield return new WaitForSeconds(0.4f * controller.NumberOfBananas() + 0.5f);

		PowerupDescription unlocked = settings.UnlockPowerup(settings.GetTotalBananas());
		if (unlocked != null) {
			ShowPowerupPanel(unlocked);
		}

		CheckUnirate();
	}
}
