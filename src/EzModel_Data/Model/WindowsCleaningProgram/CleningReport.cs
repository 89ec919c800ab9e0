/*
 * Gathers what a cleaning report holds: clean types and cleaners as id-name pairs, the days, the
 * rooms and an icon flag.
 */
using System;
using System.Collections.Generic;

namespace GalvaRix
{
    public class CleningReport
    {
        public bool ShowRoomCleanIcon { get; set; }

        public List<Tuple<short, String>> CleanTypes { get; set; }

        public List<Tuple<short, String>> Cleaners { get; set; }

        public List<CleningDay> Days { get; set; }

        public Rooms Rooms { get; set; }
    }
}
