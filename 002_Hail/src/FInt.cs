using System;
using BELNEZA.Keystone;

/// <summary>
/// Fixed-point number for the deterministic simulation: RawValue holds the value times 4096
/// (12 fraction bits), so every peer computes the same bits.
/// </summary>
public struct FInt : IEquatable<FInt>
{
	public const int SHIFT_AMOUNT = 12;
	public const long One = 1L << SHIFT_AMOUNT;

	public long RawValue;

	public static readonly FInt ZeroF = Create(0L, false);
	public static readonly FInt OneF = Create(One, false);

	/// <summary>With useMultiple the whole number v, otherwise the raw value v.</summary>
	public static FInt Create(long v, bool useMultiple)
	{
		FInt f;
		f.RawValue = useMultiple ? v << SHIFT_AMOUNT : v;
		return f;
	}

	/// <summary>The whole number v.</summary>
	public static FInt Create(int v)
	{
		return Create(v, true);
	}

	/// <summary>The raw value v.</summary>
	public static FInt Create(long v)
	{
		return Create(v, false);
	}

	/// <summary>v rounded to the nearest 1/4096.</summary>
	public static FInt Create(double v)
	{
		return Create((long)Math.Round(v * One), false);
	}

	/// <summary>
	/// The whole part, rounded toward zero as integer division is, so that -x gives the negation
	/// of x: each end simulates the board mirrored (its own side at the bottom).
	/// </summary>
	public int IntValue
	{
		get { return (int)(RawValue / One); }
	}

	public FInt Inverse
	{
		get { return Create(-RawValue, false); }
	}

	public static implicit operator FInt(int v)
	{
		return Create(v, true);
	}

	public static explicit operator FInt(SafeInt v)
	{
		return Create(v.GetValue(), true);
	}

	public static FInt operator +(FInt a, FInt b)
	{
		return Create(a.RawValue + b.RawValue, false);
	}

	public static FInt operator -(FInt a, FInt b)
	{
		return Create(a.RawValue - b.RawValue, false);
	}

	public static FInt operator *(FInt a, FInt b)
	{
		return Create((a.RawValue * b.RawValue) / One, false);
	}

	public static FInt operator /(FInt a, FInt b)
	{
		return Create((a.RawValue << SHIFT_AMOUNT) / b.RawValue, false);
	}

	public static FInt operator -(FInt a)
	{
		return a.Inverse;
	}

	public static bool operator ==(FInt a, FInt b)
	{
		return a.RawValue == b.RawValue;
	}

	public static bool operator !=(FInt a, FInt b)
	{
		return a.RawValue != b.RawValue;
	}

	public static bool operator <(FInt a, FInt b)
	{
		return a.RawValue < b.RawValue;
	}

	public static bool operator >(FInt a, FInt b)
	{
		return a.RawValue > b.RawValue;
	}

	public static bool operator <=(FInt a, FInt b)
	{
		return a.RawValue <= b.RawValue;
	}

	public static bool operator >=(FInt a, FInt b)
	{
		return a.RawValue >= b.RawValue;
	}

	public bool Equals(FInt other)
	{
		return RawValue == other.RawValue;
	}

	public override bool Equals(object obj)
	{
		return obj is FInt other && Equals(other);
	}

	public override int GetHashCode()
	{
		return RawValue.GetHashCode();
	}
}
