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
    /// システムキー押下時に呼ばれるデリゲート
    /// </summary>
    public delegate void SystemKeyPressedEventHandler(object sender, SystemKeyPressedEventArgs e);
}
