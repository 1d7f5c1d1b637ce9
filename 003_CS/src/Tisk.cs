namespace TorteFen
{
    /// <summary>Tisk dokladů.</summary>
    public static class Tisk
    {
    }
}
