// Stands in for Unity's UI (UnityEngine.UI, UnityEngine.EventSystems.UIBehaviour) and events
// (UnityEngine.Events): the UI components hold their state and raise their events; mesh effects
// really rewrite a VertexHelper's vertices. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        protected List<Delegate> calls = new();

        public void RemoveAllListeners() => calls.Clear();

        // For Instantiate: listeners on an object inside the cloned tree are bound to its clone, other
        // object listeners are kept (as persistent scene bindings are), listeners on closures are
        // dropped (as runtime ones are).
        internal UnityEventBase Clone(Dictionary<Object, Object> map)
        {
            var c = (UnityEventBase)MemberwiseClone();
            c.calls = calls.Where(d => d.Target is Object)
                .Select(d => map.TryGetValue((Object)d.Target, out var t) ? Delegate.CreateDelegate(d.GetType(), t, d.Method) : d).ToList();
            return c;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke() { foreach (UnityAction call in calls.ToArray()) call(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in calls.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => Live;
    }
}

namespace UnityEngine.UI
{
    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, sizeDelta;
    }

    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
        public void SetVerticesDirty() { }
    }

    // preferredHeight is the line count times fontSize (no font metrics, no wrapping).
    public class Text : Graphic
    {
        public string text = "";
        public int fontSize = 14;
        public float preferredHeight => text.Split('\n').Length * fontSize;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new();
    }

    public class Slider : Selectable
    {
        [SerializeField] float m_Value, m_MinValue, m_MaxValue = 1;
        public UnityEvent<float> onValueChanged = new();

        // Changing the range re-clamps the value, as Unity does.
        public float minValue { get => m_MinValue; set { m_MinValue = value; this.value = m_Value; } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; this.value = m_Value; } }

        public float value
        {
            get => m_Value;
            set
            {
                var v = Mathf.Clamp(value, minValue, maxValue);
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    // Turning a toggle on turns off the other toggles under its group that belong to that group; a
    // grouped toggle cannot be turned off by hand unless the group allows switching off.
    public class Toggle : Selectable
    {
        [SerializeField] bool m_IsOn;
        public ToggleGroup group;
        public UnityEvent<bool> onValueChanged = new();

        public bool isOn
        {
            get => m_IsOn;
            set { if (value || group == null || group.allowSwitchOff) Set(value); }
        }

        void Set(bool value)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (value && group != null)
                foreach (var t in group.GetComponentsInChildren<Toggle>(true))
                    if (t != this && t.group == group) t.Set(false);
            onValueChanged.Invoke(value);
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;
    }

    public class InputField : Selectable
    {
        [SerializeField] string m_Text = "";
        public UnityEvent<string> onValueChanged = new(), onEndEdit = new();

        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (m_Text == value) return;
                m_Text = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    // As in Unity, setting value does nothing while there are no options, else clamps to them.
    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) => this.text = text;
        }

        [SerializeField] int m_Value;
        public List<OptionData> options = new();
        public UnityEvent<int> onValueChanged = new();

        public int value
        {
            get => m_Value;
            set
            {
                if (options.Count == 0 || value == m_Value) return;
                m_Value = Mathf.Clamp(value, 0, options.Count - 1);
                onValueChanged.Invoke(m_Value);
            }
        }
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
    }

    // Vertices plus triangle indices; the stream form lists each triangle's three vertices.
    public class VertexHelper
    {
        readonly List<UIVertex> verts = new();
        readonly List<int> indices = new();

        public int currentVertCount => verts.Count;
        public void Clear() { verts.Clear(); indices.Clear(); }

        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            stream.AddRange(indices.Select(i => verts[i]));
        }

        public void AddUIVertexTriangleStream(List<UIVertex> stream)
        {
            foreach (var v in stream) { indices.Add(verts.Count); verts.Add(v); }
        }
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        public Graphic graphic => GetComponent<Graphic>();
        public abstract void ModifyMesh(VertexHelper vh);
    }

    public class Shadow : BaseMeshEffect
    {
        public Color effectColor = new(0, 0, 0, 0.5f);
        public Vector2 effectDistance = new(1, -1);
        public bool useGraphicAlpha = true;

        // Appends an untouched copy of verts[start..end) and turns the range itself into the shadow:
        // moved by (x, y) and recoloured, so the original draws last, over its shadows.
        protected void ApplyShadow(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            for (int i = start; i < end; i++)
            {
                var v = verts[i];
                verts.Add(v);
                var c = color;
                if (useGraphicAlpha) c.a = (byte)(c.a * v.color.a / 255);
                v.position = new Vector3(v.position.x + x, v.position.y + y, v.position.z);
                v.color = c;
                verts[i] = v;
            }
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            var verts = new List<UIVertex>();
            vh.GetUIVertexStream(verts);
            ApplyShadow(verts, effectColor, 0, verts.Count, effectDistance.x, effectDistance.y);
            vh.Clear();
            vh.AddUIVertexTriangleStream(verts);
        }
    }

    // A public pool (Unity's own is internal): Get reuses a released element or makes a new one.
    public class ObjectPool<T> where T : new()
    {
        readonly Stack<T> stack = new();
        readonly UnityAction<T> onGet, onRelease;

        public ObjectPool(UnityAction<T> actionOnGet, UnityAction<T> actionOnRelease)
        {
            onGet = actionOnGet;
            onRelease = actionOnRelease;
        }

        public T Get()
        {
            var element = stack.Count > 0 ? stack.Pop() : new T();
            onGet?.Invoke(element);
            return element;
        }

        public void Release(T element)
        {
            onRelease?.Invoke(element);
            stack.Push(element);
        }
    }
}
