/*
 * Flattens two item trees depth-first and hands the flat lists to a ListSelectionHelper, so the
 * selection after a change is chosen as for a flat list. SelectedItem, LastAction and
 * SupportUpdateListSelection pass straight through to that helper, so any state set here is the
 * state it uses.
 */
using System.Collections.Generic;

namespace EcViewModel.ItemVM
{
    public class TreeSelectionHelper
    {
        public interface IItem : ListSelectionHelper.IItem
        {
            IEnumerable<IItem> GetTreeSelectionSubItems();
        }


        public object SelectedItem
        {
            get { return _LIST_SELECTION_HELPER.SelectedItem; }
            set { _LIST_SELECTION_HELPER.SelectedItem = value; }
        }

        public ListSelectionHelper.ELastAction LastAction
        {
            get { return _LIST_SELECTION_HELPER.LastAction; }
            set { _LIST_SELECTION_HELPER.LastAction = value; }
        }

        public bool SupportUpdateListSelection
        {
            get { return _LIST_SELECTION_HELPER.SupportUpdateListSelection; }
            set { _LIST_SELECTION_HELPER.SupportUpdateListSelection = value; }
        }

        private readonly ListSelectionHelper _LIST_SELECTION_HELPER = new ListSelectionHelper();

        /// <summary>
        /// A null src returns true without touching SelectedItem or LastAction.
        /// </summary>
        public bool Update(IEnumerable<IItem> src, IEnumerable<IItem> dst, IItem selectedItem)
        {
            if (src == null)
            {
                return true;
            }

            var srcItems = new List<IItem>();
            CollectItems(srcItems, src);

            var dstItems = new List<IItem>();
            CollectItems(dstItems, dst);

            return _LIST_SELECTION_HELPER.Update(srcItems, dstItems, selectedItem);
        }

        /// <summary>
        /// Pre-order: a root A with children B and C, where B has child D, gives A, B, D, C, and
        /// index-based selection counts positions in that order. A null sub-item collection is
        /// treated as a leaf.
        /// </summary>
        private static void CollectItems(ICollection<IItem> items, IEnumerable<IItem> treeItems)
        {
            foreach (var i in treeItems)
            {
                items.Add(i);
                var subS = i.GetTreeSelectionSubItems();
                if (subS != null)
                {
                    CollectItems(items, subS);
                }
            }
        }
    }
}
