/*
 * Stand-in for Unity: the types not yet written out in their own files (skeleton).
 */
namespace UnityEngine
{
    public class Sprite : Object { }
    public class AudioClip : Object { }
    public class AudioSource : Behaviour { }
}
namespace UnityEngine.SceneManagement { public enum LoadSceneMode { Single, Additive } }
