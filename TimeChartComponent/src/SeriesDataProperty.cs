/*
 * Holds the display settings of one chart series (name, color, visibility, selection, label mode)
 * and its vertical scale, and raises change notifications through the base class's
 * NotifyPropertyChanged so that bound views refresh. The scale has two parts: value bounds stored
 * as dynamic, whose runtime numeric type follows DataType, and grid bounds stored as non-negative
 * ints. The scale getters return the min or max of the stored pair rather than the raw field, so
 * callers always see an ordered range. Setting DataType resets the value bounds to defaults of the
 * matching numeric type, so it should be set before any scale values. The min and max labels are
 * computed on each read from the current DataType and DecimalPlace.
 */
using System;
using System.Windows.Media;

namespace TimeChartComponent {
    /// <summary>
    /// Most setters compare against the current value first and notify only on a real change, so
    /// reassigning the same value raises no event.
    /// </summary>
    public class SeriesDataProperty : TimeChartDataBase {
        public SeriesDataProperty() {
        }

        /// <summary>
        /// Plain auto-property; changing it raises no notification.
        /// </summary>
        public object PrimaryKey { get; set; }

        private int index = 0;
        public int Index {
            get {
                return this.index;
            }
            set {
                if (this.index != value) {
                    this.index = value;
                    this.NotifyPropertyChanged("Index");
                }
            }
        }

        private string seriesName = string.Empty;
        public string SeriesName {
            get {
                return this.seriesName;
            }
            set {
                if (this.seriesName != value) {
                    this.seriesName = value;
                    this.NotifyPropertyChanged("SeriesName");
                }
            }
        }

        private Color seriesColor = Colors.Black;
        public Color SeriesColor {
            get {
                return this.seriesColor;
            }
            set {
                if (this.seriesColor != value) {
                    this.seriesColor = value;
                    this.NotifyPropertyChanged("SeriesColor");
                }
            }
        }

