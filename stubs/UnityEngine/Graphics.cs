// Stand-in for Unity's rendering, animation and UI components: fields that hold values; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
        /// <summary>
        /// Here rect can be set and starts at 0,0 with a size of 100 by 100, unlike Unity, where
        /// Sprite.rect is read-only and comes from the sprite's texture.
        /// </summary>
        public Rect rect { get; set; } = new Rect(0, 0, 100, 100);
    }

    public class Texture : Object { }
    public class RenderTexture : Texture { }
    public class Font : Object { }
    public class AnimationClip : Object { }
    public class Shader : Object { }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public float GetFloat(string property) { return floats.TryGetValue(property, out var v) ? v : 0; }
        public void SetFloat(string property, float value) { floats[property] = value; }
        public void SetColor(string property, Color value) { colors[property] = value; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material material { get; set; } = new Material();
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class MeshRenderer : Renderer { }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60;
        public float nearClipPlane { get; set; } = 0.3f;
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);

        /// <summary>The first active camera.</summary>
        public static Camera main { get { return FindObjectOfType<Camera>(); } }

        /// <summary>
        /// This ignores the camera's rotation and projection: the offset from the camera is placed
        /// around the screen centre at one pixel per unit, and z is kept as the offset along z,
        /// unlike Unity's projection through the camera.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = position - transform.position;
            return new Vector3(Screen.width / 2f + local.x, Screen.height / 2f + local.y, local.z);
        }
    }

    public class Animator : Behaviour
    {
        public float speed { get; set; } = 1;
        /// <summary>The state last played, or the state named after the bool last set true (what the screen shows of it).</summary>
        public string state { get; private set; } = "";
        internal readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public void Play(string stateName) { state = stateName; }
        public void SetBool(string name, bool value)
        {
            bools[name] = value;
            if (value) state = name;
            else if (state == name) state = "";
        }
        public void StopPlayback() { }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }

    public static class Graphics
    {
        /// <summary>
        /// Nothing is copied in this stub, unlike Unity, where Blit draws source into dest through
        /// the material.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public Material material { get; set; }
        public RectTransform rectTransform { get { return (RectTransform)transform; } }
        /// <summary>
        /// The size is left unchanged in this stub, unlike Unity, which resizes the RectTransform
        /// to the pixel size of the sprite.
        /// </summary>
        public void SetNativeSize() { }
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Text : Graphic
    {
        string content = "";
        /// <summary>null is kept as "", as Unity's Text does.</summary>
        public string text { get { return content; } set { content = value ?? ""; } }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public float lineSpacing { get; set; } = 1;
        public bool supportRichText { get; set; } = true;
    }

    public class Selectable : Behaviour
    {
        public Image image { get { return GetComponent<Image>(); } }
    }

    public class Button : Selectable { }

    public class Toggle : Selectable
    {
        public bool isOn { get; set; }
    }

    public class CanvasScaler : Behaviour
    {
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        public ScreenMatchMode screenMatchMode { get; set; }
        public float matchWidthOrHeight { get; set; }
        public Vector2 referenceResolution { get; set; }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
    }
}

namespace UnityEngine.Video
{
    // A movie asset: only its length in seconds.
    public class VideoClip : Object { public double length; }

    // Plays its clip in real time: isPlaying until the clip's length has passed or Stop (Play while playing goes on);
    // no clip, nothing plays.
    public class VideoPlayer : Behaviour
    {
        public VideoClip clip;
        float endTime;
        public bool isPlaying { get { return Time.realtimeSinceStartup < endTime; } }
        public void Prepare() { }
        public void Play() { if (!isPlaying) endTime = clip != null ? Time.realtimeSinceStartup + (float)clip.length : 0; }
        public void Stop() { endTime = 0; }
    }
}

namespace UnityEngine
{
    // Immediate-mode GUI, used only by the debug overlay MyLogger: nothing is drawn, and no control is ever pressed.
    public class GUIStyleState { public Color textColor; }
    public class GUIStyle { public int fontSize; public GUIStyleState normal = new GUIStyleState(); }
    public class GUISkin { public GUIStyle textArea = new GUIStyle(); }

    public static class GUI
    {
        public static GUISkin skin { get; } = new GUISkin();
        public static bool Button(Rect position, string text) { return false; }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static string TextField(Rect position, string text) { return text; }
        public static bool Toggle(Rect position, bool value, string text) { return value; }
        public static float VerticalSlider(Rect position, float value, float topValue, float bottomValue, GUIStyle slider, GUIStyle thumb) { return value; }
    }
}
