namespace TorteFen
{
    /// <summary>Tisk dokladů (informaceDokladu.cs jej importuje přes using static).</summary>
    public static class Tisk
    {
    }
}
