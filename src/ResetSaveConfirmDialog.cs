/*
 * Confirmation for resetting progress that fades in on Start. Once a 0.25 s fade-out ends it
 * reports the answer through onComplete: true for reset, false for cancel. Closing or removing the
 * dialog is left to that callback.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using DG.Tweening;

public class ResetSaveConfirmDialog : MonoBehaviour 
{
	public Action<bool> onComplete;
	
	Button cancelButton;
	Button resetButton;
	
	public void Awake()
	{
		Transform panel = transform.Find("ResetDialog");		
		
		AudioSource buttonSound = GameObject.Find("ButtonSound").GetComponent<AudioSource>();
		AudioSource backButtonSound = GameObject.Find("BackButtonSound").GetComponent<AudioSource>();
		
		cancelButton = panel.Find("CancelButton").GetComponent<Button>();
		// The sound listeners are added before the handlers, so each click plays its sound first.
		cancelButton.onClick.AddListener(()=>
		{
			backButtonSound.Play();
		});
		cancelButton.onClick.AddListener(OnCancel);
		
		resetButton = panel.Find("ResetButton").GetComponent<Button>();
		resetButton.onClick.AddListener(()=>
		{
			buttonSound.Play();
		});
		resetButton.onClick.AddListener(OnReset);
	}
	
	public void Start()
	{
		CanvasGroup group = GetComponent<CanvasGroup>();
		group.alpha = 0;
		group.DOFade(1, 0.3f);
	}
	
	void Hide(bool reset)
	{
		// The first answer stands; the buttons take no more presses during the fade-out.
		cancelButton.interactable = resetButton.interactable = false;
		CanvasGroup group = GetComponent<CanvasGroup>();
		group.DOFade(0, 0.25f).OnComplete(()=>
		{
			onComplete(reset);
		});
	}
	
	void OnCancel()
	{
		Hide(false);
	}
	
	void OnReset()
	{
		Hide(true);
	}
}
