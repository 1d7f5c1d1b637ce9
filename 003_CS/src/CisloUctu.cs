/*
 * Holds a bank account number and a bank code as plain strings.
 */
namespace TorteFen
{
    /// <summary>Číslo bankovního účtu.</summary>
    public class CisloUctu
    {
        public string cislo;
        public string kodBanky;
    }
}
