using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts a fresh engine with a data folder of its own, and fails if a message threw.</summary>
public abstract class GameTest : IDisposable {
    protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

    protected GameTest() {
        Application.persistentDataPath = dataPath;
        Engine.Reset();
    }

    public virtual void Dispose() {
        var errors = Engine.Exceptions.ToArray();
        Engine.Reset();
        if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        if (errors.Length > 0) throw new AggregateException("messages threw", errors);
    }

    protected static T Make<T>(string name = null, GameObject parent = null) where T : Component {
        var go = new GameObject(name ?? typeof(T).Name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }
}
