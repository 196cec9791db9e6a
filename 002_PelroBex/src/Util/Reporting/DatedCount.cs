/*
 * Pairs a DateTime with a long count as a mutable value type.
 */
using System;

namespace PelroBex.Util.Reporting {
    public struct DatedCount {
        public DateTime Date;
        public long Count;

        public DatedCount(DateTime date, long count) {
            Date = date;
            Count = count;
        }
    }
}
