using System.Collections;
using UnityEngine;

/// <summary>
/// Base trigger. It fires once when the Player enters its 2D trigger collider, shows the shared
/// DialoguePanel, ends the previous trigger's dialogue and, if set, starts the next trigger after
/// nextDialogueTimer seconds.
/// </summary>
public class SimpleDialogueTrigger : MonoBehaviour, IDialogueTrigger
{
	[Tooltip("A reference to the previous dialogue that can be removed from view. This field can be empty.")]
	public GameObject previousDialogue;

    [Tooltip("A reference to the next dialogue. This field can be empty.")]
    public GameObject nextDialogue;

    [Tooltip("Shows the next dialogue after a while.")]
	public float nextDialogueTimer;

	protected DialoguePanel dialoguePanel;
	
	protected bool mHasTriggered = false;
	protected bool mDialogFinished = false;
	
	/// <summary>
	/// If true use the clip length instead of farthest time.  We need to re-read the clip length to update the panel.
	/// </summary>
	[Tooltip("Use the selected audio clip's length instead of \"Next Dialogue Timer\"")]
	public bool useAudioClipLength = true;

	[Tooltip("Duration of this dialogue in seconds.")]
	public float dialogueDuration = 5f;

    /// <summary>
    /// The observing dialog trigger can have kind of a side effect when OnTriggerEnter2D() is called for
    /// one of the other ones first. The index of the dialog text is chosen once and then it stays the same.
    /// Thats the reason I need this variable and the corresponding setter method.
    /// </summary>
    protected int selectedDialogue = -1;

    public void SetSelectedDialogue(int i)
    {
        this.selectedDialogue = i;
    }


    public void Start()
	{
		// The panel is found by the child name "DialoguePanel" under UICanvas, so renaming that
		// object breaks every trigger.
		dialoguePanel = UICanvas.Instance.transform.Find("DialoguePanel").GetComponent<DialoguePanel>();
	}

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(this.transform.position, 0.5f);
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.red;
		
		Vector3 start = this.transform.position;
		Vector3 end = start;
		// Draws a 50-unit vertical line through the trigger so its x position is easy to see.
		start.y -= 25;
		end.y += 25;

        Gizmos.DrawLine(start, end);
		
		if (previousDialogue != null)
		{
			Gizmos.DrawLine(this.transform.position, previousDialogue.transform.position);	
		}
		
		Gizmos.color = Color.magenta;

		if (this.nextDialogue != null)
		{
			Gizmos.DrawLine(this.transform.position, nextDialogue.transform.position);
		}
	}

	public virtual void TriggerDialogue(bool animated = false)
	{
		if (this.nextDialogue != null)
		{
			// base trigger :
			StartCoroutine(NextDialogue());
		}

		DefaultBehaviour(animated);
    }

	public void OnTriggerEnter2D(Collider2D collider)
	{
        if (collider.tag == "Player")
		{
            if (Zeppelin.isDead)
            {
                EndDialogue();
            }
            else
            {
                TriggerDialogue();
            }

            // disable collider component  to avoid trigger spamming :
			Collider2D colliderInternal = GetComponent<Collider2D>();
			if (colliderInternal != null)
			{
				// Disabled even when the zeppelin is dead, so the zone never fires again.
				colliderInternal.enabled = false;
		    }
        }
	}

	protected void DefaultBehaviour(bool animated = false)
	{
		// Only the first call shows the panel and starts the finish timer.
		if (mHasTriggered == false)
		{
			mHasTriggered = true;

			Collider2D colliderInternal = GetComponent<Collider2D>();
			if (colliderInternal != null)
			{
				colliderInternal.enabled = false;
			}
			
			// Text without a mug sprite is not shown.
			if (dialoguePanel.DialogueMug != null)
			{
				dialoguePanel.Show(animated);
			}
			
			if (this.previousDialogue != null)
			{
				IDialogueTrigger previousTrigger = (IDialogueTrigger)this.previousDialogue.GetComponent(typeof(IDialogueTrigger));
				// previousDialogue must carry a component implementing IDialogueTrigger.
				previousTrigger.EndDialogue();
			}
			
			StartCoroutine(FinishDialogue());		
		}
	}

	public void EndDialogue()
	{
		mDialogFinished = true;
		dialoguePanel.Hide(false);	
	}
	
	protected IEnumerator FinishDialogue()
	{
		// dialogueDuration is read when the coroutine starts, so subclasses must set it before
		// calling DefaultBehaviour.
		yield return new WaitForSeconds(dialogueDuration);
		EndDialogue();
	}

	protected IEnumerator NextDialogue()
	{
		yield return new WaitForSeconds(this.nextDialogueTimer);
		
		// nextDialogue is read after the wait, so a value assigned in the meantime is the one
		// triggered.
		IDialogueTrigger nextTrigger = (IDialogueTrigger)this.nextDialogue.GetComponent(typeof(IDialogueTrigger));
		nextTrigger.TriggerDialogue();
	}    
}
