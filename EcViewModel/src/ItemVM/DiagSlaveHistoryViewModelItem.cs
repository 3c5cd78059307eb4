/*
 * One display row of a slave's diagnosis history: icon, type tag, number, code, acknowledgement
 * text, time and message, all filled in by the view model.
 */
using System;

namespace EcViewModel.ItemVM
{
    using System.Windows.Media.Imaging;

    public class DiagSlaveHistoryViewModelItem
    {
        public BitmapImage Icon { get; set; }

        public string MsgId { get; set; }

        public string DiagCode { get; set; }

        public string Acknowledged { get; set; }

        public string Type { get; set; }

        public string Time { get; set; }

        public string Message { get; set; }
    }
}
