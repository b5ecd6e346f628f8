// Stand-in for the UniRate plug-in, which asks the player to rate the game in the store. The player's
// answers so far are plain fields (set by the start program or a test); a prompt is only counted
// (UniRate.PromptCount): no dialog is shown and no store is opened.
using UnityEngine;

public class UniRate : MonoBehaviour {
    static UniRate instance;

    /// <summary>How many times the game asked for a rating.</summary>
    public static int PromptCount { get; private set; }

    public bool ratedAnyVersion;
    public bool declinedAnyVersion;
    public bool waitingByRemindLater;
    public UniRateMarketType marketType;

    static UniRate() {
        Engine.Resetting += () => {
            instance = null;
            PromptCount = 0;
        };
    }

    /// <summary>The first one made is kept across scenes, so the level end finds the splash screen's.</summary>
    public void Awake() {
        if (instance == null) {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    /// <summary>The scene's UniRate, or a new one kept across scenes.</summary>
    public static UniRate Instance {
        get {
            if (instance == null) instance = FindObjectOfType<UniRate>();
            if (instance == null) {
                var go = new GameObject("UniRateManager");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<UniRate>();
            }
            return instance;
        }
    }

    public void PromptIfNetworkAvailable() { PromptCount++; }
}
