using System.IO;
using UnityEngine;

/// <summary>
/// Chooses between win and fail entries by mWIN and chains to nextDialogueOnWin or
/// nextDialogueOnFail. mWIN is set by a LevelObjectiveEvent, by PlayDialogue or by the banana
/// count.
/// </summary>
public class TargetDialogueTrigger : SimpleDialogueTrigger
{
    /// <summary>
    /// The prefix path where to search for the audio files.
    /// </summary>
    private const string resourcePath = "Sounds/GeneralChatter/";

    // TargetDialogueTrigger specific fields:

    [Space(12), Header("TargetDialogue settings"), Space(12)]
    [Tooltip("The next dialogue to trigger on victoy.")]
    public GameObject nextDialogueOnWin;
    [Tooltip("The next dialogue to trigger on failure.")]
    public GameObject nextDialogueOnFail;

    [Space(12)]
    [Tooltip("If success or failure can not be determined default back to 'win' dialog.")]
    public bool defaultToWinDialog;

    /// <summary>
    /// Triggers the dialogue to appear as soon as the event it observes is raised.
    /// </summary>
    [Tooltip("Triggers the dialogue immediately when the right event is received.")]
    public bool triggerImmediately;

    /// <summary>
    /// When randomizing, the index is drawn and clamped against onWinTexts, and clamped again
    /// against onFailTexts when the fail line shows. The other arrays are indexed with the same value.
    /// </summary>
    public bool randomizeDialogue;
    public string[] onWinTexts;
    public Sprite[] onWinMugSprites;
    public AudioClip[] onWinVoices;
    public string[] onWinStreamingVoices;
    public string[] onFailTexts;
    public Sprite[] onFailMugSprites;
    public AudioClip[] onFailVoices;
    public string[] onFailStreamingVoices;
    /// <summary>
    /// This is here for easy switching form "random" to "bananas" mode.
    /// If this one is set the dialog will not check for a flight win but it will check for collected bananas
    /// of the current level and change the win flag accordingly. Because the rest of the behaviour stays the
    /// same it is easy to switch between the two modes.
    /// On the other hand you can not have these two things at the same time, but it should be easy to
    /// extend this class to support that.
    /// @see TriggerDialogue()
    /// </summary>
    public bool bananasForWin = false;

    /// <summary>
    /// Just a flag to remember our outcome for when its time to show our dialogue.
    /// </summary>
    private bool mWIN;
    /// <summary>
    /// Stores the state of the played sound.
    /// There is a change for dialogue to repeat itself when the
    /// game returns to the same trigger area multiple times.
    /// </summary>
    private bool audioHasPlayed = false;
    /// <summary>
    /// Remember we removed our listener to avoid repeat.
    /// </summary>
    private bool mListenerRemoved;

    [Header("LevelObjectiveEvent settings")]
    [Space(12)]
    [Tooltip("Objective number to listen to.")]
    [Space(12)]
    public int objectiveId = -1;


    /// <summary>
    /// 'new' hides the base Start, so base.Start is called explicitly to look up the panel.
    /// </summary>
    public new void Start()
    {
        base.Start();

        // Removed again once handled, whichever path shows the dialogue first.
        Events.instance.AddListener<LevelObjectiveEvent>(OnObjectiveEvent);

        // check next dialogue state
        if (this.nextDialogue != null)
        {
            // nextDialogue is overwritten in TriggerDialogue with the win or fail target.
            Debug.LogWarning("Warning: TargetDialogueTrigger will ignore 'nextDialogue', use 'nextDialogueOnWin' and 'nextDialogueOnFail' instead.");
        }
    }


	private void OnObjectiveEvent(LevelObjectiveEvent loe)
	{
        // don't react if it is a different objective than the one we're interested in
        if (this.objectiveId != -1 && loe.objective != null && this.objectiveId != loe.objective.id)
		{
			return;
		}

        // seems we are registered for the right event anyway
        mWIN = true;

        // remove event listener to ensure this only runs once
        Events.instance.RemoveListener<LevelObjectiveEvent>(OnObjectiveEvent);
		this.mListenerRemoved = true;

		//Dialogue event is immediate :
		if (this.triggerImmediately)
		{
			// Event-driven display fades in, while the collider path shows it without animation.
			TriggerDialogue(true);
        }
    }

    public void OnDestroy()
    {
        if (Events.instance != null)
        {
            Events.instance.RemoveListener<LevelObjectiveEvent>(OnObjectiveEvent);
        }
    }

    // draw lines to show next dialogue
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;

        Vector3 start = this.transform.position;
        Vector3 end = start;
        start.y -= 25;
        end.y += 25;

        Gizmos.DrawLine(start, end);

        if (previousDialogue != null)
        {
            Gizmos.DrawLine(this.transform.position, previousDialogue.transform.position);
        }

