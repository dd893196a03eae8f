/*
 * Holds the state of one row in the combine list as change-notifying properties, so the UI
 * refreshes when they are set. Setting Size or Duration also fills its display string through
 * GlobalFormatHelperBase, or clears it for non-positive values. The Get/Set method pairs wrap the
 * output format and the audio tag model. GetHashCodeStr stamps the row with a fresh key, which
 * _2AudioCombinedVM.GetObcHashCode uses to find it again. Each row carries its own
 * CancellationTokenSource.
 */
using Cyleto.Globals;
using Cyleto.MvvM.Models;
using System;
using System.Threading;
using System.Windows;

namespace Cyleto.MvvM.VM._2AudioCombined
{
    public class _2AudioCombinedItemVM : ObservableObject
    {
        /// <summary>
        /// _2AudioCombinedVM.SetObcOrderBy sorts the list ascending by this value.
        /// </summary>
        private int _SerialNumber;
        /// <summary>
        /// 排序
        /// </summary>
        public int SerialNumber
        {
            get { return _SerialNumber; }
            set { _SerialNumber = value; OnPropertyChanged("SerialNumber"); }
        }

        private string _HashCode;
        /// <summary>
        /// Lookup key for _2AudioCombinedVM.GetObcHashCode; GetHashCodeStr overwrites it.
        /// </summary>
        public string HashCode
        {
            get { return _HashCode; }
            set { this._HashCode = value; OnPropertyChanged("HashCode"); }
        }
        private string _FileName;
        public string FileName
        {
            get { return _FileName; }
            set { this._FileName = value; OnPropertyChanged("FileName"); }
        }
        private string _FilePath;
        public string FilePath
        {
            get { return _FilePath; }
            set { this._FilePath = value; OnPropertyChanged("FilePath"); }
        }

        /// <summary>
        /// Plain auto-property without change notification, unlike FilePath, so bindings are not
        /// told when it changes.
        /// </summary>
        public string RealPath { get; set; }
        private long _Size;

        public long Size
        {
            get { return _Size; }
            set
            {
                this._Size = value;
                OnPropertyChanged("Size");
                // Only positive sizes are formatted; 0 or a negative value sets SizeValue to null.
                if (value > 0)
                { this.SizeValue = GlobalFormatHelperBase.GetFileSizeString(this._Size); }
                else
                { this.SizeValue = null; }

            }
        }

        private string _SizeValue;
        public string SizeValue
        {
            get { return _SizeValue; }
            set { this._SizeValue = value; OnPropertyChanged("SizeValue"); }
        }

        private TimeSpan _Duration;

        public TimeSpan Duration
        {
            get { return _Duration; }
            set
            {
                this._Duration = value;
                OnPropertyChanged("Duration");
                // TimeSpan.Zero or a negative span sets DurationValue to null instead of
                // formatting it.
                if (value.TotalMilliseconds > 0)
                { this.DurationValue = GlobalFormatHelperBase.GetDurationString(this._Duration); }
                else
                { this.DurationValue = null; }

            }
        }

        private string _DurationValue;
        public string DurationValue
        {
            get { return _DurationValue; }
            set { this._DurationValue = value; OnPropertyChanged("DurationValue"); }
        }

        /// <summary>
        /// SampleRate, Channels and BitRate raise no change notification and start at 0.
        /// </summary>
        public long SampleRate { get; set; }

        public long Channels { get; set; }

        public long BitRate { get; set; }

        private SwitchingStateType _SwitchingStateEnum;

        public SwitchingStateType SwitchingStateEnum
        {
            get { return _SwitchingStateEnum; }
            set { _SwitchingStateEnum = value; OnPropertyChanged("SwitchingStateEnum"); }
        }

        private bool _IsSelect;

        public bool IsSelect
        {
            get { return _IsSelect; }
            set { this._IsSelect = value; OnPropertyChanged("IsSelect"); }
        }
        public OutputFormatHelpBase OutputFormatItem { get; set; }

        private string _OutFilePath;

        public string OutFilePath
        {
            get { return _OutFilePath; }
            set { this._OutFilePath = value; OnPropertyChanged("OutFilePath"); }
        }

        public OutputFormatHelpBase GetOutputFormatItem()
        {
            return OutputFormatItem;
        }
        public void SetOutputFormatItem(OutputFormatHelpBase outputFormatHelp)
        {
            this.OutputFormatItem = outputFormatHelp;
        }
        /// <summary>
        /// Starts as an empty model, so GetAudioInformationItem returns an object until something
        /// assigns null.
        /// </summary>
        public AudioFileInformationModels AudioInformationItem { get; set; } = new AudioFileInformationModels();

        public void SetAudioInformationItem(string title, string artist, string album, string year, string genre)
        {
            // Replaces the whole model instead of editing it, so a reference taken earlier from
            // GetAudioInformationItem keeps the old values.
            this.AudioInformationItem = new AudioFileInformationModels(title, artist, album, year, genre);
        }

        public AudioFileInformationModels GetAudioInformationItem()
        {
            return AudioInformationItem;
        }
        public string GetHashCodeStr()
        {
            // Format "N" gives 32 hex digits without hyphens; each call overwrites HashCode, so a
            // second call changes the key that list lookups match.
            HashCode = Guid.NewGuid().ToString("N");
            return HashCode;
        }
        private CancellationTokenSource _Cts;

        /// <summary>
        /// Per-row token source, separate from the one on _2AudioCombinedVM; setting it raises a
        /// change notification.
        /// </summary>
        public CancellationTokenSource Cts
        {
            get { return _Cts; }
            set { _Cts = value; OnPropertyChanged("Cts"); }
        }

        private bool _SpecialFormat;

        public bool SpecialFormat
        {
            get { return _SpecialFormat; }
            set { _SpecialFormat = value; OnPropertyChanged("SpecialFormat"); }
        }
    }

}
