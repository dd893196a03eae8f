/*
 * Owns the lyrics conversion entries the view lists. It finds an entry by its HashCode and sets
 * the selection flag of all entries at once.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace Cyleto.MvvM.VM._6LyricsConversion
{
    public class _6LyricsConversionVM : ObservableObject
    {

        public ObservableCollection<_6LyricsConversionItemVM> Obc { get; set; } = new ObservableCollection<_6LyricsConversionItemVM>();

        public _6LyricsConversionVM()
        {

        }

        /// <summary>
        /// 通过校验码找到对应的对象
        /// </summary>
        /// <param name="hashCode"></param>
        /// <returns></returns>
        public _6LyricsConversionItemVM GetObcHashCode(string hashCode)
        {
            // An empty list returns null. Duplicate codes return the first match.
            if (Obc == null || Obc?.Count <= 0)
            {
                return null;
            }
            return Obc.Where(w => w.HashCode == hashCode).FirstOrDefault();
        }

        public void SetObcIsSelect(bool isSelect)
        {
            if (Obc == null || Obc?.Count <= 0)
            {
                return;
            }
            // Iterates a copy, and each item raises its own IsSelect change.
            Obc.ToList().ForEach(w => w.IsSelect = isSelect);
        }
    }

}
