/*
 * Holds one bindable menu entry with its command, icon, text, tooltip, gesture text, check state
 * and child entries, and MenuItems links entries into a tree. Setters raise a change only when the
 * value actually differs, while IsEnabled and ShowIcon are computed on each read and raise nothing
 * themselves. Text and tooltip can come from the language manager by id, and OnLanguageSwitch
 * reloads them after a language change. Update walks the whole subtree and raises a named change
 * on every node, which lets bindings to computed properties re-read them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

using EcBase;
using EcResources;
using EcResources.Language;
using EcResources.ViewModel;

using EcViewModel.TreeVM;


/// <summary>
///     ビューモデルクラスを格納する名前空間です。
/// </summary>
namespace EcViewModel
{
    /// <summary>
    ///   メニュー情報を保持するビューモデルクラスです。
    /// </summary>
    public class MenuItemViewModel : ViewModelBase
    {
        #region M_Variables
        private ICommand n_command;
        private ICommand n_openCommand;
        private BitmapImage n_icon;
        private string n_menuText;
        private string n_toolTip;
        private string n_inputGestureText;
        private IList<MenuItemViewModel> n_menuItems;
        private int n_languageId;
        private bool n_isChecked;
        #endregion
        /// <summary>
        /// コマンドを設定/取得します。
        /// </summary>
        public ICommand Command
        {
            set
            {
                if (n_command != value)
                {
                    n_command = value;
                    OnPropertyChanged("Command");
                }
            }
            get
            {
                return n_command;
            }
        }

        /// <summary>
        /// コマンドを設定/取得します。
        /// </summary>
        public ICommand OpenCommand
        {
            set
            {
                if (n_openCommand != value)
                {
                    n_openCommand = value;
                    OnPropertyChanged("OpenCommand");
                }
            }
            get
            {
                return n_openCommand;
            }
        }

        /// <summary>
        /// セパレータを取得する。
        /// </summary>
        public static MenuItemViewModel Separator
        {
            get
            {
                // Each read builds a new instance, so separators are never shared between menus.
                // Its command can never execute, so IsEnabled is false.
                MenuItemViewModel ret = new MenuItemViewModel();
                ret.IsSeperator = true;
                ret.Command = new SeperatorCommand();

                return ret;
            }
        }

        /// <summary>
        /// 引数を設定します。
        /// </summary>
        public object Param { get; set; }

        /// <summary>
        /// 有効/無効を取得します。
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                // An entry without a command counts as enabled. Otherwise the result comes from
                // CanExecute with a null argument, not with Param. It is re-read only when a
                // change for IsEnabled, or for all properties, is raised.
                if (n_command == null)
                {
                    return true;
                }
                return n_command.CanExecute(null);
            }
        }

        /// <summary>
        /// メニューのアイコン情報を設定する。
        /// </summary>
        public string MenuIconFromRessources
        {
            set
            {
                // Write-only. It assigns Icon through the resource helper, so the usual Icon
                // change is raised. ShowIcon depends on the same field but raises no change of its
                // own.
                Icon = EcResources.EcResourcesHelper.GetBitmapImage(value);
            }
        }

        /// <summary>
        /// メニューアイコンを設定/取得します。
        /// </summary>
        public BitmapImage Icon
        {
            set
            {
                if (n_icon != value)
                {
                    n_icon = value;
                    OnPropertyChanged("Icon");
                }
            }
            get
            {
                return n_icon;
            }
        }

        /// <summary>
        /// メニューアイコンの表示/非表示を取得します。
        /// </summary>
        public bool ShowIcon
        {
            get
            {
                return n_icon != null;
            }
        }

        /// <summary>
        /// メニューテキストを設定/取得します。
        /// </summary>
        public string Text
        {
            set
            {
                if (n_menuText != value)
                {
                    n_menuText = value;
                    OnPropertyChanged("Text");
                }
            }
            get
            {
                // Null, empty or whitespace-only text falls back to FallbackText, so Text set to "
                // " returns FallbackText. FallbackText raises no change, so set it before binding
                // or raise Text afterwards.
                if (!String.IsNullOrWhiteSpace(n_menuText))
                {
                    return n_menuText;
                }
                return FallbackText;
            }
        }

        /// <summary>
        /// メニューテキストが未設定の時に使用するテキストを設定/取得します。
        /// </summary>
        public string FallbackText { get; set; }

        /// <summary>
        /// メニュー項目のツールチップを設定/取得します.
        /// </summary>
        public string ToolTip
        {
            set
            {
                if (n_toolTip != value)
                {
                    n_toolTip = value;
                    OnPropertyChanged("ToolTip");
                }
            }
            get
            {
                return n_toolTip;
            }
        }

        /// <summary>
        /// 入力ジェスチャーを設定/取得します。
        /// </summary>
        public string InputGestureText
        {
            set
            {
                if (n_inputGestureText != value)
                {
                    n_inputGestureText = value;
                    OnPropertyChanged("InputGestureText");
                }
            }
            get
            {
                return n_inputGestureText;
            }
        }

        /// <summary>
        /// 言語切り替え対象メニューの言語IDを設定/取得した時、
        /// EcLanguageManagerから言語情報を取得し、初期化する。
        /// </summary>
        public int LanguageId
        {
            set
            {
                // Every assignment, even of the same id, looks the id up again and pushes the text
                // and tooltip through their setters, which raise changes only for values that
                // differ. OnLanguageSwitch relies on this re-assignment.
                n_languageId = value;
                EcLanguageTextItem languageText = EcResources.Language.EcLanguageManager.Instance[n_languageId];
                Text = languageText.Text;
                ToolTip = languageText.Tooltip;
            }
            get
            {
                return n_languageId;
            }
        }

        /// <summary>
        /// メニュー項目がチェック可能かどうかを設定/取得します。
        /// </summary>
        public bool IsCheckable { get; set; }

        /// <summary>
        /// メニュー項目のチェック状態を設定/取得します。
        /// </summary>
        public bool IsChecked
        {
            set
            {
                if (n_isChecked != value)
                {
                    n_isChecked = value;
                    OnPropertyChanged("IsChecked");
                }
            }
            get
            {
                return n_isChecked;
            }
        }

        /// <summary>
        /// メニュー項目のサブメニューを設定/取得します。
        /// </summary>
        public IList<MenuItemViewModel> MenuItems
        {
            set
            {
                if (n_menuItems != value)
                {
                    n_menuItems = value;
                    OnPropertyChanged("MenuItems");
                }
            }
            get
            {
                return n_menuItems;
            }
        }

        /// <summary>
        /// メニュー項目がセパレータであることを取得します。
        /// </summary>
        public bool IsSeperator { get; set; }

        #region Constructor
        /// <summary>
        /// デフォルトコンストラクタです。
        /// </summary>
        public MenuItemViewModel()
        {
            // Starts with an empty child list so Update and bindings can enumerate MenuItems
            // without a null check. The setter accepts any list, and replacing the list raises
            // MenuItems.
            n_menuItems = new ObservableCollectionEx<MenuItemViewModel>();
        }
        #endregion

        /// <summary>
        /// 言語切り替え時、言語IDを指定している時、EcLanguageManagerから渡された
        /// 言語情報にしたがい、表示情報を適用する。
        /// </summary>
        public void OnLanguageSwitch()
        {
            // Id 0 marks an entry whose text was set directly, so it is left alone. Any other id
            // is assigned to itself to reload text and tooltip in the current language.
            if (n_languageId != 0)
            {
                LanguageId = n_languageId;
            }
        }

        /// <summary>
        /// 再帰的に<c>OnpropertyChanged</c>を呼び出す。
        /// </summary>
        /// <param name="propertyName">プロパティの名称</param>
        public void Update(string propertyName)
        {
            Update(this, propertyName);
        }

        /// <summary>
        ///  再帰的に<c>OnpropertyChanged</c>を呼び出す。
        /// </summary>
        /// <param name="menuItem">対象メニュー項目</param>
        /// <param name="propertyName">プロパティの名称</param>
        private void Update(MenuItemViewModel menuItem, string propertyName)
        {
            // Works depth first, parent before children. Every MenuItems list in the subtree must
            // be non-null, since enumerating null throws, and a cycle in the tree would recurse
            // without end.
            menuItem.OnPropertyChanged(propertyName);
            foreach (MenuItemViewModel subMenuItem in menuItem.MenuItems)
            {
                Update(subMenuItem, propertyName);
            }
        }

        /// <summary>
        /// セパレータボタン用のコマンドクラスです。
        /// </summary>
        public class SeperatorCommand : ICommand
        {
            /// <summary>
            /// コマンドが実行可能かどうかを取得する。
            /// </summary>
            /// <param name="parameter">引数</param>
            /// <returns>常にfalse</returns>
            public bool CanExecute(object parameter)
            {
                // Always false, so a separator's IsEnabled is always false and WPF never invokes
                // it.
                return false;
            }

            /// <summary>
            /// 可能性チェック状態変更イベントを取得/設定します。
            /// </summary>
            public event EventHandler CanExecuteChanged
            {
                // Forwards subscriptions to CommandManager.RequerySuggested, which WPF raises when
                // it re-evaluates command states. That event keeps only weak references, so
                // subscribers must be held alive elsewhere.
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }

            /// <summary>
            /// 実行
            /// </summary>
            /// <param name="parameter">引数</param>
            public void Execute(object parameter)
            {
            }
        }
    }
}
