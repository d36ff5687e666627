public class EquipmentSelectController : UnityEngine.MonoBehaviour
{
}
