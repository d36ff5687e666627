public class EffectController : UnityEngine.MonoBehaviour
{
}
