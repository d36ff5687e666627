namespace Game.Logic
{
    public static class EquipmentLogic
    {
    }
}
