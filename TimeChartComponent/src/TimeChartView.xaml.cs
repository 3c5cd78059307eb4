/*
 * Hosts the chart's child views and passes information between the chart model and the host
 * application. The model comes from the "ChartData" resource. The ChartData_* handlers relay its
 * property changes out through the public events by way of the overridable Notify methods. Changes
 * to its series collection add or remove each series on the Y-axis scale and the chart board. Key
 * presses on the board are first looked up in COMMAND_KYES: a mapped command is raised as
 * FunctionRequest, and a key mapped to Nothing is handled here by scrolling, moving a cursor or
 * changing the X grid count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace TimeChartComponent
{
    /// <summary>
    /// TimeChartView.xaml の相互作用ロジック
    /// </summary>
    public partial class TimeChartView : UserControl
    {
        /// <summary>
        /// チャートプロパティ変更イベントハンドラ
        /// </summary>
        public event ChartPropertyChangedEventHandler ChartPropertyChanged;

        /// <summary>
        /// X 軸プロパティ変更イベントハンドラ
        /// </summary>
        public event XAxisPropertyChangedEventHandler XAxisPropertyChanged;

        /// <summary>
        /// Y 軸プロパティ変更イベントハンドラ
        /// </summary>
        public event YAxisPropertyChangedEventHandler YAxisPropertyChanged;

        /// <summary>
        /// カーソルプロパティ変更イベントハンドラ
        /// </summary>
        public event CursorPropertyChangedEventHandler CursorPropertyChanged;

        /// <summary>
        /// 系列プロパティ変更イベントハンドラ
        /// </summary>
        public event SeriesPropertyChangedEventHandler SeriesPropertyChanged;

        /// <summary>
        /// 系列プロパティ変更イベントハンドラ
        /// </summary>
        public event SeriesPropertyChangeRequestEventHandler SeriesPropertyChangeRequest;

        /// <summary>
        /// システム キー押下イベント ハンドラ
        /// </summary>
        public event SystemKeyPressedEventHandler SystemKeyPressed;
        
        /// <summary>
        /// 機能リクエスト イベント ハンドラ
        /// </summary>
        public event FunctionRequestEventHandler FunctionRequest;


        /// <summary>
        /// チャート データ
        /// </summary>
        public TimeChartData ChartData { get {return (TimeChartData)this.Resources["ChartData"];} }

        /// <summary>
        /// チャート メッセージ表示有無
        /// </summary>
        public bool IsChartMessage { get { return this.MessageBoard.MessageEnabled; } }

        /// <summary>
        /// 押されているコントロールキーの判別
        /// </summary>
        private bool IsPressControl
        {
            get
            {
                // Reads the live keyboard state at the moment of the call, not the modifiers
                // stored in a key event, and counts either the left or the right Ctrl key as
                // pressed.
                return ((Keyboard.GetKeyStates(Key.LeftCtrl) & KeyStates.Down) == KeyStates.Down) ||
                   ((Keyboard.GetKeyStates(Key.RightCtrl) & KeyStates.Down) == KeyStates.Down);
            }
        }

        /// <summary>
        /// 押されているシフトキーの判別
        /// </summary>
        private bool IsPressShift
        {
            get
            {
                // The same live check for Shift, where either side counts.
                return ((Keyboard.GetKeyStates(Key.LeftShift) & KeyStates.Down) == KeyStates.Down) ||
                       ((Keyboard.GetKeyStates(Key.RightShift) & KeyStates.Down) == KeyStates.Down);
            }
        }



        /// <summary>
        /// 機能リクエスト コマンド キー リスト;
        /// </summary>
        private readonly Dictionary<CommandKey, RequestCommands> COMMAND_KYES
            = new Dictionary<CommandKey, RequestCommands>()
        {
            {new CommandKey(Key.Up, true,false), RequestCommands.GridZoomTall},
            {new CommandKey(Key.Down, true,false), RequestCommands.GridZoomShort},
            {new CommandKey(Key.Left, true,false), RequestCommands.GridZoomWide},
            {new CommandKey(Key.Right, true,false), RequestCommands.GridZoomNarrow},
            {new CommandKey(Key.Add, true,false), RequestCommands.GridZoomIn},
            {new CommandKey(Key.Subtract, true,false), RequestCommands.GridZoomOut},
            {new CommandKey(Key.A, true,false), RequestCommands.Nothing},
            {new CommandKey(Key.B, true,false), RequestCommands.Nothing},
            {new CommandKey(Key.T, true,false), RequestCommands.Nothing},
            {new CommandKey(Key.F, true,false), RequestCommands.Find},
            {new CommandKey(Key.J, true,false), RequestCommands.Jump},
            {new CommandKey(Key.O, true,false), RequestCommands.Open},
            {new CommandKey(Key.S, true,false), RequestCommands.Save},
            {new CommandKey(Key.Up, false,true), RequestCommands.RangeZoomIn},
            {new CommandKey(Key.Down, false,true), RequestCommands.RangeZoomOut},
            {new CommandKey(Key.Left, false,true), RequestCommands.TScaleZoomIn},
            {new CommandKey(Key.Right, false,true), RequestCommands.TScaleZoomOut},
            {new CommandKey(Key.A, false,true), RequestCommands.Nothing},
            {new CommandKey(Key.B, false,true), RequestCommands.Nothing},
            {new CommandKey(Key.C, false,true), RequestCommands.Nothing},
            {new CommandKey(Key.F3, false,true), RequestCommands.FindPrev},
            {new CommandKey(Key.Up, true,true), RequestCommands.RangeMoveUp},
            {new CommandKey(Key.Down, true,true), RequestCommands.RangeMoveDown},
            {new CommandKey(Key.Left, true,true), RequestCommands.Nothing},
            {new CommandKey(Key.Right, true,true), RequestCommands.Nothing},
            {new CommandKey(Key.A, true,true), RequestCommands.Nothing},
            {new CommandKey(Key.B, true,true), RequestCommands.Nothing},
            {new CommandKey(Key.T, true,true), RequestCommands.Nothing},
            {new CommandKey(Key.Up, false,false), RequestCommands.Nothing},
            {new CommandKey(Key.Down, false,false), RequestCommands.Nothing},
            {new CommandKey(Key.Left, false,false), RequestCommands.Nothing},
            {new CommandKey(Key.Right, false,false), RequestCommands.Nothing},
            {new CommandKey(Key.F3, false,false), RequestCommands.FindNext},
            {new CommandKey(Key.Home, false,false), RequestCommands.Nothing},
            {new CommandKey(Key.End, false,false), RequestCommands.Nothing},
            {new CommandKey(Key.Prior, false,false), RequestCommands.Nothing},
            {new CommandKey(Key.Next, false,false), RequestCommands.Nothing}
        };


        
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TimeChartView()
        {
            // Loads the XAML, assigns the named child controls such as ChartBoard, MessageBoard
            // and YAxisScale, and wires the board's mouse and key handlers; every member below
            // relies on these fields having been set.
            InitializeComponent();

            // The model's changes are relayed through the public events, and its series list is
            // kept in step with the Y-axis scale and the chart board.
            ChartData.ChartPropertyChanged += ChartData_ChartPropertyChanged;
            ChartData.XAxisPropertyChanged += ChartData_XAxisPropertyChanged;
            ChartData.YAxisPropertyChanged += ChartData_YAxisPropertyChanged;
            ChartData.CursorPropertyChanged += ChartData_CursorPropertyChanged;
            ChartData.SeriesPropertyChanged += ChartData_SeriesPropertyChanged;
            ChartData.CollectionChanged += ChartData_CollectionChanged;

            // The board's context-menu commands reach the host the same way as the key commands.
            ChartBoard.FunctionRequest += ChartBoard_FunctionRequest;
        }

        /// <summary>
        /// ChartViewGrid を取得する
        /// </summary>
        /// <returns>ChartViewGrid</returns>
        public Controls.ChartViewGrid GetChartViewGrid()
        {
            // ChartBoard is already declared as ChartViewGrid, so the as-cast returns that same
            // instance.
            return ChartBoard as Controls.ChartViewGrid;
        }

        /// <summary>
        /// チャート メッセージ表示
        /// </summary>
        /// <param name="content">表示メッセージ</param>
        public void ChartMessage(string content)
        {
            // Shows the text on MessageBoard; the parameterless overload below clears it, and
            // IsChartMessage reports MessageBoard's MessageEnabled state.
            MessageBoard.SetMessage(content);
        }

        /// <summary>
        /// チャート メッセージを消す
        /// </summary>
        public void ChartMessage()
        {
            MessageBoard.ClearMessage();
        }



        /// <summary>
        /// チャートプロパティ変更を通知する
        /// </summary>
        /// <param name="propety">ChartDataProperty</param>
        /// <param name="e">ChartPropertyChangedEventArgs</param>
        protected virtual void NotifyChartPropertyChanged(ChartDataProperty propety, ChartPropertyChangedEventArgs e)
        {
            // The property object, not this view, is passed in the sender position, so handlers
            // learn which chart property changed; with no subscribers nothing is raised.
            if (ChartPropertyChanged != null)
            {
                ChartPropertyChanged(propety, e);
            }
        }

        /// <summary>
        /// X 軸プロパティ変更を通知する
        /// </summary>
        /// <param name="propety">XAxisDataProperty</param>
        /// <param name="e">XAxisPropertyChangedEventArgs</param>
        protected virtual void NotifyXAxisPropertyChanged(XAxisDataProperty propety, XAxisPropertyChangedEventArgs e)
        {
            // As with the chart notification, the X-axis property object takes the sender
            // position.
            if (XAxisPropertyChanged != null)
            {
                XAxisPropertyChanged(propety, e);
            }
        }

        /// <summary>
        /// Y 軸プロパティ変更を通知する
        /// </summary>
        /// <param name="propety">YAxisDataProperty</param>
        /// <param name="e">YAxisPropertyChangedEventArgs</param>
        protected virtual void NotifyYAxisPropertyChanged(YAxisDataProperty propety, YAxisPropertyChangedEventArgs e)
        {
            // The Y-axis property object takes the sender position.
            if (YAxisPropertyChanged != null)
            {
                YAxisPropertyChanged(propety, e);
            }
        }

        /// <summary>
        /// カーソルプロパティ変更を通知する
        /// </summary>
        /// <param name="propety">CursorDataProperty</param>
        /// <param name="e">CursorPropertyChangedEventArgs</param>
        protected virtual void NotifyCursorPropertyChanged(CursorDataProperty propety, CursorPropertyChangedEventArgs e)
        {
            // The cursor property object takes the sender position.
            if (CursorPropertyChanged != null)
            {
                CursorPropertyChanged(propety, e);
            }
        }

        /// <summary>
        /// 系列プロパティ変更を通知する
        /// </summary>
        /// <param name="propety">SeriesDataProperty</param>
        /// <param name="e">SeriesPropertyChangedEventArgs</param>
        protected virtual void NotifySeriesPropertyChanged(SeriesDataProperty propety, SeriesPropertyChangedEventArgs e)
        {
            // The series property object takes the sender position.
            if (SeriesPropertyChanged != null)
            {
                SeriesPropertyChanged(propety, e);
            }
        }

        /// <summary>
        /// 系列プロパティ変更要求を通知する
        /// </summary>
        /// <param name="propety">SeriesDataProperty</param>
        /// <param name="index">系列インデックス</param>
        /// <param name="name">系列名</param>
        protected virtual void NotifySeriesPropertyChangeRequest(SeriesDataProperty propety, int index, string name)
        {
            // Unlike the other notifications, this one builds its own event args from the series
            // index and name, so the host learns which series to edit; it is reached from a
            // double-click on a series scale.
            if (SeriesPropertyChangeRequest != null)
            {
                SeriesPropertyChangeRequest(propety, new SeriesPropertyChangeRequestEventArgs(index, name));
            }
        }

        /// <summary>
        /// システムキー押下を通知する
        /// </summary>
        /// <param name="key">Key</param>
        protected virtual void NotifySystemKeyPressed(Key key)
        {
            // SystemKeyPressed and FunctionRequest pass this view as sender, unlike the property
            // notifications.
            if (SystemKeyPressed != null)
            {
                SystemKeyPressed(this, new SystemKeyPressedEventArgs(key));
            }
        }

        /// <summary>
        /// 機能リクエストを通知する
        /// </summary>
        /// <param name="command">要求コマンド</param>
        protected virtual void NotifyFunctionRequest(RequestCommands command)
        {
            // ChartViewBoard_KeyDown calls this only for commands other than
            // RequestCommands.Nothing.
            if (FunctionRequest != null)
            {
                FunctionRequest(this, new FunctionRequestEventArgs(command));
            }
        }



        /// <summary>
        /// チャートプロパティの変更を通知する
        /// </summary>
        /// <param name="property"></param>
        /// <param name="e"></param>
        private void ChartData_ChartPropertyChanged(ChartDataProperty property, ChartPropertyChangedEventArgs e)
        {
            // These relays go through the virtual Notify methods, so a subclass can intercept
            // every model change in one place before the host sees it.
            NotifyChartPropertyChanged(property, e);
        }

        /// <summary>
        /// X軸プロパティの変更を通知する
        /// </summary>
        /// <param name="property"></param>
        /// <param name="e"></param>
        private void ChartData_XAxisPropertyChanged(XAxisDataProperty property, XAxisPropertyChangedEventArgs e)
        {
            NotifyXAxisPropertyChanged(property, e);
        }

        /// <summary>
        /// Y軸プロパティの変更を通知する
        /// </summary>
        /// <param name="property"></param>
        /// <param name="e"></param>
        private void ChartData_YAxisPropertyChanged(YAxisDataProperty property, YAxisPropertyChangedEventArgs e)
        {
            NotifyYAxisPropertyChanged(property, e);
        }

        /// <summary>
        /// カーソルプロパティの変更を通知する
        /// </summary>
        /// <param name="property"></param>
        /// <param name="e"></param>
        private void ChartData_CursorPropertyChanged(CursorDataProperty property, CursorPropertyChangedEventArgs e)
        {
            NotifyCursorPropertyChanged(property, e);
        }

        /// <summary>
        /// 系列プロパティの変更を通知する
        /// </summary>
        /// <param name="property"></param>
        /// <param name="e"></param>
        private void ChartData_SeriesPropertyChanged(SeriesDataProperty property, SeriesPropertyChangedEventArgs e)
        {
            NotifySeriesPropertyChanged(property, e);
        }

        /// <summary>
        /// Relays a command chosen in the board's context menu as FunctionRequest.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChartBoard_FunctionRequest(object sender, FunctionRequestEventArgs e)
        {
            NotifyFunctionRequest(e.Command);
        }

        /// <summary>
        /// チャート系列コレクションの変更に対応する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChartData_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Keeps the Y-axis scale and the chart board in step with the series collection; the
            // Replace and Move actions fall to default and change neither view.
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        // Each new series is bound to this chart's data, has its scale's
                        // double-click routed to SeriesScale_ScaleDoubleClicked, and is added to
                        // both views.
                        foreach (SeriesData newData in e.NewItems)
                        {
                            // Gives the series graph the same TimeChartData instance this view
                            // exposes, so the graph and the view refer to one model.
                            newData.SeriesGraph.ChartData = this.ChartData;
                            newData.SeriesScale.ScaleDoubleClicked += SeriesScale_ScaleDoubleClicked;
                            this.YAxisScale.AddItem(newData);
                            this.ChartBoard.AddItem(newData);
                        }
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    if (e.OldItems != null)
                    {
                        // Unsubscribing before removal means a removed series' scale can no longer
                        // raise edit requests through this view, and its graph no longer follows
                        // this chart's data.
                        foreach (SeriesData delData in e.OldItems)
                        {
                            delData.SeriesScale.ScaleDoubleClicked -= SeriesScale_ScaleDoubleClicked;
                            delData.SeriesGraph.ChartData = null;
                            this.YAxisScale.RemoveItem(delData);
                            this.ChartBoard.RemoveItem(delData);
                        }
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    // A Reset carries no item lists, so both views are emptied and then refilled
                    // from ChartData.Series in collection order.
                    this.YAxisScale.ClearItem();
                    this.ChartBoard.ClearItem();

                    foreach (SeriesData data in this.ChartData.Series)
                    {
                        this.YAxisScale.AddItem(data);
                        this.ChartBoard.AddItem(data);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 系列の設定変更要求を通知する
        /// </summary>
        /// <param name="property"></param>
        /// <param name="e"></param>
        private void SeriesScale_ScaleDoubleClicked(SeriesDataProperty property, EventArgs e)
        {
            // The double-clicked series' own property object supplies both the index and the
            // SeriesName that go into the change request for the host.
            NotifySeriesPropertyChangeRequest(property, property.Index, property.SeriesName);
        }

        /// <summary>
        /// フォーカスが来ていない状態でマウスを押された際にフォーカスをあてる
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChartViewBoard_PreviewMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Wired to both the left and the right preview button-down, so any click on the board
            // gives it keyboard focus and the key handlers below begin to receive keys.
            this.ChartViewBoard.Focus();
        }

        /// <summary>
        /// Escape キーが押された際はイベントを処理済みにする
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChartViewBoard_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking Escape as handled during the tunnelling preview stops the bubbling KeyDown,
            // so ChartViewBoard_KeyDown never sees Escape.
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 特定のキーが押された場合の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChartViewBoard_KeyDown(object sender, KeyEventArgs e)
        {
            // While Alt is held, WPF reports Key.System and carries the real key in SystemKey;
            // such presses go straight to the host and never reach the command table.
            if (e.Key == Key.System)
            {
                NotifySystemKeyPressed(e.SystemKey);
                return;
            }

            // The lookup key combines the pressed key with the live Ctrl and Shift states, and Alt
            // is not part of it. A new instance is built on every press, so both the count check
            // and the indexer below depend on CommandKey comparing these three values.
            CommandKey key = new CommandKey(e.Key, IsPressControl, IsPressShift);

            // A key that is not in the table, such as a plain letter or Ctrl+Shift+F3, ends here
            // with no effect; the count check keeps the indexer from being asked for a missing
            // key.
            if (1 <= this.COMMAND_KYES.Where(d=>d.Key == key).Count())
            {
                RequestCommands rcom = this.COMMAND_KYES[key];
                // A real command is raised to the host and ends the handling, while Nothing hands
                // the key to the local navigation below. For example, Ctrl+Up maps to GridZoomTall
                // and is raised, but plain Up maps to Nothing and scrolls the Y view.
                if(rcom != RequestCommands.Nothing)
                {
                    NotifyFunctionRequest(rcom);
                    return;
                }
                else
                {
                    /// CTRL キーが押されていない時
                    if (!IsPressControl)
                    {
                        /// SHIFT キーが押されていない時
                        if (!IsPressShift)
                        {
                            // Reached only with neither Ctrl nor Shift held; the table maps plain
                            // arrows, Home, End, PageUp and PageDown to Nothing, so they all
                            // arrive here, while plain F3 was already raised as FindNext.
                            switch (e.Key)
                            {
                                // Up raises the Y view top position by one, and Down lowers it by
                                // one.
                                case Key.Up:            //  UP
                                    this.ChartData.YAxis.YAxisViewTopPosition += 1;
                                    break;
                                case Key.Down:          //  DOWN
                                    this.ChartData.YAxis.YAxisViewTopPosition -= 1;
                                    break;
                                case Key.Right:         //  RIGHT
                                    // With cursor A or B selected, Right steps the cursor by +1
                                    // rather than scrolling; with neither selected, the X view top
                                    // position advances by one.
                                    if (this.ChartData.Cursors.CursorSelectedA || this.ChartData.Cursors.CursorSelectedB)
                                    {
                                        this.ChartData.MoveCursorPosition(+1);
                                    }
                                    else
                                    {
                                        this.ChartData.XAxis.XAxisViewTopPosition += 1;
                                    }
                                    break;                                    
                                case Key.Left:          //  LEFT
                                    // Mirrors Right: a selected cursor moves by -1, and otherwise
                                    // the X view goes back by one.
                                    if (this.ChartData.Cursors.CursorSelectedA || this.ChartData.Cursors.CursorSelectedB)
                                    {
                                        this.ChartData.MoveCursorPosition(-1);
                                    }
                                    else
                                    {
                                        this.ChartData.XAxis.XAxisViewTopPosition -= 1;
                                    }
                                    break;
                                case Key.Home:           //  HOME
                                    // Home and End ask the model to place the view at its Top or
                                    // End target.
                                    this.ChartData.SetViewPosition(TimeChartData.ViewTargets.Top);
                                    break;
                                case Key.End:            //  END
                                    this.ChartData.SetViewPosition(TimeChartData.ViewTargets.End);
                                    break;
                                case Key.Prior:          //  PG UP
                                    // Page Up adds one page of YAxisViewGridCount to the view end
                                    // position, and Page Down subtracts one page from the view top
                                    // position; with a grid count of 10, each press shifts the
                                    // view by 10.
                                    this.ChartData.YAxis.YAxisViewEndPosition += this.ChartData.YAxis.YAxisViewGridCount;
                                    break;
                                case Key.Next:           //  PG DOWN
                                    this.ChartData.YAxis.YAxisViewTopPosition -= this.ChartData.YAxis.YAxisViewGridCount;
                                    break;
                            }
                        }
                    }

                    /// CTRL キーが押されている時
                    if (IsPressControl)
                    {
                        /// SHIFT キーが押されている時
                        if (IsPressShift)
                        {
                            // Reached only with both Ctrl and Shift held. The table maps
                            // Ctrl+Shift+Left and Right to Nothing, so they land here and change
                            // XAxisGridDataCount by one each, for example from 5 to 4 or to 6.
                            // Other keys mapped to Nothing with Ctrl only, Shift only, or both,
                            // such as A, B, C or T, pass through both blocks with no effect.
                            switch (e.Key)
                            {
                                case Key.Left:          //  CTRL + SHIFT + LEFT
                                    this.ChartData.XAxis.XAxisGridDataCount -= 1;
                                    break;
                                case Key.Right:         //  CTRL + SHIFT + RIGHT
                                    this.ChartData.XAxis.XAxisGridDataCount += 1;
                                    break;
                            }
                        }
                    }
                }
            }
        }
    }
}
