/*
 * Tests the tile board engine directly, without a scene. Loading a layout links each tile to its
 * neighbours, and matMake deals faces in pairs. The selectable and gettable lists are derived on
 * each call from which tiles are still alive. Tests that need a filled board go through Built,
 * because matMake can fail for a given seed. Built hands back the seed that worked so a test can
 * rebuild the same deal.
 */
using System.Collections.Generic;
using System.Linq;
using ShanghaiLib;
using Xunit;

namespace Shanghai.Tests
{
	public class BoardTests
	{
		/// <summary>
		/// Tries seeds 1 to 19 in turn, each on a fresh manager with the layout loaded before
		/// matMake, and returns the first one that deals. The out seed keeps the working value
		/// because the return leaves the loop before the increment. The test fails if none of the
		/// nineteen seeds deals.
		/// </summary>
		static ShanghaiManager Built(byte[] layout, out int seed)
		{
			for (seed = 1; seed < 20; seed++)
			{
				var sm = new ShanghaiManager(seed);
				sm.loadDatFile(layout);
				if (sm.matMake(0.1f, 3, false)) return sm;
			}
			throw new Xunit.Sdk.XunitException("no seed built the board");
		}

		[Fact]
		public void LoadDatFileLinksNeighboursAndFreesOnlyUncoveredEnds()
		{
			var sm = new ShanghaiManager(1);
			// a row of three with one tile resting on the middle of it
			sm.loadDatFile(Layouts.Dat((0, 0, 0), (4, 0, 0), (8, 0, 0), (4, 0, 1)));
			HaiObject left = sm.haiList[0], middle = sm.haiList[1], right = sm.haiList[2], top = sm.haiList[3];

			Assert.Same(middle, left.linkRight[0]);
			Assert.Same(left, middle.linkLeft[0]);
			Assert.Same(right, middle.linkRight[0]);
			Assert.Same(top, middle.linkUp[0]);
			Assert.Same(middle, top.linkDown[0]);
			// Only the two ends and the top tile are free. The middle tile is both covered and
			// flanked on both sides.
			Assert.Equal(new[] { 1, 3, 4 }, sm.getSelectableHaiList().Select(h => h.id));

			// Removing the top alone still leaves the middle flanked on both sides. It frees once
			// one side is gone too, so a tile needs nothing above it and at least one open side.
			top.isAlive = false;
			Assert.DoesNotContain(middle, sm.getSelectableHaiList());
			left.isAlive = false;
			Assert.Contains(middle, sm.getSelectableHaiList());
		}

		[Fact]
		public void MatMakeGivesEveryTileAFaceInPairsThatClearInTheOrderAssigned()
		{
			ShanghaiManager sm = Built(Layouts.Pyramid48(), out _);

			Assert.All(sm.haiList, h => Assert.NotNull(h.type));
			Assert.All(sm.haiList.GroupBy(h => h.type.ID), g => Assert.Equal(0, g.Count() % 2));
			Assert.All(sm.haiList, h => Assert.True(h.isAlive));

			// Each pair is taken in pairID order and killed. Every pair must already be free when
			// its turn comes and must share one face, so the deal can be cleared in the order it
			// was built.
			foreach (var group in sm.haiList.GroupBy(h => h.pairID).OrderBy(g => g.Key))
			{
				HaiObject[] free = sm.getSelectableHaiList();
				Assert.All(group, h => Assert.Contains(h, free));
				Assert.Single(group.Select(h => h.type.ID).Distinct());
				foreach (HaiObject h in group) h.isAlive = false;
			}
			Assert.Equal(0, sm.getAliveHaiCount());
		}

		[Fact]
		public void GettableTilesAreTheFreeOnesWithAFreeTwin()
		{
			ShanghaiManager sm = Built(Layouts.Pyramid48(), out _);
			HaiObject[] free = sm.getSelectableHaiList();
			// A free tile counts as gettable only if at least one other free tile has the same
			// face id.
			var expected = free.Where(h => free.Count(o => o.type.ID == h.type.ID) >= 2).ToArray();

			Assert.Equal(expected, sm.getGettbleHaiList());
			Assert.NotEmpty(expected);
		}

		[Fact]
		public void TileTypesAreEqualByFaceAndNeverToNullOrAnotherKind()
		{
			var type = new HaiType(HaiTypeCategory.WAN, 1);
			Assert.True(type == new HaiType(HaiTypeCategory.WAN, 1));
			Assert.False(type == null);
			Assert.True(null != type);
			Assert.False(type.Equals(null));
			Assert.False(type.Equals("WAN 1"));
		}

		[Fact]
		public void TheSameSeedBuildsTheSameBoard()
		{
			ShanghaiManager first = Built(Layouts.Pyramid48(), out int seed);
			var again = new ShanghaiManager(seed);
			again.loadDatFile(Layouts.Pyramid48());
			Assert.True(again.matMake(0.1f, 3, false));

			Assert.Equal(first.haiList.Select(h => h.type.ID), again.haiList.Select(h => h.type.ID));
			Assert.Equal(first.haiList.Select(h => h.displayType.ID), again.haiList.Select(h => h.displayType.ID));

			// The test requires seeds -7 and 7 to yield the same twenty draws.
			var a = new MyRandom(-7);
			var b = new MyRandom(7);
			Assert.Equal(Enumerable.Range(0, 20).Select(_ => a.Next(100)), Enumerable.Range(0, 20).Select(_ => b.Next(100)));
		}

		[Fact]
		public void MatMakeFailsWithoutALayoutAndOnAnUnfillableOne()
		{
			var empty = new ShanghaiManager(1);
			// With no layout loaded, matMake fails with this message, and the gettable list is
			// null rather than empty.
			Assert.False(empty.matMake(0f, 0, false));
			Assert.Equal("Not Load datFile", empty.errorMessage);
			Assert.Null(empty.getGettbleHaiList());

			var tower = new ShanghaiManager(1);
			// Four tiles are stacked on one spot, so only the top is ever free and no pair can be
			// dealt.
			tower.loadDatFile(Layouts.Dat((0, 0, 0), (0, 0, 1), (0, 0, 2), (0, 0, 3)));
			Assert.False(tower.matMake(0f, 0, false));
			Assert.StartsWith("Not Find Free Hai", tower.errorMessage);
		}
	}
}
