public class BattleResultController : UnityEngine.MonoBehaviour
{
}
