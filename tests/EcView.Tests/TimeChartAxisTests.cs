/*
 * Tests the x-axis model of the chart library: clamping of its counts and unit value, keeping the
 * view window inside the total grids, sampling scale times by index or by elapsed time, the total
 * grid count, and reset by ClearScaleTimes. XAxisWith builds an axis from evenly timed samples,
 * and Record captures raised property names so a test can check a notification.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TimeChartComponent;
using Xunit;

namespace EcView.Tests
{
    // The axis models of the chart library (001); TimeChartData itself holds Color fields and does not load under Mono.
    public class TimeChartAxisTests
    {
        // count samples with Index first..first+count-1, one every 10 ms
        private static XAxisDataProperty XAxisWith(int count, int first = 0)
        {
            var x = new XAxisDataProperty();
            // Indexes start at first, and times count from first, so with first 1 the sample with
            // Index 1 lies at 0 ms.
            x.AddScaleTimes(Enumerable.Range(first, count)
                .Select(i => new ScaleTimeProperty(i, TimeSpan.FromMilliseconds(10 * (i - first)))).ToList());
            return x;
        }

        private static List<string> Record(INotifyPropertyChanged source)
        {
            var names = new List<string>();
            // Only changes made after this call are recorded, so a test calls it once its setup is
            // done.
            source.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            return names;
        }

        [Fact]
        public void XAxisCountsAndUnitValueAreClampedToTheirRanges()
        {
            var x = new XAxisDataProperty();
            // Each setter clamps: grid data count to 1..100, view grid count to 10..1000 and unit
            // value to 1..1000, and each bound is tried one step outside.
            x.XAxisGridDataCount = 0;
            Assert.Equal(1, x.XAxisGridDataCount);
            x.XAxisGridDataCount = 101;
            Assert.Equal(100, x.XAxisGridDataCount);
            x.XAxisViewGridCount = 9;
            Assert.Equal(10, x.XAxisViewGridCount);
            x.XAxisViewGridCount = 1001;
            Assert.Equal(1000, x.XAxisViewGridCount);
            x.XAxisUnitValue = 0;
            Assert.Equal(1, x.XAxisUnitValue);
            x.XAxisUnitValue = 1001;
            Assert.Equal(1000, x.XAxisUnitValue);
        }

        [Fact]
        public void XAxisViewStaysWithinTheTotalGrids()
        {
            var x = XAxisWith(300);
            x.XAxisGridDataCount = 10;                  // 30 grids in all, 10 shown
            // The top runs from 0 to total minus shown, 30 − 10 = 20, so 25 becomes 20 and −3
            // becomes 0.
            x.XAxisViewTopPosition = 25;
            Assert.Equal(20, x.XAxisViewTopPosition);
            x.XAxisViewTopPosition = -3;
            Assert.Equal(0, x.XAxisViewTopPosition);
            x.XAxisViewEndPosition = 100;               // the end setter moves the top
            Assert.Equal(20, x.XAxisViewTopPosition);
            // An end of 5 is narrower than the 10 shown grids, so the top stays at 0.
            x.XAxisViewEndPosition = 5;
            Assert.Equal(0, x.XAxisViewTopPosition);
        }

        [Fact]
        public void SamplingByNumberKeepsTheSamplesWhoseIndexIsAMultipleOfTheUnit()
        {
            var x = XAxisWith(95, first: 1);
            // Indexes 1..95 hold nine multiples of 10, while the raw data count stays 95.
            x.XAxisUnitValue = 10;
            Assert.Equal(new[] { 10, 20, 30, 40, 50, 60, 70, 80, 90 }, x.SamplingTable.Select(t => t.Index));
            Assert.Equal(95, x.XAxisDataCount);
        }

        [Fact]
        public void SamplingByTimeKeepsTheFirstSampleOfEachInterval()
        {
            var x = new XAxisDataProperty();
            foreach (var ms in new[] { 0, 40, 120, 150, 310 })
                x.AddScaleTime(new ScaleTimeProperty(x.XAxisDataCount, TimeSpan.FromMilliseconds(ms)));
            // In intervals of 100 ms, 0 starts the first and 120 the second, nothing lies in
            // 200..300, and 310 starts the fourth, giving indexes 0, 2 and 4.
            x.XAxisUnitType = TimeChartData.XAxisUnitTypes.ElapsedTime_MS;
            x.XAxisUnitValue = 100;
            Assert.Equal(new[] { 0, 2, 4 }, x.SamplingTable.Select(t => t.Index));
        }

        [Fact]
        public void TotalGridsCountTheSampledTableAndFollowAWiderView()
        {
            var x = XAxisWith(300);
            x.XAxisGridDataCount = 10;
            x.XAxisUnitValue = 10;                      // 30 sampled: 3 grids, less than the 10 shown
            // The total does not fall below the shown count here, so the 3 sampled grids are
            // raised to 10.
            Assert.Equal(10, x.XAxisTotalGridCount);
            var names = Record(x);
            x.XAxisViewGridCount = 20;
            Assert.Equal(20, x.XAxisTotalGridCount);
            Assert.Contains("XAxisTotalGridCount", names);
        }

        [Fact]
        public void ClearScaleTimesEmptiesTheTablesAndReturnsToTheStart()
        {
            var x = XAxisWith(300);
            x.XAxisGridDataCount = 10;
            x.XAxisViewTopPosition = 15;
            // After the clear the top returns to 0 from 15, and the total falls back to the shown
            // count.
            x.ClearScaleTimes();
            Assert.Equal(0, x.XAxisDataCount);
            Assert.Empty(x.SamplingTable);
            Assert.Equal(0, x.XAxisViewTopPosition);
            Assert.Equal(x.XAxisViewGridCount, x.XAxisTotalGridCount);
        }
    }
}
