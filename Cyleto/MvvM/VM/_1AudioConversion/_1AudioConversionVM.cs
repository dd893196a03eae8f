/*
 * Keeps the page's rows in an observable collection and offers lookup by HashCode, bulk selection,
 * and a progress setter that the page passes to the task manager as a callback.
 */
using Cyleto.Globals;
using System.Collections.ObjectModel;
using System.Linq;

namespace Cyleto.MvvM.VM._1AudioConversion
{
    public class _1AudioConversionVM : ObservableObject
    {

        public ObservableCollection<_1AudioConversionItemVM> Obc { get; set; } = new ObservableCollection<_1AudioConversionItemVM>();

        public _1AudioConversionVM()
        {

        }

        public _1AudioConversionItemVM GetObcHashCode(string hashCode)
        {
            if (Obc == null || Obc?.Count <= 0) return null;
            // Returns the first row with that key, or null; an empty list also returns null.
            return Obc.FirstOrDefault(w => w.HashCode == hashCode);
        }

        public void SetObcIsSelect(bool isSelect)
        {
            if (Obc == null || Obc?.Count <= 0) return;
            Obc.ToList().ForEach(w => { w.IsSelect = isSelect; });
        }

        internal void SetProgressValue( _1AudioConversionItemVM itemVM, double progress)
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
