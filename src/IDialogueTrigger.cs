/// <summary>
/// Dialogue control that selects one by index, triggers it (optionally animated) and ends it.
/// </summary>
public interface IDialogueTrigger
{
	void SetSelectedDialogue(int i);
	
	void TriggerDialogue(bool animated = false);
	
	void EndDialogue();
}
