public class BattleFleeCitySelectController : UnityEngine.MonoBehaviour
{
}
