/*
 * Holds the state of the chart cursors A, B and T: integer positions, colours, visibility and the
 * selection of A and B. It calls NotifyPropertyChanged for each property it changes and for the
 * properties that depend on it. Positions are clamped to be non-negative. With
 * SimultaneousSelection on, A and B both report selected and move together: turning the mode on
 * stores the current A minus B gap, and each later set of A or B recomputes the other from that
 * gap. Hiding a selected A or B drops its selection and ends the linked mode.
 */
using System;
using System.Linq;
using System.Windows.Media;

namespace TimeChartComponent {
    /// <summary>
    /// カーソルデータ管理
    /// </summary>
    public class CursorDataProperty : TimeChartDataBase {
        #region 内部変数
        /// <summary>計測位置カーソルA値</summary>
        int cursorDataA;
        /// <summary>距離カーソルB値</summary>
        int cursorDataB;
        /// <summary>マーカーカーソルTime値</summary>
        int cursorDataT;

        /// <summary>計測位置カーソルA色</summary>
        Color cursorColorA = Colors.Red;
        /// <summary>距離カーソルB色</summary>
        Color cursorColorB = Colors.Blue;
        /// <summary>マーカーカーソル色</summary>
        Color cursorColorT = Colors.Green;

        /// <summary>計測位置カーソルA可視</summary>
        bool cursorVisibledA = true;
        /// <summary>距離カーソルB可視</summary>
        bool cursorVisibledB = true;
        /// <summary>マーカーカーソル可視</summary>
        bool cursorVisibledT = true;

        /// <summary>計測位置カーソルA選択</summary>
        bool cursorSelectedA = false;
        /// <summary>距離カーソルB選択</summary>
        bool cursorSelectedB = false;

        /// <summary>カーソル同時選択状態</summary>
        bool simultaneousSelection = false;
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CursorDataProperty() {
            // Unknown is the same value FluidUnitType writes back, so a new instance starts in the
            // state that FluidUnitType restores.
            FixedUnitTypeValue = TimeChartData.DistanceUnitTypes.Unknown;
        }

        /// <summary>計測位置カーソルA値</summary>
        public int CursorDataA {
            get {
                return cursorDataA;
            }
            set {
                // The guard compares the raw value before clamping, and a negative value stores 0.
                if (cursorDataA != value) {
                    // カーソルAの設定
                    cursorDataA = Math.Max(0, value);
                    NotifyPropertyChanged("CursorDataA");

                    // カーソルB同時に与える
                    if (SimultaneousSelection) {
                        // Keeps the gap captured when SimultaneousSelection was turned on. With
                        // A=100 and B=40 at that moment the gap is 60, so setting A to 150 moves B
                        // to 90, and setting A to 30 gives max(0, -30) = 0. The field is written
                        // directly, so B's setter does not run and cannot feed back into A.
                        cursorDataB = Math.Max(0, CursorDataA - CursorDistance);
                        NotifyPropertyChanged("CursorDataB");
                    }
                }
            }
        }
        /// <summary>距離カーソルB値</summary>
        public int CursorDataB {
            get {
                return cursorDataB;
            }
            set {
                if (cursorDataB != value) {
                    cursorDataB = Math.Max(0, value);
                    NotifyPropertyChanged("CursorDataB");

                    if (SimultaneousSelection) {
                        // Mirrors A's setter: with a gap of 60, setting B to 50 moves A to 110.
                        // Writing the field rather than the property stops the two setters from
                        // calling each other.
                        cursorDataA = Math.Max(0, CursorDataB + CursorDistance);
                        NotifyPropertyChanged("CursorDataA");
                    }
                }
            }
        }
        /// <summary>マーカーカーソル値</summary>
        public int CursorDataT {
            get {
                return cursorDataT;
            }
            set {
                if (cursorDataT != value) {
                    // The marker cursor T has no link to A or B; it is only clamped to 0 or more.
                    cursorDataT = Math.Max(0, value);
                    NotifyPropertyChanged("CursorDataT");
                }
            }
        }

        /// <summary>計測位置カーソルA色</summary>
        public Color CursorColorA {
            get {
                return cursorColorA;
            }
            set {
                if (cursorColorA != value) {
                    cursorColorA = value;
                    NotifyPropertyChanged("CursorColorA");
                }
            }
        }
        /// <summary>距離カーソルB色</summary>
        public Color CursorColorB {
            get {
                return cursorColorB;
            }
            set {
                if (cursorColorB != value) {
                    cursorColorB = value;
                    NotifyPropertyChanged("CursorColorB");
                }
            }
        }
        /// <summary>マーカーカーソル色</summary>
        public Color CursorColorT {
            get {
                return cursorColorT;
            }
            set {
                if (cursorColorT != value) {
                    cursorColorT = value;
                    NotifyPropertyChanged("CursorColorT");
                }
            }
        }

