public class AllCities : UnityEngine.MonoBehaviour
{
}
