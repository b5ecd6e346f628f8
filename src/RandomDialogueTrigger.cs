using System.IO;
using UnityEngine;

/// <summary>
/// Shows one entry chosen from parallel arrays (text, mug, voice) by a shared index. The index is
/// either random or handed in through SetSelectedDialogue, and it is passed on to the next trigger
/// so the chained dialogue shows the matching entry.
/// </summary>
public class RandomDialogueTrigger : SimpleDialogueTrigger
{
    /// <summary>
    /// The prefix path where to search for the audio files.
    /// </summary>
    private const string resourcePath = "Sounds/GeneralChatter/";

    // RandomDialogueTrigger specific fields:

    [Header("RandomDialogue settings")]
    [Space(12)]
    [Space(12)]
    public string[] dialogueTexts;
    public Sprite[] dialogueMugSprites;
    public AudioClip[] dialogueVoices;
    /// <summary>
    /// Alternatively to clips the game can stream the audio files where the names are specified here.
    /// If there is a clip specified in the corresponding clip field that is picked and this is ignored.
    /// The directory that is searched is 'source/Assets/Resources/Resources/Sounds/GeneralChatter/'.
    /// </summary>
    public string[] streamingDialogueVoices;
    /// <summary>
    /// Stores the state of the played sound.
    /// There is a change for dialogue to repeat itself when the
    /// game returns to the same trigger area multiple times.
    /// </summary>
    private bool audioHasPlayed = false;


    public sealed override void TriggerDialogue(bool animated = false)
    {
        if (Zeppelin.isDead)
        {
            EndDialogue();
            return;
        }

        float dialogueDurationOverride = 0f;

        // RandomDialogueTrigger specific behavior:

        int dialoguesCount = this.dialogueTexts.Length;

        // First we have to make sure the seed is different every time...
        Random.seed = (int)(Time.unscaledTime * 100);

        // A selectedDialogue below 0 means no earlier trigger chose an index.
        var index = 0;

        // Then we can choose the dialog to show if it wasn't chosen by an observing trigger:
        if (this.selectedDialogue < 0)
        {
            // The random pick is stored so that a later call, and the next trigger, keep the same
            // entry. Random.Range with int bounds excludes the maximum, so this yields 0 to
            // count-1.
            index = selectedDialogue = Random.Range(0, dialoguesCount);
        }
        else if (this.selectedDialogue < dialoguesCount)
        {
            index = this.selectedDialogue;
        }
        else //selected dialougue has to be within bounds
        {
            // Clamps an index handed in by another trigger: with 5 texts, 7 becomes 4.
            index = dialoguesCount - 1;
        }

        dialoguePanel.DialogueText = dialogueTexts[index].Replace("<br>", "\n");
        // dialogueMugSprites must hold at least as many entries as dialogueTexts. The voice arrays
        // may be shorter.
        dialoguePanel.DialogueMug = dialogueMugSprites[index];

        AudioClip voiceClip = null;

        // A missing or empty voice entry means the streaming name below is tried instead.
        if (index < dialogueVoices.Length)
        {
            voiceClip = dialogueVoices[index];
        }

        // if there is no source
        if (voiceClip == null
            && index < streamingDialogueVoices.Length
            && !string.IsNullOrEmpty(streamingDialogueVoices[index]))
        {
            // Resources.Load takes a path relative to a Resources folder, without extension.
            voiceClip = Resources.Load(Path.Combine(resourcePath, streamingDialogueVoices[index])) as AudioClip;

            if (voiceClip == null)
            {
                Debug.LogError("BUG: Audio clip not found for dialogue " + streamingDialogueVoices[index]);
            }
        }

        // only play audio for this file once
        if (voiceClip != null && audioHasPlayed == false)
        {
            if (useAudioClipLength)
            {
                nextDialogueTimer = voiceClip.length;
            }

            dialogueDurationOverride = voiceClip.length;

            // check game settings, should voice be played
            if (GameController.instance.settings.PlayDialogueVoice)
            {
                AudioSource source = AudioController.instance.PlayDialogue(voiceClip);
                source.volume = GameController.instance.settings.DialogueVolume;
            }

            // Set even when voice playback is turned off in settings, so entering again never
            // plays or times the clip a second time.
            this.audioHasPlayed = true;
        }

        if (this.nextDialogue != null)
        {
            IDialogueTrigger nextTrigger = (IDialogueTrigger)this.nextDialogue.GetComponent(typeof(IDialogueTrigger));
            nextTrigger.SetSelectedDialogue(index);

            // base behavior:
            StartCoroutine(NextDialogue());
        }

        // adjust dialog time after everything else is set
        if (useAudioClipLength)
        {
            // This is set last so it reflects the clip handled above. It stays 0 when no clip was
            // played this time.
            this.dialogueDuration = dialogueDurationOverride;
        }

        // base behavior:
        DefaultBehaviour(true);
    }
}
