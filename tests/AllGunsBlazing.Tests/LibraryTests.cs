using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xunit;
using ZALVATIA;

public class LibraryTests
{
	[Fact]
	public void ExpressionEvalHonoursPrecedenceAndParentheses()
	{
		ExpressionEval eval = new ExpressionEval();
		Assert.Equal(14f, eval.Eval("2 + 3 * 4"));
		Assert.Equal(20f, eval.Eval("(2 + 3) * 4"));
		Assert.Equal(2f, eval.Eval("10 - 2 ^ 3"));
	}

	[Fact]
	public void ExpressionEvalReadsDecimalsNegativesAndComparesAfterArithmetic()
	{
		ExpressionEval eval = new ExpressionEval();
		Assert.Equal(1f, eval.Eval("1.5 > 1"));
		Assert.Equal(1f, eval.Eval("2 + 3 < 6"));
		Assert.Equal(5f, eval.Eval("10 - 2 - 3"));
		Assert.Equal(5f, eval.Eval("100 / 10 / 2"));
		Assert.Equal(1f, eval.Eval("5 > -3"));
		Assert.Equal(1f, eval.Eval("1 != 2"));
	}

	[Fact]
	public void LZ4AshPacksAndUnpacksToTheSameBytes()
	{
		byte[] src = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("all guns blazing, ", 200)) + "end");
		byte[] packed = null;
		uint size = LZ4Ash.Pack(ref src, ref packed);
		Assert.InRange(size, 1u, (uint)src.Length / 4);

		byte[] unpacked = null;
		LZ4Ash.Unpack(ref packed, ref unpacked);
		Assert.Equal(src, unpacked);
	}

	[Fact]
	public void ShuffleBagHandsOutEachItemAsOftenAsAddedBeforeRepeating()
	{
		ShuffleBag<string> bag = new ShuffleBag<string>();
		bag.Add("a", 1);
		bag.Add("b", 3);
		bag.Add("c", 2);

		Dictionary<string, int> counts = new Dictionary<string, int>();
		for (int i = 0; i < bag.Count; i++)
		{
			string item = bag.NextItem();
			counts[item] = counts.TryGetValue(item, out int n) ? n + 1 : 1;
		}
		Assert.Equal(1, counts["a"]);
		Assert.Equal(3, counts["b"]);
		Assert.Equal(2, counts["c"]);
	}
}
