/*
 * Wraps a delegate pair as a WPF command. Execute calls the action and CanExecute calls the
 * optional predicate. Changes in availability are announced through CommandManager rather than by
 * the command itself.
 */
using System;

using System.Windows.Input;

namespace EcViewModel
{
    /// <summary>
    /// 渡された処理を実行するコマンドクラスです。
    /// </summary>
    public class RelayCommand : ICommand
    {
        #region Fields
        private readonly Action<object> _EXECUTE;
        private readonly Predicate<object> _CAN_EXECUTE;

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        /// <param name="execute">実行する処理</param>
        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        /// <param name="execute">実行する処理</param>
        /// <param name="canExecute">実行可能かどうかを判定する処理</param>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            if (execute == null)
            {
                // Only the action is required. A null predicate means the command can always run.
                throw new ArgumentNullException("execute");
            }
            _EXECUTE = execute;
            _CAN_EXECUTE = canExecute;
        }
        #endregion // Constructors

        #region ICommand Members

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return _CAN_EXECUTE == null ? true : _CAN_EXECUTE(parameter);
        }

        /// <summary>
        /// WPF raises RequerySuggested on its own, so a predicate that depends on view-model state
        /// is re-read without any call here. CommandManager.InvalidateRequerySuggested forces a
        /// re-query.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            _EXECUTE(parameter);
        }
        #endregion // ICommand Members
    }
}
