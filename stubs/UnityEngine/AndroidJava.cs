// Stand-in for UnityEngine.AndroidJavaClass and AndroidJavaObject. There is no Java VM here: a call or
// a static field read answers from AndroidJavaObject.Answers, a table by member name that the start
// program or a test fills, e.g. Answers["getInstallerPackageName"] = "com.amazon.venezia". Without an
// entry, a member that gives a Java object gives a stand-in object (so that chains such as
// currentActivity, then getPackageManager(), go on) and any other member gives null (or 0, false).
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public class AndroidJavaObject : IDisposable {
        /// <summary>Answers by member name: the value a call or a static field read gives.</summary>
        public static readonly Dictionary<string, object> Answers = new Dictionary<string, object>();

        static AndroidJavaObject() { Engine.Resetting += Answers.Clear; }

        internal AndroidJavaObject() { }

        public T Call<T>(string methodName, params object[] args) { return Answer<T>(methodName); }
        public T GetStatic<T>(string fieldName) { return Answer<T>(fieldName); }
        public void Dispose() { }

        static T Answer<T>(string member) {
            object value;
            if (Answers.TryGetValue(member, out value)) return (T)value;
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject();
            return default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject {
        public AndroidJavaClass(string className) { }
    }
}
