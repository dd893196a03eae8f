/*
 * Keeps the merge list Obc and offers row lookup by HashCode, select-all and per-row progress
 * updates.
 */
using Cyleto.Globals;
using System.Collections.ObjectModel;
using System.Linq;

namespace Cyleto.MvvM.VM._3AudioMerge
{
    public class _3AudioMergeVM : ObservableObject
    {

        public ObservableCollection<_3AudioMergeItemVM> Obc = new ObservableCollection<_3AudioMergeItemVM>();

        public _3AudioMergeVM()
        {

        }

        public _3AudioMergeItemVM GetObcHashCode(string hashCode)
        {
            if (Obc == null || Obc?.Count <= 0) return null;
            // Null for an empty list or no match; the first row wins on duplicate keys.
            return Obc.FirstOrDefault(w => { return w.HashCode == hashCode; });
        }

        public void SetObcIsSelect(bool isSelect)
        {
            if (Obc == null || Obc?.Count <= 0) return;
            Obc.ToList().ForEach(w => { w.IsSelect = isSelect; });
        }

        /// <summary>
        /// Ignores a null row, and any exception from the progress setter is swallowed.
        /// </summary>
        internal void SetProgressValue( _3AudioMergeItemVM itemVM, double progress)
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
