/*
 * Checks a set of small helpers: the default shape of an empty MLArray, single-item sequences and
 * value conversions, list removal by predicate, the base type of the ZLib stream exception, and
 * merging of WinForms context menus. The menu tests build menus from item texts with Menu and read
 * them back with Texts, which shows a separator as "-". That way each merge result compares as one
 * string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using torneTec.Common.Types.ExtensionMethods.EnumerableExtension;
using torneTec.Common.Types.ExtensionMethods.ListExtension;
using torneTec.Common.Types.ExtensionMethods.ValueTypesExtension;
using torneTec.Common.Types.Visualization;
using torneTec.Common.Types.ZLib;
using torneTec.CSMatIO.Types;
using Xunit;

namespace torneTec.Tests.Common
{
    public class HelpersTests
    {
        [Fact]
        public void EmptyArrayIsAnEmptyDoubleArrayByDefaultAndKeepsWhatItIsGiven()
        {
            // The parameterless constructor leaves Name null, with 0 by 0 dimensions and the
            // double class.
            var unnamed = new MLEmptyArray();
            Assert.Null(unnamed.Name);
            Assert.Equal(new[] { 0, 0 }, unnamed.Dimensions);
            Assert.Equal(MLArray.mxDOUBLE_CLASS, unnamed.Type);

            Assert.Equal("a", new MLEmptyArray("a").Name);

            var full = new MLEmptyArray("b", new[] { 0, 3 }, MLArray.mxDOUBLE_CLASS, 1);
            Assert.Equal(new[] { 0, 3 }, full.Dimensions);
            Assert.Equal(1, full.Attributes);
        }

        [Fact]
        public void EnumerableAndValueExtensions()
        {
            Assert.Equal(new[] { "x" }, "x".AsSingleEnumerable());
            // A null reference still gives a one-item sequence that holds null, not an empty
            // sequence.
            Assert.Equal(new string[] { null }, ((string)null).AsSingleEnumerable());
            Assert.Equal(1, true.ToInt());
            Assert.Equal(0, false.ToInt());
            // IntPtr(-1) has every bit set, so read as unsigned it is the largest pointer-sized
            // value: ulong.MaxValue in a 64-bit process, uint.MaxValue in a 32-bit one.
            object ptr = new IntPtr(-1).ToObjectPtr();
            Assert.Equal(IntPtr.Size == 8 ? (object)ulong.MaxValue : uint.MaxValue, ptr);
        }

        [Fact]
        public void RemoveFirstItemRemovesOnlyTheFirstMatchAndRemoveItemsEveryMatch()
        {
            var list = new List<int> { 1, 2, 3, 2, 2 };
            list.RemoveFirstItem(i => i == 2);
            Assert.Equal(new[] { 1, 3, 2, 2 }, list);
            // A predicate with no match leaves the list as it was (still four items) and does not
            // throw.
            list.RemoveFirstItem(i => i == 9);
            Assert.Equal(4, list.Count);
            list.RemoveItems(i => i == 2);
            Assert.Equal(new[] { 1, 3 }, list);
        }

        [Fact]
        public void ZStreamExceptionIsCaughtAsIOException()
        {
            // Reaching the IOException handler shows that ZStreamException derives from
            // IOException and keeps its message. Otherwise the exception escapes and fails the
            // test.
            try
            {
                throw new ZStreamException("bad stream");
            }
            catch (IOException e)
            {
                Assert.Equal("bad stream", e.Message);
            }
        }

        private static ContextMenuStrip Menu(params string[] texts)
        {
            var menu = new ContextMenuStrip();
            foreach (var text in texts)
            {
                menu.Items.Add(text);
            }
            return menu;
        }

        private static string Texts(ToolStripItemCollection items)
        {
            return string.Join(",", items.Cast<ToolStripItem>().Select(i => i is ToolStripSeparator ? "-" : i.Text));
        }

        [Fact]
        public void MergeKeepsOrderAndMergeReversedTurnsTheSecondMenu()
        {
            // With the flag true, a "-" goes between the two menus. MergeReversed reverses only
            // the second menu's items, so c,d becomes d,c.
            Assert.Equal("a,b,-,c,d", Texts(ContextMenuStripMerger.Merge(Menu("a", "b"), Menu("c", "d"), true).Items));
            Assert.Equal("a,b,-,d,c", Texts(ContextMenuStripMerger.MergeReversed(Menu("a", "b"), Menu("c", "d"), true).Items));
            // With the flag false, no separator is added.
            Assert.Equal("a,c", Texts(ContextMenuStripMerger.Merge(Menu("a"), Menu("c"), false).Items));
        }

        [Fact]
        public void MergeWithAMissingOrEmptyMenuAddsNoSeparator()
        {
            // A null menu on either side, or an empty second menu, adds no separator.
            Assert.Equal("c", Texts(ContextMenuStripMerger.Merge(null, Menu("c"), true).Items));
            Assert.Equal("a", Texts(ContextMenuStripMerger.MergeReversed(Menu("a"), null, true).Items));
            Assert.Equal("a", Texts(ContextMenuStripMerger.Merge(Menu("a"), Menu(), true).Items));
        }

        [Fact]
        public void MergeDropDownItemsMovesTheMenuIntoTheDropDown()
        {
            var item = new ToolStripMenuItem("root");
            item.DropDownItems.Add("x");
            var menu = Menu("a", "b");
            // The menu's items are moved, not copied, so the menu ends up empty. Here the
            // separator goes after the merged items, giving "x,a,b,-".
            ContextMenuStripMerger.MergeDropDownItems(item, menu, true);
            Assert.Equal("x,a,b,-", Texts(item.DropDownItems));
            Assert.Empty(menu.Items);

            // An empty menu adds nothing, not even a separator, so the count stays at 4.
            ContextMenuStripMerger.MergeDropDownItems(item, Menu(), true);
            Assert.Equal(4, item.DropDownItems.Count);
        }
    }
}
