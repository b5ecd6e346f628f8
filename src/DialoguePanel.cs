using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The speech box: a character's portrait (the mug) beside a line of text. It slides in and out
/// like the other panels.
/// </summary>
public class DialoguePanel : SlidablePanel
{
	public Text dialogueText;
	public Image mugImage;

	public string DialogueText
	{
		set { dialogueText.text = value; }
	}

	public Sprite DialogueMug
	{
		get { return mugImage.sprite; }
		set { mugImage.sprite = value; }
	}
}
