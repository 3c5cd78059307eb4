/*
 * Displays six distances between chart positions 0, A, B and T (A–B, 0–A, 0–B, 0–T, A–T, B–T) and
 * lets each one be shown in its own unit. Each CursorDistance property computes its value on every
 * read through GetDistance, using the cursor indices and the X axis scale times. The matching
 * DistanceUnitType property supplies the unit: the per-slot choice in distanceUnitTypes, unless
 * the cursor data fixes one unit for all. Nothing is cached, so OnCursorsPropertyChanged and the
 * unit setters only raise notifications, and the elements Distance1 to Distance6 read the values
 * again. Double-clicking a cell cycles its unit, and size changes re-split the width.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TimeChartComponent.Controls
{
    /// <summary>
    /// チャートの読み取りカーソル経過情報表示コントロールクラス
    /// </summary>
    public partial class CursorInformation : ChartControl
    {
        /// <summary>
        /// Distance from cursor A to cursor B. Cursor values are used as indices into
        /// XAxisScaleTimes. GetDistance returns a dynamic holding a long, double or int, which is
        /// converted to double here at run time.
        /// </summary>
        public double CursorDistanceAtoB { get { return GetDistance(ChartData.Cursors.CursorDataA, 
                                                                    ChartData.Cursors.CursorDataB, 
                                                                    this.DistanceUnitTypeAtoB); } }
        /// <summary>
        /// Starts at index 0, so this is A's offset from the first scale time.
        /// </summary>
        public double CursorDistance0toA { get { return GetDistance(0, ChartData.Cursors.CursorDataA, 
                                                                    this.DistanceUnitType0toA); } }
        public double CursorDistance0toB { get { return GetDistance(0, ChartData.Cursors.CursorDataB, 
                                                                    this.DistanceUnitType0toB); }}
        public double CursorDistance0toT { get { return GetDistance(0, ChartData.Cursors.CursorDataT,
                                                                    this.DistanceUnitType0toT); }}
        public double CursorDistanceAtoT { get { return GetDistance(ChartData.Cursors.CursorDataA,
                                                                    ChartData.Cursors.CursorDataT,
                                                                    this.DistanceUnitTypeAtoT); }}
        /// <summary>
        /// GetDistance subtracts the from-time from the to-time without ordering them, so the
        /// result is negative when T lies before B.
        /// </summary>
        public double CursorDistanceBtoT { get { return GetDistance(ChartData.Cursors.CursorDataB,
                                                                    ChartData.Cursors.CursorDataT,
                                                                    this.DistanceUnitTypeBtoT); }}

        /// <summary>
        /// Slot 0 of distanceUnitTypes belongs to A–B.
        /// </summary>
        public TimeChartData.DistanceUnitTypes DistanceUnitTypeAtoB
        {
            // Any FixedUnitTypeValue other than Unknown overrides the slot on read.
            get { return (ChartData.Cursors.FixedUnitTypeValue == TimeChartData.DistanceUnitTypes.Unknown) ? distanceUnitTypes[0] : ChartData.Cursors.FixedUnitTypeValue; }
            set { 
                // The setter compares against the stored slot, not the value the getter returns.
                // On a change it notifies the distance, whose number depends on the unit, and then
                // the unit itself.
                if(distanceUnitTypes[0] != value){
                    distanceUnitTypes[0] = value;
                    this.NotifyPropertyChanged("CursorDistanceAtoB");
                    this.NotifyPropertyChanged("DistanceUnitTypeAtoB");
                }
            }
        }
        /// <summary>
        /// Slot 1 serves 0–A, with the same fixed-unit override and notification pair as A–B.
        /// </summary>
        public TimeChartData.DistanceUnitTypes DistanceUnitType0toA
        {
            get { return (ChartData.Cursors.FixedUnitTypeValue == TimeChartData.DistanceUnitTypes.Unknown) ? distanceUnitTypes[1] : ChartData.Cursors.FixedUnitTypeValue; }
            set { 
                if(distanceUnitTypes[1] != value){
                    distanceUnitTypes[1] = value;
                    this.NotifyPropertyChanged("CursorDistance0toA");
                    this.NotifyPropertyChanged("DistanceUnitType0toA");
                }
            }
        }
        /// <summary>
        /// Slot 2 serves 0–B.
        /// </summary>
        public TimeChartData.DistanceUnitTypes DistanceUnitType0toB
        {
            get { return (ChartData.Cursors.FixedUnitTypeValue == TimeChartData.DistanceUnitTypes.Unknown) ? distanceUnitTypes[2] : ChartData.Cursors.FixedUnitTypeValue; }
            set { 
                if(distanceUnitTypes[2] != value){
                    distanceUnitTypes[2] = value;
                    this.NotifyPropertyChanged("CursorDistance0toB");
                    this.NotifyPropertyChanged("DistanceUnitType0toB");
                }
            }
        }
        /// <summary>
        /// Slot 3 serves 0–T.
        /// </summary>
        public TimeChartData.DistanceUnitTypes DistanceUnitType0toT
        {
            get { return (ChartData.Cursors.FixedUnitTypeValue == TimeChartData.DistanceUnitTypes.Unknown) ? distanceUnitTypes[3] : ChartData.Cursors.FixedUnitTypeValue; }
            set { 
                if(distanceUnitTypes[3] != value){
                    distanceUnitTypes[3] = value;
                    this.NotifyPropertyChanged("CursorDistance0toT");
                    this.NotifyPropertyChanged("DistanceUnitType0toT");
                }
            }
        }
        /// <summary>
        /// Slot 4 serves A–T.
        /// </summary>
        public TimeChartData.DistanceUnitTypes DistanceUnitTypeAtoT
        {
            get { return (ChartData.Cursors.FixedUnitTypeValue == TimeChartData.DistanceUnitTypes.Unknown) ? distanceUnitTypes[4] : ChartData.Cursors.FixedUnitTypeValue; }
            set { 
                if(distanceUnitTypes[4] != value){
                    distanceUnitTypes[4] = value;
                    this.NotifyPropertyChanged("CursorDistanceAtoT");
                    this.NotifyPropertyChanged("DistanceUnitTypeAtoT");
                }
            }
        }
        /// <summary>
        /// Slot 5 serves B–T.
        /// </summary>
        public TimeChartData.DistanceUnitTypes DistanceUnitTypeBtoT
        {
            get { return (ChartData.Cursors.FixedUnitTypeValue == TimeChartData.DistanceUnitTypes.Unknown) ? distanceUnitTypes[5] : ChartData.Cursors.FixedUnitTypeValue; }
            set { 
                if(distanceUnitTypes[5] != value){
                    distanceUnitTypes[5] = value;
                    this.NotifyPropertyChanged("CursorDistanceBtoT");
                    this.NotifyPropertyChanged("DistanceUnitTypeBtoT");
                }
            }
        }
        /// <summary>
        /// Receives the name of the changed cursor property. Each cursor name refreshes exactly the
        /// three distances that use it: moving A refreshes 0–A, A–B and A–T, but not 0–B, 0–T or
        /// B–T.
        /// </summary>
        protected override void OnCursorsPropertyChanged(string name)
        {
            switch (name)
            {
                case "CursorDataA":
                    this.NotifyPropertyChanged("CursorDistance0toA");
                    this.NotifyPropertyChanged("CursorDistanceAtoB");
                    this.NotifyPropertyChanged("CursorDistanceAtoT");
                    break;
                case "CursorDataB":
                    this.NotifyPropertyChanged("CursorDistance0toB");
                    this.NotifyPropertyChanged("CursorDistanceAtoB");
                    this.NotifyPropertyChanged("CursorDistanceBtoT");
                    break;
                case "CursorDataT":
                    this.NotifyPropertyChanged("CursorDistance0toT");
                    this.NotifyPropertyChanged("CursorDistanceAtoT");
                    this.NotifyPropertyChanged("CursorDistanceBtoT");
                    break;
                // A change to the fixed unit alters every unit getter and so every distance, which
                // is why all twelve properties are refreshed.
                case "FixedUnitTypeValue":
                    this.NotifyPropertyChanged("CursorDistanceAtoB");
                    this.NotifyPropertyChanged("CursorDistance0toA");
                    this.NotifyPropertyChanged("CursorDistance0toB");
                    this.NotifyPropertyChanged("CursorDistance0toT");
                    this.NotifyPropertyChanged("CursorDistanceAtoT");
                    this.NotifyPropertyChanged("CursorDistanceBtoT");
                    this.NotifyPropertyChanged("DistanceUnitTypeAtoB");
                    this.NotifyPropertyChanged("DistanceUnitType0toA");
                    this.NotifyPropertyChanged("DistanceUnitType0toB");
                    this.NotifyPropertyChanged("DistanceUnitType0toT");
                    this.NotifyPropertyChanged("DistanceUnitTypeAtoT");
                    this.NotifyPropertyChanged("DistanceUnitTypeBtoT");
                    break;
                // No other cursor property feeds a value shown here.
                default:
                    break;
            }
        }

        /// <summary>
        /// Per-slot unit choices, index 0 to 5 being A–B, 0–A, 0–B, 0–T, A–T and B–T. All start in
        /// milliseconds, and they are read only while FixedUnitTypeValue is Unknown.
        /// </summary>
        private TimeChartData.DistanceUnitTypes[] distanceUnitTypes = new TimeChartData.DistanceUnitTypes[]
        {
            TimeChartData.DistanceUnitTypes.ElapsedTime_MS,
            TimeChartData.DistanceUnitTypes.ElapsedTime_MS,
            TimeChartData.DistanceUnitTypes.ElapsedTime_MS,
            TimeChartData.DistanceUnitTypes.ElapsedTime_MS,
            TimeChartData.DistanceUnitTypes.ElapsedTime_MS,
            TimeChartData.DistanceUnitTypes.ElapsedTime_MS
        };
        /// <summary>
        /// Number of distance cells that share the width in ControlAdjust, matching the six slots
        /// above.
        /// </summary>
        private const int DISTANCE_COUNT = 6;

        public CursorInformation()
        {
            InitializeComponent();
            // Setting each cell's DataContext to this control lets bindings inside it read the
            // CursorDistance and DistanceUnitType properties.
            this.Distance1.DataContext = this;
            this.Distance2.DataContext = this;
            this.Distance3.DataContext = this;
            this.Distance4.DataContext = this;
            this.Distance5.DataContext = this;
            this.Distance6.DataContext = this;
        }

        /// <summary>
        /// Å_Å_ÉRÉìÉgÉçÅ[Éãêîâ¡éZ
        /// </summary>
        private void ControlAdjust()
        {
            // The width left after XAxisUnit is split six ways, then Criterion's left and right
            // margins are taken off each share. Example: ActualWidth 700, XAxisUnit 100, margins 5
            // and 5 gives 600 / 6 − 10 = 90.
            double distanceWidth = (this.ActualWidth - this.XAxisUnit.ActualWidth) / DISTANCE_COUNT - (
                this.Criterion.Margin.Left + this.Criterion.Margin.Right);
            // Each width is clamped to the range 0 to Criterion.ActualWidth, so it never goes
            // negative on a narrow control. If Criterion is 80 wide, the 90 above becomes 80.
            this.Distance1.Width = Math.Max(0, Math.Min(this.Criterion.ActualWidth, distanceWidth));
            this.Distance2.Width = Math.Max(0, Math.Min(this.Criterion.ActualWidth, distanceWidth));
            this.Distance3.Width = Math.Max(0, Math.Min(this.Criterion.ActualWidth, distanceWidth));
            this.Distance4.Width = Math.Max(0, Math.Min(this.Criterion.ActualWidth, distanceWidth));
            this.Distance5.Width = Math.Max(0, Math.Min(this.Criterion.ActualWidth, distanceWidth));
            this.Distance6.Width = Math.Max(0, Math.Min(this.Criterion.ActualWidth, distanceWidth));
        }

        /// <summary>
        /// åoâﬂéûä‘éÊìæ
        /// </summary>
        private dynamic GetDistance(int fromValue = 0, int toValue = 0, TimeChartData.DistanceUnitTypes type = TimeChartData.DistanceUnitTypes.SamplingNumber)
        {
            // With no scale times there is nothing to index, so the distance is 0 in any unit.
            if (this.ChartData.XAxis.XAxisScaleTimes.Count == 0)
            {
                return (long)0;
            }
            // Indices at or past the end are clamped to the last scale time. Example: with 10
            // times, from 3 and to 15, to becomes 9.
            if (this.ChartData.XAxis.XAxisScaleTimes.Count <= fromValue)
            {
                fromValue = this.ChartData.XAxis.XAxisScaleTimes.Count - 1;
            }
            if (this.ChartData.XAxis.XAxisScaleTimes.Count <= toValue)
            {
                toValue = this.ChartData.XAxis.XAxisScaleTimes.Count - 1;
            }
            
            // The result is held as object so each unit can return its own numeric type: long for
            // samples and whole seconds, minutes and hours, double for milliseconds. A unit not
            // listed below, such as Unknown, returns this int 0.
            object result = 0;
            
            switch (type)
            {
                case TimeChartData.DistanceUnitTypes.SamplingNumber:
                    // Continuing the example: 9 − 3 = 6 samples.
                    result = (long)(toValue - fromValue);
                    break;
                case TimeChartData.DistanceUnitTypes.ElapsedTime_MS:
                    // Milliseconds keep their fraction, for example 1.5.
                    result = (double)((TimeSpan)(this.ChartData.XAxis.XAxisScaleTimes[toValue].Time -
                                        this.ChartData.XAxis.XAxisScaleTimes[fromValue].Time)).TotalMilliseconds;
                    break;
                case TimeChartData.DistanceUnitTypes.ElapsedTime_S:
                    // The long cast truncates toward zero, so 2.9 s shows as 2.
                    result = (long)(this.ChartData.XAxis.XAxisScaleTimes[toValue].Time -
                                        this.ChartData.XAxis.XAxisScaleTimes[fromValue].Time).TotalSeconds;
                    break;
                case TimeChartData.DistanceUnitTypes.ElapsedTime_M:
                    // Example: 90 s gives TotalMinutes 1.5, which is shown as 1.
                    result = (long)(this.ChartData.XAxis.XAxisScaleTimes[toValue].Time -
                                        this.ChartData.XAxis.XAxisScaleTimes[fromValue].Time).TotalMinutes;
                    break;
                case TimeChartData.DistanceUnitTypes.ElapsedTime_H:
                    result = (long)(this.ChartData.XAxis.XAxisScaleTimes[toValue].Time -
                                        this.ChartData.XAxis.XAxisScaleTimes[fromValue].Time).TotalHours;
                    break;
            }
            return result;
        }

        /// <summary>
        /// ï\é¶íPà ÉÅÉÇÉäâûìöêÿÇËë÷Ç¶
        /// </summary>
        private TimeChartData.DistanceUnitTypes NextUnitType(TimeChartData.DistanceUnitTypes type)
        {
            // While a unit is fixed, the current unit is returned unchanged, so double-clicking
            // does not advance the cycle.
            if (ChartData.Cursors.FixedUnitTypeValue != TimeChartData.DistanceUnitTypes.Unknown)
            {
                return type;
            }

            // Cycle order: samples, then ms, then s, then min, then h, then back to samples.
            switch (type)
            {
                case TimeChartData.DistanceUnitTypes.SamplingNumber:
                    return TimeChartData.DistanceUnitTypes.ElapsedTime_MS;
                case TimeChartData.DistanceUnitTypes.ElapsedTime_MS:
                    return TimeChartData.DistanceUnitTypes.ElapsedTime_S;
                case TimeChartData.DistanceUnitTypes.ElapsedTime_S:
                    return TimeChartData.DistanceUnitTypes.ElapsedTime_M;
                case TimeChartData.DistanceUnitTypes.ElapsedTime_M:
                    return TimeChartData.DistanceUnitTypes.ElapsedTime_H;
                case TimeChartData.DistanceUnitTypes.ElapsedTime_H:
                    return TimeChartData.DistanceUnitTypes.SamplingNumber;
                // Any other value, such as Unknown, restarts the cycle at samples.
                default:
                    return TimeChartData.DistanceUnitTypes.SamplingNumber;
            }
        }

        /// <summary>
        /// à íuÅAÉTÉCÉYâ¡çH
        /// </summary>
        private void CursorInformationControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The control was resized, so the cell widths are recomputed from the new ActualWidth.
            ControlAdjust();
        }

        /// <summary>
        /// à íuÅAÉTÉCÉYâ¡çH
        /// </summary>
        private void Criterion_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Criterion's width is the upper bound for every cell, so its resize also triggers a
            // recompute.
            ControlAdjust();
        }

        /// <summary>
        /// ï\é¶í èâå©Çë´Ç∑èàóù
        /// </summary>
        private void Distance1_DoubleClicked(object sender, EventArgs e)
        {
            // Distance1 is the A–B cell. The getter supplies the current effective unit, and the
            // setter raises notifications only when the slot actually changes.
            DistanceUnitTypeAtoB = NextUnitType(DistanceUnitTypeAtoB);
        }

        /// <summary>
        /// ï\é¶í èâå©Çë´Ç∑èàóù
        /// </summary>
        private void Distance2_DoubleClicked(object sender, EventArgs e)
        {
            // Distance2 is the 0–A cell.
            DistanceUnitType0toA = NextUnitType(DistanceUnitType0toA);
        }

        /// <summary>
        /// ï\é¶í èâå©Çë´Ç∑èàóù
        /// </summary>
        private void Distance3_DoubleClicked(object sender, EventArgs e)
        {
            // Distance3 is the 0–B cell.
            DistanceUnitType0toB = NextUnitType(DistanceUnitType0toB);
        }

        /// <summary>
        /// ï\é¶í èâå©Çë´Ç∑èàóù
        /// </summary>
        private void Distance4_DoubleClicked(object sender, EventArgs e)
        {
            // Distance4 is the 0–T cell.
            DistanceUnitType0toT = NextUnitType(DistanceUnitType0toT);
        }

        /// <summary>
        /// ï\é¶í èâå©Çë´Ç∑èàóù
        /// </summary>
        private void Distance5_DoubleClicked(object sender, EventArgs e)
        {
            // Distance5 is the A–T cell.
            DistanceUnitTypeAtoT = NextUnitType(DistanceUnitTypeAtoT);
        }

        /// <summary>
        /// ï\é¶í èâå©Çë´Ç∑èàóù
        /// </summary>
        private void Distance6_DoubleClicked(object sender, EventArgs e)
        {
            // Distance6 is the B–T cell.
            DistanceUnitTypeBtoT = NextUnitType(DistanceUnitTypeBtoT);
        }
    }
}
