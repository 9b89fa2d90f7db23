/*
 * Stores an int as the value plus an offset drawn anew each time one is built, and gives the
 * logical value back through GetValue. Every comparison, hash and operator works on GetValue. So
 * two instances holding the same number are equal even though their stored fields differ.
 * Operators never change an instance; each returns a new SafeInt with a new offset. The implicit
 * conversions let a SafeInt stand in for an int either way.
 */
using System;
using Newtonsoft.Json;

namespace BELNEZA.Keystone
{
	/// <summary>
	/// The int twin of SafeFloat: holds the value shifted by a random offset in [0, 1000), so the
	/// stored field differs from the logical value. It goes through JSON as a plain int.
	/// </summary>
	[JsonConverter(typeof(SafeIntJsonConverter))]
	public struct SafeInt : IEquatable<SafeInt>, IComparable<SafeInt>
	{
		private int offset;
		private int value;

		public SafeInt(int value = 0)
		{
			// Example: value 5 with offset 300 stores 305, and GetValue returns 305 - 300 = 5.
			this.offset = new System.Random().Next(0, 1000);
			this.value = value + this.offset;
		}

		public int GetValue()
		{
			// default(SafeInt) has both fields at 0, so it reads as 0, like a plain int.
			return this.value - this.offset;
		}

		public void Dispose()
		{
			// Zeroing both fields makes the value read 0. Being a struct, only the variable this
			// is called on changes.
			this.offset = 0;
			this.value = 0;
		}

		public override string ToString()
		{
			return GetValue().ToString();
		}

		public bool Equals(SafeInt other)
		{
			return GetValue() == other.GetValue();
		}

		public override bool Equals(object obj)
		{
			return obj is SafeInt other && Equals(other);
		}

		public override int GetHashCode()
		{
			return GetValue().GetHashCode();
		}

		public int CompareTo(SafeInt other)
		{
			return GetValue().CompareTo(other.GetValue());
		}

		public static implicit operator SafeInt(int value)
		{
			return new SafeInt(value);
		}

		/// <summary>
		/// Yields the logical value wherever an int is expected.
		/// </summary>
		public static implicit operator int(SafeInt s)
		{
			return s.GetValue();
		}

		public static SafeInt operator +(SafeInt i1, SafeInt i2)
		{
			return new SafeInt(i1.GetValue() + i2.GetValue());
		}

		public static SafeInt operator -(SafeInt i1, SafeInt i2)
		{
			return new SafeInt(i1.GetValue() - i2.GetValue());
		}

		public static SafeInt operator *(SafeInt i1, SafeInt i2)
		{
			return new SafeInt(i1.GetValue() * i2.GetValue());
		}

		public static SafeInt operator /(SafeInt i1, SafeInt i2)
		{
			// Divides the logical values. It throws DivideByZeroException when i2 is 0 and
			// truncates toward zero, so 7 / 2 gives 3.
			return new SafeInt(i1.GetValue() / i2.GetValue());
		}

		public static SafeInt operator %(SafeInt i1, SafeInt i2)
		{
			return new SafeInt(i1.GetValue() % i2.GetValue());
		}

		public static SafeInt operator -(SafeInt i)
		{
			return new SafeInt(-i.GetValue());
		}

		public static SafeInt operator ++(SafeInt i)
		{
			// With ++ on a variable, the result is stored back, so the variable takes a fresh
			// offset on each step.
			return new SafeInt(i.GetValue() + 1);
		}

		public static SafeInt operator --(SafeInt i)
		{
			return new SafeInt(i.GetValue() - 1);
		}

		public static bool operator ==(SafeInt i1, SafeInt i2)
		{
			return i1.GetValue() == i2.GetValue();
		}

		public static bool operator !=(SafeInt i1, SafeInt i2)
		{
			return i1.GetValue() != i2.GetValue();
		}

		public static bool operator <(SafeInt i1, SafeInt i2)
		{
			return i1.GetValue() < i2.GetValue();
		}

		public static bool operator >(SafeInt i1, SafeInt i2)
		{
			return i1.GetValue() > i2.GetValue();
		}

		public static bool operator <=(SafeInt i1, SafeInt i2)
		{
			return i1.GetValue() <= i2.GetValue();
		}

		public static bool operator >=(SafeInt i1, SafeInt i2)
		{
			return i1.GetValue() >= i2.GetValue();
		}
	}
}
