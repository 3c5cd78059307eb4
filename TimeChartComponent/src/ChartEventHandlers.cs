namespace TimeChartComponent
{
    /// <summary>
    /// チャートコンポーネントの各プロパティに変更点が発生したときに呼び出されるデリゲート
    /// </summary>
    public delegate void ChartPropertyChangedEventHandler(ChartDataProperty property, ChartPropertyChangedEventArgs e);

    /// <summary>
    /// カーソルパラメーター変更時呼ばれるイベント
    /// </summary>
    public delegate void CursorPropertyChangedEventHandler(CursorDataProperty property, CursorPropertyChangedEventArgs e);

    /// <summary>
    /// シリーズパラメーター変更要求時に呼ばれるデリゲート
    /// </summary>
    public delegate void SeriesPropertyChangeRequestEventHandler(SeriesDataProperty sender, SeriesPropertyChangeRequestEventArgs e);

    /// <summary>
    /// シリーズパラメーター変更時に呼ばれるデリゲート
    /// </summary>
    public delegate void SeriesPropertyChangedEventHandler(SeriesDataProperty property, SeriesPropertyChangedEventArgs e);

    /// <summary>
    /// X軸パラメーター変更時に呼ばれるデリゲート
    /// </summary>
    public delegate void XAxisPropertyChangedEventHandler(XAxisDataProperty property, XAxisPropertyChangedEventArgs e);

    /// <summary>
    /// Y軸パラメーター変更時に呼ばれるデリゲート
    /// </summary>
    public delegate void YAxisPropertyChangedEventHandler(YAxisDataProperty property, YAxisPropertyChangedEventArgs e);
}
