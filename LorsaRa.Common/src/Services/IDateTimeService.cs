/*
 * Declares a source of the current time in both UTC and local form.
 */
using System;

namespace LorsaRa.Common.Services
{
    public interface IDateTimeService
    {
        DateTime UTCNow { get; }
        DateTime Now { get; }
    }
}
