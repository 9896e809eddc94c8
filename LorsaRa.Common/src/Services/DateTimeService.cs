/*
 * Exposes the current UTC and local times through IDateTimeService, reading the system clock again
 * on each property access.
 */
using System;

namespace LorsaRa.Common.Services
{
    public class DateTimeService : IDateTimeService
    {
        public DateTimeService()
        { }

        public System.DateTime UTCNow { get => System.DateTime.UtcNow; }
        public System.DateTime Now { get => System.DateTime.Now; }
    }
}
