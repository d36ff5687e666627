namespace Game.Data
{
    public class Skill
    {
    }
}
