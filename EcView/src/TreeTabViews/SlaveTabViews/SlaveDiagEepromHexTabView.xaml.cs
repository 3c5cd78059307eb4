namespace EcView.TreeTabViews.SlaveTabViews
{
    /// <summary>
    /// The EEPROM of a slave as a hex dump: read it from and write it to the slave, load and save a file.
    /// DataContext: DiagSlaveEepromHexViewModel (SlaveDiagEepromHexTabViewModel.EepromHex).
    /// </summary>
    public partial class SlaveDiagEepromHexTabView
    {
        public SlaveDiagEepromHexTabView()
        {
            InitializeComponent();
        }
    }
}
