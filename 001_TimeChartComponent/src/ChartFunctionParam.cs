using System;

namespace TimeChartComponent
{
    /// <summary>
    /// チャート機能コマンド番号定義クラス
    /// </summary>
    public enum RequestCommands
    {
        /// <summary>
        /// なにもしない
        /// </summary>
        Nothing,
        /// <summary>
        /// グリッドの縦幅を小さくする
        /// </summary>
        GridZoomTall,
        /// <summary>
        /// グリッドの縦幅を大きくする
        /// </summary>
        GridZoomShort,
        /// <summary>
        /// グリッドの横幅を小さくする
        /// </summary>
        GridZoomWide,
        /// <summary>
        /// グリッドの横幅を大きくする
        /// </summary>
        GridZoomNarrow,
        /// <summary>
        /// 表示幅を拡大
        /// </summary>
        GridZoomIn,
        /// <summary>
        /// 表示幅を縮小
        /// </summary>
        GridZoomOut,
        /// <summary>
        /// Y軸レンジを拡大
        /// </summary>
        RangeZoomIn,
        /// <summary>
        /// Y軸レンジを縮小
        /// </summary>
        RangeZoomOut,
        /// <summary>
        /// Y軸レンジを上に動かす
        /// </summary>
        RangeMoveUp,
        /// <summary>
        /// Y軸レンジを下に動かす
        /// </summary>
        RangeMoveDown,
        /// <summary>
        /// X軸目盛周期を小さくする
        /// </summary>
        TScaleZoomIn,
        /// <summary>
        /// X軸目盛周期を大きくする
        /// </summary>
        TScaleZoomOut,
        /// <summary>
        /// 検索実行要求
        /// </summary>
        Find,
        /// <summary>
        /// 次を検索要求
        /// </summary>
        FindNext,
        /// <summary>
        /// 前を検索要求
        /// </summary>
        FindPrev,
        /// <summary>
        /// ジャンプ要求
        /// </summary>
        Jump,
        /// <summary>
        /// オープン要求
        /// </summary>
        Open,
        /// <summary>
        /// セーブ要求
        /// </summary>
        Save
    };

    /// <summary>
    /// チャート内部プロパティスイッチコマンド番号
    /// </summary>
    public enum SystemKeyPressedSender
    {
        Nothing,
        IconImageDisplaySwitch,
        AlarmEventDisplaySwitch,
        HorizontalGridDisplaySwitch,
        VerticalGridDisplaySwitch,
        YSwitchDisplaySwitch,
        NameDisplaySwitch,
        XAxisUnitDisplaySwitch,
        YAxisUnitDisplaySwitch,
        XAxisScaleTimesDisplaySwitch,
        YAxisScaleTimesDisplaySwitch,
        CursorADisplaySwitch,
        CursorBDisplaySwitch,
        CursorStyleDisplaySwitch,
        CursorTDisplaySwitch,
        CursorInformationDisplaySwitch,
        TimeDisplaySwitch,
        PeriodDisplaySwitch,
        NumberRangeDisplaySwitch,
    }

    /// <summary>
    /// チャート機能呼び出し要求時に呼ばれるデリゲート
    /// </summary>
    public delegate void FunctionRequestEventHandler(object sender, FunctionRequestEventArgs e);

    /// <summary>
    /// チャートコンポーネントのコントロールに搭載されている機能を呼び出すためのパラメーター
    /// クラス
    /// 呼び出し時＝＞TimeChartControl.FunctionRequestEventHandler
    /// </summary>
    public class FunctionRequestEventArgs : EventArgs
    {

        /// <summary>
        /// 呼び出す時刻
        /// </summary>
        private System.DateTime thisTime;
        /// <summary>
        /// 時刻取得・処理関数
        /// </summary>
        public System.DateTime ThisTime
        {
            get { return thisTime; }
        }

        /// <summary>
        /// 機能IDコマンドプロパティ
        /// </summary>
        private RequestCommands commandIndex = RequestCommands.Nothing;
        /// <summary>
        /// 機能IDコマンド取得・処理関数
        /// </summary>
        public RequestCommands CommandValue
        {
            get { return commandIndex; }
        }

        public FunctionRequestEventArgs(System.DateTime time, RequestCommands value)
        {
            thisTime = time;
            commandIndex = value;
        }
    }

    /// <summary>
    /// システムキー押下時に呼ばれるデリゲート
    /// </summary>
    public delegate void SystemKeyPressedEventHandler(object sender, SystemKeyPressedEventArgs e);

    /// <summary>
    /// チャートキーパラメーター格納クラス
    /// </summary>
    public class SystemKeyPressedEventArgs : EventArgs
    {
        /// <summary>
        /// システムキーの発令時間
        /// </summary>
        private System.DateTime thisTime;
        /// <summary>
        /// システムキーの取得関数
        /// </summary>
        public System.DateTime ThisTime
        {
            get { return thisTime; }
        }

        /// <summary>
        /// システムキーの種類コマンド
        /// </summary>
        private SystemKeyPressedSender commandIndex = SystemKeyPressedSender.Nothing;
        /// <summary>
        /// システムキーの取得関数
        /// </summary>
        public SystemKeyPressedSender CommandValue
        {
            get { return commandIndex; }
        }

        public SystemKeyPressedEventArgs(System.DateTime time, SystemKeyPressedSender value)
        {
            thisTime = time;
            commandIndex = value;
        }
    }
}
