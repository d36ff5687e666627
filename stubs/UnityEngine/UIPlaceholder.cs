namespace UnityEngine { public class iTween : MonoBehaviour { public enum EaseType { linear } } }
namespace UnityEngine.UI { public class Button : UnityEngine.MonoBehaviour { } public class Text : UnityEngine.MonoBehaviour { } public class Image : UnityEngine.MonoBehaviour { } public class Toggle : UnityEngine.MonoBehaviour { } public class Slider : UnityEngine.MonoBehaviour { } }
namespace UnityEngine.UI.Extensions { class X { } }
namespace UnityEngine.Events { public delegate void UnityAction(); }
namespace UnityEngine.EventSystems { public enum EventTriggerType { } }
