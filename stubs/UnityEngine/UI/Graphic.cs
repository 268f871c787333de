// Stand-in for Unity's engine (not Unity): UI graphics (Graphic, Image, Text); they keep their values
// and draw nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField]
        private Color m_Color = Color.white;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [System.NonSerialized]
        private Sprite m_OverrideSprite;

        public Sprite overrideSprite
        {
            // Returns only the override, or null when none is set, whereas Unity's getter falls
            // back to the image's sprite.
            get { return m_OverrideSprite; }
            set { m_OverrideSprite = value; }
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField]
        protected string m_Text = string.Empty;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }
    }
}
