using System;
using System.Collections.Generic;

namespace TorteFen
{
    public class StavImportuDokladu
    {
        /// <summary>
        /// Id importovaného dokladu v Pohodě
        /// </summary>
        public int dokladID;
        /// <summary>
        /// Cislo importovaného dokladu v Pohodě
        /// </summary>
        public string dokladCislo;
        /// <summary>
        /// Defaults to the StavImportu member with value 0 until set.
        /// </summary>
        public StavImportu stav;
        /// <summary>
        /// Warnings and errors
        /// </summary>
        public List<ImportDetail> detailImportu;

        /// <summary>
        /// Exception z kontroly výsledku importu / z kontroly vazeb / z výstupu Pohody
        /// </summary>
        public string exception = null;
    }
}
