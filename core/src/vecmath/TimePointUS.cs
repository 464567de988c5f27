/*
 * A point in time as microseconds since the Unix epoch (UTC). Comparable and equatable by value,
 * so it can be a dictionary key and be sorted.
 */
using System;

namespace core.vecmath {
	public readonly struct TimePointUS : IComparable<TimePointUS> {
		public static readonly TimePointUS ZERO = new TimePointUS(0);
		public static readonly TimePointUS MAX_VALUE = new TimePointUS(long.MaxValue);

		public long Value { get; }

		public TimePointUS(long us) {
			Value = us;
		}

		/// <summary> The current time; read anew on every access. </summary>
		public static TimePointUS nowUnixUTC => new TimePointUS((DateTime.UtcNow.Ticks - DateTime.UnixEpoch.Ticks) / 10);

		public static DurationUS operator -(TimePointUS a, TimePointUS b) => new DurationUS(a.Value - b.Value);
		public static TimePointUS operator -(TimePointUS a, DurationUS b) => new TimePointUS(a.Value - b.Value);

		public static bool operator <(TimePointUS a, TimePointUS b) => a.Value < b.Value;
		public static bool operator >(TimePointUS a, TimePointUS b) => a.Value > b.Value;
		public static bool operator <=(TimePointUS a, TimePointUS b) => a.Value <= b.Value;
		public static bool operator >=(TimePointUS a, TimePointUS b) => a.Value >= b.Value;
		public static bool operator ==(TimePointUS a, TimePointUS b) => a.Value == b.Value;
		public static bool operator !=(TimePointUS a, TimePointUS b) => a.Value != b.Value;

		public static explicit operator long(TimePointUS t) => t.Value;
		public static explicit operator DateTime(TimePointUS t) => DateTime.UnixEpoch.AddTicks(t.Value * 10);

		public int CompareTo(TimePointUS o) => Value.CompareTo(o.Value);
		public override bool Equals(object o) => o is TimePointUS t && Value == t.Value;
		public override int GetHashCode() => Value.GetHashCode();
		public override string ToString() => Value.ToString();
	}
}
