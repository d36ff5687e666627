namespace Game.Logic
{
    public class DuelGeneral
    {
    }
}
