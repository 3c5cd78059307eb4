/*
 * Represents one tab of the main window in one of three forms: a container of exactly two
 * sub-workspaces that the user switches between, a host for a plug-in UserControl, or a bare
 * workspace. DisplayName picks the tab text by checking these forms in that order. The active
 * sub-workspace drives the left/right menu state: changing it raises notifications for the two
 * enabled flags. The toggle command flips it and then asks the main view model to refresh.
 * Activation is passed on only to the active sub-workspace, while Refresh and Dispose reach both.
 */
using System.Collections.Generic;
using System.Windows.Controls;

using System.Windows.Input;

using EcBase.Extension;
using EcResources;






namespace EcViewModel
{
    /// <summary>
    /// Represent a WorkspaceViewModel.
    /// </summary>
    public class WorkspaceViewModel : ViewModelBase
    {
		/// <summary>
		/// Strings that match the names of WPF's Visibility values.
		/// </summary>
		public static readonly string VIS_HIDDEN     = "Hidden";
		public static readonly string VIS_COLLAPSED  = "Collapsed";
		public static readonly string VIS_VISIBLE    = "Visible";
		
        // Fields
		private bool n_isEnabled = true;
        private bool n_isVisible = true;
        /// <summary>
        /// Zero means no label. Only the two-sub-workspace constructor sets it, so a langId of 0
        /// there is treated the same as none.
        /// </summary>
        private readonly int _SUBWORKSPACE_LANG_ID;
        private WorkspaceViewModel n_activeSubWorkspace;
        private RelayCommand n_toggleSubWorkspaceCommand;



        private bool n_isClosed;

        #region  public メソッド.
		/*-------------------------------------- 
		 - base.DisplayName オーバーライド生成
		---------------------------------------*/
		public override string DisplayName                            // 表示中タブ名.
		{
			get
			{
				// Checked before the plug-in case, so a workspace with a label never asks its
				// plug-in for a tab name.
				if (this._SUBWORKSPACE_LANG_ID != default(int))        // メインビューWS以外.
				{
					return LangMan[_SUBWORKSPACE_LANG_ID].Text;
				}
				else if (n_pluginUserControl != null)				   // テンポラリPlugin.
				{
					// The cast throws if the stored control is not an EcViewPluginUserControl.
					return ((EcViewPlugin.EcViewPluginUserControl)n_pluginUserControl).GetTabPageName();
				}
				else
				{
					return "<Untitled>";
				}
			}
		}



        /// <summary>
        /// Null for plug-in and bare workspaces. When set by the constructor it holds exactly two
        /// entries: index 0 is the left view and index 1 the right.
        /// </summary>
        public System.Collections.Generic.List<WorkspaceViewModel> SubWorkspaces { get; private set; }

		public MainDialogViewModel MainViewModel { get; private set; }

        public bool IsEnabled
        {
			get { return n_isEnabled; }
			set
			{
				// Notifies on every assignment, even when the value is unchanged; IsVisible and
				// IsClosed behave the same way.
				n_isEnabled = value;
				OnPropertyChanged("IsEnabled");
			}
		}

        public bool IsVisible
        {
			get { return n_isVisible; }
			set
			{
				n_isVisible = value;
				OnPropertyChanged("IsVisible");
			}
		}

        public bool IsClosed
        {
            get { return n_isClosed; }
            set
            {
                n_isClosed = value;
                OnPropertyChanged("IsClosed");
            }
        }

        #endregion
		

        #region 。WPFのplugin機能. ################################################################
        private UserControl n_pluginUserControl;
        public UserControl PluginUserControl
        {
            get
            {
                // Each read hands the current control to the plug-in manager and stores whatever
                // it returns, so reading this property can replace the control. Without a main
                // view model the field is cleared to null.
                n_pluginUserControl = this.MainViewModel != null ?
                    this.MainViewModel.PluginManager.RecreateUserControl(this, n_pluginUserControl) : null;
                return n_pluginUserControl;
            }
            set
            {
                n_pluginUserControl = value;
                this.OnPropertyChanged("PluginUserControl");
            }
        }
        /// <summary>
        /// Returns the stored control without the rebuild that PluginUserControl performs on every
        /// read.
        /// </summary>
        public UserControl GetPluginUserControl   // View向け 更新なしの値取得 .
        {
            get { return n_pluginUserControl; }
        }
        #endregion 。WPFのplugin機能. ################################################################


		#region Binding LeftSubWorkspace / LeftSubWorkspace (Menu Command)
		public string LeftSubWorkspace
		{
			get
			{
				// Indexes the list directly, so it throws once disposal has emptied the list.
				return (SubWorkspaces == null) ? string.Empty : SubWorkspaces[0].DisplayName;
			}
		}

		public string RightSubWorkspace
		{
			get
			{
				return (SubWorkspaces == null) ? string.Empty : SubWorkspaces[1].DisplayName;
			}
		}

