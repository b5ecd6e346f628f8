// Stand-in for the SmartLocalization plug-in: LanguageManager looks texts up in the language files that
// ship with the game, Resources/Language.<code>.json in UnityEngine.Resources.Folder, each a flat
// {"key": "text"} object. English ("en") is loaded when the manager is made; a key missing from the
// loaded file gives null.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace SmartLocalization {
    public class SmartCultureInfo {
        public string languageCode;

        public SmartCultureInfo(string languageCode) { this.languageCode = languageCode; }
    }

    public class LanguageManager : MonoBehaviour {
        const string DefaultLanguage = "en";
        static LanguageManager instance;
        Dictionary<string, string> texts = new Dictionary<string, string>();

        static LanguageManager() { Engine.Resetting += () => instance = null; }

        /// <summary>The manager, made (with English loaded) on first use.</summary>
        public static LanguageManager Instance {
            get {
                if (instance == null) {
                    instance = new GameObject("LanguageManager").AddComponent<LanguageManager>();
                    instance.ChangeLanguage(DefaultLanguage);
                }
                return instance;
            }
        }

        /// <summary>The language loaded (test hook); null if no file could be read.</summary>
        public SmartCultureInfo CurrentlyLoadedCulture { get; private set; }

        public static void SetDontDestroyOnLoad() { DontDestroyOnLoad(Instance.gameObject); }

        static string FileOf(string languageCode) { return Path.Combine(Resources.Folder, "Language." + languageCode + ".json"); }

        /// <summary>The device's language if a file ships for it. The device's culture is named as .NET
        /// names it (en, zh-Hans), so simplified Chinese isn't found under the zh-CHS of the files.</summary>
        public SmartCultureInfo GetDeviceCultureIfSupported() {
            string code = Application.systemLanguage == SystemLanguage.English ? "en"
                : Application.systemLanguage == SystemLanguage.ChineseSimplified ? "zh-Hans" : null;
            return code != null && File.Exists(FileOf(code)) ? new SmartCultureInfo(code) : null;
        }

        public void ChangeLanguage(SmartCultureInfo cultureInfo) { ChangeLanguage(cultureInfo.languageCode); }

        /// <summary>Loads the language's file; without one, the language loaded stays.</summary>
        public void ChangeLanguage(string languageCode) {
            string file = FileOf(languageCode);
            if (!File.Exists(file)) {
                Debug.LogError("LanguageManager: no language file " + file);
                return;
            }
            var options = new JsonSerializerOptions { ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
            texts = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file), options);
            CurrentlyLoadedCulture = new SmartCultureInfo(languageCode);
        }

        public string GetTextValue(string key) {
            string text;
            return key != null && texts.TryGetValue(key, out text) ? text : null;
        }
    }
}
