using System;

namespace TimeChartComponent {
    /// <summary>
    /// 機能実行指示用イベントデータクラス
    /// </summary>
    public class FunctionRequestEventArgs : EventArgs {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="command">機能実行指示</param>
        public FunctionRequestEventArgs(RequestCommands command) {
            Command = command;
        }

        /// <summary>実行指示コマンド</summary>
        public RequestCommands Command { get; private set; }
    }
}
