/*
 * Tests how SeriesDataValues.GetItems thins points by a time interval or by an index unit, and
 * that CommandKey works as a dictionary key compared by value, its modifier flags included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using TimeChartComponent;
using Xunit;

namespace EcView.Tests
{
    // Series values and key table of the chart library (001), the parts that load under Mono.
    public class TimeChartDataTests
    {
        [Fact]
        public void GetItemsByTimeKeepsAPointOnlyAtOrPastTheBorderOfTheLastKeptOne()
        {
            var values = new SeriesDataValues();
            // The kept 0 sets the border 100, so 40 is skipped; 120 is kept and sets 200, so 150
            // is skipped; 310 is kept.
            foreach (var ms in new[] { 0, 40, 120, 150, 310, 250 })
                values.AddItem(values.Count, ms, TimeSpan.FromMilliseconds(ms));
            // 250 lies in an interval without a kept point, yet below the border 400 set by 310: skipped
            Assert.Equal(new[] { 0, 120, 310 }, values.GetItems(TimeSpan.FromMilliseconds(100)).Select(v => (int)v.Time.TotalMilliseconds));
        }

        [Fact]
        public void GetItemsBySamplingKeepsTheIndexesThatAreMultiplesOfTheUnit()
        {
            var values = new SeriesDataValues();
            foreach (var index in new[] { 3, 4, 6, 7, 9 })
                values.AddItem(index, index, TimeSpan.Zero);
            // Only indexes 3, 6 and 9 divide by 3, and the zero times play no part.
            Assert.Equal(new[] { 3, 6, 9 }, values.GetItems(3).Select(v => v.Index));
        }

        [Fact]
        public void AKeyIsFoundByAnEqualKeyAndTellsModifiersApart()
        {
            var table = new Dictionary<CommandKey, RequestCommands>
            {
                { new CommandKey(Key.F3, false, false), RequestCommands.FindNext },
                { new CommandKey(Key.F3, false, true), RequestCommands.FindPrev },
            };
            // A new instance with the same key and flags finds the entry, so equality is by value.
            Assert.Equal(RequestCommands.FindPrev, table[new CommandKey(Key.F3, false, true)]);
            // Changing only which flag is set gives a different key, both for lookup and for the
            // != operator.
            Assert.False(table.ContainsKey(new CommandKey(Key.F3, true, false)));
            Assert.True(new CommandKey(Key.F3, false, true) != new CommandKey(Key.F3, false, false));
        }
    }
}
