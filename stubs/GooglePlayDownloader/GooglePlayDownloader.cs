// Stand-in for the Google Play OBB downloader plug-in, which fetches an Android game's expansion files.
// There is no expansion storage on this machine: GetExpansionFilePath gives ExpansionFilePath, null
// unless a test sets it to a folder. The OBB files are looked for in that folder; FetchOBB downloads
// nothing, it only counts the requests (a test can put the file there as the download would).
using System.IO;
using System.Linq;

public static class GooglePlayDownloader {
    /// <summary>Test hook: the expansion files' folder; null: there is none.</summary>
    public static string ExpansionFilePath;
    /// <summary>How many times a download was asked for.</summary>
    public static int FetchCount { get; private set; }

    static GooglePlayDownloader() {
        UnityEngine.Engine.Resetting += () => {
            ExpansionFilePath = null;
            FetchCount = 0;
        };
    }

    public static string GetExpansionFilePath() { return ExpansionFilePath; }

    /// <summary>The main expansion file (main.*.obb) in the folder, or null.</summary>
    public static string GetMainOBBPath(string expansionFilePath) { return Find(expansionFilePath, "main.*.obb"); }

    /// <summary>The patch expansion file (patch.*.obb) in the folder, or null.</summary>
    public static string GetPatchOBBPath(string expansionFilePath) { return Find(expansionFilePath, "patch.*.obb"); }

    public static void FetchOBB() { FetchCount++; }

    static string Find(string folder, string pattern) {
        if (folder == null || !Directory.Exists(folder)) return null;
        return Directory.GetFiles(folder, pattern).OrderBy(f => f).FirstOrDefault();
    }
}
