/*
 * Base class for the view models. It raises PropertyChanged without letting handler exceptions
 * reach the caller, offers a close request as both a command and an event, and carries common
 * state such as Visibility, CanClose and a disposing flag. Derived classes override the empty hook
 * methods to react to activation, refresh and device notifications. The string-array notification
 * overload fans out to the single-message overload.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

using EcCore;
using EcResources.Logger;

namespace EcViewModel
{
    /// <summary>
    /// プロパティの通知を行うビューモデルの基底クラスです。
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        #region M_Variables
        private ICommand n_closeCommand;
        /// <summary>
        /// Starts as Visible, which is value 0 of that enum, so a new view model is shown until
        /// told otherwise.
        /// </summary>
        private Visibility n_visibility;
        #endregion

        /// <summary>
        /// プロパティが変更した時にバインドされたビューに
        /// 通知するために呼び出された時発生するイベントです。
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Set by Dispose and by the finalizer so derived classes can tell that teardown has begun.
        /// Nothing in this class reads it.
        /// </summary>
        protected bool isDisposing = false;

        /// <summary>
        /// プロパティ変更の通知を行う
        /// </summary>
        /// <param name="propertyName">プロパティの名称</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the handler first means a subscriber leaving on another thread between the
            // check and the call cannot cause a call through null.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler == null)
            {
                return;
            }

            var e = new PropertyChangedEventArgs(propertyName);
            // Exceptions from any handler are caught and dropped, so a failing listener never
            // breaks the setter that raised the change. Handlers after the failing one in the list
            // are not called for that change.
            try
            {
                handler(this, e);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// ウィンドウを閉じる要求を行う時呼ばれるイベントをオーバライドして処理を行う
        /// </summary>
        public event EventHandler RequestClose;

        /// <summary>
        /// データ再読み込みを実行する
        /// </summary>
        public virtual void Refresh()
        {
            // An empty name tells bindings to re-read every property.
            OnPropertyChanged(String.Empty);
        }

        /// <summary>
        /// Closeコマンドを実行する時呼ばれます。
        /// 必要に応じてOnRequestCloseを呼ぶ関数です。
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                if (n_closeCommand == null)
                {
                    // Created once, on first read. It runs OnRequestClose, and whether it can run
                    // follows CanClose, which starts true.
                    n_closeCommand = new RelayCommand(param => this.OnRequestClose(), param => this.CanClose);
                }
                return n_closeCommand;
            }
        }

        /// <summary>
        /// RequestCloseイベントが発生したときに呼ばれます。
        /// ウィンドウやUserControlを動的に生成する場合に呼び出してください。
        /// </summary>
        protected void OnRequestClose()
        {
            // With no subscriber nothing happens, so a listener must subscribe for the request to
            // have any effect.
            EventHandler handler = this.RequestClose;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Closeメニューの有効/無効可能性を取得/設定する
        /// </summary>
        protected bool CanClose { get; set; }

        /// <summary>
        /// 名付けるボタンのTextを取得/設定する
        /// </summary>
        public virtual string DisplayName { get; protected set; }

        /// <summary>
        /// Visibility状況変更時発生する
        /// </summary>
        public Visibility Visibility
        {
            get
            {
                return n_visibility;
            }
            set
            {
                if (n_visibility != value)
                {
                    n_visibility = value;
                    OnPropertyChanged("Visibility");
                }
            }
        }

        /// <summary>
        /// 言語管理クラスのインスタンスを取得します。
        /// </summary>
        public EcResources.Language.EcLanguageManager LangMan
        {
            get
            {
                return EcResources.Language.EcLanguageManager.Instance;
            }
        }

        /// <summary>
        /// アイコン管理クラスのインスタンスを取得します。
        /// </summary>
        public EcResources.EcIconManager IconManager
        {
            get
            {
                return EcResources.EcIconManager.Instance;
            }
        }

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        protected ViewModelBase()
        {
            this.CanClose = true;
        }

        /// <summary>
        /// 指定されたプロパティ名がこのオブジェクトの有効なプロパティであることを確認する必要がある
        /// 
        /// 安全なコードの場合でもこのメソッドが呼び出されることを確認してください特定のパブリック
        /// データバインディングのために存在しないプロパティに依存しています
        /// </summary>
        /// <param name="propertyName">プロパティ名</param>
        [Conditional("DEBUG"), DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // Null or empty names are allowed because they mean all properties. The check runs
            // only in builds that define DEBUG.
            if (String.IsNullOrEmpty(propertyName))
            {
                return;
            }
            InternalError.Assert(TypeDescriptor.GetProperties(this)[propertyName] != null,/*NOLOCK*/"VerifyPropertyName: Invalid property name: " + propertyName);
        }

        /// <summary>
        /// ビュー側から通知された場合の処理を行う。
        /// </summary>
        public virtual void OnActivation()
        {
        }

        /// <summary>
        /// Refreshされた場合処理を行う。
        /// </summary>
        public virtual void OnRefresh()
        {
        }

        /// <summary>
        /// スレーブからの通知を受けた場合の処理を行う。
        /// </summary>
        /// <param name="code">通知コード</param>
        /// <param name="data">データ</param>
        /// <param name="msg">メッセージ</param>
        public virtual void OnGenericDeviceNotification(NotificationCode code, Object data, string msg)
        {
        }

        /// <summary>
        /// スレーブからの複数の通知を受けた場合の処理を行う。
        /// </summary>
        /// <param name="code">通知コード</param>
        /// <param name="data">データ</param>
        /// <param name="msgs">複数のメッセージ</param>
        public virtual void OnGenericDeviceNotification(NotificationCode code, Object data, string[] msgs)
        {
            // A null or empty array still produces one call with a null message, so the
            // single-message handler always runs at least once. The cast picks the single-message
            // overload; a bare null would fit both overloads.
            if (msgs == null || msgs.Length == 0)
            {
                OnGenericDeviceNotification(code, data, (string)null);
                return;
            }
            foreach (var msg in msgs)
            {
                OnGenericDeviceNotification(code, data, msg);
            }
        }

        /// <summary>
        /// ビューモデルのリソースの解放を行う
        /// </summary>
        public void Dispose()
        {
            // Dispose only runs OnDispose. Derived classes release their own resources there and
            // should call the base so isDisposing gets set.
            OnDispose();
        }

        /// <summary>
        /// ビューモデルの独自のリソースの解放を行う
        /// </summary>
        protected virtual void OnDispose()
        {
            this.isDisposing = true;
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~ViewModelBase()
        {
            // The finalizer only sets the flag; it does not call OnDispose.
            this.isDisposing = true;
        }
    }
}
