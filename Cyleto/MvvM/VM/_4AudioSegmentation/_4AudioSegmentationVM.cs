/*
 * Keeps the split list Obc and offers lookup by HashCode, select-all and per-row progress updates.
 */
using Cyleto.Globals;
using System.Collections.ObjectModel;
using System.Linq;

namespace Cyleto.MvvM.VM._4AudioSegmentation
{
    public class _4AudioSegmentationVM : ObservableObject
    {

        /// <summary>
        /// Public setter means Obc can be replaced or set to null, which the null checks below
        /// cover.
        /// </summary>
        public ObservableCollection<_4AudioSegmentationItemVM> Obc { get; set; } = new ObservableCollection<_4AudioSegmentationItemVM>();

        public _4AudioSegmentationVM()
        {

        }

        public _4AudioSegmentationItemVM GetObcHashCode(string hashCode)
        {
            if (Obc == null || Obc?.Count <= 0) return null;
            // Null when the list is empty or no key matches; duplicates return the first.
            return Obc.FirstOrDefault(w => { return w.HashCode == hashCode; });
        }

        public void SetObcIsSelect(bool isSelect)
        {
            if (Obc == null || Obc?.Count <= 0) return;
            Obc.ToList().ForEach(w => { w.IsSelect = isSelect; });
        }

        /// <summary>
        /// A null row is skipped and any exception is swallowed.
        /// </summary>
        internal void SetProgressValue( _4AudioSegmentationItemVM itemVM, double progress)
        {
            try
            {
                if (itemVM == null) return;
                itemVM.Progress = progress;
            }
            catch
            { }
        }
    }

}
