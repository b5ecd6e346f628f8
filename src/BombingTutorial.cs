/*
 * Runs a bombing tutorial once TriggerTutorial is called. It attaches an aim assist to the
 * zeppelin, points at the bomb button, then slides in a counter panel and counts destroyed targets
 * until targetsToDestroy is reached. On success it turns the panel green, slides it away,
 * completes the objective, and teleports the zeppelin to teleportOnComplete behind a fade. Start
 * must have cached the UI canvas before the tutorial begins, because the coroutines find their
 * panels under it.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using UnityEngine.UI;
using SmartLocalization;

public class BombingTutorial : LevelObjective {

	public float tutorialStartDelay;
	public int targetsToDestroy;
	public BombTrajectoryAssist aimAssist;
	public GameObject bombButtonArrow;
	public GameObject teleportOnComplete;
	public ParallaxLayer parallaxLayer;
	public GameObject aimAssistPrefab;

	GameObject uiCanvas;
	RectTransform tutorialPanel;
	RectTransform targetsRect;
	Text tutorialText;
	Text targetsText;

	int targetsDestroyed;

	public void Start() { 
		uiCanvas = GameObject.Find("UICanvas");
	}
	
	public void TriggerTutorial() {
		StartCoroutine(StartTutorial());
	}
	
	IEnumerator StartTutorial() {
		var container = Instantiate(aimAssistPrefab);
		container.transform.SetParent(GameController.instance.zeppelin.transform, false);
		aimAssist = container.GetComponent<BombTrajectoryAssist>();
		aimAssist.zeppelin = GameController.instance.zeppelin;
		// The assist stays attached but hidden during tutorialStartDelay.
		aimAssist.enabled = false;
		yield return new WaitForSeconds(tutorialStartDelay);
		bombButtonArrow.SetActive(true);
		aimAssist.enabled = true;
		aimAssist.range = 0f;
		// This tweens the preview range from 0 to 1 over 1.5 s and plays it three times, so the
		// trajectory visibly grows three times.
		DOTween.To(()=> aimAssist.range, x=> aimAssist.range = x, 1f, 1.5f).SetLoops(3);
		// The arrow stays fully visible for 5 s, then fades out over 2 s.
		bombButtonArrow.GetComponent<Image>().DOFade(0f, 2f).SetDelay(5);
		yield return new WaitForSeconds(4f);
		
		targetsDestroyed = 0;
		tutorialPanel = uiCanvas.transform.Find("BombTutorialPanel") as RectTransform;
		tutorialPanel.DOAnchorPos(new Vector2(0f, tutorialPanel.anchoredPosition.y), 1f).SetEase(Ease.OutElastic);
		tutorialText = tutorialPanel.Find("Text").GetComponent<Text>();
		targetsRect = tutorialPanel.Find("Number").GetComponent<RectTransform>();
		targetsText = targetsRect.GetComponent<Text>();
		// The listener is added only after the panel and text fields are assigned, so OnTargetDead
		// always has them to update.
		Events.instance.AddListener<TargetDeadEvent>(OnTargetDead);
	}
	
	public void OnTargetDead(TargetDeadEvent e) {
		// Trees can be destroyed by bombs but do not count toward the tutorial total.
		if (e.target.gameObject.CompareTag("tree")) {
			return;
		}
		targetsDestroyed += 1;
		targetsText.text = targetsDestroyed + "/" + targetsToDestroy;
		targetsRect.DOPunchScale(new Vector3(1.5f, 1.5f, 1f), 0.3f, 10, 1f);
		// With targetsToDestroy 3, the third counted kill shows "3/3" and ends the tutorial.
		// Removing the listener here means any later kills are ignored.
		if(targetsDestroyed >= targetsToDestroy) {
			Events.instance.RemoveListener<TargetDeadEvent>(OnTargetDead);
			StartCoroutine(FinishTutorial());
		}
	}
	
	IEnumerator FinishTutorial() {
		tutorialText.DOColor(Color.green, 0.2f);
		targetsText.DOColor(Color.green, 0.2f);
		yield return new WaitForSeconds(1.5f);
		tutorialPanel.DOAnchorPos(new Vector2(1000f, tutorialPanel.anchoredPosition.y), 0.25f).SetEase(Ease.InBack);
		aimAssist.enabled = false;
		ObjectiveComplete();
		StartCoroutine(TeleportToEnd());
	}

	IEnumerator TeleportToEnd() {
		yield return new WaitForSeconds(1f);
		var zep = GameController.instance.zeppelin.transform;
		var background = uiCanvas.transform.Find("FadeImage").GetComponent<Image>();
		background.gameObject.SetActive(true);
		background.color = new Color(0f, 0f, 0f, 0f);
		yield return background.DOFade(1f, 0.5f).WaitForCompletion();
		// The offset is taken before the move so the parallax layer can shift by exactly the
		// distance the zeppelin jumped.
		var offset = teleportOnComplete.transform.position - zep.position;
		zep.position = teleportOnComplete.transform.position;

		var rigidbody = zep.GetComponent<Rigidbody2D>();
		// The zeppelin is given a fixed rightward speed at the new spot, so it keeps flying while
		// the screen is black.
		rigidbody.velocity = new Vector2(7f, 0f);

		parallaxLayer.WarpCamera(offset);
		yield return new WaitForSeconds(0.5f);
		yield return background.DOFade(0f, 0.5f).WaitForCompletion();
		background.gameObject.SetActive(false);
	}

}
