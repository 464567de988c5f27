/*
 * A time span in microseconds. Converts implicitly to TimeSpan (1 us = 10 ticks) and explicitly
 * from it.
 */
using System;

namespace core.vecmath {
	public readonly struct DurationUS {
		public static readonly DurationUS ZERO = new DurationUS(0);

		public long Value { get; }

		public DurationUS(long us) {
			Value = us;
		}

		public static bool operator <(DurationUS a, DurationUS b) => a.Value < b.Value;
		public static bool operator >(DurationUS a, DurationUS b) => a.Value > b.Value;

		public static implicit operator TimeSpan(DurationUS d) => new TimeSpan(d.Value * 10);
		public static explicit operator DurationUS(TimeSpan t) => new DurationUS(t.Ticks / 10);
	}
}
