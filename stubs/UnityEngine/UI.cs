// Stand-in for UnityEngine.UI (Unity's uGUI): the graphics, texts, buttons and sliders the game's screens set.
// Nothing is drawn; the components keep the values the game writes so the game, the player and tests can read them.

using System;

namespace UnityEngine.UI
{
    public abstract class Graphic : UnityEngine.EventSystems.UIBehaviour
    {
        private Color _color = Color.white;

        public virtual Color color
        {
            get { return _color; }
            set { _color = value; }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public class Text : MaskableGraphic
    {
        private string _text = string.Empty;

        public virtual string text
        {
            get { return _text; }
            set { _text = value ?? string.Empty; }
        }

        public int fontSize { get; set; } = 14;

        public Font font { get; set; }

        public int resizeTextMaxSize { get; set; } = 40;
    }

    public class Selectable : UnityEngine.EventSystems.UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
    }

    public class Slider : Selectable
    {
        // as in Unity, the value always stays within 0..maxValue (minValue is 0 in every slider of the game)
        private const float MinValue = 0f;
        private float _value;
        private float _maxValue = 1f;

        public virtual float value
        {
            get { return _value; }
            set { _value = Math.Max(MinValue, Math.Min(_maxValue, value)); }
        }

        public float maxValue
        {
            get { return _maxValue; }
            set
            {
                _maxValue = value;
                this.value = _value;
            }
        }
    }
}
