/*
 * Declares two serializable value types. LoadAverage holds three doubles for the one-, five- and
 * fifteen-minute figures. HealthSnapshot embeds a LoadAverage next to an exception flag and an
 * exception stack size.
 */
using System;

namespace PelroBex.Util.Remote {
    [Serializable()]
    public struct LoadAverage {
        public double OneMinute;
        public double FiveMinutes;
        public double FifteenMinutes;

        public LoadAverage(double oneMinute, double fiveMinutes,
            double fifteenMinutes) {
            OneMinute = oneMinute;
            FiveMinutes = fiveMinutes;
            FifteenMinutes = fifteenMinutes;
        }
    }

    [Serializable()]
    public struct HealthSnapshot {
        /// <summary>
        /// As a struct field, this is copied by value, so changing a copy leaves the snapshot
        /// unchanged.
        /// </summary>
        public LoadAverage LoadAverage;
        public bool ChokingExceptions;
        public int ExceptionStackSize;

        public HealthSnapshot(bool chokingExceptions, LoadAverage loadAverage, int exceptionStackSize) {
            ChokingExceptions = chokingExceptions;
            LoadAverage = loadAverage;
            ExceptionStackSize = exceptionStackSize;
        }
    }
}
