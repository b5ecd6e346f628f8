/*
 * Holds one row's icon, title and description labels, found by child path in Initialize, which
 * must run before any setter; brackets in descriptions become orange color tags.
 */
using UnityEngine;
using UnityEngine.UI;

public class PowerupInfoRow : MonoBehaviour
{
	Image iconImage;
	Text title;
	Text description;
		
	public Sprite Icon
	{
		set
		{
			iconImage.sprite = value;
		}
	}
	
	public string Title
	{
		set
		{
			title.text = value;
		}
	}
	
	public string Description
	{
		set
		{
			description.text = value.Replace("[", "<color=#e19c14>").Replace("]", "</color>");
		}
	}
	
	public void Initialize()
	{
		title = transform.Find("Title").GetComponent<Text>();
		iconImage = transform.Find("Info/Icon").GetComponent<Image>();		
		description = transform.Find("Info/Description").GetComponent<Text>();
	}
}
