public class BattleMessageController : UnityEngine.MonoBehaviour
{
}