        /// <summary>
        /// The runtime type of this and scaleMaxValue is one of Int64, UInt64, Single or Double, as
        /// set by DataType. The getter compares the pair only when their types match and otherwise
        /// returns the raw field; for Bit it always reports 0. Example: stored min 5 and max 2,
        /// both Int64, make ScaleMinValue return 2 and ScaleMaxValue return 5.
        /// </summary>
        private dynamic scaleMinValue = (Int64)0;
        public dynamic ScaleMinValue {
            get {
                return (scaleMinValue.GetType() == scaleMaxValue.GetType()) ? ((this.DataType == TimeChartData.DataTypes.Bit) ? (Int64)0 : Math.Min(scaleMinValue, scaleMaxValue)) : scaleMinValue;
            }
            set {
                // The type test comes first, so a value of a different numeric type replaces the
                // field even when it is numerically equal, e.g. Single 0 replacing Int64 0.
                if ((scaleMinValue.GetType() != value.GetType()) || (scaleMinValue != value)) {
                    scaleMinValue = value;
                    this.NotifyPropertyChanged("ScaleMinValue");
                    this.NotifyPropertyChanged("ScaleMinLabel");
                    if ((this.ScaleMinValue.GetType() == this.ScaleMaxValue.GetType()) && (this.ScaleMinValue > this.ScaleMaxValue)) {
                        this.NotifyPropertyChanged("ScaleMaxValue");
                        this.NotifyPropertyChanged("ScaleMaxLabel");
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of scaleMinValue: when both types match, the getter returns the larger of the
        /// pair, or 1 for Bit.
        /// </summary>
        private dynamic scaleMaxValue = (Int64)1;
        public dynamic ScaleMaxValue {
            get {
                return (scaleMinValue.GetType() == scaleMaxValue.GetType()) ? ((this.DataType == TimeChartData.DataTypes.Bit) ? (Int64)1 : Math.Max(scaleMinValue, scaleMaxValue)) : scaleMaxValue;
            }
            set {
                if ((scaleMaxValue.GetType() != value.GetType()) || (scaleMaxValue != value)) {
                    scaleMaxValue = value;
                    this.NotifyPropertyChanged("ScaleMaxValue");
                    this.NotifyPropertyChanged("ScaleMaxLabel");
                    if ((this.ScaleMinValue.GetType() == this.ScaleMaxValue.GetType()) && (this.ScaleMinValue > this.ScaleMaxValue)) {
                        this.NotifyPropertyChanged("ScaleMinValue");
                        this.NotifyPropertyChanged("ScaleMinLabel");
                    }
                }
            }
        }

        /// <summary>
        /// Formats the effective minimum by DataType. Bit gives "ON" or "OFF"; Signed and Unsigned
        /// give fixed point with DecimalPlace digits after the point (1234 with DecimalPlace 2
        /// gives "12.34"); Single uses G7; Double uses G16; Hex gives uppercase hex; Binary gives
        /// base 2 of the value cast to Int64.
        /// </summary>
        public string ScaleMinLabel {
            get {
                switch (this.DataType) {
                    case TimeChartData.DataTypes.Bit:
                        return (this.ScaleMinValue != 0) ? "ON" : "OFF";
                    case TimeChartData.DataTypes.Signed:
                    case TimeChartData.DataTypes.Unsigned:
                        return SeriesDataProperty.FixedPointString(this.ScaleMinValue, this.DecimalPlace);
                    case TimeChartData.DataTypes.Single:
                        return this.ScaleMinValue.ToString("G7");
                    case TimeChartData.DataTypes.Double:
                        return this.ScaleMinValue.ToString("G16");
                    case TimeChartData.DataTypes.Hex:
                        return this.ScaleMinValue.ToString("X");
                    case TimeChartData.DataTypes.Binary:
                        return System.Convert.ToString((System.Int64)this.ScaleMinValue, 2);
                    default:
                        return this.ScaleMinValue.ToString();
                }
            }
        }

        /// <summary>
        /// Same formatting rules as ScaleMinLabel, applied to the effective maximum.
        /// </summary>
        public string ScaleMaxLabel {
            get {
                switch (this.DataType) {
                    case TimeChartData.DataTypes.Bit:
                        return (this.ScaleMaxValue != 0) ? "ON" : "OFF";
                    case TimeChartData.DataTypes.Signed:
                    case TimeChartData.DataTypes.Unsigned:
                        return SeriesDataProperty.FixedPointString(this.ScaleMaxValue, this.DecimalPlace);
                    case TimeChartData.DataTypes.Single:
                        return this.ScaleMaxValue.ToString("G7");
                    case TimeChartData.DataTypes.Double:
                        return this.ScaleMaxValue.ToString("G16");
                    case TimeChartData.DataTypes.Hex:
                        return this.ScaleMaxValue.ToString("X");
                    case TimeChartData.DataTypes.Binary:
                        return System.Convert.ToString((System.Int64)this.ScaleMaxValue, 2);
                    default:
                        return this.ScaleMaxValue.ToString();
                }
            }
        }

        /// <summary>
        /// The getter returns the smaller of the two grid fields, so a reader sees an ordered pair
        /// even while the fields are being rearranged.
        /// </summary>
        private int scaleMinGrid = 0;
        public int ScaleMinGrid {
            get {
                return Math.Min(this.scaleMinGrid, this.scaleMaxGrid);
            }
            set {
                if (this.scaleMinGrid != value) {
                    // Negative input is clamped to 0, so grid bounds are never negative.
                    this.scaleMinGrid = Math.Max(0, value);
                    this.NotifyPropertyChanged("ScaleMinGrid");
                    this.NotifyPropertyChanged("ScaleGridCount");
                    // If the new minimum passes the maximum, the two are swapped so the fields
                    // stay ordered. Example: min 0, max 3, setting min 5 leaves scaleMinGrid 3 and
                    // scaleMaxGrid 5.
                    if (this.scaleMinGrid > this.scaleMaxGrid) {
                        this.scaleMinGrid = this.scaleMaxGrid;
                        this.scaleMaxGrid = value;
                        this.NotifyPropertyChanged("ScaleMaxGrid");
                    }
                }
            }
        }

        private int scaleMaxGrid = 0;
        public int ScaleMaxGrid {
            get {
                return Math.Max(this.scaleMinGrid, this.scaleMaxGrid);
            }
            set {
                if (this.scaleMaxGrid != value) {
                    // Clamped to 0 and, like ScaleMinGrid, swapped with the other bound when the
                    // order would invert. Example: min 4, setting max 1 gives min 1, max 4.
                    this.scaleMaxGrid = Math.Max(0, value);
                    this.NotifyPropertyChanged("ScaleMaxGrid");
                    this.NotifyPropertyChanged("ScaleGridCount");
                    if (this.scaleMinGrid > this.scaleMaxGrid) {
                        this.scaleMaxGrid = this.scaleMinGrid;
                        this.scaleMinGrid = value;
                        this.NotifyPropertyChanged("ScaleMinGrid");
                    }
                }
            }
        }

        /// <summary>
        /// Inclusive count of grid steps, never below 1. Example: grids 2 to 5 give 4.
        /// </summary>
        public uint ScaleGridCount {
            get {
                return (uint)Math.Max(1, this.ScaleMaxGrid - this.ScaleMinGrid + 1);
            }
        }

        private uint scaleInterval = 1;
        public uint ScaleInterval {
            get {
                return this.scaleInterval;
            }
            set {
                if (this.scaleInterval != value) {
                    // An interval of 0 is stored as 1.
                    this.scaleInterval = Math.Max(1, value);
                    this.NotifyPropertyChanged("ScaleInterval");
                }
            }
        }

        /// <summary>
        /// The setter loads default scale bounds per type: Bit gets 0 and 1, and the other types
        /// get two zeros of their numeric type. A type not listed in the switch keeps the previous
        /// bounds. GraphEdgeMode is notified as well because its getter depends on the type.
        /// </summary>
        private TimeChartData.DataTypes dataType = TimeChartData.DataTypes.Signed;
        public TimeChartData.DataTypes DataType {
            get {
                return this.dataType;
            }
            set {
                if (this.dataType != value) {
                    this.dataType = value;
                    //set default scale values
                    switch (this.dataType) {
                        case TimeChartData.DataTypes.Bit:
                            this.scaleMinValue = (Int64)0;
                            this.scaleMaxValue = (Int64)1;
                            break;
                        case TimeChartData.DataTypes.Signed:
                            this.scaleMinValue = (Int64)0;
                            this.scaleMaxValue = (Int64)0;
                            break;
                        case TimeChartData.DataTypes.Unsigned:
                        case TimeChartData.DataTypes.Hex:
                        case TimeChartData.DataTypes.Binary:
                            this.scaleMinValue = (UInt64)0;
                            this.scaleMaxValue = (UInt64)0;
                            break;
                        case TimeChartData.DataTypes.Single:
                            this.scaleMinValue = (Single)0;
                            this.scaleMaxValue = (Single)0;
                            break;
                        case TimeChartData.DataTypes.Double:
                            this.scaleMinValue = (Double)0;
                            this.scaleMaxValue = (Double)0;
                            break;
                    }
                    this.NotifyPropertyChanged("DataType");
                    this.NotifyPropertyChanged("ScaleMinValue");
                    this.NotifyPropertyChanged("ScaleMaxValue");
                    this.NotifyPropertyChanged("ScaleMinLabel");
                    this.NotifyPropertyChanged("ScaleMaxLabel");
                    this.NotifyPropertyChanged("GraphEdgeMode");
                }
            }
        }

        private int decimalPlace = 0;
        public int DecimalPlace {
            get {
                return this.decimalPlace;
            }
            set {
                // Negative values are ignored silently, leaving the old value in place.
                if ((this.decimalPlace != value) && (0 <= value)) {
                    this.decimalPlace = value;
                    this.NotifyPropertyChanged("DecimalPlace");
                    // Only the fixed-point labels use DecimalPlace, so the labels are refreshed
                    // only for Signed and Unsigned.
                    if ((this.DataType == TimeChartData.DataTypes.Signed) || (this.DataType == TimeChartData.DataTypes.Unsigned)) {
                        this.NotifyPropertyChanged("ScaleMaxLabel");
                        this.NotifyPropertyChanged("ScaleMinLabel");
                    }
                }
            }
        }

        /// <summary>
        /// A series starts hidden but enabled.
        /// </summary>
        private bool visibled = false;
        public bool Visibled {
            get {
                return this.visibled;
            }
            set {
                if (this.visibled != value) {
                    this.visibled = value;
                    this.NotifyPropertyChanged("Visibled");
                }
            }
        }

        private bool enabled = true;
        public bool Enabled {
            get {
                return this.enabled;
            }
            set {
                if (this.enabled != value) {
                    this.enabled = value;
                    this.NotifyPropertyChanged("Enabled");
                }
            }
        }

        private bool selected = false;
        public bool Selected {
            get {
                return this.selected;
            }
            set {
                if (this.selected != value) {
                    this.selected = value;
                    this.NotifyPropertyChanged("Selected");
                }
            }
        }

        private TimeChartData.LabelModes labelMode = TimeChartData.LabelModes.Broad;
        public TimeChartData.LabelModes LabelMode {
            get {
                return this.labelMode;
            }
            set {
                if (this.labelMode != value) {
                    this.labelMode = value;
                    this.NotifyPropertyChanged("LabelMode");
                }

            }
        }

        /// <summary>
        /// Auto-property with no change notification.
        /// </summary>
        public double AreaHeight {
            get;
            set;
        }

        /// <summary>
        /// The stored mode takes effect only for Bit series; every other type reports
        /// EdgeMode.Unspecified regardless of what was set.
        /// </summary>
        private EdgeMode graphEdgeMode = EdgeMode.Aliased;
        public EdgeMode GraphEdgeMode {
            get {
                return (this.dataType == TimeChartData.DataTypes.Bit) ? this.graphEdgeMode : EdgeMode.Unspecified;
            }
            set {
                if (this.graphEdgeMode != value) {
                    this.graphEdgeMode = value;
                    this.NotifyPropertyChanged("GraphEdgeMode");
                }
            }
        }

        /// <summary>
        /// Builds the digits of the absolute value as a long, then inserts a point prace digits
        /// from the right, padding with "0." and leading zeros when there are too few digits; the
        /// sign is added last. Examples: -1234 with prace 2 gives "-12.34", 5 with prace 3 gives
        /// "0.005", 123 with prace 3 gives "0.123", and prace 0 gives plain digits.
        /// </summary>
        public static string FixedPointString(dynamic value, int prace) {
            string result = System.Math.Abs((long)value).ToString("0");
            if (0 < prace) {
                if (prace < result.Length) {
                    result = result.Insert(result.Length - prace, ".");
                }
                else {
                    string zero = "0.";
                    for (int i = 0; i < (prace - result.Length); i++) {
                        zero += "0";
                    }
                    result = zero + result;
                }
            }
            result = (value < 0) ? "-" + result : result;

            return (result);
        }

        /// <summary>
        /// Shifts both grid bounds by the same amount, keeping the span. The shift is cut short so
        /// the minimum stops at 0. Example: grids 2 to 6 moved by -5 become 0 to 4. The fields are
        /// written directly, so the setters' swap logic does not run.
        /// </summary>
        public void MoveGrid(int grid) {
            if (this.ScaleMinGrid + grid < 0) {
                grid = -this.ScaleMinGrid;
            }
            this.scaleMinGrid += grid;
            this.scaleMaxGrid += grid;
            this.NotifyPropertyChanged("ScaleMinGrid");
            this.NotifyPropertyChanged("ScaleMaxGrid");

            return;
        }
        /// <summary>
        /// Sets the range from two values given in either order. Arguments of different runtime
        /// types are rejected outright. Each bound is replaced only if its stored type matches the
        /// argument type, so after a DataType change the values must be of the matching numeric
        /// type, or that bound is kept silently. All four scale notifications are raised whether or
        /// not anything changed.
        /// </summary>
        public void SetScaleValue(dynamic value1, dynamic value2) {
            if (value1.GetType() != value2.GetType()) {
                return;
            }
            dynamic minValue = Math.Min(value1, value2);
            if ((this.scaleMinValue.GetType() == minValue.GetType()) && (this.scaleMinValue != minValue)) {
                this.scaleMinValue = minValue;
            }
            dynamic maxValue = Math.Max(value1, value2);
            if ((this.scaleMaxValue.GetType() == maxValue.GetType()) && (this.scaleMaxValue != maxValue)) {
                this.scaleMaxValue = maxValue;
            }
            this.NotifyPropertyChanged("ScaleMinValue");
            this.NotifyPropertyChanged("ScaleMinLabel");
            this.NotifyPropertyChanged("ScaleMaxValue");
            this.NotifyPropertyChanged("ScaleMaxLabel");
        }

        /// <summary>
        /// Sets both grid bounds and the interval in one call: the bounds are ordered and clamped
        /// to at least 0, and the interval to at least 1. Example: (7, -3, 0) gives min 0, max 7,
        /// interval 1. Fields are written directly, so the per-property swap logic is bypassed.
        /// </summary>
        public void SetScaleGrid(int grid1, int grid2, uint interval) {
            if (this.scaleMinGrid != Math.Max(0, Math.Min(grid1, grid2))) {
                this.scaleMinGrid = Math.Max(0, Math.Min(grid1, grid2));
            }
            if (this.scaleMaxGrid != Math.Max(0, Math.Max(grid1, grid2))) {
                this.scaleMaxGrid = Math.Max(0, Math.Max(grid1, grid2));
            }
            if (this.scaleInterval != interval) {
                this.scaleInterval = Math.Max(1, interval);
            }
            this.NotifyPropertyChanged("ScaleMinGrid");
            this.NotifyPropertyChanged("ScaleMaxGrid");
            this.NotifyPropertyChanged("ScaleInterval");
        }
    }
}
