using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EcViewModel.ItemVM
{
    public class ListSelectionHelper
    {
        /// <summary>
        /// Defines the different availeable last actions for UpdateListSelection.
        /// </summary>
        public enum ELastAction
        {
            EUnknown = 0,
            EAddedItem,
            EMovedItem,
            EDeletedItem,
            EUpdatedItem
        }

        /// <summary>
        /// Provides the last user action that leads to a change on the item list.
        /// </summary>
        public ELastAction LastAction { get; set; }

        /// <summary>
        /// Provides the selected list item after UpdateListSelection(..) was called.
        /// </summary>
        public object SelectedItem { get; set; }

        public bool SupportUpdateListSelection { get; set; }

        /// <summary>
        /// An easier interface definition for item classes with list and tree selection support.
        /// </summary>
        public interface IItem
        {
            string ToListSelectionItem();

            void UpdateListSelectionItem(IItem item);
        }


        /// <summary>
        /// This function supports update a destination list by using its source list to a specified selected item.
        /// The function tries to find out, what the last action was, to lead to the changed destination list.
        /// The last action is an added, moved, deleted or updated item; the selection is chosen accordingly
        /// and LastAction is reset to its default value.
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dst"></param>
        /// <param name="selectedItem"></param>
        /// <returns>
        /// Return false, if the source items were updated in place by the destination items.
        /// Otherwise return value is true.
        /// </returns>
        public bool Update(IEnumerable<IItem> src, IEnumerable<IItem> dst, IItem selectedItem)
        {
            SelectedItem = null;

            if (selectedItem == null)
            {
                LastAction = ELastAction.EUnknown;
                return true;
            }

            if (src == null)
            {
                LastAction = ELastAction.EUnknown;
                return true;
            }

            var srcItems = src.ToList();
            var dstItems = dst.ToList();

            // added item?
            if (LastAction == ELastAction.EAddedItem)
            {
                LastAction = ELastAction.EUnknown;

                foreach (var item in dstItems)
                {
                    if (FindItem(srcItems, item) == null)
                    {
                        SelectedItem = item;
                        return true;
                    }
                }
            }
            // moved item?
            if (LastAction == ELastAction.EMovedItem)
            {
                LastAction = ELastAction.EUnknown;
                // get the selected from the destination
                var item = FindItem(dstItems, selectedItem);
                if (item != null)
                {
                    SelectedItem = item;
                    return true;
                }
            }

            // updated item ?
            if (SupportUpdateListSelection &&
                LastAction == ELastAction.EUpdatedItem &&
                srcItems.Count == dstItems.Count)
            {
                LastAction = ELastAction.EUnknown;

                for (var i = 0; i < srcItems.Count; i++)
                {
                    srcItems[i].UpdateListSelectionItem(dstItems[i]);
                }

                return false;
            }

            // let the default behavior select the item
            UpdateByIndex(srcItems, dstItems, selectedItem);
            return true;
        }

        private void UpdateByIndex(IList<IItem> src, IList<IItem> dst, IItem selectedItem)
        {
            SelectedItem = null;

            if (src == null)
            {
                LastAction = ELastAction.EUnknown;
                return;
            }

            var selIdx = selectedItem == null ? -1 : src.IndexOf(selectedItem);
            // if the thing was deleted, select the item before this deleted item
            if (selIdx != -1 && LastAction == ELastAction.EDeletedItem)
            {
                selIdx--;
            }
            if (selIdx != -1 && selIdx < dst.Count)
            {
                SelectedItem = dst[selIdx];
            }
            if (SelectedItem == null && dst.Count > 0)
            {
                SelectedItem = dst[0];
            }
            LastAction = ELastAction.EUnknown;
        }

        private IItem FindItem(IEnumerable<IItem> src, IItem item)
        {
            var searchedItem = item.ToListSelectionItem();
            foreach (var i in src)
            {
                if (searchedItem.Equals(i.ToListSelectionItem()))
                {
                    return i;
                }
            }
            return null;
        }

        public static void CopyItemProperties(IItem source, IItem destination, string[] ignored = null)
        {
            var sourcePropertyPairsTmp =
                source.GetType()
                    .GetProperties()
                    .Select(
                        srcProp =>
                        new {
                                srcProp,
                                targetProperty = destination.GetType().GetProperty(srcProp.Name)
                            });

            var sourcePropertyPairs = sourcePropertyPairsTmp
                .Where(
                    e =>
                    e.srcProp.CanRead &&
                    e.targetProperty != null &&
                    e.targetProperty.GetSetMethod(true) != null &&
                    !e.targetProperty.GetSetMethod(true).IsPrivate &&
                    e.targetProperty.PropertyType.IsAssignableFrom(e.srcProp.PropertyType))
                .Select(e => new { sourceProperty = e.srcProp, e.targetProperty });

            foreach (var props in sourcePropertyPairs)
            {
                if (ignored == null || !ignored.Any(p => p.Equals(props.sourceProperty.Name)))
                {
                    props.targetProperty.SetValue(
                        destination,
                        props.sourceProperty.GetValue(source, null),
                        null);
                }
            }
        }
    }
}
