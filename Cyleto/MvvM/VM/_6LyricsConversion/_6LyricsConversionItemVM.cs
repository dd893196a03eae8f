/*
 * Holds the bindable state of one lyrics conversion entry: source name, path and size, progress,
 * selection, output path, cancellation source and conversion state. The Size setter derives the
 * formatted SizeValue, and the state setter derives ErrorVis. HashCode identifies the entry, is
 * produced by GetHashCodeStr and is used by the list's lookup.
 */
using Cyleto.Globals;
using System;
using System.Threading;
using System.Windows;

namespace Cyleto.MvvM.VM._6LyricsConversion
{
    public class _6LyricsConversionItemVM : ObservableObject
    {
        private string _HashCode;
        private string _FileName;
        private string _FilePath;
        private long _Size;
        private string _SizeValue;
        private double _Progress;
        private bool _IsSelect;
        private bool? _IsChecked;
        private string _OutFilePath;
        private CancellationTokenSource _Cts;

        private LyricsConversionStateType _LyricsConversionStateEnum;
        /// <summary>
        /// Defaults: the error marker and file item are hidden, and the message is set for a failed
        /// conversion.
        /// </summary>
        private Visibility _ErrorVis = Visibility.Collapsed;
        private Visibility _FileItemVis = Visibility.Collapsed;
        private string _ErrorMsg = "转换失败";
        private bool _SpecialFormat;

        public _6LyricsConversionItemVM()
        {

        }

        /// <summary>
        /// 校验码
        /// </summary>
        public string HashCode
        {
            get => _HashCode;
            set
            {
                this._HashCode = value;
                OnPropertyChanged(nameof(HashCode));
            }
        }
        /// <summary>名称
        /// 
        /// </summary>
        public string FileName
        {
            get => _FileName;
            set
            {
                this._FileName = value;
                OnPropertyChanged(nameof(FileName));
            }
        }
        /// <summary>
        /// 路径
        /// </summary>
        public string FilePath
        {
            get => _FilePath;
            set
            {
                this._FilePath = value;
                OnPropertyChanged(nameof(FilePath));
            }
        }
        /// <summary>
        /// 大小
        /// </summary>
        public long Size
        {
            get => _Size;
            set
            {
                _Size = value;
                OnPropertyChanged(nameof(Size));
                // Positive sizes are formatted by GetFileSizeString. Zero or negative sizes clear
                // SizeValue, so the view shows nothing.
                if (value > 0)
                {
                    SizeValue = GlobalFormatHelperBase.GetFileSizeString(_Size);
                }
                else
                {
                    SizeValue = null;
                }
            }
        }
        /// <summary>
        /// 大小(用于格式化)
        /// </summary>
        public string SizeValue
        {
            get => _SizeValue;
            set
            {
                this._SizeValue = value;
                OnPropertyChanged(nameof(SizeValue));
            }
        }

        /// <summary>
        /// 进度
        /// </summary>
        public double Progress
        {
            get => _Progress;
            set
            {
                this._Progress = value;
                OnPropertyChanged(nameof(Progress));
            }
        }
        /// <summary>
        /// 是否选中
        /// </summary>
        public bool IsSelect
        {
            get => _IsSelect;
            set
            {
                this._IsSelect = value;
                OnPropertyChanged(nameof(IsSelect));
            }
        }

        /// <summary>
        /// 是否选中(用于判断)
        /// </summary>
        public bool? IsChecked
        {
            get => _IsChecked;
            set
            {
                this._IsChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        /// <summary>
        /// 状态是否转换完成
        /// </summary>
        public bool? Last { get; set; }

        /// <summary>
        /// 输出格式项
        /// </summary>
        public OutputFormatHelpBase OutputFormatItem { get; set; }

        /// <summary>
        /// Normally driven by LyricsConversionStateEnum, but it can also be set directly.
        /// </summary>
        public Visibility ErrorVis
        {
            get { return _ErrorVis; }
            set
            {
                this._ErrorVis = value;
                OnPropertyChanged(nameof(ErrorVis));
            }
        }
        public Visibility FileItemVis
        {
            get { return _FileItemVis; }
            set
            {
                this._FileItemVis = value;
                OnPropertyChanged(nameof(FileItemVis));
            }
        }

        public string OutFilePath
        {
            get { return _OutFilePath; }
            set
            {
                this._OutFilePath = value;
                OnPropertyChanged(nameof(OutFilePath));
            }
        }
        /// <summary>
        /// Makes a new 32-digit hex Guid without hyphens, stores it and returns it. Each call
        /// replaces the previous code, so lookups by an old code no longer find this item.
        /// </summary>
        public string GetHashCodeStr()
        {

            return HashCode = Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Kept on the item so a conversion running for it can be cancelled through its token.
        /// </summary>
        public CancellationTokenSource Cts
        {
            get { return _Cts; }
            set
            {
                this._Cts = value;
                OnPropertyChanged(nameof(Cts));
            }
        }
        /// <summary>
        /// The error marker shows only for 转换失败, and every other state hides it.
        /// </summary>
        public LyricsConversionStateType LyricsConversionStateEnum
        {
            get => _LyricsConversionStateEnum;
            set
            {
                _LyricsConversionStateEnum = value;
                OnPropertyChanged(nameof(LyricsConversionStateEnum));
                if (value == LyricsConversionStateType.转换失败)
                {
                    ErrorVis = Visibility.Visible;
                }
                else
                {
                    ErrorVis = Visibility.Collapsed;
                }
            }
        }

        public string ErrorMsg
        {
            get { return _ErrorMsg; }
            set
            {
                this._ErrorMsg = value;
                OnPropertyChanged(nameof(ErrorMsg));
            }
        }

        /// <summary>
        /// 特殊格式
        /// </summary>
        public bool SpecialFormat
        {
            get => _SpecialFormat;
            set
            {
                this._SpecialFormat = value;
                OnPropertyChanged(nameof(SpecialFormat));
            }
        }


    }
}
