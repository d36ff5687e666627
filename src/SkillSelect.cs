public class SkillSelect : UnityEngine.MonoBehaviour
{
    public enum SkillLevel { Normal, Advanced }
}
