/*
 * Holds the chart's settings objects and its series list, and turns their fine-grained
 * PropertyChanged notifications into typed events that carry an enum index naming the changed
 * property. Every handler first raises the base class's generic PropertyChanged with the
 * sub-object's name, and then the typed event for that property. The cursor and view methods work
 * on XAxis.SamplingTable. They map sample numbers to table positions, and map table positions to
 * grid units by dividing by XAxisGridDataCount. They then move the view's top or end edge so that
 * a cursor stays on screen. A change to Series renumbers every series and rewires its handler, and
 * selecting one series clears the others.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Collections.Specialized;

namespace TimeChartComponent
{
    public class TimeChartData : TimeChartDataBase
    {
        //**************************************************
        #region Data Event***************
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        /// <summary>
        /// Each typed event passes the changed settings object, not this instance, as its sender.
        /// Its index enum names the property, so listeners can refresh only the affected part.
        /// </summary>
        public event ChartPropertyChangedEventHandler ChartPropertyChanged;
        public event XAxisPropertyChangedEventHandler XAxisPropertyChanged;
        public event YAxisPropertyChangedEventHandler YAxisPropertyChanged;
        public event CursorPropertyChangedEventHandler CursorPropertyChanged;
        public event SeriesPropertyChangedEventHandler SeriesPropertyChanged;
        #endregion

        //**************************************************
        #region Data Enum***************
        public enum ViewTargets { Top, End, CursorA, CursorB, CursorT }
        /// <summary>
        /// Default is handled the same as Center when the view is positioned on a sample number.
        /// </summary>
        public enum ViewPositions { Default, Left, Center, Right }
        /// <summary>
        /// Only cursors A and B can be set or stepped; cursor T is reached only through
        /// SetViewPosition.
        /// </summary>
        public enum TargetCursors { CursorA = 0, CursorB }
        #endregion
        
        //**************************************************
        #region Data Property***************
        public enum ChartViewPropertyIndex
        {
            IndexOfBackgroundColor,
            IndexOfChartPanelColor,
            IndexOfGridLineColor,
            IndexOfScaleLineColor,
            IndexOfMessageColor,
            IndexOfGraphEdgeMode
        };
        /// <summary>
        /// Names in ChartViewPropertyIndex map one-to-one to the property names handled in
        /// ChartView_PropertyChanged.
        /// </summary>
        public ChartDataProperty ChartView { get; private set; }

        //**************************************************
        public enum XAxisPropertyIndex
        {
            IndexOfXAxisGridDataCount,
            IndexOfXAxisViewGridCount,
            IndexOfXAxisUnitType,
            IndexOfXAxisUnitValue
        };
        public enum XAxisUnitTypes
        {
            SamplingNumber,
            ElapsedTime_US,
            ElapsedTime_MS,
            ElapsedTime_S,
            ElapsedTime_M,
            ElapsedTime_H,
        }
        public XAxisDataProperty XAxis { get; private set; }

        public enum DistanceUnitTypes
        {
            SamplingNumber,
            ElapsedTime_MS,
            ElapsedTime_S,
            ElapsedTime_M,
            ElapsedTime_H,
            Unknown,
        };

        //**************************************************
        public enum YAxisPropertyIndex
        {
            IndexOfYAxisMaxGridCount,
            IndexOfYAxisViewGridCount,
        };
        public YAxisDataProperty YAxis { get; private set; }

        //**************************************************
        public enum CursorPropertyIndex
        {
            IndexOfCursorDataA,
            IndexOfCursorDataB,
            IndexOfCursorDataT,
            IndexOfCursorColorA,
            IndexOfCursorColorB,
            IndexOfCursorColorT,
            IndexOfCursorVisibledA,
            IndexOfCursorVisibledB,
            IndexOfCursorVisibledT,
            IndexOfCursorSelectedA,
            IndexOfCursorSelectedB,
            IndexOfSimultaneousSelection
        };
        public CursorDataProperty Cursors { get; private set; }

        //**************************************************
        public enum SeriesPropertyIndex
        {
            IndexOfPrimaryKey,
            IndexOfSeriesIndex,
            IndexOfSeriesName,
            IndexOfSeriesColor,
            IndexOfScaleMinValue,
            IndexOfScaleMaxValue,
            IndexOfScaleMinGrid,
            IndexOfScaleMaxGrid,
            IndexOfScaleInterval,
            IndexOfDataType,
            IndexOfDecimalPlace,
            IndexOfVisibled,
            IndexOfSelected
        };
        public enum DataTypes
        {
            Bit, Signed, Unsigned, Double, Single, Hex, Binary,
            /// <summary>
            /// No type (a blank series): no scale ticks are drawn. Last, so that the other
            /// members keep their numbers.
            /// </summary>
            Empty,
        }
        public enum LabelModes { Hidden = 0, Narrow, Broad }
        /// <summary>
        /// A series' position in this collection is written back as its Series.Index after every
        /// collection change, so reordering the list renumbers the series.
        /// </summary>
        public ObservableCollection<SeriesData> Series { get; private set; }

        //**************************************************
        public StringDataTable StringTable { get; private set; }

        /// <summary>
        /// The list behind Series. Clear() removes the series one by one from the end, so every
        /// listener gets Remove events that carry the removed series and unhooks them; the Reset
        /// of a plain ObservableCollection carries no OldItems.
        /// </summary>
        private class SeriesCollection : ObservableCollection<SeriesData>
        {
            protected override void ClearItems()
            {
                while (Count > 0) RemoveAt(Count - 1);
            }
        }
        #endregion

        //**************************************************
        private DateTime LastTime { get; set; }

        //**************************************************
        public TimeChartData()
        {
            // Each settings object is created and hooked once here, and no other code in this
            // class reassigns them, so the subscriptions last as long as this instance.
            ChartView = new ChartDataProperty();
            ChartView.PropertyChanged += ChartView_PropertyChanged;

            XAxis = new XAxisDataProperty();
            XAxis.PropertyChanged += XAxis_PropertyChanged;

            YAxis = new YAxisDataProperty();
            YAxis.PropertyChanged += YAxis_PropertyChanged;

            Cursors = new CursorDataProperty();
            Cursors.PropertyChanged += Cursors_PropertyChanged;

            Series = new SeriesCollection();
            Series.CollectionChanged += Series_CollectionChanged;

            // The constructor also stamps LastTime, so a MoveCursorPosition call within 100 ms of
            // construction is ignored.
            StringTable = new StringDataTable();

            //**************************************************
            LastTime = DateTime.Now;
        }

        /// <summary>
        /// Returns the first selected series, or null when none is selected; the Selected handler
        /// below keeps at most one series selected.
        /// </summary>
        public SeriesData GetSelectedSeries()
        {
            // The filter runs twice, once to count and once to take the first match.
            return (Series.Where(s => s.Series.Selected).Count() != 0) ? Series.Where(s => s.Series.Selected).First() : null;
        }

        /// <summary>
        /// Scrolls the view to a fixed end or to a cursor. Scrolling to cursor A or B also marks
        /// that cursor as selected, which makes it the one that MoveCursorPosition steps.
        /// </summary>
        public void SetViewPosition(ViewTargets target, ViewPositions position)
        {
            switch (target)
            {
                //**************************************************
                case ViewTargets.Top: XAxis.XAxisViewTopPosition = 0; break;
                // End aligns the right edge of the view with the total grid count, so the last
                // grid is shown.
                case ViewTargets.End: XAxis.XAxisViewEndPosition = XAxis.XAxisTotalGridCount; break;
                case ViewTargets.CursorA: SetViewPosition(Cursors.CursorDataA, position); Cursors.CursorSelectedA = true; break;
                case ViewTargets.CursorB: SetViewPosition(Cursors.CursorDataB, position); Cursors.CursorSelectedB = true; break;
                // Cursor T is shown without changing which cursors are selected.
                case ViewTargets.CursorT: SetViewPosition(Cursors.CursorDataT, position); break;
                default: break;
            }
        }

        public void SetViewPosition(ViewTargets target)
        {
            SetViewPosition(target, ViewPositions.Default);
        }

        /// <summary>
        /// The target is a sample number, which is compared against SamplingTable[i].Index, not a
        /// table position.
        /// </summary>
        public void SetViewPosition(int target)
        {
            SetViewPosition(target, ViewPositions.Default);
        }

        /// <summary>
        /// Converts a sample number into a grid position and moves one edge of the view to it,
        /// leaving the other edge to the XAxis object.
        /// </summary>
        public void SetViewPosition(int target, ViewPositions position)
        {
            // The result is the table position of the first sample whose Index is at least the
            // target. A target past the last sample clamps to the last position, and an empty
            // table gives 0. For example, with Index values [0, 10, 20] and target 15, the result
            // is 2; with target 99, it is also 2.
            int PtrIndex = (XAxis.SamplingTable.Count == 0) ? 0 :
                (XAxis.SamplingTable[XAxis.SamplingTable.Count - 1].Index >= target) ?
                    XAxis.SamplingTable.FindIndex(d => { return d.Index >= target; }) : XAxis.SamplingTable.Count - 1;

            if (PtrIndex != -1)
            {
                switch (position)
                {
                    // Left puts the sample at the view's left edge; its grid position is the table
                    // position divided by samples per grid.
                    case ViewPositions.Left: XAxis.XAxisViewTopPosition = (double)PtrIndex / XAxis.XAxisGridDataCount; break;
                    case ViewPositions.Default:
                    // Center shifts the top left by half the visible grid count. For example,
                    // position 50 with 10 samples per grid gives 5.0; with 4 visible grids, the
                    // top becomes 5.0 - 2 = 3.0.
                    case ViewPositions.Center: XAxis.XAxisViewTopPosition = (double)PtrIndex / XAxis.XAxisGridDataCount - (XAxis.XAxisViewGridCount / 2); break;
                    // Right sets the end edge instead of the top, so the sample lands at the
                    // view's right edge.
                    case ViewPositions.Right: XAxis.XAxisViewEndPosition = (double)PtrIndex / XAxis.XAxisGridDataCount; break;
                    default: break;
                }
            }
        }

        //**************************************************
        public void SetCursorPosition(TargetCursors target, int number, bool centering)
        {
            var Table = XAxis.SamplingTable;
            switch (target)
            {
                case TargetCursors.CursorA:
                    // The number is stored as given and is not snapped to a sampled Index;
                    // MoveCursorPosition snaps it on the next step.
                    Cursors.CursorDataA = number;
                    // Centering goes through the ViewTargets overload, so it also marks this
                    // cursor as selected.
                    if (centering) SetViewPosition(ViewTargets.CursorA);
                    break;

                case TargetCursors.CursorB:
                    Cursors.CursorDataB = number;
                    if (centering) SetViewPosition(ViewTargets.CursorB);
                    break;

                default: break;
            }
        }

        public void SetCursorPosition(TargetCursors target, int number)
        {
            SetCursorPosition(target, number, false);
        }

        /// <summary>
        /// Steps each selected cursor by move sampled points along SamplingTable, and scrolls the
        /// view only when the cursor leaves it.
        /// </summary>
        public void MoveCursorPosition(int move)
        {
            // Calls closer than 100 ms apart are dropped, which limits how fast a held key or
            // wheel can step the cursors.
            if ((DateTime.Now - LastTime).TotalMilliseconds < 100) return;
            LastTime = DateTime.Now;

            var Table = XAxis.SamplingTable;
            // With no samples there is nothing to snap to, so the cursors stay where they are.
            if (Table.Count == 0) return;
            bool PermitA = true, PermitB = true;

            // With both cursors moving together, only the outer cursor in the direction of travel
            // moves. Moving left moves the leftmost cursor and moving right moves the rightmost,
            // so the pair widens. When A equals B, a left move steps B and a right move steps A.
            if (Cursors.SimultaneousSelection)
            {
                if (move < 0)
                {
                    PermitA = (Cursors.CursorDataA < Cursors.CursorDataB);
                    PermitB = !(Cursors.CursorDataA < Cursors.CursorDataB);
                }
                else
                {
                    PermitA = !(Cursors.CursorDataA < Cursors.CursorDataB);
                    PermitB = (Cursors.CursorDataA < Cursors.CursorDataB);
                }
            }

            // A moves only when it is both permitted and selected; an unselected cursor never
            // moves here.
            if (PermitA && Cursors.CursorSelectedA)
            {
                // The result is the first sample at or after the cursor.
                int FoundIndex = Table.FindIndex(t => { return t.Index >= Cursors.CursorDataA; });
                // A cursor past the last sample gets the position one beyond the end, so a step of
                // -1 lands on the last sample. When the cursor sits between samples and moves
                // right, stepping back one position makes +1 land on the very next sample. For
                // example, with Index values [0, 10, 20, 30] and the cursor at 15, +1 gives 20 and
                // -1 gives 10; with the cursor at 35, -1 gives 30.
                if (FoundIndex == -1) FoundIndex = Table.Count;
                else if (Table[FoundIndex].Index != Cursors.CursorDataA && 0 < move) FoundIndex = Math.Max(0, FoundIndex - 1);

                // Clamping keeps the new position within the table, so a large move stops at the
                // first or last sample instead of throwing.
                int NextIndex = Math.Max(0, Math.Min(FoundIndex + move, Table.Count - 1));
                Cursors.CursorDataA = Table[NextIndex].Index;

                // The grid position uses the same division as SetViewPosition. For example,
                // position 25 with 10 samples per grid is 2.5.
                double Position = (double)NextIndex / XAxis.XAxisGridDataCount;

                // A cursor off the left of the view becomes the left edge, and a cursor off the
                // right becomes the right edge. Either call also sets CursorSelectedA, which is
                // already true here.
                if (XAxis.XAxisViewTopPosition > Position) SetViewPosition(ViewTargets.CursorA, ViewPositions.Left);
                else if (XAxis.XAxisViewEndPosition < Position) SetViewPosition(ViewTargets.CursorA, ViewPositions.Right);
            }

            // Cursor B uses the same snapping, clamping and scrolling as A. It runs after A, so
            // with both selected and permitted, both cursors step in one call.
            if(PermitB && Cursors.CursorSelectedB)
            {
                int FoundIndex = Table.FindIndex(t => { return t.Index >= Cursors.CursorDataB; });
                if (FoundIndex == -1) FoundIndex = Table.Count;
                else if (Table[FoundIndex].Index != Cursors.CursorDataB && 0 < move) FoundIndex = Math.Max(0, FoundIndex - 1);

                int NextIndex = Math.Max(0, Math.Min(FoundIndex + move, Table.Count - 1));
                Cursors.CursorDataB = Table[NextIndex].Index;

                double Position = (double)NextIndex / XAxis.XAxisGridDataCount;

                if (XAxis.XAxisViewTopPosition > Position) SetViewPosition(ViewTargets.CursorB, ViewPositions.Left);
                else if (XAxis.XAxisViewEndPosition < Position) SetViewPosition(ViewTargets.CursorB, ViewPositions.Right);
            }
        }

        //**************************************************
        #region Data CollectionChanged********
        protected virtual void NotifyCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // The delegate is checked before it is invoked, so raising the event with no
            // subscribers is a no-op.
            if (CollectionChanged != null) CollectionChanged(this, e);
        }
        #endregion
        //**************************************************

        #region Data ChartPropertyChanged********
        protected virtual void NotifyChartPropertyChanged(ChartDataProperty property, ChartPropertyChangedEventArgs e)
        {
            // The settings object, not this instance, is passed as the sender.
            if (ChartPropertyChanged != null) ChartPropertyChanged(property, e);
        }

        //**************************************************
        #region Data XAxisPropertyChanged********
        protected virtual void NotifyXAxisPropertyChanged(XAxisDataProperty property, XAxisPropertyChangedEventArgs e)
        {
            if (XAxisPropertyChanged != null) XAxisPropertyChanged(property, e);
        }
        #endregion

        //**************************************************
        #region Data YAxisPropertyChanged********
        protected virtual void NotifyYAxisPropertyChanged(YAxisDataProperty property, YAxisPropertyChangedEventArgs e)
        {
            if (YAxisPropertyChanged != null) YAxisPropertyChanged(property, e);
        }
        #endregion

        //**************************************************
        #region Data CursorPropertyChanged********
        protected virtual void NotifyCursorPropertyChanged(CursorDataProperty property, CursorPropertyChangedEventArgs e)
        {
            if (CursorPropertyChanged != null) CursorPropertyChanged(property, e);
        }
        #endregion

        //**************************************************
        #region Data SeriesPropertyChanged********
        protected virtual void NotifySeriesPropertyChanged(SeriesDataProperty property, SeriesPropertyChangedEventArgs e)
        {
            if (SeriesPropertyChanged != null) SeriesPropertyChanged(property, e);
        }
        #endregion

        //**************************************************
        //**************************************************
        //**************************************************
        //**************************************************
        private void ChartView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The generic notification is raised first and for every name. Names without a case
            // below produce no typed event.
            NotifyPropertyChanged("ChartView");

            switch (e.PropertyName)
            {
                case "BackgroundColor": NotifyChartPropertyChanged((ChartDataProperty)sender, new ChartPropertyChangedEventArgs(ChartViewPropertyIndex.IndexOfBackgroundColor)); break;
                case "ChartPanelColor": NotifyChartPropertyChanged((ChartDataProperty)sender, new ChartPropertyChangedEventArgs(ChartViewPropertyIndex.IndexOfChartPanelColor)); break;
                case "GridLineColor": NotifyChartPropertyChanged((ChartDataProperty)sender, new ChartPropertyChangedEventArgs(ChartViewPropertyIndex.IndexOfGridLineColor)); break;
                case "ScaleLineColor": NotifyChartPropertyChanged((ChartDataProperty)sender, new ChartPropertyChangedEventArgs(ChartViewPropertyIndex.IndexOfScaleLineColor)); break;
                case "MessageColor": NotifyChartPropertyChanged((ChartDataProperty)sender, new ChartPropertyChangedEventArgs(ChartViewPropertyIndex.IndexOfMessageColor)); break;
                // A change to the edge mode is copied into every series currently in the list, so
                // all series draw with the chart-wide setting.
                case "GraphEdgeMode":
                    NotifyChartPropertyChanged((ChartDataProperty)sender, new ChartPropertyChangedEventArgs(ChartViewPropertyIndex.IndexOfGraphEdgeMode));
                    foreach (var s in Series)
                        s.Series.GraphEdgeMode = ChartView.GraphEdgeMode;
                    break;

                default: break;
            }
        }

        //**************************************************
        private void XAxis_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Raised for every X-axis change, including ones without a typed index below.
            NotifyPropertyChanged("XAxis");

            switch (e.PropertyName)
            {
                case "XAxisGridDataCount": NotifyXAxisPropertyChanged((XAxisDataProperty)sender, new XAxisPropertyChangedEventArgs(XAxisPropertyIndex.IndexOfXAxisGridDataCount)); break;
                case "XAxisViewGridCount": NotifyXAxisPropertyChanged((XAxisDataProperty)sender, new XAxisPropertyChangedEventArgs(XAxisPropertyIndex.IndexOfXAxisViewGridCount)); break;
                case "XAxisUnitType": NotifyXAxisPropertyChanged((XAxisDataProperty)sender, new XAxisPropertyChangedEventArgs(XAxisPropertyIndex.IndexOfXAxisUnitType)); break;
                case "XAxisUnitValue": NotifyXAxisPropertyChanged((XAxisDataProperty)sender, new XAxisPropertyChangedEventArgs(XAxisPropertyIndex.IndexOfXAxisUnitValue)); break;
                default: break;
            }
        }

        //**************************************************
        private void YAxis_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Y-axis changes follow the same two-step pattern: a generic notification, then a
            // typed one when the name is known.
            NotifyPropertyChanged("YAxis");

            switch (e.PropertyName)
            {
                case "YAxisMaxGridCount": NotifyYAxisPropertyChanged((YAxisDataProperty)sender, new YAxisPropertyChangedEventArgs(YAxisPropertyIndex.IndexOfYAxisMaxGridCount)); break;
                case "YAxisViewGridCount": NotifyYAxisPropertyChanged((YAxisDataProperty)sender, new YAxisPropertyChangedEventArgs(YAxisPropertyIndex.IndexOfYAxisViewGridCount)); break;
                default: break;
            }
        }

        //**************************************************
        private void Cursors_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Each cursor property name maps to the CursorPropertyIndex member of the same name.
            NotifyPropertyChanged("Cursors");

            switch (e.PropertyName)
            {
                //**************************************************
                case "CursorDataA": NotifyCursorPropertyChanged((CursorDataProperty)sender, new CursorPropertyChangedEventArgs(CursorPropertyIndex.IndexOfCursorDataA)); break;
                case "CursorDataB": NotifyCursorPropertyChanged((CursorDataProperty)sender, new CursorPropertyChangedEventArgs(CursorPropertyIndex.IndexOfCursorDataB)); break;
                case "CursorDataT": NotifyCursorPropertyChanged((CursorDataProperty)sender, new CursorPropertyChangedEventArgs(CursorPropertyIndex.IndexOfCursorDataT)); break;
                case "CursorColorA": NotifyCursorPropertyChanged((CursorDataProperty)sender, new CursorPropertyChangedEventArgs(CursorPropertyIndex.IndexOfCursorColorA)); break;
                case "CursorColorB": NotifyCursorPropertyChanged((CursorDataProperty)sender, new CursorPropertyChangedEventArgs(CursorPropertyIndex.IndexOfCursorColorB)); break;
                case "CursorColorT": NotifyCursorPropertyChanged((CursorDataProperty)sender, new CursorPropertyChangedEventArgs(CursorPropertyIndex.IndexOfCursorColorT)); break;
                case "CursorVisibledA": NotifyCursorPropertyChanged((CursorDataProperty)sender, new CursorPropertyChangedEventArgs(CursorPropertyIndex.IndexOfCursorVisibledA)); break;
                case "CursorVisibledB": NotifyCursorPropertyChanged((CursorDataProperty)sender, new CursorPropertyChangedEventArgs(CursorPropertyIndex.IndexOfCursorVisibledB)); break;
                case "CursorVisibledT": NotifyCursorPropertyChanged((CursorDataProperty)sender, new CursorPropertyChangedEventArgs(CursorPropertyIndex.IndexOfCursorVisibledT)); break;
                case "CursorSelectedA": NotifyCursorPropertyChanged((CursorDataProperty)sender, new CursorPropertyChangedEventArgs(CursorPropertyIndex.IndexOfCursorSelectedA)); break;
                case "CursorSelectedB": NotifyCursorPropertyChanged((CursorDataProperty)sender, new CursorPropertyChangedEventArgs(CursorPropertyIndex.IndexOfCursorSelectedB)); break;
                case "SimultaneousSelection": NotifyCursorPropertyChanged((CursorDataProperty)sender, new CursorPropertyChangedEventArgs(CursorPropertyIndex.IndexOfSimultaneousSelection)); break;

                default: break;
            }
        }

        //**************************************************
        private void Series_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Counter for renumbering the series by their position after this change.
            int index = 0;
            NotifyPropertyChanged("Series");
            // Listeners see the collection change before new items are hooked and before any
            // renumbering.
            NotifyCollectionChanged(e);

            // New series are hooked before the renumbering below, so any Index notification they
            // raise reaches SeriesData_PropertyChanged.
            if (e.NewItems != null)
                foreach (var item in e.NewItems)
                    ((SeriesData)item).PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(SeriesData_PropertyChanged);

            // Removed series are unhooked, so later changes to them no longer raise events here.
            if (e.OldItems != null)
                foreach (var item in e.OldItems)
                    ((SeriesData)item).PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(SeriesData_PropertyChanged);

            // Every remaining series is renumbered from 0 in list order after any add, remove,
            // move or replace.
            foreach (SeriesData item in Series)
                item.Series.Index = index++;
        }

        //**************************************************
        private void SeriesData_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Every series change raises the generic Series notification before the typed one.
            NotifyPropertyChanged("Series");

            // Each typed event passes the inner Series settings of the changed item, not the
            // SeriesData wrapper.
            var series = (SeriesData)sender;
            switch (e.PropertyName)
            {

                //**************************************************
                case "PrimaryKey": NotifySeriesPropertyChanged(((SeriesData)sender).Series, new SeriesPropertyChangedEventArgs(SeriesPropertyIndex.IndexOfPrimaryKey)); break;
                case "Index": NotifySeriesPropertyChanged(((SeriesData)sender).Series, new SeriesPropertyChangedEventArgs(SeriesPropertyIndex.IndexOfSeriesIndex)); break;
                case "SeriesName": NotifySeriesPropertyChanged(((SeriesData)sender).Series, new SeriesPropertyChangedEventArgs(SeriesPropertyIndex.IndexOfSeriesName)); break;
                case "SeriesColor": NotifySeriesPropertyChanged(((SeriesData)sender).Series, new SeriesPropertyChangedEventArgs(SeriesPropertyIndex.IndexOfSeriesColor)); break;
                case "ScaleMinValue": NotifySeriesPropertyChanged(((SeriesData)sender).Series, new SeriesPropertyChangedEventArgs(SeriesPropertyIndex.IndexOfScaleMinValue)); break;
                case "ScaleMaxValue": NotifySeriesPropertyChanged(((SeriesData)sender).Series, new SeriesPropertyChangedEventArgs(SeriesPropertyIndex.IndexOfScaleMaxValue)); break;
                case "ScaleMinGrid": NotifySeriesPropertyChanged(((SeriesData)sender).Series, new SeriesPropertyChangedEventArgs(SeriesPropertyIndex.IndexOfScaleMinGrid)); break;
                case "ScaleMaxGrid": NotifySeriesPropertyChanged(((SeriesData)sender).Series, new SeriesPropertyChangedEventArgs(SeriesPropertyIndex.IndexOfScaleMaxGrid)); break;
                case "ScaleInterval": NotifySeriesPropertyChanged(((SeriesData)sender).Series, new SeriesPropertyChangedEventArgs(SeriesPropertyIndex.IndexOfScaleInterval)); break;
                case "DataType": NotifySeriesPropertyChanged(((SeriesData)sender).Series, new SeriesPropertyChangedEventArgs(SeriesPropertyIndex.IndexOfDataType)); break;
                case "DecimalPlace": NotifySeriesPropertyChanged(((SeriesData)sender).Series, new SeriesPropertyChangedEventArgs(SeriesPropertyIndex.IndexOfDecimalPlace)); break;
                case "Visibled": NotifySeriesPropertyChanged(((SeriesData)sender).Series, new SeriesPropertyChangedEventArgs(SeriesPropertyIndex.IndexOfVisibled)); break;
                // Selecting a series clears Selected on every other series, which keeps at most
                // one selected. Deselecting only notifies, so zero selected series is allowed.
                case "Selected":
                    // Clearing another series can raise this handler again for that series. It
                    // takes the deselect path and only notifies.
                    if (series.Series.Selected)
                        foreach (var s in Series.Where(d => d.Series.Selected))
                            if (s != series) s.Series.Selected = false;
                    // The typed Selected event for the newly selected series is raised after the
                    // other series have been cleared.
                    NotifySeriesPropertyChanged(((SeriesData)sender).Series, new SeriesPropertyChangedEventArgs(SeriesPropertyIndex.IndexOfSelected));
                    break;

                default: break;
            }
        }
        #endregion
        //**************************************************
    }
}
