public class BattleController : UnityEngine.MonoBehaviour
{
}
