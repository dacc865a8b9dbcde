using System;

public class MetaID : IEquatable<MetaID>
{
	private readonly string id;

	public MetaID(string id)
	{
		this.id = id ?? string.Empty;
	}

	public bool Valid()
	{
		return id.Length > 0;
	}

	public bool Equals(MetaID other)
	{
		return !ReferenceEquals(other, null) && id == other.id;
	}

	public override bool Equals(object obj)
	{
		if (obj is string)
		{
			return id == (string)obj;
		}
		return Equals(obj as MetaID);
	}

	public override int GetHashCode()
	{
		return id.GetHashCode();
	}

	public override string ToString()
	{
		return id;
	}

	public static bool operator ==(MetaID a, string b)
	{
		if (ReferenceEquals(a, null))
		{
			return b == null;
		}
		return a.id == b;
	}

	public static bool operator !=(MetaID a, string b)
	{
		return !(a == b);
	}

	public static implicit operator MetaID(string s)
	{
		return s == null ? null : new MetaID(s);
	}

	public static implicit operator string(MetaID x)
	{
		return ReferenceEquals(x, null) ? null : x.id;
	}
}
