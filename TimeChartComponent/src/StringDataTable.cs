/*
 * Holds the editable display texts of the chart's context menu and sampling-interval controls as
 * bindable string properties with English defaults. Each property is backed by a private field.
 * Its setter writes the field and then raises a change notification through the inherited
 * NotifyPropertyChanged, using the property's own name. It does so only when the new text differs,
 * so assigning the same text again causes no notification. An underscore in a default text marks
 * the following letter as the access key in WPF headers and labels, and the underscore itself is
 * not shown.
 */
namespace TimeChartComponent
{
    public class StringDataTable : TimeChartDataBase
    {
        #region field private
        // 文字列管理のためのフィールド
        private string contextMenuGrids = "_Grids";

        private string contextMenuXAxisExpand = "XAxis Expand(_W)";
        private string contextMenuXAxisReduce = "XAxis Reduce(_N)";
        private string contextMenuYAxisExpand = "YAxis Expand(_T)";
        private string contextMenuYAxisReduce = "YAxis Reduce(_S)";
        private string contextMenuWholeExpand = "Whole Expand(_I)";
        private string contextMenuWholeReduce = "Whole Reduce(_O)";

        private string contextMenuScale = "_Scale";
        private string contextMenuScaleExpand = "Scale Expand(_I)";
        private string contextMenuScaleReduce = "Scale Reduce(_O)";
        private string contextMenuScaleRaise = "Scale Raise(_U)";
        private string contextMenuScaleLower = "Scale Lower(_D)";

        /// <summary>
        /// Defaults for the cursor visibility, selection and move items. Move To Top and Move To
        /// Last have no underscore and so no access key.
        /// </summary>
        private string contextMenuVisible = "Cursor _Visible";
        private string contextMenuVisibleCursorA = "Visible Cursor_A";
        private string contextMenuVisibleCursorB = "Visible Cursor_B";
        private string contextMenuVisibleCursorT = "Visible Cursor_T";
        private string contextMenuSelect = "Cursor _Select";
        private string contextMenuSelectCursorA = "Select Cursor_A";
        private string contextMenuSelectCursorB = "Select Cursor_B";
        private string contextMenuSimultaneousSelection = "_Simultaneous Selection";
        private string contextMenuMoveTo = "_Move to";
        private string contextMenuMoveToCursorA = "Move To Cursor_A";
        private string contextMenuMoveToCursorB = "Move To Cursor_B";
        private string contextMenuMoveToCursorT = "Move To Cursor_T";
        private string contextMenuMoveToTop = "Move To Top";
        private string contextMenuMoveToEnd = "Move To Last";
        private string contextMenuMoveHere = "_Move Here";
        private string contextMenuMoveCursorA = "Move Cursor_A Here";
        private string contextMenuMoveCursorB = "Move Cursor_B Here";

        /// <summary>
        /// Defaults for the sampling-interval label and the texts of its unit choices; none
        /// contains an underscore.
        /// </summary>
        private string labelSamplingInterval = "Sampling Interval";
        private string comboSampleNumber = "Sampling Number";
        private string comboElapsedTimesMillisecond = "Elapsed Times [ms]";
        private string comboElapsedTimesSecond = "Elapsed Times [s]";
        private string comboElapsedTimesMinutes = "Elapsed Times [m]";
        private string comboElapsedTimesHour = "Elapsed Times [h]";
        #endregion

        #region constructor
        public StringDataTable()
        {
        }
        #endregion

        #region field protected
        #endregion

        #region property public
        /// <summary>
        /// コンテキストメニューグリッドの文字列
        /// </summary>
        public string ContextMenuGrids
        {
            // Returns the stored text as is. Before any assignment this is the default "_Grids",
            // whose underscore makes G the access key.
            get
            {
                return contextMenuGrids;
            }
            set
            {
                // String != is an ordinal comparison. Only a different text, including a change in
                // case or a change to or from null, writes the field and raises ContextMenuGrids.
                if (contextMenuGrids != value)
                {
                    contextMenuGrids = value;
                    NotifyPropertyChanged("ContextMenuGrids");
                }
            }
        }

