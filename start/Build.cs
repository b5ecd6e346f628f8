// Small helpers for the scene builders: objects, UI elements and blank art, as an editor would make them.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

static class Build {
    /// <summary>An object at a world position, under a parent if given.</summary>
    public static GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0) {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.position = new Vector3(x, y, 0);
        return go;
    }

    public static T Add<T>(GameObject go, Action<T> set = null) where T : Component {
        T c = go.AddComponent<T>();
        if (set != null) set(c);
        return c;
    }

    /// <summary>A UI element: a RectTransform under a parent.</summary>
    public static RectTransform Ui(string name, Transform parent, float w = 100, float h = 100, float x = 0, float y = 0) {
        var go = new GameObject(name);
        var rt = go.AddComponent<RectTransform>();
        rt.SetParent(parent, false);
        rt.sizeDelta = new Vector2(w, h);
        rt.anchoredPosition = new Vector2(x, y);
        return rt;
    }

    public static Text Label(string name, Transform parent, string text = "") {
        var t = Ui(name, parent).gameObject.AddComponent<Text>();
        t.text = text;
        return t;
    }

    public static Image Picture(string name, Transform parent, string art = null) {
        var i = Ui(name, parent).gameObject.AddComponent<Image>();
        if (art != null) i.sprite = Art(art);
        return i;
    }

    /// <summary>A button; a script's method given as its listener is wired as the editor wires it, kept by Instantiate.</summary>
    public static Button ButtonNamed(string name, Transform parent, UnityAction onClick = null) {
        var b = Picture(name, parent).gameObject.AddComponent<Button>();
        if (onClick != null && onClick.Target is MonoBehaviour) b.onClick.AddPersistentListener(onClick);
        else if (onClick != null) b.onClick.AddListener(onClick);
        return b;
    }

    public static Toggle ToggleNamed(string name, Transform parent) {
        return Ui(name, parent).gameObject.AddComponent<Toggle>();
    }

    public static Slider SliderNamed(string name, Transform parent) {
        return Ui(name, parent).gameObject.AddComponent<Slider>();
    }

    /// <summary>Blank art of a size in world units (100 pixels a unit).</summary>
    public static Sprite Art(string name, float w = 1, float h = 1) {
        var s = Sprite.Create(new Texture2D((int)(w * 100), (int)(h * 100)), new Rect(0, 0, w * 100, h * 100), new Vector2(0.5f, 0.5f), 100);
        s.name = name;
        return s;
    }

    static Material spriteMaterial;

    /// <summary>A sprite renderer with blank art and the default sprite material.</summary>
    public static SpriteRenderer Looks(GameObject go, string art, float w = 1, float h = 1) {
        var r = go.AddComponent<SpriteRenderer>();
        r.sprite = Art(art, w, h);
        r.sharedMaterial = spriteMaterial ?? (spriteMaterial = new Material(Shader.Find("Sprites/Default")));
        return r;
    }

    /// <summary>A silent clip of a length in seconds.</summary>
    public static AudioClip Sound(string name, float seconds = 1) {
        return AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);
    }

    /// <summary>Silent clips for a component's sound fields left empty, as its asset would hold them.</summary>
    public static T Clips<T>(T c) where T : Component {
        foreach (var f in c.GetType().GetFields()) {
            if (f.FieldType == typeof(AudioClip) && f.GetValue(c) == null) f.SetValue(c, Sound(f.Name));
            if (f.FieldType == typeof(AudioClip[]) && ((AudioClip[])f.GetValue(c) ?? new AudioClip[0]).Length == 0) f.SetValue(c, new[] { Sound(f.Name) });
        }
        return c;
    }

    public static BoxCollider2D Box(GameObject go, float w, float h, bool trigger = false) {
        var c = go.AddComponent<BoxCollider2D>();
        c.size = new Vector2(w, h);
        c.isTrigger = trigger;
        return c;
    }

    public static Rigidbody2D Body(GameObject go, bool kinematic = false, float gravityScale = 1) {
        var rb = go.AddComponent<Rigidbody2D>();
        rb.isKinematic = kinematic;
        rb.gravityScale = gravityScale;
        return rb;
    }

    /// <summary>Art named after the object, layer and tag, a body (kinematic unless said) and a box.</summary>
    public static GameObject Solid(GameObject g, string layer, string tag, float w, float h, bool trigger = false, bool kinematic = true, float gravity = 1) {
        Layer(g, layer, tag);
        Looks(g, g.name, w, h);
        Body(g, kinematic, gravity);
        Box(g, w, h, trigger);
        return g;
    }

    public static void Layer(GameObject go, string layer, string tag = null) {
        go.layer = LayerMask.NameToLayer(layer);
        if (tag != null) go.tag = tag;
    }
}
