/*
 * Serializable pair of float width and height with exact, approximate and operator equality.
 */
using System;
using UnityEngine;

[Serializable]
public struct Size
{
	public float width;
	public float height;

	public Size(float _width = 0f, float _height = 0f)
	{
		this.width = _width;
		this.height = _height;
	}	

	public static readonly Size Zero = new Size(0.0f, 0.0f);

	public static bool IsCloseTo(Size size1, Size size2)
	{
		// Tolerant comparison: each dimension is checked with Mathf.Approximately.
		if(Mathf.Approximately(size1.width, size2.width) && Mathf.Approximately(size1.height, size2.height))
			return true;
		else
			return false;
	}

	public static bool Equals(Size size1, Size size2)
	{
		// Exact comparison; unlike ==, float.Equals treats NaN as equal to NaN.
		return size1.width.Equals(size2.width) && size1.height.Equals(size2.height);
	}
	
	public override bool Equals(object o)
	{
		if (o == null)
        {
			return false;
		}

		if(!(o is Size))
			return false;

		Size s = (Size)o;
		return Equals(this, s);
	}
	
	public bool Equals(Size value)
    {
        return Equals(this, value);
    }
	
	public override int GetHashCode()
	{
		// XOR makes swapped dimensions collide, so 2×3 and 3×2 hash alike; equal sizes still hash
		// equal.
		return width.GetHashCode() ^ height.GetHashCode();
	}
	
	public static bool operator == (Size size1, Size size2)
	{
		return size1.width == size2.width && size1.height == size2.height;
	}

	public static bool operator != (Size size1, Size size2)
	{
		return !(size1 == size2);
	}
}