        /// <summary>計測位置カーソルA可視</summary>
        public bool CursorVisibledA {
            get {
                return cursorVisibledA;
            }
            set {
                if (cursorVisibledA != value) {
                    cursorVisibledA = value;
                    NotifyPropertyChanged("CursorVisibledA");

                    // Reads the getter, which also counts SimultaneousSelection, so hiding A while
                    // the pair is linked clears both A's own flag and the linked mode; without
                    // this a hidden cursor would stay selected.
                    if (!CursorVisibledA && CursorSelectedA) {
                        CursorSelectedA = false;
                        SimultaneousSelection = false;
                    }
                }
            }
        }
        /// <summary>距離カーソルB可視</summary>
        public bool CursorVisibledB {
            get {
                return cursorVisibledB;
            }
            set {
                if (cursorVisibledB != value) {
                    cursorVisibledB = value;
                    NotifyPropertyChanged("CursorVisibledB");

                    // Applies the same rule to B.
                    if (!CursorVisibledB && CursorSelectedB) {
                        CursorSelectedB = false;
                        SimultaneousSelection = false;
                    }
                }
            }
        }
        /// <summary>マーカーカーソル可視</summary>
        public bool CursorVisibledT {
            get {
                return cursorVisibledT;
            }
            set {
                if (cursorVisibledT != value) {
                    cursorVisibledT = value;
                    NotifyPropertyChanged("CursorVisibledT");
                }
            }
        }

        /// <summary>計測位置カーソルA選択</summary>
        public bool CursorSelectedA {
            get {
                // Either the cursor's own flag or the linked A/B mode makes it report selected, so
                // in linked mode both A and B read true.
                return SimultaneousSelection | cursorSelectedA;
            }
            set {
                // The setter changes only the own flag, and the guard tests that flag, not the
                // combined getter value.
                if (cursorSelectedA != value) {
                    cursorSelectedA = value;
                    NotifyPropertyChanged("CursorSelectedA");

                    // Clearing B keeps the two own flags exclusive, so after A is selected
                    // cursorSelectedB is false.
                    if (CursorSelectedA) {
                        // Aカーソル選択でBカーソルは非選択状態にする
                        CursorSelectedB = false;
                    }
                }
            }
        }
        /// <summary>距離カーソルB選択</summary>
        public bool CursorSelectedB {
            get {
                return SimultaneousSelection | cursorSelectedB;
            }
            set {
                if (cursorSelectedB != value) {
                    cursorSelectedB = value;
                    NotifyPropertyChanged("CursorSelectedB");

                    if (CursorSelectedB) {
                        // Bカーソル選択でAカーソルは非選択状態にする
                        CursorSelectedA = false;
                    }
                }
            }
        }

        /// <summary>表示テキストの単位固定設定</summary>
        public TimeChartData.DistanceUnitTypes FixedUnitTypeValue { get; private set; }

        /// <summary>AB同時選択状態</summary>
        public bool SimultaneousSelection {
            get {
                return simultaneousSelection;
            }
            set {
                if (simultaneousSelection != value) {
                    simultaneousSelection = value;
                    NotifyPropertyChanged("SimultaneousSelection");
                    // The A and B selection getters include this flag, so their names are notified
                    // too, even though their backing fields do not change.
                    NotifyPropertyChanged("CursorSelectedA");
                    NotifyPropertyChanged("CursorSelectedB");

                    if (simultaneousSelection) {
                        // Captures the gap that the position setters keep from now on. It is
                        // negative when B is ahead of A, and it is left unchanged when the mode is
                        // turned off.
                        CursorDistance = CursorDataA - CursorDataB;
                    }
                }
            }
        }

        /// <summary>A/Bカーソル間の値の差</summary>
        private int CursorDistance { get; set; }

        /// <summary>
        /// 表示テキストの単位固定メソッド
        /// </summary>
        public void FixedUnitType(TimeChartData.DistanceUnitTypes type) {
            // FixedUnitTypeValue has a private setter, so outside the class only this method and
            // FluidUnitType change it, and each raises the notification itself.
            FixedUnitTypeValue = type;
            NotifyPropertyChanged("FixedUnitTypeValue");
        }

        /// <summary>
        /// 表示テキストの単位固定解除メソッド
        /// </summary>
        public void FluidUnitType() {
            FixedUnitTypeValue = TimeChartData.DistanceUnitTypes.Unknown;
            NotifyPropertyChanged("FixedUnitTypeValue");
        }
    }
}
