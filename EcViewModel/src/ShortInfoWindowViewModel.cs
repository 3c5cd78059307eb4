/*
 * Fills a small info panel with the name, description, vendor and, when present, revision of a
 * selected tree item. UpdateViewModel reads a jagged string table from the item, in which each row
 * holds a label in column 0 and its value in column 1. It copies the cells through a
 * bounds-checked lookup and then raises one change for all properties. Reset blanks the texts and
 * notifies in the same way.
 */
using System.Windows;

using EcCore;

using EcViewModel.TreeVM;
using EcResources.ViewModel;

namespace EcViewModel
{
    /// <summary>
    ///   ショートインフォウィンドウで表示する情報を保持するビューモデルクラスです。
    /// </summary>
    public class ShortInfoWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// スレーブ名称のラベル名を取得します。
        /// </summary>
        public string SlaveNameLabel
        {
            get;
            private set;
        }
        /// <summary>
        /// スレーブ名称を取得します。
        /// </summary>
        public string SlaveName
        {
            get;
            private set;
        }
        /// <summary>
        /// スレーブ説明のラベル名を取得します。
        /// </summary>
        public string SlaveDescriptionLabel
        {
            get;
            private set;
        }
        /// <summary>
        /// スレーブ説明を取得します。
        /// </summary>
        public string SlaveDescription
        {
            get;
            private set;
        }
        /// <summary>
        /// スレーブベンダのラベル名を取得します。
        /// </summary>
        public string SlaveVendorLabel
        {
            get;
            private set;
        }
        /// <summary>
        /// スレーブベンダを取得します。
        /// </summary>
        public string SlaveVendor
        {
            get;
            private set;
        }

        public string SlaveRevisionLabel
        {
            get;
            private set;
        }

        public string SlaveRevision
        {
            get;
            private set;
        }

        public bool ShowSlaveRevision
        {
            get;
            private set;
        }

        /// <summary>
        /// 渡されたツリー項目のショートインフォ情報でビューモデルを更新します。
        /// </summary>
        /// <param name="vm">ツリー項目</param>
        public void UpdateViewModel(TreeViewItemViewModel vm)
        {
            // The row order is fixed: 0 is the name, 1 the description, 2 the vendor and 3 the
            // optional revision.
            string[][] info = vm.GetShortInfo();

            // A null table leaves every property as it was and raises no change.
            if (info == null)
            {
                return;
            }

            SlaveNameLabel = GetShortInfoFromTable(info, 0, 0);
            SlaveName = GetShortInfoFromTable(info, 0, 1);
            SlaveDescriptionLabel = GetShortInfoFromTable(info, 1, 0);
            SlaveDescription = GetShortInfoFromTable(info, 1, 1);
            SlaveVendorLabel = GetShortInfoFromTable(info, 2, 0);
            SlaveVendor = GetShortInfoFromTable(info, 2, 1);
            // A fourth row switches the revision line on. With only three rows the revision label
            // and value are not touched, so they keep what an earlier item set, hidden by
            // ShowSlaveRevision being false.
            if (info.Length >= 4)
            {
                SlaveRevisionLabel = GetShortInfoFromTable(info, 3, 0);
                SlaveRevision = GetShortInfoFromTable(info, 3, 1);
                ShowSlaveRevision = true;
            }
            else
            {
                ShowSlaveRevision = false;
            }

            // An empty property name tells WPF bindings that every property changed, so one
            // notification covers all the private setters above.
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// ビューモデルを初期化(リセット)を行います。
        /// </summary>
        public void Reset()
        {
            SlaveNameLabel = string.Empty;
            SlaveName = string.Empty;
            SlaveDescription = string.Empty;
            SlaveVendor = string.Empty;
            SlaveDescriptionLabel = string.Empty;
            SlaveVendorLabel = string.Empty;
            SlaveRevisionLabel = string.Empty;
            SlaveRevision = string.Empty;
            ShowSlaveRevision = false;

            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// ショートインフォ情報から該当する情報を抜き出します。
        /// </summary>
        /// <param name="shortInfo">ショートインフォ情報</param>
        /// <param name="row">行数</param>
        /// <param name="col">列数</param>
        /// <returns>該当する文字列。情報がなければ空文字。</returns>
        private string GetShortInfoFromTable(string[][] shortInfo, int row, int col)
        {
            // Any missing level yields an empty string instead of an exception: a null table, a
            // row index past the end, a null row, or a row too short. For example, a row {"Name"}
            // gives "Name" for column 0 and "" for column 1.
            if (shortInfo == null ||
                shortInfo.Length <= row ||
                shortInfo[row] == null ||
                shortInfo[row].Length <= col)
            {
                return string.Empty;
            }
            return shortInfo[row][col];
        }
    }
}
