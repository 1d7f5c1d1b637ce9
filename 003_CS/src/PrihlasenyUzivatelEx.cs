/*
 * Verifies a user against PohodaDB either by name and password or by PIN, and an NFC card number
 * can first be turned into a PIN through a database lookup. The result is copied into a
 * serializable subclass that adds a Tag slot. Both public overloads call one private method, which
 * returns null on any failed step.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorteFen
{
    [Serializable()]
    public class PrihlasenyUzivatelEx : PrihlasenyUzivatel
    {
        public object Tag { get; set; } = null;
        public static PrihlasenyUzivatelEx OveritUzivatelePohoda(PohodaDB? APohoda, string? APin, bool AIsNfc = false, List<int>? APotrebneRole = null, bool? AVsechnyRole = null, string? ADbName = null) =>
            OveritUzivatelePohoda(APohoda, null, null, APin, AIsNfc, APotrebneRole, AVsechnyRole, ADbName);

        public static PrihlasenyUzivatelEx OveritUzivatelePohoda(PohodaDB? APohoda, string? AJmeno, string? AHeslo, List<int>? APotrebneRole = null, bool? AVsechnyRole = null, string? ADbName = null) =>
            OveritUzivatelePohoda(APohoda, AJmeno, AHeslo, null, false, APotrebneRole, AVsechnyRole, ADbName);

        private static PrihlasenyUzivatelEx OveritUzivatelePohoda(PohodaDB? APohoda, string? AJmeno, string? AHeslo, string? APin, bool AIsNfc, List<int>? APotrebneRole = null, bool? AVsechnyRole = null, string? ADbName = null)
        {
            // Without an explicit flag, all roles are required only when no role list is given;
            // for example, a null list gives true and [3, 5] gives false.
            var VsechnyRole = AVsechnyRole ?? (APotrebneRole == null);
            if (AIsNfc)
            {
                // The card number must be non-empty and digits only, because it is pasted straight
                // into the SQL text; its query result then stands in as the PIN.
                if (string.IsNullOrEmpty(APin) || !APin.All(c => c >= '0' && c <= '9')) return null;
                APin = APohoda?.sqlToOne("select VPrHeslo from VTbPLUSUSR where (VPrNFC = " + APin + ")");
                if (APin.ToStringDef("") == "") return null;
            }

            // A null database or a failed check both lead to the null result.
            var uzPohoda = APohoda?.overUzivatele(AJmeno, AHeslo, APin, APotrebneRole, VsechnyRole, null, ADbName);
            if (uzPohoda != null)
            {
                return new PrihlasenyUzivatelEx
                {
                    id = uzPohoda.id,
                    celeJmeno = uzPohoda.celeJmeno,
                    pin = uzPohoda.pin,
                    role = uzPohoda.role,
                    uzHeslo = uzPohoda.uzHeslo,
                    uzJmeno = uzPohoda.uzJmeno
                };
            }
            else
                return null;
        }
        public override string ToString() => celeJmeno;
    }
}
