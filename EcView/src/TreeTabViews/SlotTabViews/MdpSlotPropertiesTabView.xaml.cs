namespace EcView.TreeTabViews.SlotTabViews
{
    /// <summary>
    /// A slot of a modular slave and the module in it.
    /// DataContext: MdpSlotViewModel (MdpSlotPropertiesTabViewModel.Slot).
    /// </summary>
    public partial class MdpSlotPropertiesTabView
    {
        public MdpSlotPropertiesTabView()
        {
            InitializeComponent();
        }
    }
}
