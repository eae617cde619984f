/*
 * Supplies the clock abstraction with the machine's current time in UTC.
 */
using System;

namespace Zalvilix.Core
{
    public sealed class SystemClock : IClock
    {
        public DateTimeOffset UtcNow => DateTimeOffset.UtcNow;
    }
}