        /// <summary>
        /// コンテキストメニューX軸拡張の文字列
        /// </summary>
        public string ContextMenuXAxisExpand
        {
            get
            {
                return contextMenuXAxisExpand;
            }
            set
            {
                // The field is written before the notification, so a handler that reads
                // ContextMenuXAxisExpand back already receives the new text.
                if (contextMenuXAxisExpand != value)
                {
                    contextMenuXAxisExpand = value;
                    NotifyPropertyChanged("ContextMenuXAxisExpand");
                }
            }
        }

        /// <summary>
        /// コンテキストメニューX軸縮小の文字列
        /// </summary>
        public string ContextMenuXAxisReduce
        {
            get
            {
                return contextMenuXAxisReduce;
            }
            set
            {
                // Re-assigning the current text does nothing. Any other text, an empty one
                // included, is stored and announced as ContextMenuXAxisReduce.
                if (contextMenuXAxisReduce != value)
                {
                    contextMenuXAxisReduce = value;
                    NotifyPropertyChanged("ContextMenuXAxisReduce");
                }
            }
        }

        /// <summary>
        /// コンテキストメニューY軸拡張の文字列
        /// </summary>
        public string ContextMenuYAxisExpand
        {
            get
            {
                return contextMenuYAxisExpand;
            }
            set
            {
                // The name passed along is the literal property name, and nothing ties the two
                // together at compile time. Renaming the property means updating this string too.
                if (contextMenuYAxisExpand != value)
                {
                    contextMenuYAxisExpand = value;
                    NotifyPropertyChanged("ContextMenuYAxisExpand");
                }
            }
        }

        /// <summary>
        /// コンテキストメニューY軸縮小の文字列
        /// </summary>
        public string ContextMenuYAxisReduce
        {
            get
            {
                return contextMenuYAxisReduce;
            }
            set
            {
                // Null is accepted: it differs from the default, so it is stored and announced,
                // and the getter then returns null.
                if (contextMenuYAxisReduce != value)
                {
                    contextMenuYAxisReduce = value;
                    NotifyPropertyChanged("ContextMenuYAxisReduce");
                }
            }
        }

        /// <summary>
        /// コンテキストメニュー全体拡張の文字列
        /// </summary>
        public string ContextMenuWholeExpand
        {
            get
            {
                return contextMenuWholeExpand;
            }
            set
            {
                // A repeated assignment of "Whole Expand(_I)" leaves the field untouched and
                // raises nothing.
                if (contextMenuWholeExpand != value)
                {
                    contextMenuWholeExpand = value;
                    NotifyPropertyChanged("ContextMenuWholeExpand");
                }
            }
        }

        /// <summary>
        /// コンテキストメニュー全体縮小の文字列
        /// </summary>
        public string ContextMenuWholeReduce
        {
            get
            {
                return contextMenuWholeReduce;
            }
            set
            {
                // A replacement text without an underscore also drops the O access key that the
                // default carries.
                if (contextMenuWholeReduce != value)
                {
                    contextMenuWholeReduce = value;
                    NotifyPropertyChanged("ContextMenuWholeReduce");
                }
            }
        }

        /// <summary>
        /// コンテキストメニュースケールの文字列
        /// </summary>
        public string ContextMenuScale
        {
            get
            {
                return contextMenuScale;
            }
            set
            {
                // The default "_Scale" gives S as access key; a new text is announced under
                // ContextMenuScale.
                if (contextMenuScale != value)
                {
                    contextMenuScale = value;
                    NotifyPropertyChanged("ContextMenuScale");
                }
            }
        }
        /// <summary>
        /// コンテキストメニュースケール拡張の文字列
        /// </summary>
        public string ContextMenuScaleExpand
        {
            get
            {
                return contextMenuScaleExpand;
            }
            set
            {
                // Each text is stored independently. Giving this item and ContextMenuWholeExpand
                // the same text is allowed, and both keep it.
                if (contextMenuScaleExpand != value)
                {
                    contextMenuScaleExpand = value;
                    NotifyPropertyChanged("ContextMenuScaleExpand");
                }
            }
        }
        /// <summary>
        /// コンテキストメニュースケール縮小の文字列
        /// </summary>
        public string ContextMenuScaleReduce
        {
            get
            {
                return contextMenuScaleReduce;
            }
            set
            {
                // The notification follows the write and happens at most once per distinct
                // assignment.
                if (contextMenuScaleReduce != value)
                {
                    contextMenuScaleReduce = value;
                    NotifyPropertyChanged("ContextMenuScaleReduce");
                }
            }
        }
        /// <summary>
        /// コンテキストメニュースケール上げの文字列
        /// </summary>
        public string ContextMenuScaleRaise
        {
            get
            {
                return contextMenuScaleRaise;
            }
            set
            {
                // The default access key is U. The comparison covers the full text, so changing
                // only the letter after the underscore still counts as a change.
                if (contextMenuScaleRaise != value)
                {
                    contextMenuScaleRaise = value;
                    NotifyPropertyChanged("ContextMenuScaleRaise");
                }
            }
        }
        /// <summary>
        /// コンテキストメニュースケール下げの文字列
        /// </summary>
        public string ContextMenuScaleLower
        {
            get
            {
                return contextMenuScaleLower;
            }
            set
            {
                // The default access key is D; an equal text leaves the notification silent.
                if (contextMenuScaleLower != value)
                {
                    contextMenuScaleLower = value;
                    NotifyPropertyChanged("ContextMenuScaleLower");
                }
            }
        }