		public bool IsLeftSubWorkspaceEnabled
		{
			get
			{
                // True only while the other sub-workspace is shown, so the menu entry for the view
                // already on screen is disabled.
                return (SubWorkspaces != null) && (ActiveSubWorkspace != SubWorkspaces[0]);
			}
		}

		public bool IsRightSubWorkspaceEnabled
		{
			get
			{
                return (SubWorkspaces != null) && (ActiveSubWorkspace != SubWorkspaces[1]);
			}
		}

		public WorkspaceViewModel ActiveSubWorkspace
		{
            get { return n_activeSubWorkspace; }
			set
			{
                // Notifies only on a real change. Both enabled flags are raised as well because
                // they are derived from this value.
                if (n_activeSubWorkspace != value)
                {
                    n_activeSubWorkspace = value;
                    OnPropertyChanged("ActiveSubWorkspace");
                    OnPropertyChanged("IsLeftSubWorkspaceEnabled");
                    OnPropertyChanged("IsRightSubWorkspaceEnabled");
                }
			}
		}

		public ICommand ToggleSubWorkspaceCommand
		{
			get
			{
				if (n_toggleSubWorkspaceCommand == null)
				{
					// Created once on first read and reused; it can execute whenever SubWorkspaces
					// is non-null.
					n_toggleSubWorkspaceCommand = new RelayCommand(
						param => this.ToggleSubWorkspace(),
						param => this.CanToggleSubWorkspace
					);
				}
				
				return n_toggleSubWorkspaceCommand;
			}
		}
		#endregion




		/*--------------------------------------- 
		 - WorkspaceViewModelを、設定し生成します。
		--------------------------------------*/
		public WorkspaceViewModel(MainDialogViewModel mvm)
		{
		    MainViewModel = mvm;
		}

        public WorkspaceViewModel(MainDialogViewModel mvm, int langId, List<WorkspaceViewModel> subWorkspaces) : this(mvm)
        {
            // If the assertion call returns true, the constructor stops early and leaves
            // SubWorkspaces null and the label id zero, so the object acts as a bare workspace.
            if (Logger.InternalError.AssertArgument(subWorkspaces != null, "WorkspaceViewModel: subWorkspaces is null!"))
                return;
            if (Logger.InternalError.AssertArgument(subWorkspaces.Count == 2, "WorkspaceViewModel: subWorkspaces.Count is not 2!"))
                return;
            _SUBWORKSPACE_LANG_ID = langId;
            this.SubWorkspaces = subWorkspaces;
            // The left sub-workspace is active first.
            ActiveSubWorkspace = SubWorkspaces[0];
        }

		/* MainWindow\WorkspaceViewModelをUserControlから生成させる使用で利用 */
		public WorkspaceViewModel(MainDialogViewModel mvm, UserControl userControl) : this(mvm)
        {
            if (Logger.InternalError.AssertArgument(userControl != null, "WorkspaceViewModel: userControl is null!"))
                return;
            // Assigned through the property so that a change notification is raised.
            this.PluginUserControl = userControl;
        }

		#region MainWindowViewModelBase

		/// <summary>
		/// WorkSpaceの初回Activeを想定
		/// </summary>
		public override void OnActivation()
		{
			// Only the visible sub-workspace is activated; the hidden one is not.
			if (ActiveSubWorkspace != null)
				ActiveSubWorkspace.OnActivation();
		}

		protected override void OnDispose()
		{
			base.OnDispose();

            if (SubWorkspaces != null)
            {
                foreach (WorkspaceViewModel subWorkspace in SubWorkspaces)
                {
                    subWorkspace.Dispose();
                }
                // The list is left empty rather than null.
                SubWorkspaces.Clear();
            }
		}

		public override void Refresh()
		{
			base.Refresh();

            if (SubWorkspaces != null)
			{
				// Both sub-workspaces are refreshed, including the one not on screen.
				foreach (WorkspaceViewModel subWorkspace in SubWorkspaces)
					subWorkspace.Refresh();
			}
		}

		#endregion MainWindowViewModelBase

		#region Private Methods







        /// <summary>
        /// active sub-workspace to the other sub-workspace.
        /// </summary>
        private void ToggleSubWorkspace()
        {
            // Any active value other than the left entry, including null, switches to the left
            // one. So left goes to right, and right or null goes to left.
            if (ActiveSubWorkspace == SubWorkspaces[0])
            {
                ActiveSubWorkspace = SubWorkspaces[1];
            }
            else
            {
                ActiveSubWorkspace = SubWorkspaces[0];
            }
				// Runs after every toggle. MainViewModel comes from the constructor and is not
				// checked here.
				MainViewModel.ForceRefresh(false);
			}

			private bool CanToggleSubWorkspace
			{
				get { return SubWorkspaces != null; }
			}

		#endregion Private Methods
	}
}
