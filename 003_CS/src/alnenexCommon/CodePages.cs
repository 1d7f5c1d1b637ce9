using System.Runtime.CompilerServices;
using System.Text;

namespace TorteFen
{
    internal static class CodePages
    {
        /// <summary>Kódové stránky Windows 1250 a 437 (XMLgate, logy, soubory) – registrace jednou při načtení knihovny.</summary>
        [ModuleInitializer]
        internal static void Register() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }
}
