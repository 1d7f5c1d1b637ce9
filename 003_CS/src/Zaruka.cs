/*
 * Holds a text description with an optional time span, which stays null when not set.
 */
using System;

namespace TorteFen
{
    public class Zaruka
    {
        public string popis { get; set; }
        public TimeSpan? span { get; set; }
    }
}
