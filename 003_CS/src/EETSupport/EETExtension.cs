/*
 * Maps the Zjednoduseny sales mode to "simplifield" and every other mode to "current".
 */
namespace EETSupport
{

    public static class EETExtension
    {
        public static string ToPohodaXML(this EETRezimTrzby AEETRezim)
        {
            return (AEETRezim == EETRezimTrzby.Zjednoduseny) ? "simplifield" : "current";
        }
    }
}
