public class GeneralSelectController : UnityEngine.MonoBehaviour
{
}
