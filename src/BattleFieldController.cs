public class BattleFieldController : UnityEngine.MonoBehaviour
{
}
