// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI): UI holders (RectTransform, Text, Image); they keep what the game sets and draw nothing
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        /// <summary>
        /// Plain fields here; Unity computes these from the rect.
        /// </summary>
        public Vector2 offsetMin;
        public Vector2 offsetMax;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        public string text = "";
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public Sprite overrideSprite;
    }
}
