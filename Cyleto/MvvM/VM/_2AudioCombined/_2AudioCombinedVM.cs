/*
 * Keeps the combine list Obc together with one output format and one audio tag model shared by the
 * job. SetOutputFormatItem builds the format from five combo box selections and a volume. The list
 * helpers find a row by its HashCode, set IsSelect on every row, and rebuild the list in
 * SerialNumber order.
 */
using Cyleto.Globals;
using Cyleto.MvvM.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

namespace Cyleto.MvvM.VM._2AudioCombined
{
    public class _2AudioCombinedVM : ObservableObject
    {
        private CancellationTokenSource _Cts;

        public CancellationTokenSource Cts
        {
            get { return _Cts; }
            set { _Cts = value; OnPropertyChanged("Cts"); }
        }

        /// <summary>
        /// None of the methods below replace this collection; they only search it, edit rows or
        /// clear and refill it.
        /// </summary>
        public ObservableCollection<_2AudioCombinedItemVM> Obc = new ObservableCollection<_2AudioCombinedItemVM>();

        public void SetOutputFormatItem(GlobalComboBox CbxDCGSItem, GlobalComboBox CbxCYLItem, GlobalComboBox CbxZLItem, GlobalComboBox CbxSDItem, GlobalComboBox CmbSaveSelectItem, double Volume)
        {
            // Volume is passed to the constructor before CmbSaveSelectItem, not in this method's
            // parameter order.
            this.OutputFormatItem = new OutputFormatHelpBase(CbxDCGSItem, CbxCYLItem, CbxZLItem, CbxSDItem, Volume, CmbSaveSelectItem);
        }
        public OutputFormatHelpBase GetOutputFormatItem()
        {
            return OutputFormatItem;
        }
        public OutputFormatHelpBase OutputFormatItem { get; set; }

        public AudioFileInformationModels AudioInformationItem { get; set; } = new AudioFileInformationModels();
        public _2AudioCombinedItemVM GetObcHashCode(string hashCode)
        {
            // An empty list returns null at once; FirstOrDefault also gives null when no row
            // matches, and the first row wins if keys repeat.
            if (Obc == null || Obc?.Count <= 0) return null;
            return Obc.FirstOrDefault(w => w.HashCode == hashCode);
        }

        public void SetAudioInformationItem(string title, string artist, string album, string year, string genre)
        {
            this.AudioInformationItem = new AudioFileInformationModels(title, artist, album, year, genre);
        }

        public AudioFileInformationModels GetAudioInformationItem()
        {
            return AudioInformationItem;
        }
        public void SetObcIsSelect(bool isSelect)
        {
            if (Obc == null || Obc?.Count <= 0) return;
            // ToList copies the rows first and ForEach walks the copy.
            Obc.ToList().ForEach(w => w.IsSelect = isSelect);
        }

        public void SetObcOrderBy()
        {
            // OrderBy is stable: serials 3, 1, 3 become 1, 3, 3 with the two 3s in their old
            // order. Clear and re-add then raise a reset and one add per row.
            List<_2AudioCombinedItemVM> sortedItems = Obc.OrderBy(w => w.SerialNumber).ToList();
            Obc.Clear();
            foreach (var item in sortedItems)
            {
                Obc.Add(item);
            }
        }
    }

}