        if (this.nextDialogueOnWin != null)
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawLine(this.transform.position, nextDialogueOnWin.transform.position);
        }

        if (this.nextDialogueOnFail != null)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawLine(this.transform.position, nextDialogueOnFail.transform.position);
        }
    }

	/// <summary>
	/// Sets the outcome from outside and overrides any result stored from an earlier event.
	/// </summary>
	public void PlayDialogue(bool win)
	{
        // because the event is raised in the FlightWin state we have to store that
		mWIN = win;

        // whatever the result this dialogue will appear only once
        Events.instance.RemoveListener<LevelObjectiveEvent>(OnObjectiveEvent);
		this.mListenerRemoved = true;

        this.TriggerDialogue();
	}

    // @param animated: whether to fade the dialogue in/out.
    public sealed override void TriggerDialogue(bool animated = false)
    {
        // check state
        if (Zeppelin.isDead)
        {
            EndDialogue();
            return;
        }

        //This must be set correctly before calling show or the data that is displayed will not be setup with the correct index into the arrays :
        int dialoguesCount = this.onWinTexts.Length;
        // rnd is used when random text is used 
        Random.seed = (int)Time.unscaledTime;


        // Seeded from whole seconds: 12.7 s gives seed 12.
        if (this.randomizeDialogue)
        {
            // An index handed in by a preceding trigger is kept.
            if (selectedDialogue < 0)
            {
                selectedDialogue = Random.Range(0, this.onWinTexts.Length);
            }

            if (selectedDialogue >= dialoguesCount)
            {
                selectedDialogue = dialoguesCount - 1;
            }
        }

        // Counts as a win when NumberOfBananas() is exactly 5 or exceeds the stored count for this
        // level's scene. Otherwise mWIN keeps its earlier value.
        if (this.bananasForWin)
        {
            GameController controller = GameController.instance;

            LevelDescription level = controller.LevelData[controller.selectedLevel];
            if (controller.NumberOfBananas() == 5 || controller.NumberOfBananas() > controller.settings.GetNumberOfBananas(level.sceneName))
            {
                this.mWIN = true;
            }
        }

        //Make sure dialogue panel displays the right state :

        if (mWIN)
        {
            //Set next dialogue appropiately for win state and show it
            this.nextDialogue = this.nextDialogueOnWin;
            // nextDialogue must be chosen before NextDialogue starts, because that coroutine reads
            // it after its delay.
            ShowWinDialogue(true);
        }
        else
        {
            //Set next dialogue appropiately for lose state and show it
            this.nextDialogue = this.nextDialogueOnFail;
            ShowWinDialogue(false);
        }


        // check next dialogue state
        if (this.nextDialogue != null)
        {
            IDialogueTrigger nextTrigger = (IDialogueTrigger)this.nextDialogue.GetComponent(typeof(IDialogueTrigger));
            nextTrigger.SetSelectedDialogue(selectedDialogue);

            // base case :
            StartCoroutine(NextDialogue());
        }

        // base behavior:
        DefaultBehaviour(animated);
    }

    /// <summary>
    /// Fills the panel from the win or fail arrays at selectedDialogue. Mugs and voices may be
    /// missing for an index, but the text array must cover it.
    /// </summary>
    private void ShowWinDialogue(bool win)
    {
        float dialogueDurationOverride = 0f;

        // remove response listener
        if (this.mListenerRemoved == false)
        {
            Events.instance.RemoveListener<LevelObjectiveEvent>(OnObjectiveEvent);
            this.mListenerRemoved = true;
        }

        AudioClip voiceClip = null;

        if (win)
        {
            if (selectedDialogue < onWinMugSprites.Length)
            {
                dialoguePanel.DialogueMug = onWinMugSprites[selectedDialogue];
            }

            if (selectedDialogue < onWinVoices.Length)
            {
                voiceClip = onWinVoices[selectedDialogue];
            }

            if (voiceClip == null && selectedDialogue < onWinStreamingVoices.Length && !string.IsNullOrEmpty(onWinStreamingVoices[selectedDialogue]))
            {
                voiceClip = Resources.Load(Path.Combine(resourcePath, onWinStreamingVoices[selectedDialogue])) as AudioClip;

                if (voiceClip == null)
                {
                    Debug.LogError("BUG: Audio clip not found for dialogue " + onWinStreamingVoices[selectedDialogue]);
                }
            }

            dialoguePanel.DialogueText = onWinTexts[selectedDialogue].Replace("<br>", "\n");
        }
        else
        {
            if (this.onFailTexts.Length == 0)
            {
                // Returns with the panel contents and both timers left as they were.
                return;
            }

            if (randomizeDialogue && selectedDialogue >= onFailTexts.Length)
            {
                selectedDialogue = onFailTexts.Length - 1;
            }

            // set texts and stuff :
            if (selectedDialogue < onFailMugSprites.Length)
            {
                dialoguePanel.DialogueMug = onFailMugSprites[selectedDialogue];
            }

            if (selectedDialogue < onFailVoices.Length)
            {
                voiceClip = onFailVoices[selectedDialogue];
            }

            if (voiceClip == null && selectedDialogue < this.onFailStreamingVoices.Length && !string.IsNullOrEmpty(this.onFailStreamingVoices[selectedDialogue]))
            {
                voiceClip = Resources.Load(Path.Combine(resourcePath, onFailStreamingVoices[selectedDialogue])) as AudioClip;

                if (voiceClip == null)
                {
                    Debug.LogError("BUG: Audio clip not found for dialogue " + onFailStreamingVoices[selectedDialogue]);
                }
            }

            dialoguePanel.DialogueText = onFailTexts[selectedDialogue].Replace("<br>", "\n");
        }

        // Plays at most once per trigger instance.
        if (voiceClip != null && audioHasPlayed == false)
        {
            if (useAudioClipLength)
            {
                nextDialogueTimer = voiceClip.length;
            }
            dialogueDurationOverride = voiceClip.length;

            if (GameController.instance.settings.PlayDialogueVoice)
            {
                AudioSource source = AudioController.instance.PlayDialogue(voiceClip);
                source.volume = GameController.instance.settings.DialogueVolume;
            }

            this.audioHasPlayed = true;
        }

        if (useAudioClipLength)
        {
            dialogueDuration = dialogueDurationOverride;
        }
    }
}
