using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using EcCore;
using EcResources;
using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// Config::Slave-to-slave-copy; Represents a variable in a list which can be used as either source or destination
    /// for a Slave-to-slave copy.
    /// </summary>
    public class CfgSlaveToSlaveViewModelVariableVm : CfgSlaveToSlaveCopyViewModelBaseVm, TreeSelectionHelper.IItem, ListSelectionHelper.IItem
    {
        /// <summary>
        /// The slave variable instance which is represented by this viewmodel.
        /// </summary>
        public EcSlaveVariables.Variable Variable              { get; set; }

        /// <summary>
        /// The name of the Variable.
        /// </summary>
        public String                    VariableName
        {
            get
            {
                if (Variable != null)
                    return Variable.FullName;
                return base.ToString();
            }
        }

        /// <summary>
        /// Gets the image of the variable.
        /// </summary>
        public BitmapImage               ItemImage
        {
            get { return Variable != null ? GetImage(Variable) : null; }
        }

        /// <summary>
        /// The Link between two Variables.
        /// </summary>
        public EcMasterSlaveToSlaveCopy.EcCoreSlaveToSlaveCopyLink Link   { get; set; }

        /// <summary>
        /// 1 for a variable that can be linked to the current selection, less for one that cannot.
        /// </summary>
        public Double Opacity
        {
            get { return n_opacity; }
            set
            {
                if (n_opacity != value)
                {
                    n_opacity = value;
                    OnPropertyChanged("Opacity");
                }
            }
        }
        private Double n_opacity;

        public CfgSlaveToSlaveViewModelVariableVm()
        {
            this.Opacity = 1;
        }

        // Link details of current Variable as Link Source

        /// <summary>
        /// The linked variable name.
        /// </summary>
        public String                    SrcName
        {
            get
            {
                if (Link == null || Link.Src == null)
                    return String.Empty;
                return Link.Src.FullName;
            }
        }

        /// <summary>
        /// Gets the image of the linked variable.
        /// </summary>
        public BitmapImage               SrcImage
        {
            get { return Link != null ? GetImage(Link.Src) : null; }
        }

        // Link details of current Variable as Link Destination

        /// <summary>
        /// The linked variable name.
        /// </summary>
        public String                    DstName
        {
            get
            {
                if (Link == null || Link.Dst == null)
                    return String.Empty;
                return Link.Dst.FullName;
            }
        }

        /// <summary>
        /// Gets the image of the linked variable.
        /// </summary>
        public BitmapImage               DstImage
        {
            get { return Link != null ? GetImage(Link.Dst) : null; }
        }

        private static BitmapImage GetImage(EcSlaveVariables.Variable variable)
        {
            return variable != null ? EcResourcesHelper.GetBitmapImage(variable.IsInput ? "InputVar.png" : "OutputVar.png") : null;
        }

		/// <summary>
		/// String representation of this ViewModel.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
        {
            return VariableName + "->" + DstName;
        }

        #region Implementation of ListSelectionHelper.IItem

        public string ToListSelectionItem()
        {
            return VariableName;
        }

        public void UpdateListSelectionItem(ListSelectionHelper.IItem item)
        {
        }

        #endregion

        #region Implementation of TreeSelectionHelper.IItem

        /// <summary>
        /// The sub-items of this element.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<TreeSelectionHelper.IItem> GetTreeSelectionSubItems()
        {
            return null;
        }

        #endregion

    }
}
