namespace UnityEngine
{
    public class Object { }
    public class Component : Object { public Transform transform; public GameObject gameObject; public T GetComponent<T>() { return default(T); } }
    public class Behaviour : Component { }
    public class MonoBehaviour : Behaviour { }
    public class Transform : Component { }
    public class GameObject : Object { }
    public class Sprite : Object { }
    public class AudioClip : Object { }
    public class AudioSource : Behaviour { }
    public struct Color { }
    public class Coroutine { }
    public static class Random { }
    public struct Vector2 { public float x, y; }
    public struct Vector3 { public float x, y, z; }
}
namespace UnityEngine.SceneManagement { class X { } }
