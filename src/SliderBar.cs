public class SliderBar : UnityEngine.MonoBehaviour
{
}
