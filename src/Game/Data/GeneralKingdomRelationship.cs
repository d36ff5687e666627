namespace Game.Data
{
    public class GeneralKingdomRelationship
    {
    }
}
