/*
 * Builds the fixed list of choices for a row's mapping flag: Inherit, ForceInvalid and Rewrite, in
 * that order. Each entry pairs a text taken from SlaveViewModel.langManForOuter with the enum
 * value it selects. Plain property setters raise no change notification, so entries are fixed once
 * built.
 */
using System.Collections.ObjectModel;

//M----- mod_v1.9.3.0 -- >>>>>
using EcResources;
using EcViewModel.TreeVM;
//M----- mod_v1.9.3.0 -- <<<<<

namespace EcViewModel.DialogsVM
{
    public class MappingFlagSelectList : ObservableCollection<MappingFlagOptionElement>
    {
        public MappingFlagSelectList()
        {
            this.Add(new MappingFlagOptionElement() { Name = SlaveViewModel.langManForOuter[6021].Text, MappingFlag = EcFuncs.PIM_MappingFlag.Inherit });
            this.Add(new MappingFlagOptionElement() { Name = SlaveViewModel.langManForOuter[6022].Text, MappingFlag = EcFuncs.PIM_MappingFlag.ForceInvalid });
            this.Add(new MappingFlagOptionElement() { Name = SlaveViewModel.langManForOuter[6023].Text, MappingFlag = EcFuncs.PIM_MappingFlag.Rewrite });
        }
    }

    /// <summary>
    /// One selectable choice: the shown Name and the MappingFlag value that a row receives when it
    /// is picked.
    /// </summary>
    public class MappingFlagOptionElement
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

        private EcFuncs.PIM_MappingFlag m_mappingFlag;
        public EcFuncs.PIM_MappingFlag MappingFlag
        {
            get { return m_mappingFlag; }
            set
            {
                if (m_mappingFlag == value) { return; }
                m_mappingFlag = value;
            }
        }
        
    }
}
