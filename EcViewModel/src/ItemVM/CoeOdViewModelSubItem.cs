using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// Encapsulates the sub item info of the COE OD
    /// </summary>
    #region CoeOdViewModelSubItem
    public class CoeOdViewModelSubItem : CoeOdViewModelItemBase
    {
        #region Constructor
        public CoeOdViewModelSubItem(DeviceViewModel deviceVm, CoeOdViewModel parent)
            : base(deviceVm, parent)
        {
        }
        #endregion Constructor

        #region Properties
        /// <summary>
        /// Sub index of the object defined in the COE OD
        /// </summary>
        public uint SubIndex { get; set; }

        /// <summary>
        /// Sub index of the object defined in the COE OD
        /// </summary>
        public string SubIndexAsString { get; set; }
        #endregion Properties
    }
    #endregion CoeOdViewModelSubItem
}
