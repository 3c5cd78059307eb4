/*
 * Code-behind for the main control, plus a style selector for its menus. On load, the control
 * takes the topology control from the view model's plugin manager. It binds that control's root
 * device, selected device and visibility to MainDialogViewModel and places it in the _topoCtrl
 * host. A context-menu click runs the clicked item's MenuItemViewModel command. Tree nodes get a
 * context menu built from a template when they load, and focus that leaves the device editor for
 * the project editor is sent back.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Infragistics.Controls.Menus;
using EcResources.Logger;
using EcViewModel;
using EcViewPlugin;

namespace EcView
{
    /// <summary>
    /// Interaction logic for MainDialogCtrl.xaml
    /// </summary>
    public partial class MainDialogCtrl
    {
        public MainDialogCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The clicked item is cast to FrameworkElement and its DataContext picks the command; the
        /// click event args themselves are passed as the command parameter.
        /// </summary>
        private void XamContextMenuClicked(object sender, ItemClickedEventArgs e)
        {
            if (((FrameworkElement)e.Item).DataContext is MenuItemViewModel itemVM)
            {
                if (itemVM.Command != null)
                {
                    itemVM.Command.Execute(e);
                }
            }
        }

        private void MainWindowLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is MainDialogViewModel mainVM)
            {
                var topoComCtrl = mainVM.PluginManager.TopologyPlugin;
                if (topoComCtrl == null)
                    return;

                topoComCtrl.SetBinding(EcViewPluginTopologyControl.RootDeviceProperty,
                    new Binding("TopologyRootItem")
                    { Mode = BindingMode.OneWay, Source = mainVM });
                // This binding is TwoWay so that a selection made in the topology view writes back
                // to TopologySelectedItem; the root and visibility bindings only flow from the
                // view model.
                topoComCtrl.SetBinding(EcViewPluginTopologyControl.SelectedDeviceProperty,
                    new Binding("TopologySelectedItem")
                        {Mode = BindingMode.TwoWay, Source = mainVM});
                topoComCtrl.SetBinding(VisibilityProperty,
                    new Binding("IsTopologyViewVisible")
                    { Mode = BindingMode.OneWay, Source = mainVM });

                _topoCtrl.Content = topoComCtrl;
            }
        }

        /// <summary>
        /// Gives a tree node its own context menu, made from MainDialogResources' ContextMenuTemplate;
        /// the menu takes the node's view model as DataContext.
        /// </summary>
        private void TreeNodeLoaded(object sender, RoutedEventArgs e)
        {
            var node = sender as FrameworkElement;
            if (node == null || node.ContextMenu != null)
                return;

            if (node.TryFindResource("ContextMenuTemplate") is DataTemplate template)
            {
                node.ContextMenu = template.LoadContent() as ContextMenu;
            }
        }

        /// <summary>
        /// hack to set keyboard focus.
        /// </summary>
        private void DeviceEditorLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Focus moving from the device editor to _projectEditor is returned to the device
            // editor; focus moving to any other element is left alone.
            if (e.NewFocus == _projectEditor && !_deviceEditor.IsFocused)
            {
                _deviceEditor.Focus();
            }
        }
    }

    public class MenuSeparatorStyleSelector : StyleSelector
    {
        /// <summary>
        /// The field is static, so the first style found is shared by every selector instance and
        /// is never looked up again.
        /// </summary>
        private static Style cachedStyle;

        private Style GetSeparatorStyle(DependencyObject container)
        {
            if (cachedStyle != null)
                return cachedStyle;

            if (InternalError.AssertArgument(container != null, "GetSeparatorStyle: container is null!"))
                return null;

            var style = ((FrameworkElement)container).TryFindResource("menuSeparatorStyle");
            if (style == null)
                return null;

            cachedStyle = (Style)style;
            return cachedStyle;
        }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is MenuItemViewModel itemVM && itemVM.IsSeperator)
                return GetSeparatorStyle(container);

            return null;
        }
    }
}