        /// <summary>
        /// コンテキストメニューカーソル表示の文字列
        /// </summary>
        public string ContextMenuVisible
        {
            get
            {
                return contextMenuVisible;
            }
            set
            {
                // A changed text is announced as ContextMenuVisible; the default's underscore
                // before V sets its access key.
                if (contextMenuVisible != value)
                {
                    contextMenuVisible = value;
                    NotifyPropertyChanged("ContextMenuVisible");
                }
            }
        }

        /// <summary>
        /// コンテキストメニューカーソルA表示の文字列
        /// </summary>
        public string ContextMenuVisibleCursorA
        {
            get
            {
                return contextMenuVisibleCursorA;
            }
            set
            {
                // In "Visible Cursor_A" the underscore sits inside the word, so A, not C, is the
                // access key.
                if (contextMenuVisibleCursorA != value)
                {
                    contextMenuVisibleCursorA = value;
                    NotifyPropertyChanged("ContextMenuVisibleCursorA");
                }
            }
        }

        /// <summary>
        /// コンテキストメニューカーソルB表示の文字列
        /// </summary>
        public string ContextMenuVisibleCursorB
        {
            get
            {
                return contextMenuVisibleCursorB;
            }
            set
            {
                // Same shape as the A variant: B is the default access key, and only a different
                // text is stored and announced.
                if (contextMenuVisibleCursorB != value)
                {
                    contextMenuVisibleCursorB = value;
                    NotifyPropertyChanged("ContextMenuVisibleCursorB");
                }
            }
        }

        /// <summary>
        /// コンテキストメニューカーソルT表示の文字列
        /// </summary>
        public string ContextMenuVisibleCursorT
        {
            get
            {
                return contextMenuVisibleCursorT;
            }
            set
            {
                // The default access key is T. An empty string differs from the default and is
                // therefore stored and announced.
                if (contextMenuVisibleCursorT != value)
                {
                    contextMenuVisibleCursorT = value;
                    NotifyPropertyChanged("ContextMenuVisibleCursorT");
                }
            }
        }

        /// <summary>
        /// コンテキストメニューカーソル選択の文字列
        /// </summary>
        public string ContextMenuSelect
        {
            get
            {
                return contextMenuSelect;
            }
            set
            {
                // The default "Cursor _Select" gives S; a change is announced as
                // ContextMenuSelect.
                if (contextMenuSelect != value)
                {
                    contextMenuSelect = value;
                    NotifyPropertyChanged("ContextMenuSelect");
                }
            }
        }

        /// <summary>
        /// コンテキストメニューカーソルA選択の文字列
        /// </summary>
        public string ContextMenuSelectCursorA
        {
            get
            {
                return contextMenuSelectCursorA;
            }
            set
            {
                // Because equal texts are ignored, writing back the value just read never raises
                // ContextMenuSelectCursorA.
                if (contextMenuSelectCursorA != value)
                {
                    contextMenuSelectCursorA = value;
                    NotifyPropertyChanged("ContextMenuSelectCursorA");
                }
            }
        }

