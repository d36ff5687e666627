namespace Ez.Data
{
    public class Element
    {
    }
}
