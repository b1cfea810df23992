// Stands in for UnityEngine.UI (Graphic: its mesh is a quad that mesh effects change, Text, Image, RawImage, Selectable, Button, InputField) and CanvasGroup: value holders, nothing is drawn.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class CanvasGroup : Component
    {
        [SerializeField] float m_Alpha = 1f;
        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }

        /// <summary>What the canvas would draw: the rect's corners (bottom-left, top-left, top-right, bottom-right) in the colour, after the object's mesh effects.</summary>
        public VertexHelper BuildMesh()
        {
            var vh = new VertexHelper();
            Rect r = rectTransform.rect;
            foreach (var corner in new[] { r.min, new Vector2(r.x, r.max.y), r.max, new Vector2(r.max.x, r.y) })
                vh.AddVert(new UIVertex { position = corner, color = color });
            foreach (var effect in gameObject.GetComponents<BaseMeshEffect>())
                effect.ModifyMesh(vh);
            return vh;
        }
    }

    public class Text : Graphic
    {
        [SerializeField] string m_Text = "";
        public virtual string text { get { return m_Text; } set { m_Text = value; } }
    }

    public class Image : Graphic
    {
        [SerializeField] Sprite m_Sprite;
        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
    }

    public class RawImage : Graphic
    {
        [SerializeField] Texture m_Texture;
        public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return m_OnClick; } }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Fires for any click while the button is active, where Unity's Button also needs the
            // left mouse button and an interactable state.
            if (IsActive()) m_OnClick.Invoke();
        }
    }

    public class InputField : Selectable
    {
        [SerializeField] string m_Text = "";
        public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
    }
}
