/*
 * Holds a float in memory shifted by a random offset between 0 and 1000, so the stored field holds
 * the value plus that offset, and decodes it on every read. Implicit conversions let it stand in
 * for float. Each arithmetic operator decodes both sides, works on plain floats and wraps the
 * result in a new instance with a fresh offset.
 */
using System;

namespace BELNEZA.Keystone
{
	public struct SafeFloat
	{
		private float offset;
		private float value;

		public SafeFloat(float value = 0.0f)
		{
			this.offset = (float)(1000.0 * new System.Random().NextDouble());

			this.value = value + this.offset;
		}
		
		public float GetValue()
		{
			return this.value - this.offset;
		}
		
		public void Dispose()
		{
			// Zeroing both fields makes GetValue return 0 afterwards.
			this.offset = 0f;
			this.value = 0f;
		}
		
		public override string ToString()
		{
			return GetValue().ToString();
		}
		
		public static implicit operator SafeFloat(float value)
		{
			return new SafeFloat(value);
		}
		
		public static implicit operator float(SafeFloat s)
		{
			return s.GetValue();
		}
		
		public static SafeFloat operator +(SafeFloat f1, SafeFloat f2)
		{
			return new SafeFloat(f1.GetValue() + f2.GetValue());
		}
		
		public static SafeFloat operator -(SafeFloat f1, SafeFloat f2)
		{
			return new SafeFloat(f1.GetValue() - f2.GetValue());
		}
		
		public static SafeFloat operator *(SafeFloat f1, SafeFloat f2)
		{
			return new SafeFloat(f1.GetValue() * f2.GetValue());
		}
		
		public static SafeFloat operator /(SafeFloat f1, SafeFloat f2)
		{
			return new SafeFloat(f1.GetValue() / f2.GetValue());
		}
		
		public static bool operator ==(SafeFloat f1, SafeFloat f2)
		{
			// Compares the decoded values through object.Equals, so two NaN values count as equal
			// here, unlike with the float == operator.
			return object.Equals(f1.GetValue(), f2.GetValue());
		}
		
		public static bool operator !=(SafeFloat f1, SafeFloat f2)
		{
			return !object.Equals(f1.GetValue(), f2.GetValue());
		}
		
		public static bool operator >= (SafeFloat f1, SafeFloat f2)
		{
			return f1.GetValue() >= f2.GetValue();
		}
		
		public static bool operator <= (SafeFloat f1, SafeFloat f2)
		{
			return f1.GetValue() <= f2.GetValue();
		}
	}
}
