/*
 * Returns the current local time, DateTime.Now rather than UTC, through one static call.
 */
using System;

namespace EZCommon
{
    public static class dt
    {
        public static DateTime Now()
        {
            return DateTime.Now;
        }
    }
}
