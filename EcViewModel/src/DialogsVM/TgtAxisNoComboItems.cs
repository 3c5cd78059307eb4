/*
 * Builds the axis selection entries for the dialog, one per connected axis. Each entry's Name is
 * the text from SlaveViewModel.langManForOuter[2034], formatted with the absolute axis number. Its
 * AxisOffset is the zero-based offset from the slave's first axis.
 */
using System.Collections.ObjectModel;

//----- mod_v1.9.3.0 -- >>>>>
using EcViewModel.TreeVM;
//----- mod_v1.9.3.0 -- <<<<<

namespace EcViewModel.DialogsVM
{
    public class TgtAxisNoComboItems : ObservableCollection<TgtAxisNoOptionElement>
    {
        public TgtAxisNoComboItems(ushort p_tgtAxisNo, ushort p_connectedAxesCount)
        {
            if (Count > 0) { Clear(); }
            // Example: for axis 3 with 2 connected axes, the entries get numbers 3 and 4 and
            // offsets 0 and 1.
            for (ushort ii = 0; ii < p_connectedAxesCount; ii++)
            {
                //M----- mod_v1.9.3.0 -- >>>>>
                this.Add(new TgtAxisNoOptionElement() { Name = string.Format( SlaveViewModel.langManForOuter[2034].Text, (p_tgtAxisNo + ii).ToString()), AxisOffset = ii });
                //M----- mod_v1.9.3.0 -- <<<<<              
            }
        }        
    }

    /// <summary>
    /// One combo entry: the shown Name and its zero-based AxisOffset.
    /// </summary>
    public class TgtAxisNoOptionElement
    {
        private string m_name;
        public string Name
        {
            get { return m_name; }
            set
            {
                if (m_name == value) { return; }
                m_name = value;
            }
        }

        private ushort m_axisOffset;                     
        public ushort AxisOffset
        {
            get { return m_axisOffset; }
            set
            {
                if (m_axisOffset == value) { return; }
                m_axisOffset = value;
            }
        }
    }
}
