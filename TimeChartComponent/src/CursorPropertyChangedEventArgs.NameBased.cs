using System;

namespace TimeChartComponent
{
    /// <summary>
    /// カーソルパラメーター変更時呼ばれるイベント
    /// </summary>
    public delegate void CursorPropertyChangedEventHandler(CursorDataProperty property, CursorPropertyChangedEventArgs e);
    /// <summary>
    /// カーソルパラメーター保持クラス
    /// </summary>
    public class CursorPropertyChangedEventArgs : EventArgs
    {
        /// <summary>
        /// プロパティの名前
        /// </summary>
        private string propertyName;
        /// <summary>
        /// プロパティの名前取得関数
        /// </summary>
        public string PropertyName { get{return propertyName;} }

        /// <summary>
        /// プロパティが変更されたか否か
        /// </summary>
        private bool changed;
        /// <summary>
        /// プロパティが変更されたか否か取得関数
        /// </summary>
        public bool Changed { get{return changed;} }

        /// <summary>
        /// カーソルパラメーター取得
        /// </summary>
        /// <param name="time">呼び出し時刻</param>
        /// <param name="name">プロパティの名前</param>
        public CursorPropertyChangedEventArgs(System.DateTime time, string name)
        {
            propertyName = name;
        }
    }
}
