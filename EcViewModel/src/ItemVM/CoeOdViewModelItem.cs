using System.Collections.ObjectModel;
using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// Outermost item with basic infos, contains sub items (if any)
    /// </summary>
    /// <seealso cref="EcViewModel.ItemVM.CoeOdViewModelItemBase"/>
    #region CoeOdViewModelItem
    public class CoeOdViewModelItem : CoeOdViewModelItemBase
    {
        #region Constructor
        public CoeOdViewModelItem(DeviceViewModel deviceVm, CoeOdViewModel parent, uint index, string name)
            : base(deviceVm, parent)
        {
            this.Index = index;
            this.IndexAsString = string.Format("0x{0:X4}", index);
            this.Name = name;
            Value = null;
            ValueToWrite = null;
            ValueAsString = string.Empty;
            TypeAsString = string.Empty;
            Online = parent.Online;
            State = parent.State;
            CoeEntry = null;
        }
        #endregion Constructor

        #region Properties
        /// <summary>
        /// Index of the object defined in the COE OD
        /// </summary>
        public uint Index { get; set; }

        /// <summary>
        /// Index of the object defined in the COE OD as string
        /// </summary>
        public string IndexAsString { get; set; }

        /// <summary>
        /// sub items for some objects, e.g. Sync Manager Channels
        /// </summary>
        public ObservableCollection<CoeOdViewModelSubItem> SubItems { get; set; }
        #endregion Properties

        #region Methods
        /// <summary>
        /// returns the amount of sub items value
        /// </summary>
        /// <param name="item"> item reference</param>
        /// <returns> returns sub item count </returns>
        public static int GetSubItemCount(CoeOdViewModelItem item)
        {
            if (item.SubItems == null)
                return 0;
            return item.SubItems.Count;
        }

        /// <summary>
        /// copies all item values to the destination item
        /// </summary>
        /// <param name="src"> source item </param>
        /// <param name="dst"> destination item </param>
        public static void CopyItem(CoeOdViewModelItem src, CoeOdViewModelItem dst)
        {
            dst.Value = src.Value;
            dst.ValueToWrite = src.ValueToWrite;
            dst.EnumValues = src.EnumValues;
            dst.ValueAsString = src.ValueAsString;
            dst.TypeAsString = src.TypeAsString;
            dst.FontWeight = src.FontWeight;

            if (src.SubItems != null)
            {
                while (dst.SubItems.Count > src.SubItems.Count)
                    dst.SubItems.RemoveAt(dst.SubItems.Count - 1);
                for (int ii = 0; ii < src.SubItems.Count; ii++)
                {
                    if (dst.SubItems.Count <= ii)
                        dst.SubItems.Add(src.SubItems[ii]);
                    dst.SubItems[ii].Value = src.SubItems[ii].Value;
                    dst.SubItems[ii].ValueToWrite = src.SubItems[ii].ValueToWrite;
                    dst.SubItems[ii].EnumValues = src.SubItems[ii].EnumValues;
                    dst.SubItems[ii].ValueAsString = src.SubItems[ii].ValueAsString;
                    dst.SubItems[ii].TypeAsString = src.SubItems[ii].TypeAsString;
                    dst.SubItems[ii].TypeAsString = src.SubItems[ii].TypeAsString;
                    dst.SubItems[ii].FontWeight = src.SubItems[ii].FontWeight;
                }
            }
        }
        #endregion Methods
    }
    #endregion CoeOdViewModelItem
}
