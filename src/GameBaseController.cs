public class GameBaseController : UnityEngine.MonoBehaviour
{
}
