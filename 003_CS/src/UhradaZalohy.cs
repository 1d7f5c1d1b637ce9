namespace TorteFen
{
    /// <summary>
    /// Soubor parametrů pro funkci PrijataZaloha
    /// </summary>
    internal class UhradaZalohy
    {
        /// <summary>
        /// Internal fields, so only this assembly fills them.
        /// </summary>
        internal int refDD;
        internal double kccelkem;
        internal double cmcelkem;
    }
}