        /// <summary>
        /// コンテキストメニューカーソルB選択の文字列
        /// </summary>
        public string ContextMenuSelectCursorB
        {
            get
            {
                return contextMenuSelectCursorB;
            }
            set
            {
                // Stored and announced only when different; the default access key is B.
                if (contextMenuSelectCursorB != value)
                {
                    contextMenuSelectCursorB = value;
                    NotifyPropertyChanged("ContextMenuSelectCursorB");
                }
            }
        }

        /// <summary>
        /// コンテキストメニュー同時選択の文字列
        /// </summary>
        public string ContextMenuSimultaneousSelection
        {
            get
            {
                return contextMenuSimultaneousSelection;
            }
            set
            {
                // The default "_Simultaneous Selection" gives S as access key, the same letter as
                // "Cursor _Select".
                if (contextMenuSimultaneousSelection != value)
                {
                    contextMenuSimultaneousSelection = value;
                    NotifyPropertyChanged("ContextMenuSimultaneousSelection");
                }
            }
        }

        /// <summary>
        /// コンテキストメニュー選択カーソルへの移動の文字列
        /// </summary>
        public string ContextMenuMoveTo
        {
            get
            {
                return contextMenuMoveTo;
            }
            set
            {
                // The default "_Move to" gives M; a changed text is announced as
                // ContextMenuMoveTo.
                if (contextMenuMoveTo != value)
                {
                    contextMenuMoveTo = value;
                    NotifyPropertyChanged("ContextMenuMoveTo");
                }
            }
        }

        /// <summary>
        /// コンテキストメニューカーソルAへの移動の文字列
        /// </summary>
        public string ContextMenuMoveToCursorA
        {
            get
            {
                return contextMenuMoveToCursorA;
            }
            set
            {
                // The default access key A comes from the underscore in "Cursor_A".
                if (contextMenuMoveToCursorA != value)
                {
                    contextMenuMoveToCursorA = value;
                    NotifyPropertyChanged("ContextMenuMoveToCursorA");
                }
            }
        }

        /// <summary>
        /// コンテキストメニューカーソルBへの移動の文字列
        /// </summary>
        public string ContextMenuMoveToCursorB
        {
            get
            {
                return contextMenuMoveToCursorB;
            }
            set
            {
                // The default access key is B; a changed text is announced as
                // ContextMenuMoveToCursorB.
                if (contextMenuMoveToCursorB != value)
                {
                    contextMenuMoveToCursorB = value;
                    NotifyPropertyChanged("ContextMenuMoveToCursorB");
                }
            }
        }

        /// <summary>
        /// コンテキストメニューカーソルTへの移動の文字列
        /// </summary>
        public string ContextMenuMoveToCursorT
        {
            get
            {
                return contextMenuMoveToCursorT;
            }
            set
            {
                // The default access key is T; a changed text is announced as
                // ContextMenuMoveToCursorT.
                if (contextMenuMoveToCursorT != value)
                {
                    contextMenuMoveToCursorT = value;
                    NotifyPropertyChanged("ContextMenuMoveToCursorT");
                }
            }
        }

        /// <summary>
        /// コンテキストメニュー先頭へ移動の文字列
        /// </summary>
        public string ContextMenuMoveToTop
        {
            get
            {
                return contextMenuMoveToTop;
            }
            set
            {
                // The default "Move To Top" has no underscore, so the item has no access key until
                // a text with one is assigned.
                if (contextMenuMoveToTop != value)
                {
                    contextMenuMoveToTop = value;
                    NotifyPropertyChanged("ContextMenuMoveToTop");
                }
            }
        }

        /// <summary>
        /// コンテキストメニュー最後へ移動の文字列
        /// </summary>
        public string ContextMenuMoveToEnd
        {
            get
            {
                return contextMenuMoveToEnd;
            }
            set
            {
                // The default "Move To Last" also has no access key; changes are announced as
                // ContextMenuMoveToEnd.
                if (contextMenuMoveToEnd != value)
                {
                    contextMenuMoveToEnd = value;
                    NotifyPropertyChanged("ContextMenuMoveToEnd");
                }
            }
        }

        /// <summary>
        /// コンテキストメニューこに移動の文字列
        /// </summary>
        public string ContextMenuMoveHere
        {
            get
            {
                return contextMenuMoveHere;
            }
            set
            {
                // The default "_Move Here" gives M, the same letter as "_Move to".
                if (contextMenuMoveHere != value)
                {
                    contextMenuMoveHere = value;
                    NotifyPropertyChanged("ContextMenuMoveHere");
                }
            }
        }

