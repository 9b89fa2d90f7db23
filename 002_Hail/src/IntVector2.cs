using System;

/// <summary>
/// A pair of ints (a grid cell or a layout offset), compared by value.
/// </summary>
public struct IntVector2 : IEquatable<IntVector2>
{
	public int X;
	public int Y;

	public IntVector2(int x, int y)
	{
		X = x;
		Y = y;
	}

	public bool Equals(IntVector2 other)
	{
		return X == other.X && Y == other.Y;
	}

	public override bool Equals(object obj)
	{
		return obj is IntVector2 other && Equals(other);
	}

	public override int GetHashCode()
	{
		return (X * 397) ^ Y;
	}

	public override string ToString()
	{
		return "(" + X + ", " + Y + ")";
	}

	public static bool operator ==(IntVector2 a, IntVector2 b)
	{
		return a.Equals(b);
	}

	public static bool operator !=(IntVector2 a, IntVector2 b)
	{
		return !a.Equals(b);
	}

	public static IntVector2 operator *(IntVector2 a, int scale)
	{
		return new IntVector2(a.X * scale, a.Y * scale);
	}
}
