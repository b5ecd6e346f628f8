// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK.GameAnalytics, GAProgressionStatus and
// GameAnalyticsSDK.Events.GA_SpecialEvents): events are recorded in GameAnalytics.RecordedEvents, in
// order, for tests to read; nothing is sent. The analytics object stays across scene loads, as the SDK's does.
using System.Collections.Generic;
using UnityEngine;

namespace GameAnalyticsSDK {
    public enum GAProgressionStatus { Complete, Fail }

    /// <summary>An event the game recorded: a design event (Status null) or a progression event.</summary>
    public class GAEvent {
        public string EventId;                 // design event id, or the progression's name
        public GAProgressionStatus? Status;    // progression events only
        public float? Value;                   // the design event's value, or the progression's score
    }

    /// <summary>The component of the analytics object of the scene.</summary>
    public class GameAnalytics : MonoBehaviour {
        public static readonly List<GAEvent> RecordedEvents = new List<GAEvent>();

        static GameAnalytics() { Engine.Resetting += RecordedEvents.Clear; }

        void Awake() { DontDestroyOnLoad(gameObject); }

        public static void NewDesignEvent(string eventName) { Record(eventName, null, null); }
        public static void NewDesignEvent(string eventName, float eventValue) { Record(eventName, null, eventValue); }
        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01) { Record(progression01, progressionStatus, null); }
        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, int score) { Record(progression01, progressionStatus, score); }

        static void Record(string id, GAProgressionStatus? status, float? value) {
            RecordedEvents.Add(new GAEvent { EventId = id, Status = status, Value = value });
        }
    }
}

namespace GameAnalyticsSDK.Events {
    /// <summary>The SDK's component for automatic events; it sends none here.</summary>
    public class GA_SpecialEvents : MonoBehaviour { }
}