        /// <summary>
        /// コンテキストメニューカーソルAをこに移動の文字列
        /// </summary>
        public string ContextMenuMoveCursorA
        {
            get
            {
                return contextMenuMoveCursorA;
            }
            set
            {
                // The default "Move Cursor_A Here" gives A as access key.
                if (contextMenuMoveCursorA != value)
                {
                    contextMenuMoveCursorA = value;
                    NotifyPropertyChanged("ContextMenuMoveCursorA");
                }
            }
        }

        /// <summary>
        /// コンテキストメニューカーソルBをこに移動の文字列
        /// </summary>
        public string ContextMenuMoveCursorB
        {
            get
            {
                return contextMenuMoveCursorB;
            }
            set
            {
                // The default "Move Cursor_B Here" gives B as access key.
                if (contextMenuMoveCursorB != value)
                {
                    contextMenuMoveCursorB = value;
                    NotifyPropertyChanged("ContextMenuMoveCursorB");
                }
            }
        }




        /// <summary>
        /// サンプリングの間隔文字列
        /// </summary>
        public string LabelSamplingInterval
        {
            get
            {
                return labelSamplingInterval;
            }
            set
            {
                // The default text has no underscore; a changed text is announced as
                // LabelSamplingInterval.
                if (labelSamplingInterval != value)
                {
                    labelSamplingInterval = value;
                    NotifyPropertyChanged("LabelSamplingInterval");
                }
            }
        }

        /// <summary>
        /// サンプリングの間隔の単位文字列（サンプル数）
        /// </summary>
        public string ComboSampleNumber
        {
            get
            {
                return comboSampleNumber;
            }
            set
            {
                // The default text counts samples; a changed text is announced as
                // ComboSampleNumber.
                if (comboSampleNumber != value)
                {
                    comboSampleNumber = value;
                    NotifyPropertyChanged("ComboSampleNumber");
                }
            }
        }

        /// <summary>
        /// サンプリングの間隔の単位文字列（経過時間[ms]）
        /// </summary>
        public string ComboElapsedTimesMillisecond
        {
            get
            {
                return comboElapsedTimesMillisecond;
            }
            set
            {
                // The unit marker [ms] is part of the text itself, so a replacement text must
                // carry its own unit if one is wanted.
                if (comboElapsedTimesMillisecond != value)
                {
                    comboElapsedTimesMillisecond = value;
                    NotifyPropertyChanged("ComboElapsedTimesMillisecond");
                }
            }
        }

        /// <summary>
        /// サンプリングの間隔の単位文字列（経過時間[s]）
        /// </summary>
        public string ComboElapsedTimesSecond
        {
            get
            {
                return comboElapsedTimesSecond;
            }
            set
            {
                // Like the other unit texts, the [s] suffix lives in the string; changes are
                // announced as ComboElapsedTimesSecond.
                if (comboElapsedTimesSecond != value)
                {
                    comboElapsedTimesSecond = value;
                    NotifyPropertyChanged("ComboElapsedTimesSecond");
                }
            }
        }

        /// <summary>
        /// サンプリングの間隔の単位文字列（経過時間[m]）
        /// </summary>
        public string ComboElapsedTimesMinutes
        {
            get
            {
                return comboElapsedTimesMinutes;
            }
            set
            {
                // The default carries the [m] suffix; changes are announced as
                // ComboElapsedTimesMinutes.
                if (comboElapsedTimesMinutes != value)
                {
                    comboElapsedTimesMinutes = value;
                    NotifyPropertyChanged("ComboElapsedTimesMinutes");
                }
            }
        }

        /// <summary>
        /// サンプリングの間隔の単位文字列（経過時間[h]）
        /// </summary>
        public string ComboElapsedTimesHour
        {
            get
            {
                return comboElapsedTimesHour;
            }
            set
            {
                // The default carries the [h] suffix; changes are announced as
                // ComboElapsedTimesHour.
                if (comboElapsedTimesHour != value)
                {
                    comboElapsedTimesHour = value;
                    NotifyPropertyChanged("ComboElapsedTimesHour");
                }
            }
        }
        #endregion

        #region method private
        #endregion

        #region method protected
        #endregion

        #region method public
        #endregion
    }
}
