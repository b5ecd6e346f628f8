using UnityEngine;


/// <summary>
/// Start does nothing, so this component adds no behaviour in play.
/// </summary>
public class UnityAnalyticsIntegration : MonoBehaviour {

	// Use this for initialization
	public void Start () {
	
	}
	

}
