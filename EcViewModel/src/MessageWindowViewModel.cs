/*
 * Shows the contents of an in-memory logger as a list of display rows. Update rebuilds the rows
 * from the logger's entries only when the logger reports a change, and each row keeps its source
 * entry in Param for copying. Copy and Clear are exposed as lazily created commands that are
 * enabled only while rows are shown. Clear acts on the logger alone, so the rows change only on a
 * later Update.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

using EcResources;
using EcResources.Logger;
using EcResources.ViewModel;

namespace EcViewModel
{
    /// <summary>
    ///   メッセージウィンドウの情報を保持するビューモデルクラスです。
    /// </summary>
    public class MessageWindowViewModel : ViewModelBase
    {
        #region M_Variables
        private readonly MemoryLogger _LOGGER;

        private RelayCommand n_copyCommand;
        private RelayCommand n_clearCommand;
        #endregion

        /// <summary>
        /// コピーメニューのコマンドです。
        /// </summary>
        public ICommand CopyCommand
        {
            get
            {
                if(n_copyCommand == null)
                {
                    // Created on the first read and cached, so every binding gets the same
                    // instance. Its CanExecute reads CanCopy, which WPF re-queries on its own
                    // schedule.
                    n_copyCommand = new RelayCommand(param => this.Copy(), param => this.CanCopy);
                }
                return n_copyCommand;
            }
        }

        /// <summary>
        /// クリアメニューのコマンドです。
        /// </summary>
        public ICommand ClearCommand
        {
            get
            {
                if(n_clearCommand == null)
                {
                    n_clearCommand = new RelayCommand(param => this.Clear(), param => this.CanClear);
                }
                return n_clearCommand;
            }
        }

        /// <summary>
        /// コピーの有効/無効状態を取得します。
        /// </summary>
        public bool CanCopy
        {
            get
            {
                // Both commands depend only on the displayed rows, not on the logger, so they
                // switch on or off after Update has replaced LogEntries.
                return this.LogEntries.Count > 0 ? true : false;
            }
        }
        /// <summary>
        /// クリアの有効/無効状態を取得します。
        /// </summary>
        public bool CanClear
        {
            get
            {
                return this.LogEntries.Count > 0 ? true : false;
            }
        }

        /// <summary>
        /// ログエントリを設定/取得します。
        /// </summary>
        public ObservableCollection<LogEntry> LogEntries
        {
            // Update uses the public setter to swap in a new collection. The auto-property raises
            // nothing, so Update raises the change itself.
            set;
            get;
        }

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        /// <param name="logger">メモリロガー</param>
        public MessageWindowViewModel(MemoryLogger logger)
        {
            if (logger == null)
            {
                // The logger is required up front because Update and Clear use it without checks.
                throw new ArgumentNullException("logger");
            }
            this.LogEntries = new ObservableCollection<LogEntry>();
            this._LOGGER = logger;
        }

        /// <summary>
        /// ビューモデルを更新する。。
        /// </summary>
        public void Update()
        {
            // Skips the rebuild and its change notification when the logger reports no change.
            if (!this._LOGGER.WasChanged())
            {
                return;
            }
            EcResources.Logger.LogEntry[] logEntries = this._LOGGER.GetEntries();

            // Building a new collection and assigning it once avoids one collection event per row,
            // so the view rebinds once on the LogEntries notification. Null entries from the
            // logger are skipped.
            ObservableCollection<LogEntry> data = new ObservableCollection<LogEntry>();

            foreach (EcResources.Logger.LogEntry logEntry in logEntries)
            {
                if (logEntry == null)
                {
                    continue;
                }
                data.Add(new LogEntry(logEntry));
            }

            LogEntries = data;

            OnPropertyChanged("LogEntries");
        }

        /// <summary>
        /// ログの内容をクリップボードにコピーします。
        /// </summary>
        public void Copy()
        {
            StringBuilder text = new StringBuilder();
            foreach (LogEntry entry in this.LogEntries)
            {
                // Writes each source entry's ToString on its own line ending in CR LF. Clipboard
                // access needs the STA UI thread.
                text.Append(entry.Param.ToString());
                text.Append("\r\n");
            }
            Clipboard.SetDataObject(text.ToString());
        }

        /// <summary>
        /// ログをクリアします。
        /// </summary>
        public void Clear()
        {
            // The rows stay on screen until an Update call finds the logger changed.
            this._LOGGER.Clear();
        }


        /// <summary>
        /// ログの情報を保持するクラスです。
        /// </summary>
        public class LogEntry
        {
            /// <summary>
            /// コンストラクタです。
            /// </summary>
            /// <param name="logEntry">ログの情報</param>
            public LogEntry(EcResources.Logger.LogEntry logEntry)
            {
                switch (logEntry.LogLevel)
                {
                    // DEBUG, INFO and WARN get their own icons. Any other level, including unknown
                    // ones, shows the error icon.
                    case EcResources.Logger.LogLevel.DEBUG:
                        this.Icon = ViewModelSettings.BUG_ICON;
                        break;
                    case EcResources.Logger.LogLevel.INFO:
                        this.Icon = ViewModelSettings.INFO_ICON;
                        break;
                    case EcResources.Logger.LogLevel.WARN:
                        this.Icon = ViewModelSettings.WARN_ICON;
                        break;
                    default:
                        this.Icon = ViewModelSettings.ERROR_ICON;
                        break;
                }

                this.LogLevel = logEntry.LogLevelName;
                this.Time = logEntry.Time.ToString("HH:mm:ss");
                this.Message = logEntry.Msg;
                // The list shows only the text before the first line feed, and a carriage return
                // just before it stays at the end. For example, "Timeout\r\nretry" shows as
                // "Timeout\r".
                if (this.Message.IndexOf('\n') != -1)
                {
                    this.Message = this.Message.Substring(0, this.Message.IndexOf('\n'));
                }

                // The tooltip keeps the full message, wrapped into pieces of at most 120
                // characters.
                this.ToolTip = SplitMsg(logEntry.Msg, 120);
                this.Param = logEntry;
            }

            private static string SplitMsg(string msg, int chars)
            {
                List<string> msgs = new List<string>();
                // Each line is wrapped on its own and the pieces are joined with line feeds. A
                // line feed is added only after text already collected, so leading empty lines are
                // dropped while inner ones survive: "\na\n\nb" becomes "a\n\nb".
                foreach (string line in msg.Split('\n'))
                {
                    msgs.AddRange(SplitLine(line, chars));
                }

                string tooltip = string.Empty;
                foreach (string smsg in msgs)
                {
                    if (tooltip.Length > 0)
                        tooltip += "\n";
                    tooltip += smsg;
                }
                return tooltip;
            }
            private static string[] SplitLine(string msg, int chars)
            {
                // A line shorter than the limit returns unchanged. A line of exactly the limit is
                // also returned whole, because the loop runs only while more than the limit
                // remains.
                if (msg.Length < chars)
                {
                    return new string[] { msg };
                }

                string remaining = msg;

                var ret = new List<string>();

                while (remaining.Length > chars)
                {
                    // Breaks after the last space within the first chars characters, so the space
                    // stays with the left piece and is trimmed off there; with no space the line
                    // is cut hard at chars. For example, with chars 120 and a 250-character line
                    // whose last space in the first 120 is at index 110, the first piece is 111
                    // characters trimmed to 110 and 139 remain. If the first 120 of those hold no
                    // space, the next piece is 120 characters, and the final 19 are added after
                    // the loop.
                    int pos = remaining.Substring(0, chars).LastIndexOf(' ');

                    if (pos == -1)
                    {
                        pos = chars;
                    }
                    else
                    {
                        //空白文字を行頭に持ってこない。
                        pos++;
                    }

                    string subString = remaining.Substring(0, pos);

                    remaining = remaining.Substring(pos);

                    ret.Add(subString.TrimEnd());
                }

                if (remaining.Length > 0)
                {
                    ret.Add(remaining);
                }

                return ret.ToArray();
            }

            /// <summary>
            /// アイコンの情報を設定/取得します。
            /// </summary>
            public BitmapImage Icon
            {
                set;
                get;
            }
            /// <summary>
            /// ログレベルを設定/取得します。
            /// </summary>
            public string LogLevel
            {
                set;
                get;
            }
            /// <summary>
            /// 時間の情報を設定/取得します。
            /// </summary>
            public string Time
            {
                set;
                get;
            }
            /// <summary>
            /// メッセージの情報を設定/取得します。
            /// </summary>
            public string Message
            {
                set;
                get;
            }
            /// <summary>
            /// ツールチップの情報を設定/取得します。
            /// </summary>
            public string ToolTip
            {
                set;
                get;
            }
            /// <summary>
            /// パラメータを設定/取得します。
            /// </summary>
            public EcResources.Logger.LogEntry Param
            {
                set;
                get;
            }
        }
    }
}
