// A stand-in for the Unity engine: the UI components (UI, events, event system, TextMeshPro) that the
// scripts read and write. Nothing is drawn; the host prints the texts.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    /// <summary>
    /// Only listeners added by AddListener exist here, and there is no RemoveListener, unlike
    /// Unity.
    /// </summary>
    public class UnityEvent
    {
        private readonly List<Action> listeners = new();

        public void AddListener(Action call) => listeners.Add(call);

        public void Invoke()
        {
            foreach (Action call in listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.UI
{
    public sealed class Button : Behaviour
    {
        public UnityEvent onClick { get; } = new();
    }

    public sealed class Slider : Behaviour
    {
        public float value { get; set; }
        public RectTransform fillRect { get; set; }
    }

    public sealed class Image : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public sealed class RawImage : Behaviour
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new(0f, 0f, 1f, 1f);
    }
}

namespace UnityEngine.EventSystems
{
    public sealed class EventSystem : Behaviour
    {
        public static EventSystem current { get; private set; }
        public GameObject currentSelectedGameObject { get; private set; }

        private void Awake() => current = this;

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
    }
}

namespace TMPro
{
    public class TMP_Text : Behaviour
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }
}
