public class DominationController : UnityEngine.MonoBehaviour
{
}
