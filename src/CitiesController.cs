public class CitiesController : UnityEngine.MonoBehaviour
{
}
