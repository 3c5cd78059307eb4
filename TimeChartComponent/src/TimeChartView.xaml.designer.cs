namespace TimeChartComponent {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    
    
    /// <summary>
    /// TimeChartView
    /// </summary>
    public partial class TimeChartView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        internal TimeChartComponent.TimeChartView TimeChartViewControl;
        
        internal System.Windows.Controls.Canvas LayoutRoot;
        
        internal System.Windows.Controls.Grid ChartViewBoard;
        
        internal TimeChartComponent.Controls.ChartViewGrid ChartBoard;
        
        internal TimeChartComponent.Controls.ChartMessage MessageBoard;
        
        internal TimeChartComponent.Controls.ChartYAxisScale YAxisScale;
        
        internal TimeChartComponent.Controls.ChartYAxisSlider YAxisSlider;
        
        internal TimeChartComponent.Controls.ChartXAxisScale XAxisScale;
        
        internal TimeChartComponent.Controls.ChartXAxisSlider XAxsiSlider;
        
        internal TimeChartComponent.Controls.CursorInformation CursorInfo;
        
        internal System.Windows.Controls.DocumentViewer PrintViewer;

        private bool _contentLoaded;

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/QuavoTra;component/timechartview.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\Controls\TimeChartView.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        /// <summary>
        /// Connect
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.TimeChartViewControl = ((TimeChartComponent.TimeChartView)(target));
            return;
            case 2:
            this.LayoutRoot = ((System.Windows.Controls.Canvas)(target));
            return;
            case 3:
            this.ChartViewBoard = ((System.Windows.Controls.Grid)(target));
            
            #line 9 "..\..\..\Controls\TimeChartView.xaml"
            this.ChartViewBoard.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.ChartViewBoard_PreviewMouseButtonDown);
            
            #line default
            #line hidden
            
            #line 9 "..\..\..\Controls\TimeChartView.xaml"
            this.ChartViewBoard.PreviewMouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.ChartViewBoard_PreviewMouseButtonDown);
            
            #line default
            #line hidden
            
            #line 9 "..\..\..\Controls\TimeChartView.xaml"
            this.ChartViewBoard.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.ChartViewBoard_PreviewKeyDown);
            
            #line default
            #line hidden
            
            #line 9 "..\..\..\Controls\TimeChartView.xaml"
            this.ChartViewBoard.KeyDown += new System.Windows.Input.KeyEventHandler(this.ChartViewBoard_KeyDown);
            
            #line default
            #line hidden
            return;
            case 4:
            this.ChartBoard = ((TimeChartComponent.Controls.ChartViewGrid)(target));
            return;
            case 5:
            this.MessageBoard = ((TimeChartComponent.Controls.ChartMessage)(target));
            return;
            case 6:
            this.YAxisScale = ((TimeChartComponent.Controls.ChartYAxisScale)(target));
            return;
            case 7:
            this.YAxisSlider = ((TimeChartComponent.Controls.ChartYAxisSlider)(target));
            return;
            case 8:
            this.XAxisScale = ((TimeChartComponent.Controls.ChartXAxisScale)(target));
            return;
            case 9:
            this.XAxsiSlider = ((TimeChartComponent.Controls.ChartXAxisSlider)(target));
            return;
            case 10:
            this.CursorInfo = ((TimeChartComponent.Controls.CursorInformation)(target));
            return;
            case 11:
            this.PrintViewer = ((System.Windows.Controls.DocumentViewer)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
