/*
 * Opens windows, message boxes and file or folder pickers on behalf of view models, using the
 * views registered with it to find the owning window. Views join through the IsRegisteredView
 * attached property or through Register. A view not yet inside a window is registered when it
 * loads, and all views of a window are dropped when that window closes. Each show method finds the
 * owner by matching the owner view model against the DataContext of the registered views, so a
 * view model must be the DataContext of exactly one registered view. ShowDialog builds the window
 * from its type, sets its DataContext and closes it when the view model raises RequestClose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

using EcResources;

namespace EcViewModel.DialogService
{
	public class DialogService : IDialogService
	{
		/// <summary>
		/// Setting this to true or false on an element registers or unregisters it with the service
		/// obtained from ServiceLocator, which is not necessarily this instance.
		/// </summary>
		public static readonly DependencyProperty IsRegisteredViewProperty =
			DependencyProperty.RegisterAttached("IsRegisteredView", typeof(bool), typeof(DialogService),
			new UIPropertyMetadata(IsRegisteredViewPropertyChanged));

		/// <summary>
		/// A set, so registering the same view twice keeps one entry.
		/// </summary>
		private readonly HashSet<FrameworkElement> _VIEWS;
		private readonly IWindowViewModelMappings _WINDOW_VIEW_MODEL_MAPPINGS;

		public ReadOnlyCollection<FrameworkElement> Views
		{
			// Returns a fresh snapshot; later registrations do not change a collection already
			// handed out.
			get { return new ReadOnlyCollection<FrameworkElement>(_VIEWS.ToList()); }
		}

		/// <summary>
		/// Without mappings, the overload that infers the window type always returns false.
		/// </summary>
		public DialogService(IWindowViewModelMappings windowViewModelMappings = null)
		{
			_WINDOW_VIEW_MODEL_MAPPINGS = windowViewModelMappings;

			_VIEWS = new HashSet<FrameworkElement>();
		}

		public void Register(FrameworkElement view)
		{
			Register(view, false);
		}

		private void Register(FrameworkElement view, bool isLateRegister)
		{
			var owner = this.GetOwner(view);
			// A view not yet inside a window is deferred to its Loaded event rather than stored
			// now.
			if (owner == null && view != null)
			{
				if (isLateRegister == true)
				{
					// On the deferred pass the view is stored whether or not it is a UserControl
					// or Page, because other types fall through to the add below.
					if (view is UserControl || view is Page)
					{
						_VIEWS.Add(view);
						return;
					}
				}
				else
				{
					view.Loaded += LateRegister;
					return;
				}
			}

			// Each registration adds another Closed handler to the same window. Repeated handlers
			// simply find the entries already removed.
			if (owner != null)
				owner.Closed += OwnerClosed;

			if (view != null)
				_VIEWS.Add(view);
		}

		public void Unregister(FrameworkElement view)
		{
			_VIEWS.Remove(view);
		}

		public bool? ShowDialog(object ownerViewModel, object viewModel)
		{
			if (viewModel == null || _WINDOW_VIEW_MODEL_MAPPINGS == null)
				return false;

			var dialogType = _WINDOW_VIEW_MODEL_MAPPINGS.GetWindowTypeFromViewModelType(viewModel.GetType());
			return ShowDialog(ownerViewModel, viewModel, dialogType);
		}

		public bool? ShowDialog<T>(object ownerViewModel, object viewModel) where T : Window
		{
			return ShowDialog(ownerViewModel, viewModel, typeof(T));
		}

		public MessageBoxResult ShowMessageBox(object ownerViewModel, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
		{
			// FindOwnerWindow throws when the owner view model is not the DataContext of a
			// registered view. A UserControl or Page outside any window gives a null owner and
			// therefore an ownerless message box.
			MessageBoxResult result = FindOwnerWindow(ownerViewModel) != null
				? MessageBox.Show(FindOwnerWindow(ownerViewModel), messageBoxText, caption, button, icon)
				: MessageBox.Show(messageBoxText, caption, button, icon);

            // After the box closes, the main view model is asked to refresh its GUI.
            if (ownerViewModel is MainDialogViewModel)
                (ownerViewModel as MainDialogViewModel).ForceGuiRefresh();
			return result;
		}

		public bool ShowOpenFileDialog(object ownerViewModel, IOpenFileDialog openFileDialog)
		{
			if (Logger.InternalError.AssertArgument(openFileDialog != null, "ShowOpenFileDialog: openFileDialog is null!"))
                return false;

            using (EcViewModel.DialogService.OpenFileDialog dialog = new EcViewModel.DialogService.OpenFileDialog(openFileDialog))
				// True only for DialogResult.OK; Cancel and every other result map to false.
				return dialog.ShowDialog(FindOwnerWindow(ownerViewModel)) == System.Windows.Forms.DialogResult.OK;
		}

		public bool ShowSaveFileDialog(object ownerViewModel, ISaveFileDialog saveFileDialog)
		{
			if (Logger.InternalError.AssertArgument(saveFileDialog != null, "ShowSaveFileDialog: saveFileDialog is null!"))
                return false;

            using (EcViewModel.DialogService.SaveFileDialog dialog = new EcViewModel.DialogService.SaveFileDialog(saveFileDialog))
				return dialog.ShowDialog(FindOwnerWindow(ownerViewModel)) == System.Windows.Forms.DialogResult.OK;
		}

		public bool ShowFolderBrowserDialog(object ownerViewModel, IFolderBrowserDialog folderBrowserDialog)
		{
			// Unlike the other pickers, this one also requires a non-null owner view model.
			if (Logger.InternalError.AssertArgument(ownerViewModel != null, "ShowFolderBrowserDialog: ownerViewModel is null!"))
                return false;

			if (Logger.InternalError.AssertArgument(folderBrowserDialog != null, "ShowFolderBrowserDialog: folderBrowserDialog is null!"))
                return false;

            using (EcViewModel.DialogService.FolderBrowserDialog dialog = new EcViewModel.DialogService.FolderBrowserDialog(folderBrowserDialog))
				return dialog.ShowDialog(FindOwnerWindow(ownerViewModel)) == System.Windows.Forms.DialogResult.OK;
		}

		#region Dependency Property Methods

		public static bool GetIsRegisteredView(FrameworkElement target)
		{
			if (target == null)
				return false;
			return (bool)target.GetValue(IsRegisteredViewProperty);
		}

		public static void SetIsRegisteredView(FrameworkElement target, bool value)
		{
			if (target == null)
				return;
			target.SetValue(IsRegisteredViewProperty, value);
		}

		private static void IsRegisteredViewPropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
		{
			// In the designer the property change is ignored, so no service lookup happens.
			if (DesignerProperties.GetIsInDesignMode(target))
				return;

			var view = target as FrameworkElement;
			if (view != null)
			{
				if ((bool)e.NewValue == true)
					ServiceLocator.Resolve<IDialogService>().Register(view);
				else
					ServiceLocator.Resolve<IDialogService>().Unregister(view);
			}
		}

		#endregion Dependency Property Methods

		#region Helper Methods
		private bool? ShowDialog(object ownerViewModel, object viewModel, Type dialogType)
		{
			if (Logger.InternalError.AssertArgument(ownerViewModel != null, "ShowDialog: ownerViewModel is null!"))
				return false;

			if (Logger.InternalError.AssertArgument(viewModel != null, "ShowDialog: viewModel is null!"))
				return false;

			// The window type must have a public parameterless constructor; for the inferring
			// overload the type comes from the mappings.
			var dialog = (Window)Activator.CreateInstance(dialogType);

			var ownerWindow = FindOwnerWindow(ownerViewModel);
			if (ownerWindow != null)
			{
				// The dialog has already been created at this point, but it is returned unshown
				// with false.
				if (ownerWindow.ActualHeight == 0)
				{
					//parentウィンドウがVisible=FALSEの場合 生成前エラーが発生する.
					return false;
				}
				dialog.Owner = ownerWindow;
			}

			dialog.DataContext = viewModel;

			ViewModelBase viewModelBase = viewModel as ViewModelBase;
			if (viewModelBase != null)
			{
				// The handler removes itself before closing, so a second RequestClose does not
				// close the window again.
				EventHandler handler = null;
				handler = delegate
				{
					viewModelBase.RequestClose -= handler;
					dialog.Close();
				};
				viewModelBase.RequestClose += handler;
				dialog.Closed += delegate { viewModelBase.RequestClose -= handler; };
			}

			return dialog.ShowDialog();
		}

		private Window FindOwnerWindow(object viewModel)
		{
			// Matches by reference. SingleOrDefault throws if two registered views share the same
			// DataContext.
			var viewObject = _VIEWS.SingleOrDefault(v => v.DataContext == viewModel);

			if (viewObject == null)
				throw new ArgumentException("Viewmodel is not referenced by any registered View.");

			var viewWindow = viewObject as Window ?? Window.GetWindow(viewObject);
			if (viewWindow == null)
			{
				// These view types may live outside any window, so a null owner is accepted for
				// them; any other type without a window throws below.
				if (viewObject is UserControl || viewObject is Page)
					return null;
			}

            if (viewWindow == null)
				throw new InvalidOperationException("View is not contained within a Window.");

			return viewWindow;
		}

		private void LateRegister(object sender, RoutedEventArgs e)
		{
			var view = sender as FrameworkElement;
			if (view != null)
			{
				// Detached first so that a later Loaded event does not register the view again.
				view.Loaded -= this.LateRegister;
				this.Register(view, true);
			}
		}

		private void OwnerClosed(object sender, EventArgs e)
		{
			var owner = sender as Window;

			if (owner != null)
			{
                //Unregists related Views
				foreach (var view in _VIEWS.Where(view => Window.GetWindow(view) == owner).ToArray())
					this.Unregister(view);
			}
		}

		private Window GetOwner(FrameworkElement view)
		{
			if (view == null)
				return null;

			return view as Window ?? Window.GetWindow(view);
		}
		#endregion Helper Methods
	}
}
