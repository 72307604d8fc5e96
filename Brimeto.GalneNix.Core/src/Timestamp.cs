/*
 * Holds a tick count, taken from the local clock by default or supplied by the caller. Clone
 * copies it through a private constructor into a new Timestamp.
 */
using System;

namespace Brimeto.GalneNix.Core
{
    public class Timestamp : ITimestamp, ICloneable
    {
        public long Value { get; private set; }

        public Timestamp()
        {
            Value = DateTime.Now.Ticks;
        }

        public Timestamp(long ticks)
        {
            Value = ticks;
        }

        public object Clone()
        {
            return new Timestamp(this);
        }

        private Timestamp(Timestamp other)
        {
            Value = other.Value;
        }
    }
}
