public class BattleStrategyController : UnityEngine.MonoBehaviour
{
}
