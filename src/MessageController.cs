public class MessageController : UnityEngine.MonoBehaviour
{
}
