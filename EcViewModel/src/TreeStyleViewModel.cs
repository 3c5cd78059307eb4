/*
 * View model pairing an ETreeStyle with a localized label; DisplayName reads entry TextIndex from
 * the inherited LangMan on each access rather than caching it.
 */
using EcCore;

namespace EcViewModel
{
    public class TreeStyleViewModel : ViewModelBase
    {
        private int TextIndex { get; set; }
        public TreeStyleViewModel(int textIndex, ETreeStyle treeStyle)
        {
            TextIndex = textIndex;
            TreeStyle = treeStyle;
        }

        public ETreeStyle TreeStyle { get; private set; }

        public override string DisplayName
        {
            get
            {
                return LangMan[TextIndex].Text;
            }
        }
    }
}
