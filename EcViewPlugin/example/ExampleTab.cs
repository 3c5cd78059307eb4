/*
 * The example plugin's tab page, on the master node in both modes. PluginManager creates it by name
 * ("EcViewPluginExample.ExampleTab", from EcPluginMain.GetTabPlugins) and sets Main before OnLoaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using EcResources.Logger;
using EcViewPlugin;

namespace EcViewPluginExample
{
    /// <summary>
    /// Tab page with the example's commands and the result of the last one.
    /// </summary>
    public class ExampleTab : EcViewPluginUserControl
    {
        #region M_Variables
        private readonly StackPanel _PANEL = new StackPanel { Margin = new Thickness(8) };
        private readonly TextBlock _RESULT = new TextBlock { Margin = new Thickness(0, 8, 0, 0) };
        #endregion

        #region Constructor
        public ExampleTab()
        {
            ShowInMasterMode = true;
            ShowInConfigMode = true;
            ShowInDiagMode = true;
            ShowInUserMode = true;
            ShowInExpertMode = true;
            Content = _PANEL;
        }
        #endregion

        #region EcViewPluginUserControl
        public override string GetTabPageName()
        {
            return "Example";
        }

        public override void OnLoaded()
        {
            EcPluginMain main = (EcPluginMain)Main;
            // Captions from the program's language table (LoadString).
            AddButton(main.LoadString((int)LogMsg.EC_SCAN_BUS), () => main.ScanBus());
            AddButton(main.LoadString((int)LogMsg.EC_EDIT_EXPORTENI), () => main.ExportEni());
            CheckBox welcome = new CheckBox { Content = "UseWelcomePage", Margin = new Thickness(0, 4, 0, 0) };
            welcome.Click += (sender, e) =>
            {
                main.SetUseWelcomePage(welcome.IsChecked == true);
                _RESULT.Text = main.LastResult;
            };
            _PANEL.Children.Add(welcome);
            _PANEL.Children.Add(_RESULT);
            _RESULT.Text = main.LastResult;
        }
        #endregion

        #region Private Methods
        private void AddButton(string caption, Action action)
        {
            Button button = new Button { Content = caption, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 4, 0, 0) };
            button.Click += (sender, e) =>
            {
                action();
                _RESULT.Text = ((EcPluginMain)Main).LastResult;
            };
            _PANEL.Children.Add(button);
        }
        #endregion
    }
}
