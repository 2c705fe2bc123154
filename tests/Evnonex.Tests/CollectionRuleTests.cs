using System;
using Evnonex;
using Xunit;

namespace Evnonex.Tests
{
	public class CollectionRuleTests
	{
		[Fact]
		public void BlankableArrayKeepsIndicesAndReusesTheOldestFreedSlot()
		{
			var array = new BlankableArray<string> { "a", "b", "c", "d" };
			array.RemoveAt(2);
			array.RemoveAt(1);

			Assert.Equal("d", array[3]);
			Assert.True(array.IsBlank(1));
			Assert.Null(array[1]);
			Assert.Equal(2, array.NotBlankCount);

			array.Add("e");
			Assert.Equal("e", array[2]);
			Assert.Equal(4, array.RawTotalCount);
		}

		[Fact]
		public void BiDictionaryRefusesADuplicateWithoutBreakingEitherMap()
		{
			var map = new BiDictionary<string, int>();
			map.Add("one", 1);

			Assert.Throws<ArgumentException>(() => map.Add("uno", 1));
			Assert.False(map.ContainKey("uno"));
			Assert.True(map.TryGetKey(1, out string key));
			Assert.Equal("one", key);

			map.RemoveWithValue(1);
			Assert.False(map.ContainKey("one"));
		}
	}
}
