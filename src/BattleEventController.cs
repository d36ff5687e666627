public class BattleEventController : UnityEngine.MonoBehaviour
{
}
