// Stand-in for UnityEngine.Handheld (the activity indicator and full-screen movies),
// AndroidActivityIndicatorStyle and FullScreenMovieControlMode. Nothing is shown or played: the
// indicator's state and the last movie asked for are kept for tests to read.
namespace UnityEngine {
    public enum AndroidActivityIndicatorStyle { Large }
    public enum FullScreenMovieControlMode { CancelOnInput }

    public static class Handheld {
        static Handheld() {
            Engine.Resetting += () => {
                ActivityIndicatorShown = false;
                ActivityIndicatorStyle = AndroidActivityIndicatorStyle.Large;
                LastMovie = null;
            };
        }

        /// <summary>Whether the activity indicator is showing.</summary>
        public static bool ActivityIndicatorShown { get; private set; }
        public static AndroidActivityIndicatorStyle ActivityIndicatorStyle { get; private set; }
        /// <summary>The path of the last movie asked for, or null.</summary>
        public static string LastMovie { get; private set; }

        public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style) { ActivityIndicatorStyle = style; }
        public static void StartActivityIndicator() { ActivityIndicatorShown = true; }
        public static void StopActivityIndicator() { ActivityIndicatorShown = false; }

        /// <summary>Records the movie; it ends at once, as if skipped.</summary>
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode) {
            LastMovie = path;
            return true;
        }
    }
}
