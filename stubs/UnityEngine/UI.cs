// Stand-in for the Unity engine's UnityEngine.UI: only what the scripts call.
namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite;
    }

    public class Text : Behaviour
    {
        public string text = "";
        public int fontSize = 14;
    }

    /// <summary>
    /// The colour a button shows; white unless a script sets another.
    /// </summary>
    public struct ColorBlock
    {
        public Color normalColor;
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
        public ColorBlock colors = new ColorBlock { normalColor = new Color(1, 1, 1) };
    }
}
