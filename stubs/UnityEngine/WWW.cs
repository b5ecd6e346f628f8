// Stand-in for UnityEngine.WWW, of which the game uses LoadFromCacheOrDownload: it reads a local file
// (a file:// address) at once; there is no network and no cache here. It can be yielded in a coroutine,
// which goes on at once since the load is done.
using System;
using System.IO;

namespace UnityEngine {
    public class WWW : CustomYieldInstruction {
        WWW(string url) {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || !uri.IsFile) error = "No network on this machine: " + url;
            else if (!File.Exists(uri.LocalPath)) error = "File not found: " + uri.LocalPath;
            else bytes = File.ReadAllBytes(uri.LocalPath);
        }

        public bool isDone { get { return true; } }
        /// <summary>Why the load failed, or null.</summary>
        public string error { get; private set; }
        public byte[] bytes { get; private set; }
        public override bool keepWaiting { get { return !isDone; } }

        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }
    }
}
