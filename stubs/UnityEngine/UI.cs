// Stands in for the Unity engine's UI, events, scenes, analytics and TextMesh Pro: only the members that the
// project's scripts call. Nothing renders.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }

        public void Invoke()
        {
            foreach (UnityAction listener in listeners.ToArray())
                listener();
        }

        /// <summary>A copy whose listeners on objects of the map call the mapped objects.</summary>
        internal UnityEvent CopyFor(Dictionary<object, object> map)
        {
            var copy = (UnityEvent)MemberwiseClone();
            copy.listeners = listeners.Select(l => l.Target != null && map.TryGetValue(l.Target, out object target)
                ? (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), target, l.Method) : l).ToList();
            return copy;
        }
    }
}

namespace UnityEngine.UI
{
    public class Button : Behaviour
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
    }

    public class RawImage : Behaviour
    {
        public Texture2D texture;
    }

    public class Scrollbar : Behaviour
    {
        /// <summary>
        /// The value is stored as given here, unlike Unity, whose Scrollbar clamps it to 0 to 1 and
        /// raises onValueChanged.
        /// </summary>
        public float value;
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>The switch happens at the end of the frame.</summary>
        public static void LoadScene(string sceneName) { Host.pendingScene = sceneName; }
    }
}

namespace UnityEngine.Analytics
{
    public enum Gender { Male, Female, Unknown }

    /// <summary>Writes each event to the log.</summary>
    public static class Analytics
    {
        public static void CustomEvent(string customEventName) { Debug.Log("Analytics: " + customEventName); }

        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Debug.Log("Analytics: " + customEventName + " " + string.Join(", ", eventData));
        }

        public static void SetUserId(string userId) { Debug.Log("Analytics user: " + userId); }

        public static void SetUserGender(Gender gender) { Debug.Log("Analytics gender: " + gender); }
    }
}

namespace TMPro
{
    public class TMP_InputField : Behaviour
    {
        /// <summary>
        /// Setting text here only stores it, unlike TextMesh Pro, whose input field also raises
        /// onValueChanged.
        /// </summary>
        public string text = string.Empty;
    }

    public class TextMeshProUGUI : Behaviour
    {
        public string text = string.Empty;
    }
}
