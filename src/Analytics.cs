/*
 * Static wrappers that send level progression and design events to GameAnalytics, each doing
 * nothing when analytics are disabled in the game settings.
 */
using UnityEngine;
using GameAnalyticsSDK;

public class Analytics {

        public static void LevelComplete(string sceneName, int score) {
            if (!GameController.instance.settings.AnalyticsEnabled) {
                return;
            }
            GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, sceneName, score);
        }

        public static void LevelFailed(string sceneName, DeathReason reason, float zeppelinX) {
            if (!GameController.instance.settings.AnalyticsEnabled) {
                return;
            }
            GameAnalytics.NewProgressionEvent(GAProgressionStatus.Fail, sceneName);
            // The death event id joins the scene name and reason with colons and carries the
            // zeppelin's x position as its value.
            GameAnalytics.NewDesignEvent("Death:" + sceneName + ":" + reason.ToString(), zeppelinX);
        }


        public static void ObjectiveComplete(string sceneName, int objectiveId) {
            if (!GameController.instance.settings.AnalyticsEnabled) {
                return;
            }
            GameAnalytics.NewDesignEvent("ObjectiveComplete:" + sceneName + ":" + objectiveId);
        }

        public static void IntroWatched( float percentage ) {
            if( !GameController.instance.settings.AnalyticsEnabled ) {
                return;
            }
            // percentage is passed unchanged as the event value.
            GameAnalytics.NewDesignEvent("IntroMovieWatched", percentage);
        }
}
