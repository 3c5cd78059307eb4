/*
 * Holds the main dialog view model's bindable state: tree and topology selection, title and
 * status-bar text built from language and OEM resources, visibility switches, and edit-mode flags
 * mirrored into menu items and the selected slave's sub-view-models. Many getters treat the first
 * child of IoDevicesVm as the master and its children as the slaves. Setters for the master's name
 * and description push values to that master while keeping ConfigurationChanged unchanged.
 * Delegate slots and static fields carry diagnose-mode communication and state supplied from
 * outside. Two switch tables map engine and core error enums to LogMsg codes, with MSG4201 as the
 * fallback that EniEngineErrorHandler treats as "no specific message".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using EcBase;
using EcCore;
using EcResources;
using EcResources.Language;
using EcResources.Logger;
using EcViewModel.ItemVM;
using EcViewModel.TreeVM;
using EcViewPlugin;
using Microsoft.Win32;

// ReSharper disable ExplicitCallerInfoArgument

namespace EcViewModel
{
///
//   メインダイアログの画面モデル
/// 
   public partial class MainDialogViewModel : ViewModelBase
   {
      #region プロパティー
      //_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_
      public DeviceViewModel SelectedDeviceTreeNode
      {
         // All selection properties share n_selectedTreeNode. This getter returns null whenever
         // the selection is a slave or MDP slot rather than a device.
         get { return n_selectedTreeNode as DeviceViewModel; }
         // The same value goes into all three selection fields so the wider selection views stay
         // consistent. Only this property's own name is notified; the other selection properties
         // get no change event here.
         set
         {
            n_selectedTreeNode = value;
            n_selectedTreeDeviceAndSlaveNode = value;
            n_selectedTreeDeviceAndSlaveAndMdpNode = value;
            OnPropertyChanged("SelectedDeviceTreeNode");
         }
      }

      /// <summary>
      /// Shares the three selection fields with the device setter, so selecting a slot replaces any
      /// selected device.
      /// </summary>
      public MdpSlotViewModel SelectedMdpSlotTreeNode
      {
          get { return n_selectedTreeNode as MdpSlotViewModel; }
          set
          {
              n_selectedTreeNode = value;
              n_selectedTreeDeviceAndSlaveNode = value;
              n_selectedTreeDeviceAndSlaveAndMdpNode = value;
              OnPropertyChanged("SelectedMdpSlotTreeNode");
          }
      }

      public DeviceViewModel SelectedDeviceTreeNodeRecursive
      {
         // Resolves the device behind the selection: the device itself, else the selected slave's
         // device, else the device of the slot's parent slave. It returns null when nothing of
         // these kinds is selected.
         get
         {
            if (SelectedDeviceTreeNode != null)
            {
               return SelectedDeviceTreeNode;
            }
            else if (SelectedSlaveTreeNode != null)
            {
                  return SelectedSlaveTreeNode.DeviceVm;
            }
            else if (SelectedMdpSlotTreeNode != null)
            {
                return SelectedMdpSlotTreeNode.ParentVm.DeviceVm;
            }
            return null;
         }
      }

      /// <summary>
      /// ツリーデータ
      /// </summary>
      /// <use at="MainDialog.xaml"/> TreeViewControl
      public System.Collections.ObjectModel.ObservableCollection<TreeViewSubItemViewModel> TreeViewModelCollection
      {
         get
         {
            // 28.MdtmAディスプレイ切り替わり対策
            int oldCount = 0;
            // Counts the master's children; 0 when there is no root or the first root is null.
            if (IoDevicesVm.Children.Count > 0 && IoDevicesVm.Children[0] != null)
            {
               oldCount = IoDevicesVm.Children[0].Children.ToList().Count;
            }
            // Reading the collection can raise TreeViewUpdated. This happens only when a handler
            // is subscribed, a master exists and the child count differs from the last count seen.
            // Example: last count 3, now 4 fires the event once and stores 4; the next read with 4
            // fires nothing. Without a handler the stored count is not updated, so the change is
            // reported on a later read.
            if (TreeViewUpdated != null && TopMaster != null)
            {
               if (n_lastTreeCount != oldCount)
               {
                  n_lastTreeCount = oldCount;
                  TreeViewUpdated(this, new EventArgs());
               }
            }

            return IoDevicesVm.Children;
         }
      }

      /// <summary>
      /// トポロジツリーデータ
      /// </summary>
      public TreeVM.TopologyViewModel TopologyRootItem
      {
         get { return n_topologyRootItem; }
         set
         {
            // Skipping an identical reference avoids a redundant change notification.
            if (value == n_topologyRootItem)
            {
               return;
            }
            n_topologyRootItem = value;
            OnPropertyChanged("TopologyRootItem");
         }
      }

      /// <summary>
      /// トポロジのデータ
      /// </summary>
      /// <use at="MainDialog.xaml"/> TopologyAreaControl
      public EcViewPluginTopologyControl.Device TopologySelectedItem
      {
         get { return n_topologySelectedItem; }
         set 
         { 
            if (value == n_topologySelectedItem)
            {
               return;
            }
            // The new item is always stored. Only a TopologyViewModel with a non-null Param moves
            // the tree selection and raises the change notification; any other item is stored
            // without notifying.
            n_topologySelectedItem = value;

            if(n_topologySelectedItem != null)
            {
               if(n_topologySelectedItem is TopologyViewModel)
               {
                  var node = ((TopologyViewModel) n_topologySelectedItem).Param;
                  if(node != null)
                  {
                     this.SelectedTreeNode = node;
                     OnPropertyChanged("TopologySelectedItem");
                  }
               }
            }
         }
      }

      /// <summary>
      /// エキスパートモードON/OFF
      /// </summary>
      public bool IsExpertModeOn
      {
         get { return n_expertModeOn; }
         set
         {
            if(n_expertModeOn == value)
            {
               return;
            }
            n_expertModeOn = value;

            // Toggling expert mode changes which workspaces exist, so they are rebuilt before
            // bindings are told. The ExpertMode label text is notified as well because it is
            // derived from the same field.
            UpdateAvailWorkspaces();  // ワークスペース増減
            this.OnPropertyChanged("IsExpertModeOn");
            this.OnPropertyChanged("ExpertMode");

            // The menu item may not exist yet. When present, its check mark is kept in step with
            // the flag.
            if(n_expertModeMenuItem != null)
            {
               n_expertModeMenuItem.IsChecked = n_expertModeOn;
            }
         }
      }

      /// <summary>
      /// 設定モードON/OFF
      /// </summary>
      public bool IsConfigurationModeOn
      {
         // Derived from n_currOpMode with no notification of its own; the CurrOpMode setter raises
         // only "CurrOpMode".
         get { return n_currOpMode == OperationMode.EConfig; }
      }

      /// <summary>
      /// 診断モードON/OFF
      /// </summary>
      public bool IsDiagnosisModeOn
      {
         // True only for EDiagnose; every other mode reads false here.
         get { return n_currOpMode == OperationMode.EDiagnose; }
      }

      /// <summary>
      /// PDOエディット表示ON/OFF
      /// </summary>
      public bool IsPDOMappingEditOn
      {
         // The flag is mirrored to the menu check mark and to the "Pdos" sub-view-model of the
         // currently selected slave, which is cast to CfgPdoViewModel. Slaves selected later are
         // not updated by this setter.
         get { return n_isPDOMappingEditOn; }
         set 
         { 
            if(n_isPDOMappingEditOn == value)
            {
               return;
            }
            n_isPDOMappingEditOn = value;
            this.OnPropertyChanged("IsPDOMappingEditOn");

            if(n_enablePDOMappingEditMenuItem != null)
            {
               n_enablePDOMappingEditMenuItem.IsChecked = n_isPDOMappingEditOn;
            }

            if(SelectedSlaveTreeNode != null && SelectedSlaveTreeNode.ViewModels["Pdos"] != null)
            {
               ((CfgPdoViewModel) SelectedSlaveTreeNode.ViewModels["Pdos"]).IsPDOMappingEditOn = value;
            }
         }
      }

      /// <summary>
      /// 変数編集表示ON/OFF
      /// </summary>
      public bool IsVariablesEditOn
      {
         // Works like IsPDOMappingEditOn, but pushes the flag into the selected slave's
         // "Variables" entry as a VariablesPdoListViewModel.
         get { return n_isVariablesEditOn; }
         set 
         { 
            if(n_isVariablesEditOn == value)
            {
               return;
            }
            n_isVariablesEditOn = value;
            this.OnPropertyChanged("IsVariablesEditOn");

            if(n_enableVariablesEditMenuItem != null)
            {
               n_enableVariablesEditMenuItem.IsChecked = n_isVariablesEditOn;
            }

            if(SelectedSlaveTreeNode != null && SelectedSlaveTreeNode.ViewModels["Variables"] != null) 
            { 
               ((VariablesPdoListViewModel) SelectedSlaveTreeNode.ViewModels["Variables"]).IsVariablesEditOn = value; 
            }
         }
      }

      /// <summary>
      /// 初期化編集表示ON/OFF
      /// </summary>
      public bool IsInitCommandsEditOn
      {
         // Works like IsPDOMappingEditOn, but pushes the flag into the selected slave's "InitCmds"
         // entry as an InitCmdsViewModel.
         get { return n_isInitCommandsEditOn; }
         set 
         { 
            if(n_isInitCommandsEditOn == value)
            {
               return;
            }
            n_isInitCommandsEditOn = value;
            this.OnPropertyChanged("IsInitCommandsEditOn");

            if(n_enableInitCommandsEditMenuItem != null)
            {
               n_enableInitCommandsEditMenuItem.IsChecked = n_isInitCommandsEditOn;
            }

            if(SelectedSlaveTreeNode != null && SelectedSlaveTreeNode.ViewModels["InitCmds"] != null) 
            { 
               ((InitCmdsViewModel)SelectedSlaveTreeNode.ViewModels["InitCmds"]).IsInitCommandsEditOn = value;
            }
         }
      }

      /// <summary>
      /// 最近使用したファイルリスト
      /// </summary>
      public List<String> RecentFiles { get; set; }

      /// <summary>
      /// 開発者オプション（非公開）: enableEniBuilder
      /// </summary>
      public bool EnableEniBuilderSupport { get; set; }

      /// <summary>
      /// 開発者オプション（非公開）: dontRestrictEsi2Fcom
      /// </summary>
      public bool EnableEsi2CSupport { get; set; }

      /// <summary>
      /// 開発者オプション（非公開）: EnableAdmin
      /// </summary>
      public bool EnableAdminMode { get; set; }

      /// <summary>
      ///  終了時にリサイズを強制して再描画を行うフラグ
      /// </summary>
      public bool ForceRepaint { get; set; }

      /// <summary>
      /// アプリケーション終了時のエラー値
      /// </summary>
      /// <value>
      /// -1: ENIファイルが指摘されていません。
      ///  0: アプリケーションが正常に終了しました
      ///  3: 修正したが保存しなかった
      /// 10: ENIファイルが無効です。
      /// </value>
      public int ApplicationExitCode { get; set; }

      /// <summary>
      /// 保存しないで閉じるかどうか
      /// </summary>
      private bool DiscardAndExit { get; set; }

      /// <summary>
      /// 保存しから閉じるかどうか
      /// </summary>
      private bool SaveAndExit { get; set; }

      /// <summary>
      /// 指摘されたファイル名を取得します。
      /// </summary>
      public String CurrentFilename
      {
         // Passes straight through to IoDevicesVm, so it can be null or empty when no file has
         // been opened or saved.
         get { return IoDevicesVm.CurrentFilename; }
      }

      /// <summary>
      /// マスターもしくはスレーブノードからその親となるマスター情報を取得する
      /// </summary>
      /// <param name="node">検索対象のノード</param>
      /// <returns>マスター情報</returns>
      private DeviceViewModel FindDeviceByNode(TreeViewSubItemViewModel node)
      {
         // Walks up the Parent chain from node and returns the first DeviceViewModel, or the node
         // itself if it already is one. Example: for a slave whose parent is a device, the first
         // step returns that device. It returns null when no ancestor is a device or node is null.
         TreeViewItemViewModel p = node;
         var device = p as DeviceViewModel;
         while (device == null)
         {
            if (p == null)
            {
               break;
            }
            p = p.Parent;
            device = p as DeviceViewModel;
         }
         return device;
      }

      /// <summary>
      /// タイトルバーに表示する文字列
      /// </summary>
      public String CurrentOpenFile
      {
         get
         {
            // The OEM "WindowTitle" entry is the format string. A null or empty filename is shown
            // as "--".
            return string.Format(EcResources.EcOemDataManager.Instance["WindowTitle"],
               (IoDevicesVm.CurrentFilename != "" && IoDevicesVm.CurrentFilename != null) ? IoDevicesVm.CurrentFilename : "--");
         }
      }

      /// <summary>
      /// 現在の動作モードを取得します
      /// </summary>
      public String CurrentOperationMode
      {
         get
         {
            // Combines language entry 300 with entry 301 for EConfig. Every other mode, not only
            // EDiagnose, uses entry 302.
            return LangMan[300].Text + " " + (n_currOpMode == OperationMode.EConfig ? LangMan[301].Text : LangMan[302].Text);
         }
      }

      /// <summary>
      /// ステータスバーアイコン
      /// </summary>
      public BitmapImage CurrentStatusIconLeft
      {
         get{ return n_currentStatusIconLeft; }
         set
         {
            // Notifies only on a real change, so setting the same image again does not redraw the
            // status bar.
            if (n_currentStatusIconLeft != value)
            {
               n_currentStatusIconLeft = value;
               this.OnPropertyChanged("CurrentStatusIconLeft");
            }
         }
      }
      public BitmapImage CurrentStatusIconRight
      {
         get { return n_currentStatusIconRight; }
         set
         {
            if (n_currentStatusIconRight != value)
            {
               n_currentStatusIconRight = value;
               this.OnPropertyChanged("CurrentStatusIconRight");
            }
         }
      }
      /// <summary>
      /// 動作モードを取得・設定
      /// </summary>
      public OperationMode CurrOpMode
      {
         get { return n_currOpMode; }
         set
         {
            // Changing the mode raises only "CurrOpMode"; IsConfigurationModeOn, IsDiagnosisModeOn
            // and CurrentOperationMode are not notified here.
            if (n_currOpMode != value)
            {
               n_currOpMode = value;
               this.OnPropertyChanged("CurrOpMode");
            }
         }
      }

      /// <summary>
      /// ウェルカム画面の情報
      /// </summary>
      public WelcomePageViewModel WelcomePage
      {
          // Created on first read with this view model as owner; later reads return the same
          // instance.
          get { return n_welcomePageViewModel ?? (n_welcomePageViewModel = new WelcomePageViewModel(this)); }
      }

      /// <summary>
      /// エキスパートモード表示
      /// </summary>
      public String ExpertMode
      {
         get
         {
            // Language entry 303 is shown when expert mode is on and entry 326 when it is off.
            // This text is refreshed through the notification raised by IsExpertModeOn.
            if (n_expertModeOn)
            {
               return LangMan[303].Text;
            }
            else
            {
               return LangMan[326].Text;
            }
         }
      }

      /// <summary>
      /// 上段バーに表示するマスター数
      /// </summary>
      public String NumberOfMasters
      {
         // A language label, a space, then the current count; n_numberOfMasters is not changed
         // here.
         get { return LangMan[304].Text + " " + n_numberOfMasters; }
      }

      /// <summary>
      /// 上段バーに表示するスレーブ数
      /// </summary>
      public String NumberOfSlaves
      {
         // Built the same way as NumberOfMasters from language entry 305 and n_numberOfSlaves.
         get { return LangMan[305].Text + " " + n_numberOfSlaves; }
      }

      /// <summary>
      /// ENIファイルが保存されている時のスレーブ数
      /// </summary>
      public static uint NumberOfSlavesInConfig
      {
         // Static, so every instance of this view model reads the same value.
         get { return n_numberOfSlavesInConfig; }
      }

      /// <summary>
      ///  ダイアログモードかどうかの取得/設定
      ///  ※ ウィンドウ表示変更と連動して再描画も行う
      /// </summary>
      public bool IsDialogMode
      {
         get { return n_dialogMode; }
         set
         {
            if (value == n_dialogMode)
            {
               return;
            }
            // Dialog mode hides the menu, status bar, log window and quick-info window, and
            // leaving it shows them again.
            n_dialogMode = value;         // フラグ更新
            IsMenuVisible = !value;       // メニュー
            IsStatusBarVisible = !value;  // ステータスバー
            IsLogWinVisible = !value;     // ログウィンドウ
            IsShortInfoWinVisible = !value;// クイック情報ウィンドウ
            // Most of the visibility setters above raise no change event of their own, so an empty
            // property name is used to refresh every binding at once.
            OnPropertyChanged("");        // 再描画
         }
      }

      /// <summary>
      /// ステータスバー表示用プロパティのBool値
      /// </summary>
      public bool IsStatusBarVisible
      {
         get { return n_statusBarVisible; }
         set
         {
            // Raises "StatusBarVisibility" rather than its own name, because the view binds to the
            // derived Visibility value.
            n_statusBarVisible = value;
            OnPropertyChanged("StatusBarVisibility");
         }
      }

      /// <summary>
      /// ステータスバー表示プロパティ
      /// </summary>
      public Visibility StatusBarVisibility
      {
         get
         {
            return n_statusBarVisible ? Visibility.Visible : Visibility.Collapsed;
         }
      }

      /// <summary>
      /// メニュー表示用プロパティのBool値
      /// </summary>
      public bool IsMenuVisible
      {
         // Has no backing field: the state lives in the menu view model's Visibility, and anything
         // other than Visible reads as false.
         get { return _MENU.Visibility == Visibility.Visible; }
         set { _MENU.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
      }

      /// <summary>
      /// ログウィンドウ表示用プロパティのBool値
      /// </summary>
      public bool IsLogWinVisible
      {
         // State lives in the message window view model's Visibility; the setter raises no change
         // event here.
         get { return _MSG_WINDOW_VIEWMODEL.Visibility == Visibility.Visible; }
         set { _MSG_WINDOW_VIEWMODEL.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
      }

      /// <summary>
      /// クイック情報ウィンドウ表示用プロパティのBool値
      /// </summary>
      public bool IsShortInfoWinVisible
      {
          // State lives in the quick-info window view model's Visibility; the setter raises no
          // change event here.
          get { return _SHORT_INFO_WINDOW_VIEWMODEL.Visibility == Visibility.Visible; }
          set { _SHORT_INFO_WINDOW_VIEWMODEL.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
      }

      /// <summary>
      /// 現在使用しているログレベルを取得もしくは設定します。
      /// </summary>
      public LogLevel CurrentLogLevel
      {
         get { return n_currentLogLevel; }
         set
         {
            // On a change, each log-level menu item's Param is cast to LogLevel and only the
            // matching item stays checked, giving radio-button behaviour. The logger is then
            // switched to the new level.
            if (n_currentLogLevel != value)
            {
               n_currentLogLevel = value;

               if(n_logLevelMenuItem != null )
               {
                  foreach(var v in n_logLevelMenuItem.MenuItems)
                  {
                     var lvl = (LogLevel)v.Param;
                     v.IsChecked = (lvl == n_currentLogLevel);
                  }
               }

               Logger.SetLogLevel(n_currentLogLevel);
            }
         }
      }

      /// <summary>
      /// ワークスペースリスト
      /// </summary>
      public System.Collections.ObjectModel.ObservableCollection<WorkspaceViewModel> Workspaces
      {
          get { return _WORKSPACES; }
      }

      public MessageWindowViewModel MessageWindowViewModel
      {
         get { return _MSG_WINDOW_VIEWMODEL; }
      }

      public ShortInfoWindowViewModel ShortInfoWindowViewModel
      {
          get { return _SHORT_INFO_WINDOW_VIEWMODEL; }
      }

      public ToolBarViewModel ToolBar
      {
          get { return _TOOL_BAR_VIEWMODEL; }
      }

      public Theme CurrentTheme
      {
         get { return n_currentTheme; }
      }

      /// <summary>
      /// メニューを取得します。
      /// </summary>
      public MenuItemViewModel Menu
      {
         get { return _MENU; }
      }

      /// <summary>
      /// ツリースタイルを取得します。
      /// </summary>
      public System.Collections.ObjectModel.ObservableCollection<TreeStyleViewModel> TreeStyles
      {
         get { return _TREE_STYLES; }
      }

      /// <summary>
      /// デバイスツリー表示用プロパティの値
      /// </summary>
      public Visibility IsTreeViewVisible
      {
         get
         {
            // The tree and topology views are shown as alternatives: the topology style collapses
            // the tree, and every other style shows it.
            if (this.n_currentTreeStyle == ETreeStyle.ETopoMode)
            {
               return Visibility.Collapsed;
            }
            else
            {
               return Visibility.Visible;
            }
         }
      }

      /// <summary>
      /// トポロジツリー表示用プロパティの値
      /// </summary>
      public Visibility IsTopologyViewVisible
      {
         get
         {
            // Always the opposite of IsTreeViewVisible, so exactly one of the two views is
            // visible.
            if (this.n_currentTreeStyle == ETreeStyle.ETopoMode)
            {
               return Visibility.Visible;
            }
            else
            {
               return Visibility.Collapsed;
            }
         }
      }

      /// <summary>
      /// アプリインスタンスを取得します。
      /// </summary>
      public EcAppInstance AppInstance { get { return _APP_INSTANCE; } }

      /// <summary>
      /// アプリケーションに添付して起動した時にログを表示するかどうかの取得/設定
      /// </summary>
      public MemoryLogger MemoryLogger { get; private set; }

      /// <summary>
      /// アプリケーションがログファイルに書き込む時に使用する
      /// </summary>
      public FileLogger LogFileLogger { get; private set; }

      /// <summary>
      /// ログマネージャを取得します。
      /// </summary>
      public LogManager Logger { get; private set; }

      /// <summary>
      /// IOデバイスビューモデルを取得します。
      /// </summary>
      public IoDevicesViewModel IoDevicesVm
      {
         get { return _IO_DEVICES_VIEWMODEL; }
      }

      /// <summary>
      /// プラグイン管理クラスを取得します。
      /// </summary>
      public PluginManager PluginManager
      {
         get { return _PLUGIN_MANAGER; }
      }

      /// <summary>
      /// マスターデバイスを取得します。
      /// </summary>
      public DeviceViewModel TopMaster
      {
         get
         {
            // The first root child is taken as the master and cast to DeviceViewModel. The result
            // is null when the model or its children are missing or empty.
            if (this.IoDevicesVm != null &&
               this.IoDevicesVm.Children != null && this.IoDevicesVm.Children.Count > 0)
            {
               return (DeviceViewModel)this.IoDevicesVm.Children[0];
            }
            else
            {
               return null;
            }
         }

      }

      /// <summary>
      /// スレーブデバイスリストを取得します。
      /// </summary>
      public ObservableCollectionEx<TreeViewSubItemViewModel> TopSlaves
      {
         get
         {
            // Returns the master's child collection itself, so changes to it change the model.
            // When no master exists, a fresh empty collection is returned, and items added to it
            // are not kept anywhere.
            if (this.IoDevicesVm != null &&
               this.IoDevicesVm.Children != null && this.IoDevicesVm.Children.Count > 0 &&
               this.IoDevicesVm.Children[0].Children != null)
            {
               return this.IoDevicesVm.Children[0].Children;
            }
            else
            {
               return new ObservableCollectionEx<TreeViewSubItemViewModel>();
            }
         }
      }

      /// <summary>
      /// TUnusedSlaveが存在しているのか、こうでないのか
      /// </summary>
      public bool IsUnusedSlaveNotExist
      {
         get
         {
            // True only when at least one slave exists and no slave has AxisNo 0. Each child is
            // cast to SlaveViewModel. Example: axis numbers [1, 2, 0] stop at index 2 and give
            // false; with no master or no slaves the result is also false.
            var flag = true;
            if (this.IoDevicesVm != null &&
               this.IoDevicesVm.Children != null && this.IoDevicesVm.Children.Count > 0 &&
               this.IoDevicesVm.Children[0].Children != null && this.IoDevicesVm.Children[0].Children.Count > 0)
            {
               for (int i = 0; i < this.IoDevicesVm.Children[0].Children.Count; i++)
               {
                  if (((SlaveViewModel)this.IoDevicesVm.Children[0].Children[i]).AxisNo == 0)
                  {
                     flag = false;
                     break;
                  }
               }
            }
            else
            {
               flag = false;
            }
            return flag;
         }
      }

      /// <summary>
      /// EL9800、ELO900、EL5061-0010で使用している軸リストを格納している
      /// </summary>
      public List<int> UsedAxisList { get; set; }

      /// <summary>
      /// リビジョンチェック情報
      /// </summary>
      public RevisionCheck CmiRevisionCheck
      {
         get { return cmiRevisionCheck; }
         set
         {
            // On a real change, bindings are notified and all revision checks are re-initialized
            // against the new information.
            if (cmiRevisionCheck == value)
            {
               return;
            }
            cmiRevisionCheck = value;
            OnPropertyChanged("CmiRevisionCheck");
            InitAllRevCheck();
         }
      }
      #endregion プロパティー

      #region Properties
      /// <summary>
      ///  マスターのデバイス名
      /// </summary>
      public string MasterName
      {
         get { return masterName; }
         set
         {
            // The value is stored even when there is no master. LoadConfiguration's finally block
            // later copies MasterName into the master's display name.
            if (masterName == value)
            {
               return;
            }
            masterName = value;
            if (TopMaster != null)
            {
               // The changed flag is saved and restored around the display-name and text updates,
               // so renaming the master through this property does not mark the project as
               // modified.
               bool currentConfigurationChanged = this.IoDevicesVm.ConfigurationChanged;
               TopMaster.DispDeviceName = value;

               // The tree text is the name followed by the master's ConnectedString.
               TopMaster.Text = value + TopMaster.ConnectedString;

               this.IoDevicesVm.ConfigurationChanged = currentConfigurationChanged;

               if (TreeViewUpdated != null && TopMaster != null)
               {
                  TreeViewUpdated(this, new EventArgs());
               }
            }
         }
      }

      /// <summary>
      ///  マスターの説明
      /// </summary>
      public string MasterDescription
      {
         get
         {
            return masterDescription;
         }
         set
         {
            if (masterDescription == value)
            {
               return;
            }
            masterDescription = value;
            if (TopMaster != null)
            {
               // The description goes to both the system device name and the Emi description, with
               // the changed flag preserved as in MasterName. No change notification is raised.
               bool currentConfigurationChanged = this.IoDevicesVm.ConfigurationChanged;
               TopMaster.SystemDeviceName = value;
               TopMaster.Device.Emi.Description = value;
               this.IoDevicesVm.ConfigurationChanged = currentConfigurationChanged;
            }
         }
      }

      /// <summary>
      /// 新しいスレーブを追加中かどうか
      /// </summary>
      public bool IsDuringCreateNewSlave { get; set; }

      /// <summary>
      /// マスターCMIがENIファイルから取得したサイクルタイム
      /// </summary>
      public uint MasterCycleTimeInCMI
      {
         get { return masterCycleTimeInCMI; }
         set
         {
            // There is no equality check, so every assignment is forwarded to the master when one
            // exists.
            masterCycleTimeInCMI = value;
            if (TopMaster != null)
            {
               TopMaster.MasterCycleTime = value;
            }
         }
      }

      /// <summary>
      /// エンコーダ0/1を指定できるようにするか
      /// </summary>
      public bool IsEnablePIDSX_ENG { get; set; }

      /// <summary>
      /// ノードアドレス識別はフォローの設定からかどうか
      /// </summary>
      public bool IsSlaveForNodeAddressDiscriminationIsFollowSetting { get; set; }
      

      /// <summary>
      /// 軸の種類情報を格納しておくリスト
      /// </summary>
      public List<TAxisKindData> AxisIsEncorderList { get; set; }
      #endregion Properties

      #region 診断モード用のプロパティ・クラスフィールド
      #region プロパティ
      /// <summary>
      /// Mewtocol経由でスレーブとcoeデータを取得するデリゲート
      /// </summary>
      public MewtocolGetSlaveAndCoeDelegate DelegateGetSlaveAndCoeFile { get; set; }

      /// <summary>
      /// Mewtocol経由でスレーブデータだけを取得するデリゲート
      /// </summary>
      public MewtocolGetOnlySlaveDelegate DelegateGetOnlySlave { get; set; }

      /// <summary>
      /// Mewtocol経由でマスターとの通信を開始するデリゲート
      /// </summary>
      public MewComOnlineDelegate DelegateMewComOnline { get; set; }

      /// <summary>
      /// Mewtocol経由でマスターとの通信を終了するデリゲート
      /// </summary>
      public MewComCloseDelegate DelegateMewComClose { get; set; }
      /// <summary>
      /// Mewtocol経由でマスターとの通信を終了する(ステータスだけのオンライン時で使用する)デリゲート
      /// </summary>
      public MewComCloseOnlyStatusDelegate DelegateMewComCloseOnlyStatus { get; set; }

      /// <summary>
      /// NADファイル書込みフローウィザードから通信中かチェック
      /// </summary>
      public CheckIsCommunicatingToolCommForEcDiagnosisModeDelegate DelegateCheckIsCommunicatingToolCommForEcDiagnosisMode { get; set; }

      /// <summary>
      /// 診断モードで開始前に通信状態をチェックする
      /// </summary>
      public EcDiagnosisModePreCheckDelegate DelegateEcDiagnosisModePreCheck { get; set; }

      /// <summary>
      /// 診断モード開始
      /// </summary>
      public EcDiagnosisModeStartDelegate DelegateEcDiagnosisModeStart { get; set; }

      /// <summary>
      /// 診断モード終了
      /// </summary>
      public EcDiagnosisModeCloseDelegate DelegateEcDiagnosisModeClose { get; set; }

      /// <summary>
      /// 診断モードでの10秒ハンドシェイクチェック
      /// </summary>
      public EcDiagnosisModeHandShakeCheckDelegate DelegateEcDiagnosisModeHandShakeCheck { get; set; }

      /// <summary>
      /// 診断モードでのESM　Notification取得
      /// </summary>
      public EcDiagnosisModeGetEsmNotificationDelegate DelegateEcDiagnosisModeGetEsmNotification { get; set; }

      /// <summary>
      /// スレーブ ENI取得
      /// </summary>
      public GetEcENIDelegate DelegateGetEcENI { get; set; }

      /// <summary>
      /// 診断モードでのCOE情報取得
      /// </summary>
      public GetEcCOEDelegate DelegateGetEcCOE { get; set; }

      /// <summary>
      /// 診断モードでのESMファイル情報取得
      /// </summary>
      public GetEcESMDelegate DelegateGetEcESM { get; set; }

      /// <summary>
      /// 診断モードでのESC情報取得
      /// </summary>
      public GetEcESCDelegate DelegateGetEcESC { get; set; }

      /// <summary>
      /// 診断モードでのポートステータス情報取得
      /// </summary>
      public GetEcPortStatusDelegate DelegateGetEcPortStatus { get; set; }

      /// <summary>
      /// 不揮発アクセスデリゲート
      /// </summary>
      public GetEcEEPROMDelegate DelegateGetEcEEPROM { get; set; }

      /// <summary>
      /// マスタ情報取得
      /// </summary>
      public GetEcMasterInformationDelegate DelegateGetEcMasterInformation { get; set; }

      /// <summary>
      /// スレーブへCOE情報をダウンロードする
      /// </summary>
      public WriteEcCOEDelegate DelegateWriteEcCOE { get; set; }

      /// <summary>
      /// スレーブへESMファイル情報をダウンロードする
      /// </summary>
      public WriteEcESMDelegate DelegateWriteEcESM { get; set; }

      /// <summary>
      /// スレーブへESC情報をダウンロードする
      /// </summary>
      public WriteEcESCDelegate DelegateWriteEcESC { get; set; }

      /// <summary>
      /// 不揮発ライトデリゲート
      /// </summary>
      public WriteEcEEPROMDelegate DelegateWriteEcEEPROM { get; set; }

      /// <summary>
      /// マスターへVariables　UMをアップロードする
      /// </summary>
      public WriteEcVariablesUmDelegate DelegateWriteEcVariablesUm { get; set; }

      /// <summary>
      /// マスターへVariables　UMからの値取得
      /// </summary>
      public GetUmValueDelegate DelegateGetUmValue { get; set; }

      /// <summary>
      /// マスターへVariables　UMからの値取得
      /// DO物理I/O area及びDI物理I/O areaのみのフレーム取得
      /// </summary>
      public GetUmValue2AreaDelegate DelegateGetUmValue2Area { get; set; }

      /// <summary>
      /// マスターへダイアグメッセージカウンタをクリアする
      /// </summary>
      public ExecuteErrorCounterClearDelegate DelegateExecuteErrorCounterClear { get; set; }

      /// <summary>
      /// 周辺機器IDリードデリゲート
      /// </summary>
      public GetEcExidDelegate DelegateGetEcExid { get; set; }

      /// <summary>
      /// マスターからスレーブに対するNADファイル書込み用デリゲート
      /// </summary>
      public SaveEcNadFileForEcDelegate DelegateSaveEcNadFileForEc { get; set; }

      /// <summary>
      /// Slot for loading a NAD file, assigned from outside this view model; like the other
      /// delegate slots here, it stays null until set.
      /// </summary>
      public LoadEcNadFileForEcDelegate DelegateLoadEcNadFileForEc { get; set; }

      /// <summary>
      /// 診断モード通信状態にエラーが発生した時に表示する用
      /// </summary>
      public string LastErrorMessage { get; set; }

      /// <summary>
      /// ヘッダー通信エラーが発生しているかしていないか
      /// </summary>
      public static bool HasErrorDiagModeComm { get; set; }

      /// <summary>
      /// ネット情報のないスレーブが含まれているかどうか
      /// </summary>
      public static bool HasNetSlaveDiagModeComm { get; set; }

      /// <summary>
      /// スレーブ通信中に一度状態遷移が起きたかどうか
      /// （診断モード開始後いったんスレーブ通信が通常通信にならないと起きない）
      /// </summary>
      public static bool HasStateChangeDiagMode { get; set; }

      /// <summary>
      /// 診断モードで使用するENIファイルのパス
      /// </summary>
      public static string DiagEniFilePath { get; set; }

      /// <summary>
      /// ネットワーク上のスレーブへのリクエスト
      /// </summary>
      public static ushort[] SlaveEsmNotification { get; set; }

      /// <summary>
      /// マスタにのESM NTF
      /// </summary>
      public static ushort MasterEsmNotification { get; set; }

      /// <summary>
      /// 診断モードで取得する総サイズ
      /// </summary>
      public static ushort Totalsize { get; set; }
      #endregion
      #endregion

      #region メソッド
      /// <summary>
      /// 初期化します
      /// </summary>
      public void Init()
      {
      }

      /// <summary>
      /// EniEngine上のエラーをLogMsgに変更する
      /// </summary>
      /// <param name="error">EniEngine上のエラー値</param>
      /// <returns>EniEngine上のエラーに対応するLogMsgのエラー値</returns>
      public static LogMsg ConvertEniEngineErrorToLogMsg(EcEniEngineError error)
      {
         LogMsg logMsgErrCode;

         // Maps each listed engine error to its own LogMsg code; for example PdoCannotDelete gives
         // MSG4121. Any value not listed falls to MSG4201.
         switch (error)
         {
            case EcEniEngineError.Failed:
               logMsgErrCode = LogMsg.MSG4107;
               break;
            case EcEniEngineError.IdentificationFailed:
               logMsgErrCode = LogMsg.MSG4109;
               break;
            case EcEniEngineError.InitCommandChangeFailed:
               logMsgErrCode = LogMsg.MSG4110;
               break;
            case EcEniEngineError.InvalidObject:
               logMsgErrCode = LogMsg.MSG4111;
               break;
            case EcEniEngineError.OnlineProhibited:
               logMsgErrCode = LogMsg.MSG4113;
               break;
            case EcEniEngineError.PdoAssignChangeFailed:
               logMsgErrCode = LogMsg.MSG4114;
               break;
            case EcEniEngineError.PdoCannotChange:
               logMsgErrCode = LogMsg.MSG4120;
               break;
            case EcEniEngineError.PdoCannotDelete:
               logMsgErrCode = LogMsg.MSG4121;
               break;
            case EcEniEngineError.ProhibitedLoad:
               logMsgErrCode = LogMsg.MSG4106;
               break;
            case EcEniEngineError.PingRequestRetryExceeded:
               logMsgErrCode = LogMsg.MSG4124;
               break;
            case EcEniEngineError.InfoRequestRetryExceeded:
               logMsgErrCode = LogMsg.MSG4126;
               break;
            case EcEniEngineError.Read:
               logMsgErrCode = LogMsg.MSG4207;
               break;
            case EcEniEngineError.FileRead:
               logMsgErrCode = LogMsg.MSG4209;
               break;
            case EcEniEngineError.SerializationFailed:
               logMsgErrCode = LogMsg.MSG4211;
               break;
            case EcEniEngineError.UnserializationFailed:
               logMsgErrCode = LogMsg.MSG4212;
               break;
            case EcEniEngineError.FileWriting:
               logMsgErrCode = LogMsg.MSG4213;
               break;
            case EcEniEngineError.DataReading:
               logMsgErrCode = LogMsg.MSG4214;
               break;
            case EcEniEngineError.CommandFailed:
               logMsgErrCode = LogMsg.MSG4215;
               break;
            case EcEniEngineError.Communication:
               logMsgErrCode = LogMsg.MSG4216;
               break;
            case EcEniEngineError.PdoAssignmentOperation:
               logMsgErrCode = LogMsg.MSG4217;
               break;
            case EcEniEngineError.Fbus:
               logMsgErrCode = LogMsg.MSG4218;
               break;
            case EcEniEngineError.FbusPValueCommInitParm:
               logMsgErrCode = LogMsg.MSG4219;
               break;
            case EcEniEngineError.FbusTimeout:
               logMsgErrCode = LogMsg.MSG4220;
               break;
            case EcEniEngineError.FbusRecvFrame:
               logMsgErrCode = LogMsg.MSG4221;
               break;
            case EcEniEngineError.FbusTransFrame:
               logMsgErrCode = LogMsg.MSG4222;
               break;
            case EcEniEngineError.MewtocolCannotBeEmbedded:
               logMsgErrCode = LogMsg.MSG4223;
               break;
            case EcEniEngineError.MewtocolFramingError:
               logMsgErrCode = LogMsg.MSG4224;
               break;
            case EcEniEngineError.FailedToConvertFromFixedSizeToNormalSize:
               logMsgErrCode = LogMsg.MSG4228;
               break;
            case EcEniEngineError.MaxSlaveChecked:
               logMsgErrCode = LogMsg.MSG4230;
               break;
            case EcEniEngineError.CircularConnectionDetected:
               logMsgErrCode = LogMsg.MSG4231;
               break;
            case EcEniEngineError.CompoModuleConnectionDetected:
               logMsgErrCode = LogMsg.MSG4233;
               break;
            case EcEniEngineError.MasterSettingsChangeNotSupported:
               logMsgErrCode = LogMsg.MSG4236;
               break;
            case EcEniEngineError.Mewtocol:
               logMsgErrCode = LogMsg.MSG4225;
               break;
            // MSG4201 is the generic fallback. EniEngineErrorHandler treats it as "no specific
            // message" and logs the error name instead.
            default:
               logMsgErrCode = LogMsg.MSG4201;
               break;
         }
         return logMsgErrCode;
      }

      /// <summary>
      /// EniEngine上のエラーをログに出力し、最後のエラーメッセージとして保持する
      /// </summary>
      /// <param name="error">EniEngine上のエラー値</param>
      /// <param name="args">メッセージの引数</param>
      public void EniEngineErrorHandler(EcEniEngineError error, params object[] args)
      {
         // Known codes are logged with args, and the same text, looked up in the language table at
         // the code's numeric value, is formatted with args into LastErrorMessage for display.
         // Example: Failed maps to MSG4107, which is logged with args and formatted into
         // LastErrorMessage.
         LogMsg logMsgErrCode = ConvertEniEngineErrorToLogMsg(error);
         if (logMsgErrCode != LogMsg.MSG4201)
         {
            Logger.LogMsg(logMsgErrCode, args);
            LastErrorMessage = string.Format(EcLanguageManager.Instance[(int)logMsgErrCode].Text, args);
            return;
         }

         // 対応するメッセージがない場合はエラー名をそのまま出力する
         var unknownError = "Unknown EniEngine error: " + string.Format(EcEniEngineErrorelper.GetName(error), args);
         Logger.LogMsg(LogLevel.Error, unknownError);
         LastErrorMessage = string.Format(EcLanguageManager.Instance[3].Text, unknownError);
      }

      /// <summary>
      /// EcCore.Core上のエラーをLogMsgに変える
      /// </summary>
      /// <param name="error">EcCore.Core上のエラー値</param>
      /// <returns>EcCore.Core上のエラーに対応するLogMsgのエラー値</returns>
      public static LogMsg ConvertCoreErrorToLogMsg(EcCoreError error)
      {
         LogMsg logMsgErrCode;

         // Maps core errors to LogMsg codes the same way as the engine converter. Code001Recv is
         // listed explicitly but yields MSG4201, the same code as the default.
         switch (error)
         {
            case EcCoreError.Failed:
               logMsgErrCode = LogMsg.MSG4009;
               break;
            case EcCoreError.AlreadySubscribedScanConfiguration:
               logMsgErrCode = LogMsg.MSG4010;
               break;
            case EcCoreError.CannotCreateDialog:
               logMsgErrCode = LogMsg.MSG4014;
               break;
            case EcCoreError.CannotStopDialog:
               logMsgErrCode = LogMsg.MSG4015;
               break;
            case EcCoreError.CannotFireRequestToTerminateScanAnEvent:
               logMsgErrCode = LogMsg.MSG4016;
               break;
            case EcCoreError.NotConfigurationPortConnection:
               logMsgErrCode = LogMsg.MSG4017;
               break;
            case EcCoreError.LongPacking:
               logMsgErrCode = LogMsg.MSG4018;
               break;
            case EcCoreError.LongPipeBuffer:
               logMsgErrCode = LogMsg.MSG4019;
               break;
            case EcCoreError.CannotAllocateMemory:
               logMsgErrCode = LogMsg.MSG4020;
               break;
            case EcCoreError.NetworkBusy:
               logMsgErrCode = LogMsg.MSG4011;
               break;
            case EcCoreError.DeadBoard:
               logMsgErrCode = LogMsg.MSG4012;
               break;
            case EcCoreError.RestartingHost:
               logMsgErrCode = LogMsg.MSG4013;
               break;
            case EcCoreError.InvalidConfigurationData:
               logMsgErrCode = LogMsg.MSG4008;
               break;
            case EcCoreError.OverMaxNumberOfSlaves:
               logMsgErrCode = LogMsg.MSG4122;
               break;
            case EcCoreError.WrongCycleTime:
               logMsgErrCode = LogMsg.MSG4112;
               break;
            case EcCoreError.CompleteBusArea:
               logMsgErrCode = LogMsg.MSG4116;
               break;
            case EcCoreError.TransferDataForCompleteBusAreaFailed:
               logMsgErrCode = LogMsg.MSG4119;
               break;
            case EcCoreError.EcConsoleRealTimeInterrupt:
               logMsgErrCode = LogMsg.MSG4115;
               break;
            case EcCoreError.SecondEsi2c:
               logMsgErrCode = LogMsg.MSG4123;
               break;
            case EcCoreError.DetachMemoryConlibrary:
               logMsgErrCode = LogMsg.MSG4118;
               break;
            case EcCoreError.FixedPdoAssignmentNotSupported:
               logMsgErrCode = LogMsg.MSG4125;
               break;
            case EcCoreError.PdoVariableSelectionNotSupported:
               logMsgErrCode = LogMsg.MSG4127;
               break;
            case EcCoreError.ProgramMemoryOperationFailed:
               logMsgErrCode = LogMsg.MSG4205;
               break;
            case EcCoreError.AnotherProgramMemoryProcessing:
               logMsgErrCode = LogMsg.MSG4210;
               break;
            case EcCoreError.SettingsAreLost:
               logMsgErrCode = LogMsg.MSG4227;
               break;
            case EcCoreError.TheSameNadFilesAreNotSaved:
               logMsgErrCode = LogMsg.MSG4229;
               break;
            case EcCoreError.MasterSettingsChangeNotSupported:
               logMsgErrCode = LogMsg.MSG4232;
               break;
            case EcCoreError.SubToolsHasPreOpDiag:
               logMsgErrCode = LogMsg.MSG4235;
               break;
            case EcCoreError.FunctionModuleNotSupportConfigMaster:
               logMsgErrCode = LogMsg.MSG4238;
               break;
            case EcCoreError.LongNadDataLength:
               logMsgErrCode = LogMsg.MSG4239;
               break;
            case EcCoreError.URCLengthMismatch:
               logMsgErrCode = LogMsg.MSG4240;
               break;
            case EcCoreError.UploadRequestIdMismatch:
               logMsgErrCode = LogMsg.MSG4241;
               break;
            case EcCoreError.Code001Recv:
               logMsgErrCode = LogMsg.MSG4201;
               break;
            case EcCoreError.NADFileSubSizeIsSmall:
               logMsgErrCode = LogMsg.MSG4237;
               break;
            case EcCoreError.FixedPdoDeleteIsProhibited:
               logMsgErrCode = LogMsg.MSG4204;
               break;
            case EcCoreError.ReadProdCodeIsProhibited:
               logMsgErrCode = LogMsg.MSG4242;
               break;
            // Any core error not listed above, like Code001Recv, yields MSG4201.
            default:
               logMsgErrCode = LogMsg.MSG4201;
               break;
         }
         return logMsgErrCode;
      }
      #endregion
   }
}
