/*
 * Holds the state of one row in the merge list as change-notifying properties, so the UI refreshes
 * when they are set. Setting Size or Duration also fills its display string, or clears it for
 * non-positive values. Besides file facts the row carries progress, tri-state check, error and
 * item visibility, and its merge state. It also keeps a second output format and model type beside
 * the current ones. GetHashCodeStr assigns a fresh key that _3AudioMergeVM.GetObcHashCode looks
 * up, and each row has its own CancellationTokenSource.
 */
using System;
using System.Threading;
using System.Windows;

namespace Cyleto.MvvM.VM._3AudioMerge
{
    public class _3AudioMergeItemVM : ObservableObject
    {
        private string _HashCode;

        /// <summary>
        /// Key matched by _3AudioMergeVM.GetObcHashCode; set by GetHashCodeStr.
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
        /// No change notification, unlike FilePath.
        /// </summary>
        public string RealPath { get; set; }

        private long _Size;

        public long Size
        {
            get { return _Size; }
            set
            {
                this._Size = value; OnPropertyChanged("Size");
                // A size of 0 or less gives a null SizeValue; only positive sizes are formatted.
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
                this._Duration = value; OnPropertyChanged("Duration");
                // Compares total milliseconds, so any positive span, even one tick, gets a
                // formatted string; zero or negative gives null.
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
        /// SampleRate, Channels and BitRate are plain properties that start at 0 and notify
        /// nothing.
        /// </summary>
        public long SampleRate { get; set; }

        public long Channels { get; set; }

        public long BitRate { get; set; }

        private double _Progress;

        /// <summary>
        /// Written through _3AudioMergeVM.SetProgressValue, which skips a null row.
        /// </summary>
        public double Progress
        {
            get { return _Progress; }
            set { this._Progress = value; OnPropertyChanged("Progress"); }
        }

        private bool _IsSelect;

        public bool IsSelect
        {
            get { return _IsSelect; }
            set { this._IsSelect = value; OnPropertyChanged("IsSelect"); }
        }
        private bool? _IsChecked;

        /// <summary>
        /// Three states: null until set, then true or false.
        /// </summary>
        public bool? IsChecked
        {
            get { return _IsChecked; }
            set { this._IsChecked = value; OnPropertyChanged("IsChecked"); }
        }
        /// <summary>
        /// 是否最后一个处理 null不处理,false继续等待处理,true已到最后
        /// </summary>
        public bool? Last { get; set; }

        public Globals.OutputFormatHelpBase OutputFormatItem { get; set; }
        /// <summary>
        /// Kept beside OutputFormatItem; neither notifies, and only OutputFormatItem is reached
        /// through the Get/Set pair below.
        /// </summary>
        public Globals.OutputFormatHelpBase SourceOutputFormatItem { get; set; }

        /// <summary>
        /// Starts Collapsed, so the error element stays hidden until this is set to Visible.
        /// </summary>
        private Visibility _ErrorVis = Visibility.Collapsed;

        public Visibility ErrorVis
        {
            get { return _ErrorVis; }
            set { this._ErrorVis = value; OnPropertyChanged("ErrorVis"); }
        }

        /// <summary>
        /// Also starts Collapsed.
        /// </summary>
        private Visibility _FileItemVis = Visibility.Collapsed;

        public Visibility FileItemVis
        {
            get { return _FileItemVis; }
            set { this._FileItemVis = value; OnPropertyChanged("FileItemVis"); }
        }

        private string _OutFilePath;

        public string OutFilePath
        {
            get { return _OutFilePath; }
            set { this._OutFilePath = value; OnPropertyChanged("OutFilePath"); }
        }
          
        public Globals.OutputFormatHelpBase GetOutputFormatItem()
        {
            return OutputFormatItem;
        }
        public void SetOutputFormatItem(Globals.OutputFormatHelpBase outputFormatHelp)
        {
            this.OutputFormatItem = outputFormatHelp;
        }
        public string GetHashCodeStr()
        {
            // Each call yields a new 32-digit hex key and replaces HashCode, so a row looked up by
            // its old key is no longer found.
            HashCode = Guid.NewGuid().ToString("N");
            return HashCode;
        }
        private CancellationTokenSource _Cts;

        public CancellationTokenSource Cts
        {
            get { return _Cts; }
            set { _Cts = value; OnPropertyChanged("Cts"); }
        }

        private AudioMergeModelType _ModelType;

        /// <summary>
        /// Raises a change notification, unlike SourceModelType below.
        /// </summary>
        public AudioMergeModelType ModelType
        {
            get { return _ModelType; }
            set { _ModelType = value; OnPropertyChanged("ModelType"); }
        }
        
        /// <summary>
        /// 记录原始类型，合并完成，再复制回来
        /// </summary>
        public AudioMergeModelType SourceModelType { get; set; }
        
        /// <summary>
        /// Plain double, 0 until assigned.
        /// </summary>
        public double CompressionRatio { get; set; }

        /// <summary>
        /// FileSizeTypeItem and BitRateTypeItem are null until assigned and raise no change
        /// notification.
        /// </summary>
        public MvvM.Models._3AudioMerge._3FileSizeModels FileSizeTypeItem {get;set;}

        public MvvM.Models._3AudioMerge._3BitRateModels BitRateTypeItem { get; set; }

        private AudioMergeStateType _AudioMergeStateEnum;

        /// <summary>
        /// Starts at the enum's zero value until set.
        /// </summary>
        public AudioMergeStateType AudioMergeStateEnum
        {
            get { return _AudioMergeStateEnum; }
            set { _AudioMergeStateEnum = value; OnPropertyChanged("AudioMergeStateEnum"); }
        }
        /// <summary>
        /// Starts as an empty model rather than null.
        /// </summary>
        public MvvM.Models.AudioFileInformationModels AudioInformationItem { get; set; } = new MvvM.Models.AudioFileInformationModels();

        public void SetAudioInformationItem(string title, string artist, string album, string year, string genre)
        {
            // Swaps in a new model; references taken earlier keep the old values.
            this.AudioInformationItem = new MvvM.Models.AudioFileInformationModels(title, artist, album, year, genre);
        }

        public MvvM.Models.AudioFileInformationModels GetAudioInformationItem()
        {
            return AudioInformationItem;
        }

        private bool _SpecialFormat;

        /// <summary>
        /// Setting it raises a change notification like the other bound flags.
        /// </summary>
        public bool SpecialFormat
        {
            get { return _SpecialFormat; }
            set { _SpecialFormat = value; OnPropertyChanged("SpecialFormat"); }
        }
    }

}
