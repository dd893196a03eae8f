/*
 * Runs ffmpeg.exe and ffprobe.exe from AssemblyInfoHelpBase.FfmpegToolPath as hidden child
 * processes to probe media, transcode, concatenate, compress and split audio. Each job builds its
 * command line from the chosen output format, sample rate, channels, bitrate and tag fields on the
 * item. The item-based jobs read ffmpeg's standard error on a background thread, turning "time="
 * lines into a 50–100 progress value and error-looking lines into failure. The outcome is kept in
 * a captured tri-state flag (true success, false error, null cancelled), which the process's
 * Exited handler reads to raise the matching static event. None of these methods waits on the
 * shared semaphore; they only release it, on success or exception paths.
 */
using Cyleto.Globals;
using Cyleto.MvvM.Models;
using Cyleto.MvvM.VM._1AudioConversion;
using Cyleto.MvvM.VM._2AudioCombined;
using Cyleto.MvvM.VM._3AudioMerge;
using Cyleto.MvvM.VM._4AudioSegmentation;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Cyleto
{
    /// <summary>
    /// A purely static helper: every event, the semaphore and the counter are shared by all callers
    /// and all concurrent jobs. The event handlers run on the thread that fires them, which is a
    /// process-event or stream-reader thread rather than the caller's thread.
    /// </summary>
    public class FfmpegHelpBase
    {
        #region 添加取队列消息任务,用来保存状态
        /// <summary>
        /// 成功后的事件
        /// </summary>
        public static event Action<_1AudioConversionItemVM> OnSuccessChanged;
        /// <summary>
        /// 发生错误的事件
        /// </summary>
        public static event Action<_1AudioConversionItemVM> OnErrorChanged;
        /// <summary>
        /// 取消任务的事件
        /// </summary>
        public static event Action<_1AudioConversionItemVM> OnCancelTheTaskChanged;

        /// <summary>
        /// 成功后的事件
        /// </summary>
        public static event Action<_2AudioCombinedItemVM> On2SuccessChanged;

        /// <summary>
        /// 发生错误的事件
        /// </summary>
        public static event Action<_2AudioCombinedItemVM> On2ErrorChanged;

        /// <summary>
        /// 取消任务的事件
        /// </summary>
        public static event Action<_2AudioCombinedItemVM> On2CancelTheTaskChanged;

        /// <summary>
        /// 进度改变
        /// </summary>
        public static event Action<double> On2ProgressChanged;

        #endregion

        #region 音频合并
        /// <summary>
        /// 成功后的事件
        /// </summary>
        public static event Action<_3AudioMergeItemVM> On3SuccessChanged;

        /// <summary>
        /// 发生错误的事件
        /// </summary>
        public static event Action<_3AudioMergeItemVM> On3ErrorChanged;

        /// <summary>
        /// 取消任务的事件
        /// </summary>
        public static event Action<_3AudioMergeItemVM> On3CancelTheTaskChanged;
        #endregion

        #region 音频切割
        /// <summary>
        /// 成功后的事件
        /// </summary>
        public static event Action<_4AudioSegmentationItemVM> On4SuccessChanged;

        /// <summary>
        /// 发生错误的事件
        /// </summary>
        public static event Action<_4AudioSegmentationItemVM> On4ErrorChanged;

        /// <summary>
        /// 取消任务的事件
        /// </summary>
        public static event Action<_4AudioSegmentationItemVM> On4CancelTheTaskChanged;
        #endregion

        /// <summary>
        /// 设置并发：限制为 1 个并发任务
        /// </summary>
        public static readonly SemaphoreSlim FfmpegSemaphore = new SemaphoreSlim(1);

        /// <summary>
        /// Lock used only around changes to activeTasks. Any other code that touches the counter
        /// has to take this same object for the decrement in FfmpegSemaphoreRelease to stay
        /// consistent.
        /// </summary>
        public static readonly object lockObj = new object();
        /// <summary>
        /// Only decremented in the shown code, and only inside FfmpegSemaphoreRelease under
        /// lockObj. Nothing here stops it from going below zero if releases outnumber whatever
        /// increments it.
        /// </summary>
        public static int activeTasks = 0; // 记录当前任务数量

        #region 获取媒体数据
        /// <summary>
        /// Runs ffprobe with JSON output of the container format and all streams, and saves that
        /// text to a .json file under the "quiet" subfolder of AiffFilePath. The file is named
        /// after the input and passed through FileHelpBase.ReFileName. The same path is returned
        /// and assigned to the out parameter. On Windows XP, or when anything in the try throws, an
        /// empty .json file is written at a path derived the same way. Callers therefore get a path
        /// even when probing failed, and must handle an empty file.
        /// </summary>
        public static string GetFfprobe(string filePath, out string outfileJsonPath)
        {
            // Assigned up front because an out parameter must be set on every path, including the
            // catch where the first assignment below never ran.
            outfileJsonPath = null;
            StringBuilder builder = new StringBuilder();
            try
            {
                // Deliberately throws so that on XP ffprobe is never launched and control goes
                // straight to the catch, which writes the empty JSON file.
                if (AssemblyInfoHelpBase.IsWindowsXP())
                {
                    throw new Exception("XP");
                }
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = System.IO.Path.Combine(AssemblyInfoHelpBase.FfmpegToolPath, "ffprobe.exe"),
                    Arguments = "-v quiet -print_format json -show_format -show_streams -i \"" + filePath + "\"",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    StandardOutputEncoding = Encoding.UTF8
                };
                using (Process process = new Process())
                {
                    process.StartInfo = startInfo;
                    process.Start();
                    // Standard output is read to the end before WaitForExit. Waiting first can
                    // deadlock once ffprobe fills the pipe buffer with a large JSON document and
                    // blocks on the write.
                    string jsonOutput = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    builder.Append(jsonOutput);
                    // Output goes under AiffFilePath in a fixed "quiet" subfolder, which is
                    // created on demand so WriteAllText below does not fail on a missing
                    // directory.
                    string tempFilePath = System.IO.Path.Combine(AssemblyInfoHelpBase.AiffFilePath, "quiet");
                    if (!System.IO.Directory.Exists(tempFilePath))
                    {
                        System.IO.Directory.CreateDirectory(tempFilePath);
                    }
                    // The name comes from the input's base name, for example "D:\a\song.mp3"
                    // becomes "<AiffFilePath>\quiet\song.json", before ReFileName adjusts it.
                    outfileJsonPath = System.IO.Path.Combine(tempFilePath, System.IO.Path.GetFileNameWithoutExtension(filePath) + ".json");
                    outfileJsonPath = FileHelpBase.ReFileName(outfileJsonPath);
                    System.IO.File.WriteAllText(outfileJsonPath, jsonOutput, Encoding.UTF8);
                }
            }
            catch (Exception)
            {
                // Mirrors the success path so the caller still receives a usable path. An
                // exception thrown here, for example from directory creation, is not caught and
                // propagates to the caller.
                string tempFilePath = System.IO.Path.Combine(AssemblyInfoHelpBase.AiffFilePath, "quiet");
                if (!System.IO.Directory.Exists(tempFilePath))
                {
                    System.IO.Directory.CreateDirectory(tempFilePath);
                }
                outfileJsonPath = System.IO.Path.Combine(tempFilePath, System.IO.Path.GetFileNameWithoutExtension(filePath) + ".json");
                outfileJsonPath = FileHelpBase.ReFileName(outfileJsonPath);
                // An empty string is written rather than JSON, so any reader of this file must
                // treat zero length as "no media information".
                System.IO.File.WriteAllText(outfileJsonPath, "", Encoding.UTF8);
            }
            return outfileJsonPath;
        }
        #endregion

        #region 音频文件提取

        /// <summary>
        /// 转码AIFF格式文件
        /// </summary>
        /// <returns></returns>
        public static int ExtractMIDAndConvertAudioWav(string inputVideoPath, string outputWavPath)
        {
            // Decodes the input into 16-bit little-endian PCM WAV at 44.1 kHz stereo and returns
            // ffmpeg's exit code (0 on success), or -1 when Process.Start returns null. On an
            // exception it releases one semaphore slot directly, without touching activeTasks, and
            // rethrows.
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = System.IO.Path.Combine(AssemblyInfoHelpBase.FfmpegToolPath, "ffmpeg.exe"),
                    Arguments = "-i \"" + inputVideoPath + "\" -y -f wav -acodec pcm_s16le -ar 44100 -ac 2 " + CPUNumberProcessorsStr() + " \"" + outputWavPath + "\"",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                };
                using (Process process = Process.Start(startInfo))
                {
                    if (process == null)
                        return -1;
                    // Drains standard output before waiting so a full pipe cannot block ffmpeg;
                    // standard error is not redirected and needs no draining.
                    process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return process.ExitCode;
                }
            }
            catch (Exception)
            {
                // Calls Release directly rather than FfmpegSemaphoreRelease, so activeTasks is
                // left unchanged on this path.
                FfmpegSemaphore.Release();
                throw;
            }
        }
        /// <summary>
        /// 转码AIFF格式文件
        /// </summary>
        /// <returns></returns>
        public static int ExtractAndConvertAudioAiff(string inputVideoPath, string outputAiffPath, string hashCode, double volume = 100)
        {
            // Drops any video stream (-vn), applies the optional volume filter, and writes to
            // outputAiffPath. ffmpeg picks the container and codec from that path's extension. The
            // exit code is returned. Standard error is read asynchronously so the pipe never
            // fills, and only lines that look like errors are kept in builderError. On any
            // exception the error is logged, FfmpegSemaphoreRelease frees a slot and decrements
            // activeTasks, and -1 is returned.
            try
            {
                StringBuilder builderError = new StringBuilder();
                // SetVolume returns null at 100%, and string concatenation turns null into an
                // empty string, so the filter is simply absent at the default volume.
                string volumeStr = SetVolume(volume);
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = System.IO.Path.Combine(AssemblyInfoHelpBase.FfmpegToolPath, "ffmpeg.exe"),
                    Arguments = "-i \"" + inputVideoPath + "\" -vn " + volumeStr + " " + IsVIPTo60() + " " + CPUNumberProcessorsStr() + " -y \"" + outputAiffPath + "\"",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardError = true,
                };

                using Process process = new Process
                {
                    StartInfo = startInfo,
                };

                // Raised on a thread-pool thread once per line of standard error. e.Data is null
                // at end of stream, which the whitespace check below also filters out.
                process.ErrorDataReceived += (sender, e) =>
                {
                    try
                    {
                        string s = e.Data;
                        if (string.IsNullOrWhiteSpace(s)) return;

                        // ★ 只收集错误行，不做进度解析（Probe 在外面做）
                        if (s.Contains("Error") || s.Contains("Invalid") || s.Contains("failed"))
                        {
                            builderError.AppendLine(s);
                        }
                    }
                    catch { }
                };

                process.Start();
                // BeginErrorReadLine is only valid after Start, and it must be called or the
                // redirected stream is never read.
                process.BeginErrorReadLine();
                // The parameterless WaitForExit also waits for the asynchronous stderr reader to
                // reach end of stream, so every ErrorDataReceived call has finished before the
                // exit code is read.
                process.WaitForExit();

                return process.ExitCode;
            }
            catch (Exception ex)
            {
                LogHelpBase.LogException(ex, "error_log");
                FfmpegSemaphoreRelease(hashCode);
                return -1;
            }
        }

        /// <summary>
        /// 避免进度问题-后面进度需求有需要再改
        /// </summary>
        /// <returns></returns>
        public static int ExtractAndConvertAudioAiff2(string inputVideoPath, string outputAiffPath, string hashCode, double volume = 100)
        {
            // Same command as ExtractAndConvertAudioAiff but without redirecting standard error,
            // so no lines are parsed and nothing needs draining. It returns ffmpeg's exit code, -1
            // when no process starts, and -1 after FfmpegSemaphoreRelease when an exception
            // occurs.
            try
            {
                string volumeStr = SetVolume(volume);
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = System.IO.Path.Combine(AssemblyInfoHelpBase.FfmpegToolPath, "ffmpeg.exe"),
                    Arguments = "-i \"" + inputVideoPath + "\" -vn " + volumeStr + " " + IsVIPTo60() + " " + CPUNumberProcessorsStr() + " -y \"" + outputAiffPath + "\"",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                };
                using (Process process = Process.Start(startInfo))
                {
                    if (process == null)
                        return -1;
                    // Standard output is redirected but never read, so this wait relies on ffmpeg
                    // writing little or nothing to stdout when its output is a file.
                    process.WaitForExit();
                    return process.ExitCode;
                }
            }
            catch (Exception ex)
            {
                FfmpegSemaphoreRelease(hashCode);
                return -1;
            }
        }

        /// <summary>
        /// 音量处理
        /// volume 是一个百分比，100% 为原音量
        /// </summary>
        /// <param name="volume"></param>
        /// <returns></returns>
        public static string SetVolume(double volume = 100)
        {
            // volume is a percentage: exactly 100 yields null, meaning no filter. Otherwise it is
            // divided by 100 into a gain factor for the volume filter, so 150 gives " -filter:a
            // \"volume=1.5\" " and 50 gives volume=0.5. The returned string carries its own
            // leading and trailing spaces.
            if (volume == 100) return null;

            // 将百分比转化为倍数
            double volumeMultiplier = volume / 100;

            // 根据用户的音量选择生成相应的参数
            return $" -filter:a \"volume={volumeMultiplier}\" ";
        }

        /// <summary>
        /// 合并aiff文件
        /// </summary>
        /// <param name="secondAiffPath"></param>
        /// <param name="outputPath"></param>
        /// <returns></returns>
        public static int MergeAiffFiles(string secondAiffPath, string outputPath)
        {
            // Prepends the jingle at AssemblyInfoHelpBase.SloganDefaultPath to secondAiffPath
            // using ffmpeg's concat demuxer. The result is 16-bit little-endian PCM at 44.1 kHz
            // stereo. Returns the exit code, or -1 if the process cannot start or anything throws;
            // failures are only reported on the console.
            try
            {
                // 创建输入文件的列表文件
                string listFilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "files33.txt");
                // Each line uses the concat demuxer's "file '<path>'" syntax, and the order of
                // lines is the playback order: jingle first, then the user's file. -safe 0 on the
                // command line is what allows absolute paths in the list.
                string[] files = new string[]
                {
                $"file '{AssemblyInfoHelpBase.SloganDefaultPath.Replace("'", "'\\''")}'" ,
                 $"file '{secondAiffPath.Replace("'", "'\\''")}'"
                };
                System.IO.File.WriteAllLines(listFilePath, files);

                int exitCode;
                // 构造 FFmpeg 命令，并输出到控制台
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = System.IO.Path.Combine(AssemblyInfoHelpBase.FfmpegToolPath, "ffmpeg.exe"),
                    Arguments = $"-f concat -safe 0 -i \"{listFilePath}\" " + CPUNumberProcessorsStr() + $" -acodec pcm_s16le -ar 44100 -ac 2  -y \"{outputPath}\"",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                };

                using (Process process = Process.Start(startInfo))
                {
                    if (process == null)
                    {
                        Console.WriteLine("Failed to start FFmpeg process.");
                        return -1;
                    }

                    // 获取 FFmpeg 输出并打印到控制台
                    string result = process.StandardOutput.ReadToEnd();
                    // Standard output is read fully before waiting for the same pipe-deadlock
                    // reason as elsewhere; ffmpeg's diagnostics go to stderr, which is not
                    // captured here.
                    process.WaitForExit();
                    exitCode = process.ExitCode;

                    if (exitCode == 0)
                    {
                        Console.WriteLine("Successfully merged AIFF files into: " + outputPath);
                    }
                    else
                    {
                        Console.WriteLine($"FFmpeg process failed with exit code {process.ExitCode}:\n{result}");
                    }
                }

                // The list file is deleted only after ffmpeg has exited, since ffmpeg reads it
                // while running.
                System.IO.File.Delete(listFilePath);
                return exitCode;
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred: " + ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// 文件格式更换
        /// </summary>
        /// <param name="itemVM"></param>
        /// <param name="filePath"></param>
        public static bool? ExtractAndConvertAudio(_1AudioConversionItemVM itemVM, string filePath, bool isSloganDefaultPath = true)
        {
            // Converts one file to the chosen output format and blocks until ffmpeg exits. The
            // outcome lives in Successful: true for success, false when an error line appears or
            // Start fails, and null when cancellation is seen while stderr lines arrive. When the
            // process exits, the Exited handler raises OnSuccessChanged, OnErrorChanged or
            // OnCancelTheTaskChanged from that value. Only the success path and the exception path
            // release the semaphore. A null itemVM returns false at once without touching the
            // semaphore.
            bool? Successful = true;
            StringBuilder builderError = new StringBuilder();
            try
            {
                string outfilePath = null;
                if (itemVM == null)
                {
                    Successful = false;
                    return Successful;
                }
                StringBuilder builder = new StringBuilder();
                // Unregistered users, or a missing UserConfig, get the jingle before and after the
                // file when isSloganDefaultPath is true. It uses three inputs joined by the concat
                // filter with n=3, no video (v=0) and one audio stream (a=1), labelled [out] and
                // mapped as the only output. [0:0][1:0][2:0] takes the first stream of each input,
                // so the source's first stream must be audio.
                if (AssemblyInfoHelpBase.UserConfig == null || AssemblyInfoHelpBase.UserConfig?.isreg != 1)
                {
                    if (isSloganDefaultPath)
                    {
                        builder.Append(" -i \"" + AssemblyInfoHelpBase.SloganDefaultPath + "\" -i \"" + filePath + "\" -i \"" + AssemblyInfoHelpBase.SloganDefaultPath + "\" -filter_complex \"[0:0][1:0][2:0]concat=n=3:v=0:a=1[out]\" -map \"[out]\" ");
                    }
                    else
                    {
                        builder.Append(" -i \"" + filePath + "\" ");
                    }
                }
                else
                {
                    builder.Append(" -i \"" + filePath + "\" ");
                }
                // Save option Id 0 writes next to the source file. Any other option uses the
                // folder text in Contents, to which PingOutPath appends the application-title
                // subfolder.
                if (itemVM.OutputFormatItem.CmbSaveSelectItem.Id == 0)
                {
                    outfilePath = System.IO.Path.GetDirectoryName(itemVM.FilePath);
                }
                else
                {
                    outfilePath = itemVM.OutputFormatItem.CmbSaveSelectItem.Contents;
                    outfilePath = PingOutPath(outfilePath);
                }
                // If the chosen folder fails the validity, access or drive check, output falls
                // back to OutDefaultPath, which is created when missing. Output therefore never
                // goes to a rejected folder.
                if (!(FileHelpBase.IsValidPath(outfilePath) && FileHelpBase.CheckFolderAccess(outfilePath) && FileHelpBase.CheckDriveExists(outfilePath)))
                {
                    outfilePath = AssemblyInfoHelpBase.OutDefaultPath;
                    if (!System.IO.Directory.Exists(outfilePath))
                    {
                        System.IO.Directory.CreateDirectory(outfilePath);
                    }
                }
                // The output name is the source's base name plus the lowercased format Note. For
                // example, "C:\in\song.flac" with Note "MP3" becomes "<folder>\song.mp3", and
                // ReFileName then adjusts the name.
                outfilePath = System.IO.Path.Combine(outfilePath, System.IO.Path.GetFileNameWithoutExtension(itemVM.FilePath) + "." + itemVM.OutputFormatItem.CbxDCGSItem.Note.ToLower());
                outfilePath = FileHelpBase.ReFileName(outfilePath);
                var outputFormat = itemVM.OutputFormatItem;
                #region 赋值
                int sampleRate = 0;
                // For the sample-rate, channel and bitrate combos, a Contents of "-1" means "same
                // as source" and takes the value probed onto itemVM. Any other value must parse as
                // an integer. A FormatException here lands in the outer catch, which releases a
                // slot and rethrows.
                if (outputFormat.CbxCYLItem?.Contents == "-1")
                {
                    sampleRate = (int)itemVM.SampleRate;
                }
                else
                {
                    sampleRate = int.Parse(outputFormat.CbxCYLItem.Contents);
                }

                int channel = 0;
                if (outputFormat.CbxSDItem?.Contents == "-1")
                {
                    channel = (int)itemVM.Channels;
                }
                else
                {
                    channel = int.Parse(outputFormat.CbxSDItem.Contents);
                }

                int bitrate = 0;
                if (outputFormat.CbxZLItem?.Contents == "-1")
                {
                    bitrate = (int)itemVM.BitRate;
                }
                else
                {
                    bitrate = int.Parse(outputFormat.CbxZLItem.Contents);
                }

                // The requested numbers for this format go through AudioConfigValidatorHelpBase.
                // From here on, the -ar, -ac, -b:a and -q:a values are read from config, not from
                // the raw locals.
                AudioConfigValidatorHelpBase.ValidateAndFixConfig(outputFormat.CbxDCGSItem.Note, sampleRate, channel, bitrate, out ConfigOptionItemModels config);
                #endregion
                // Sample rate: every path emits config.SampleRate, except that a "same as source"
                // choice for AMR is forced to 8000. AMR-NB only supports 8 kHz, so a 44100 source
                // with AMR output gets "-ar 8000".
                if (itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() != "OGG")
                {
                    if (itemVM.OutputFormatItem.CbxCYLItem.Contents != "-1")
                    {
                        builder.Append($" -ar {config.SampleRate}");
                    }
                    else
                    {
                        if (itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() == "AMR" && config.SampleRate != 8000)
                        {
                            builder.Append($" -ar 8000");
                        }
                        else
                        {
                            builder.Append($" -ar {config.SampleRate}");
                        }
                    }
                }
                else
                {
                    if (itemVM.OutputFormatItem.CbxCYLItem.Contents != "-1")
                    {
                        builder.Append($" -ar {config.SampleRate}");
                    }
                    else
                    {
                        builder.Append($" -ar {config.SampleRate}");
                    }
                }
                // AMR is always written as mono (-ac 1), because AMR-NB only encodes one channel.
                // Every other format uses config.Channels whether or not the user chose "same as
                // source".
                if (itemVM.OutputFormatItem.CbxSDItem.Contents != "-1")
                {
                    if (itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() == "AMR")
                    {
                        builder.Append($" -ac 1");
                    }
                    else
                    {
                        builder.Append($" -ac {config.Channels}");
                    }
                }
                else
                {
                    if (itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() == "AMR")
                    {
                        builder.Append($" -ac 1");
                    }
                    else
                    {
                        builder.Append($" -ac {config.Channels}");
                    }
                }
                // Bitrate: WAV, AU, FLAC and AIFF get no -b:a, since their PCM or lossless
                // encoders ignore it. For other formats an explicit choice gets a "k" suffix. A
                // "same as source" choice appends config.BitRates bare, which ffmpeg reads as bits
                // per second. OGG uses -q:a with config.BitRates as a Vorbis quality, and only
                // when explicitly chosen.
                if (itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() != "OGG")
                {
                    if (!(itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() == "WAV" || itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() == "AU" || itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() == "FLAC" || itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() == "AIFF"))
                    {
                        if (itemVM.OutputFormatItem.CbxZLItem.Contents != "-1")
                        {
                            var s = config.BitRates.ToString();
                            if (itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() == "AMR")
                            {
                                // AMR values are divided by 100 and printed with two decimals
                                // before the "k" is added. For example, 1220 becomes "12.20" and
                                // then "-b:a 12.20k".
                                s = (config.BitRates / 100.0).ToString("f2");
                            }

                            // The number's text never contains "k" on its own, so the suffix is
                            // always appended here. For example, 192 becomes "-b:a 192k".
                            if (!s.Contains("k")) s = s + "k";
                            builder.Append($" -b:a " + s);
                        }
                        else
                        {
                            builder.Append($" -b:a {config.BitRates}");
                        }
                    }
                }
                else
                {
                    if (itemVM.OutputFormatItem.CbxZLItem.Contents != "-1")
                    {
                        builder.Append($" -q:a {config.BitRates}");
                    }
                }
                // The codec is chosen from the format Note. A Note not listed emits no -c:a,
                // leaving ffmpeg to choose the default encoder for the output extension. M4R
                // forces the ipod muxer explicitly instead of relying on the extension.
                switch (itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper())
                {
                    case "MP3":
                        builder.Append(" -c:a libmp3lame ");
                        break;
                    case "WAV":
                        builder.Append(" -c:a pcm_s16le  ");
                        break;
                    case "AU":
                        builder.Append(" -c:a pcm_mulaw ");
                        break;
                    case "AIFF":
                        builder.Append(" -c:a pcm_s16be  ");
                        break;
                    case "OGG":
                        builder.Append(" -c:a libvorbis  ");
                        break;
                    case "FLAC":
                        builder.Append(" -c:a flac  ");
                        break;
                    case "MP2":
                        builder.Append(" -c:a mp2  ");
                        break;
                    case "M4A":
                        builder.Append(" -c:a aac  ");
                        break;
                    case "M4R":
                        builder.Append(" -c:a aac -f ipod ");
                        break;
                    case "AC3":
                        builder.Append(" -c:a ac3  ");
                        break;
                    case "AAC":
                        builder.Append(" -c:a aac  ");
                        break;
                    case "AMR":
                        builder.Append(" -c:a libopencore_amrnb   ");
                        break;
                }
                // Each tag value passes through EscapeArgument because it sits inside double
                // quotes on the command line. A null field becomes an empty quoted string, so that
                // tag is written as empty rather than left out.
                if (itemVM.AudioInformationItem != null)
                {
                    builder.Append(" -metadata title=\"" + EscapeArgument(itemVM.AudioInformationItem.Title) + "\" ");
                    builder.Append(" -metadata artist=\"" + EscapeArgument(itemVM.AudioInformationItem.Artist) + "\" ");
                    builder.Append(" -metadata album=\"" + EscapeArgument(itemVM.AudioInformationItem.Album) + "\" ");
                    builder.Append(" -metadata date=\"" + EscapeArgument(itemVM.AudioInformationItem.Year) + "\" ");//时间 必须是4位数字
                    builder.Append(" -metadata genre=\"" + EscapeArgument(itemVM.AudioInformationItem.Genre) + "\" ");
                }

                #region 处理警告const
                // The output path must be the last argument, because ffmpeg treats the trailing
                // non-option argument as the output file and applies the preceding options to it.
                builder.Append(" " + CPUNumberProcessorsStr() + " -y \"" + outfilePath + "\"");
                #endregion
                // Standard error is decoded as UTF-8 so progress lines and echoed non-ASCII file
                // names come through intact. Standard output is redirected but not read by this
                // method.
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = System.IO.Path.Combine(AssemblyInfoHelpBase.FfmpegToolPath, "ffmpeg.exe"),
                    Arguments = builder.ToString(),
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardError = true,
                    StandardOutputEncoding = Encoding.UTF8,
                    StandardErrorEncoding = Encoding.UTF8,
                };

                using var process = new Process
                {
                    StartInfo = startInfo,
                };

                // Runs on a reader thread for every stderr line. It checks for cancellation,
                // updates progress and detects errors in that order, all through the captured
                // Successful variable that the Exited handler and the return statement later read.
                process.ErrorDataReceived += (sender, e) =>
                {
                    try
                    {
                        string data = e.Data;
                        if (data != null)
                        {
                            // A null Cts counts as cancelled. Cancellation is only noticed when
                            // ffmpeg prints another stderr line, and it sets Successful to null
                            // before killing the process so the Exited handler raises the cancel
                            // event.
                            if (itemVM.Cts == null || itemVM.Cts.Token.IsCancellationRequested)
                            {
                                try
                                {
                                    Successful = null;
                                    process.Kill();                                 // 你的 ffmpeg 正在跑的进程
                                }
                                catch
                                {
                                }
                                return;
                            }
                            // ★ 进度解析仍在，但使用 Probe() 的 itemVM.Duration
                            if (data.Contains("time="))
                            {
                                // The pattern needs the HH:MM:SS.cc form. For example,
                                // "time=00:01:30.00" with a probed Duration of 3:00 gives 50 + (90
                                // / 180) × 50 = 75, so this encode fills the 50–100 band of the
                                // item's progress, capped at 100.
                                Match match = Regex.Match(data, @"time=(\d{2}:\d{2}:\d{2}\.\d{2})");
                                if (match.Success)
                                {
                                    if (TimeSpan.TryParse(match.Groups[1].Value, out TimeSpan currentTime))
                                    {
                                        if (itemVM.Duration.TotalSeconds > 0)
                                        {
                                            double progress = 50 + ((currentTime.TotalSeconds / itemVM.Duration.TotalSeconds) * 50);
                                            itemVM.Progress = Math.Min(100, Math.Round(progress, 2));
                                        }
                                        else
                                        {
                                            // Without a probed duration there is no ratio to
                                            // compute, so progress holds at 50 until the job ends.
                                            itemVM.Progress = 50;
                                        }
                                    }
                                }
                            }

                            // ★ 错误检测保持不变
                            if (data.Contains("Error") || data.Contains("Invalid") || data.Contains("failed"))
                            {
                                // The first error-looking line marks the job failed and kills
                                // ffmpeg. Kill throws if the process has already exited, which the
                                // empty catch absorbs.
                                try
                                {
                                    builderError.AppendLine(data);
                                    Successful = false;
                                    process.Kill();                                 // 你的 ffmpeg 正在跑的进程
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                };
                // Exited is only raised when EnableRaisingEvents is true. It is set before Start
                // so that a very short run still triggers the handler.
                process.EnableRaisingEvents = true;
                // Fires after ffmpeg terminates, whether normally or through Kill, on a thread
                // other than the caller's. Success sets OutFilePath before raising
                // OnSuccessChanged so subscribers can read it; the error and cancel events do not
                // release the semaphore here.
                process.Exited += (sender, e) =>
                {
                    if (Successful == true)
                    {
                        FfmpegSemaphoreRelease(itemVM.HashCode);
                        itemVM.OutFilePath = outfilePath;
                        OnSuccessChanged?.Invoke(itemVM);
                    }
                    else if (Successful == false)
                    {
                        OnErrorChanged?.Invoke(itemVM);
                    }
                    else
                    {
                        OnCancelTheTaskChanged?.Invoke(itemVM);

                    }
                };
                if (!process.Start())
                {
                    Successful = false;
                }
                process.BeginErrorReadLine();
                // Blocks the caller until ffmpeg exits and the asynchronous stderr reader has
                // drained, so Successful already reflects every parsed line when this method
                // returns. ffmpeg exits with 0 on success; any other exit code makes the return
                // value false.
                process.WaitForExit();
                if (process?.ExitCode != 0)
                {
                    Successful = false;
                }
                return Successful;
            }
            catch (Exception)
            {
                // Any exception while preparing or starting the job frees a slot and decrements
                // the counter before rethrowing, so the caller sees the original exception.
                FfmpegSemaphoreRelease(itemVM.HashCode);
                throw;
            }
        }

        /// <summary>
        /// 音频格式转码
        /// </summary>
        public static void ExtractAndConvertAudio2(_3AudioMergeItemVM itemVM, string filePath)
        {
            // Compresses or re-encodes one file for the merge feature and blocks until ffmpeg
            // exits or cancellation is detected. Results are reported only through
            // On3SuccessChanged, On3ErrorChanged and On3CancelTheTaskChanged from the Exited
            // handler. Cancellation is checked by polling every 100 ms instead of waiting for
            // stderr lines. Only the success path and the exception path release the semaphore.
            StringBuilder builderError = new StringBuilder();
            bool? Successful = true;
            try
            {
                string outfilePath = null;
                if (itemVM == null)
                {
                    return;
                }
                StringBuilder builder = new StringBuilder();
                // The same jingle-before-and-after concat filter as the conversion job, applied to
                // users who are not registered.
                if (AssemblyInfoHelpBase.UserConfig == null || AssemblyInfoHelpBase.UserConfig?.isreg != 1)
                {
                    builder.Append(" -i \"" + AssemblyInfoHelpBase.SloganDefaultPath + "\" -i \"" + filePath + "\" -i \"" + AssemblyInfoHelpBase.SloganDefaultPath + "\" -filter_complex \"[0:0][1:0][2:0]concat=n=3:v=0:a=1[out]\" -map \"[out]\" ");
                }
                else
                {
                    builder.Append(" -i \"" + filePath + "\" ");
                }
                if (itemVM.OutputFormatItem.CmbSaveSelectItem.Id == 0)
                {
                    outfilePath = System.IO.Path.GetDirectoryName(itemVM.FilePath);
                }
                else
                {
                    outfilePath = itemVM.OutputFormatItem.CmbSaveSelectItem.Contents;
                    outfilePath = PingOutPath(outfilePath);
                }
                if (!(FileHelpBase.IsValidPath(outfilePath) && FileHelpBase.CheckFolderAccess(outfilePath) && FileHelpBase.CheckDriveExists(outfilePath)))
                {
                    outfilePath = AssemblyInfoHelpBase.OutDefaultPath;
                    if (!System.IO.Directory.Exists(outfilePath))
                    {
                        System.IO.Directory.CreateDirectory(outfilePath);
                    }
                }
                // A format Contents of "-1" means "keep the source format". If the source
                // extension is not in OutAudioMergeFileFilter, the output becomes .mp3; otherwise
                // the Note's extension is used. For example, "talk.xyz" not in the filter becomes
                // the fixed prefix plus "talk.mp3".
                if (itemVM.OutputFormatItem.CbxDCGSItem.Contents == "-1")
                {
                    if (!AudioFormatHelpBase.IsValidAudioFiles(System.IO.Path.GetExtension(itemVM.FilePath), AudioFormatHelpBase.OutAudioMergeFileFilter))
                    {
                        outfilePath = System.IO.Path.Combine(outfilePath, "压缩_" + System.IO.Path.GetFileNameWithoutExtension(itemVM.FilePath) + ".mp3");
                    }
                    else
                    {
                        outfilePath = System.IO.Path.Combine(outfilePath, "压缩_" + System.IO.Path.GetFileNameWithoutExtension(itemVM.FilePath) + "." + itemVM.OutputFormatItem.CbxDCGSItem.Note.ToLower());
                    }
                }
                else
                {
                    outfilePath = System.IO.Path.Combine(outfilePath, "压缩_" + System.IO.Path.GetFileNameWithoutExtension(itemVM.FilePath) + "." + itemVM.OutputFormatItem.CbxDCGSItem.Note.ToLower());
                }
                outfilePath = FileHelpBase.ReFileName(outfilePath);
                // Model type 0 passes CompressionRatio straight to -q:a as an encoder quality,
                // adds -ar 8000 for AMR, and sets no channel or bitrate options.
                if (itemVM.ModelType == AudioMergeModelType.CompressionRatioModel)
                {
                    builder.Append($" -q:a {itemVM.CompressionRatio} ");
                    if (itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() == "AMR")
                    {
                        builder.Append($" -ar 8000");
                    }
                }
                else
                {
                    #region 赋值

                    var outputFormat = itemVM.OutputFormatItem;
                    // The source values are the starting point. The bitrate is divided by 1000
                    // here, but that value is always replaced by one of the two branches below.
                    int sampleRate = (int)itemVM.SampleRate;
                    int channel = (int)itemVM.Channels;
                    int bitrate = (int)itemVM.BitRate / 1000;
                    // File-size mode parses the DesiredBitRate text, and a non-numeric value
                    // throws into the outer catch, which releases a slot. The other mode takes
                    // BitRateTypeItem.BitRate directly.
                    if (itemVM.ModelType == AudioMergeModelType.FileSizeModel)
                    {
                        bitrate = int.Parse(itemVM.FileSizeTypeItem.DesiredBitRate);
                    }
                    else
                    {
                        bitrate = itemVM.BitRateTypeItem.BitRate;
                    }
                    // 自动修正参数（超出时取最大最小值）
                    AudioConfigValidatorHelpBase.ValidateAndFixConfig(outputFormat.CbxDCGSItem.Note, sampleRate, channel, bitrate, out ConfigOptionItemModels config);
                    // The locals are overwritten with the validated values, so the flags below use
                    // the corrected numbers.
                    sampleRate = config.SampleRate;
                    channel = config.Channels;
                    bitrate = config.BitRates;
                    #endregion
                    // AMR is forced to 8000 Hz unless the validator already produced that rate.
                    // Every other format, and all three OGG branches, emit the validated
                    // sampleRate.
                    if (itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() != "OGG")
                    {
                        if (itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() == "AMR" && config.SampleRate != 8000)
                        {
                            builder.Append($" -ar 8000");
                        }
                        else
                        {
                            builder.Append($" -ar {sampleRate}");
                        }
                    }
                    else
                    {
                        if (itemVM.OutputFormatItem.CbxCYLItem == null)
                        {
                            builder.Append($" -ar {sampleRate}");
                        }
                        else if (itemVM.OutputFormatItem.CbxCYLItem.Contents != "-1")
                        {
                            builder.Append($" -ar {sampleRate}");
                        }
                        else
                        {
                            builder.Append($" -ar {sampleRate}");
                        }
                    }

                    // AMR is forced to mono; other formats use the validated channel count.
                    if (itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() == "AMR")
                    {
                        builder.Append($" -ac 1");
                    }
                    else
                    {
                        builder.Append($" -ac {channel}");
                    }

                    // Lossy non-OGG formats get "-b:a <n>k" only when the validated bitrate is
                    // non-zero; for example, 96 becomes "-b:a 96k". A zero leaves the encoder's
                    // default. OGG always gets -q:a with config.BitRates used as the Vorbis
                    // quality.
                    if (itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() != "OGG")
                    {
                        if (!(itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() == "WAV" || itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() == "AU" || itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() == "FLAC" || itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() == "AIFF") && bitrate != 0)
                        {
                            var s = bitrate.ToString();
                            if (!s.Contains("k")) s = s + "k";
                            builder.Append($" -b:a " + s);
                        }
                    }
                    else
                    {
                        builder.Append($" -q:a {config.BitRates}");
                    }

                }

                // M4A and AAC share the aac encoder. M4R also uses aac but forces the ipod muxer.
                switch (itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper())
                {
                    case "MP3":
                        builder.Append(" -c:a libmp3lame ");
                        break;
                    case "WAV":
                        builder.Append(" -c:a pcm_s16le  ");
                        break;
                    case "AU":
                        builder.Append(" -c:a pcm_mulaw ");
                        break;
                    case "AIFF":
                        builder.Append(" -c:a pcm_s16be  ");
                        break;
                    case "OGG":
                        builder.Append(" -c:a libvorbis  ");
                        break;
                    case "FLAC":
                        builder.Append(" -c:a flac  ");
                        break;
                    case "MP2":
                        builder.Append(" -c:a mp2  ");
                        break;
                    case "M4A":
                    case "AAC":
                        builder.Append(" -c:a aac  ");
                        break;
                    case "M4R":
                        builder.Append(" -c:a aac -f ipod ");
                        break;
                    case "AC3":
                        builder.Append(" -c:a ac3  ");
                        break;
                    case "AMR":
                        builder.Append(" -c:a libopencore_amrnb   ");
                        break;
                }
                if (itemVM.AudioInformationItem != null)
                {
                    builder.Append(" -metadata title=\"" + EscapeArgument(itemVM.AudioInformationItem.Title) + "\" ");
                    builder.Append(" -metadata artist=\"" + EscapeArgument(itemVM.AudioInformationItem.Artist) + "\" ");
                    builder.Append(" -metadata album=\"" + EscapeArgument(itemVM.AudioInformationItem.Album) + "\" ");
                    builder.Append(" -metadata date=\"" + EscapeArgument(itemVM.AudioInformationItem.Year) + "\" ");//时间 必须是4位数字
                    builder.Append(" -metadata genre=\"" + EscapeArgument(itemVM.AudioInformationItem.Genre) + "\" ");
                }

                #region 处理警告const
                // -compression_level 0 is added for every format; for FLAC it selects the fastest,
                // least-compressing setting. The output path again comes last.
                builder.Append(" " + CPUNumberProcessorsStr() + " -compression_level 0 -y \"" + outfilePath + "\"");
                #endregion
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = System.IO.Path.Combine(AssemblyInfoHelpBase.FfmpegToolPath, "ffmpeg.exe"),
                    Arguments = builder.ToString(),
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    RedirectStandardInput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    StandardOutputEncoding = Encoding.UTF8,
                    StandardErrorEncoding = Encoding.UTF8,
                };

                var process = new Process
                {
                    StartInfo = startInfo,
                };
                // Unlike the conversion handler, this one does no cancellation check, because the
                // polling loop below handles it. It also has no outer try, so only the Kill call
                // is guarded.
                process.ErrorDataReceived += (sender, e) =>
                {
                    string data = e.Data;
                    if (data != null)
                    {
                        #region 进度解析（Probe 提前获得 Duration）
                        if (data.Contains("time="))
                        {
                            Match match = Regex.Match(data, @"time=(\d{2}:\d{2}:\d{2}\.\d{2})");
                            if (match.Success)
                            {
                                if (TimeSpan.TryParse(match.Groups[1].Value, out TimeSpan currentTime))
                                {
                                    if (itemVM.Duration.TotalSeconds > 0)
                                    {
                                        double progress = 50 + ((currentTime.TotalSeconds / itemVM.Duration.TotalSeconds) * 50);
                                        itemVM.Progress = Math.Min(100, Math.Round(progress, 2));
                                    }
                                    else
                                    {
                                        itemVM.Progress = 50;
                                    }
                                }
                            }
                        }
                        #endregion
                        #region 错误检测
                        if (data.Contains("Error") || data.Contains("Invalid") || data.Contains("failed"))
                        {
                            try
                            {
                                builderError.AppendLine(data);
                                Successful = false;
                                process.Kill();                                 // 你的 ffmpeg 正在跑的进程
                            }
                            catch
                            {
                            }
                        }
                        #endregion
                    }
                    return;
                };
                process.EnableRaisingEvents = true;
                // Runs after termination, including after a kill from an error line or from
                // cancellation, and chooses the On3 event from the final Successful value.
                process.Exited += (sender, e) => {
                    if (Successful == true)
                    {
                        FfmpegSemaphoreRelease(itemVM.HashCode);
                        itemVM.OutFilePath = outfilePath;
                        On3SuccessChanged?.Invoke(itemVM);
                    }
                    else if (Successful == false)
                    {
                        On3ErrorChanged?.Invoke(itemVM);
                    }
                    else
                    {
                        On3CancelTheTaskChanged?.Invoke(itemVM);
                    }
                };
                if (!process.Start())
                {
                    Successful = false;
                }
                process.BeginErrorReadLine();
                // WaitForExit(100) returns false while ffmpeg is still running, so the
                // cancellation token is checked about ten times a second. itemVM.Cts must be
                // non-null; a null Cts throws here and reaches the outer catch.
                while (!process.WaitForExit(100))
                {
                    if (itemVM.Cts.Token.IsCancellationRequested)
                    {
                        try
                        {
                            // Successful is set to null before Kill so the Exited handler, which
                            // runs after the kill, raises the cancel event rather than error or
                            // success. The method then returns without waiting for that handler.
                            Successful = null;
                            process.Kill();                                     // 你的 ffmpeg 正在跑的进程
                        }
                        catch
                        {
                        }
                        return;
                    }
                }
            }
            catch (Exception)
            {
                // Preparation or start failures free a slot and decrement the counter before the
                // exception propagates.
                FfmpegSemaphoreRelease(itemVM.HashCode);
                throw;
            }
        }

        #endregion
        #region 拼接aai音频
        /// <summary>
        /// 拼接aai音频
        /// </summary>
        /// <param name="listFilePath"></param>
        /// <param name="outputAiffPath"></param>
        /// <returns></returns>
        public static int ExtractAndConvertAIFF(string listFilePath, string outputAiffPath)
        {
            // Runs the concat demuxer over the list file at listFilePath and writes big-endian
            // 16-bit PCM (AIFF's sample format) to outputAiffPath. Returns the exit code, or -1
            // when the process does not start or anything throws; the exception itself is not
            // reported.
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = System.IO.Path.Combine(AssemblyInfoHelpBase.FfmpegToolPath, "ffmpeg.exe"),
                    Arguments = " -f concat -safe 0 -i \"" + listFilePath + "\" -acodec pcm_s16be " + CPUNumberProcessorsStr() + "  -y \"" + outputAiffPath + "\"",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                };
                using (Process process = Process.Start(startInfo))
                {
                    if (process == null)
                        return -1;
                    // Standard output is drained before waiting to avoid a pipe deadlock; standard
                    // error is not redirected.
                    process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return process.ExitCode;
                }
            }
            catch (Exception ex)
            {
                return -1;
            }
        }
        #endregion

        #region 重新拼接aai音频
        /// <summary>
        /// Rewrites a concat list so that every entry has the same format. Each listed file is
        /// re-encoded to converted_N.aiff (44.1 kHz, stereo, 16-bit) in the list's own folder.
        /// Every other file in that folder is deleted, the list file included. The list is then
        /// written again with only the converted paths. The concat demuxer expects matching stream
        /// parameters across entries, which this normalisation provides. The last exit code is
        /// returned, so 0 means every entry converted.
        /// </summary>
        public static int ExtractAndConvertAIFFConcat(string listFilePath)
        {
            int exitCode = -1;
            int index = 1;
            string[] files = System.IO.File.ReadAllLines(listFilePath);
            List<string> tempFilePathList = new List<string>();
            if (files != null || (files != null && files.Length < 0))
            {
                var other = "";
                foreach (var item in files)
                {
                    // Each line is reduced to a bare path by removing the leading "file" directive,
                    // the surrounding single quotes and spaces, and turning each escaped quote '\''
                    // back into '. For example, "file 'D:\t\a.aiff'" becomes "D:\t\a.aiff".
                    string fileStr = item.Trim();
                    if (fileStr.StartsWith("file")) fileStr = fileStr.Substring(4).Trim();
                    if (fileStr.Length >= 2 && fileStr.StartsWith("'") && fileStr.EndsWith("'")) fileStr = fileStr.Substring(1, fileStr.Length - 2);
                    fileStr = fileStr.Replace("'\\''", "'");
                    // index starts at 1 and advances once per line, so the temporary files are
                    // converted_1.aiff, converted_2.aiff and so on, beside the list file.
                    var tempPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(listFilePath), $"converted_{index}.aiff");
                    StringBuilder builder = new StringBuilder();
                    builder.Append(" -i \"" + fileStr + "\" -ar 44100 -ac 2 -sample_fmt s16 " + other + " " + CPUNumberProcessorsStr() + " -y \"" + tempPath + "\"");
                    ProcessStartInfo startInfo = new ProcessStartInfo
                    {
                        FileName = System.IO.Path.Combine(AssemblyInfoHelpBase.FfmpegToolPath, "ffmpeg.exe"),
                        Arguments = builder.ToString(),
                        RedirectStandardOutput = true,
                        UseShellExecute = false,
                        CreateNoWindow = true,
                    };
                    using (Process process = Process.Start(startInfo))
                    {
                        // A null process returns -1 at once, skipping the cleanup and the list
                        // rewrite.
                        if (process == null)
                            return -1;
                        process.StandardOutput.ReadToEnd();
                        process.WaitForExit();
                        exitCode = process.ExitCode;
                        // The first failing entry stops the loop. The cleanup and rewrite below
                        // still run, so the new list contains only the files converted before the
                        // failure, and the non-zero code is returned.
                        if (exitCode != 0)
                            break;
                        tempFilePathList.Add(tempPath);
                    }
                    index++;
                }
                // Deletes every file in the list's folder whose name does not start with
                // converted_ (case-insensitive). That includes the original list file and any
                // source files stored in the same folder; only the converted outputs survive.
                var directoryFiles = System.IO.Directory.EnumerateFiles(System.IO.Path.GetDirectoryName(listFilePath), "*.*").ToList();
                if (directoryFiles != null)
                {
                    foreach (var item in directoryFiles)
                    {
                        if (!System.IO.Path.GetFileName(item).StartsWith("converted_", StringComparison.OrdinalIgnoreCase))
                        {
                            System.IO.File.Delete(item);
                        }
                    }
                }
                // The list is recreated without a byte-order mark, so its first line starts
                // directly with the file directive. Each single quote in a path is written as
                // '\'' (close the quote, escaped quote, reopen the quote).
                System.IO.File.WriteAllLines(listFilePath, tempFilePathList.Select(f => $"file '{f.Replace("'", "'\\''")}'"), new UTF8Encoding(false));
                return exitCode;
            }
            return exitCode;
        }
        #endregion

        #region 音频拼接
        /// <summary>
        /// 文件格式更换
        /// </summary>
        /// <param name="itemVM"></param>
        /// <param name="filePath"></param>
        public static void ExtractAndCombinedAudio(_2AudioCombinedItemVM itemVM, string filePath)
        {
            // Encodes one already-prepared input, such as a concatenated file, into a
            // timestamp-named output in the chosen format. No jingle is added. Progress goes to
            // the static On2ProgressChanged event rather than onto the item. The outcome events
            // fire from Exited, and cancellation is polled every 100 ms. This method never
            // releases the semaphore itself, and the numbered log lines mark how far setup got.
            bool? Successful = true;
            try
            {
                // 标记输出规则：  封装容器（输出格式） = 扩展名     编码格式 = -c:a（或 -c:v） 指定音频/视频编码  
                StringBuilder builderError = new StringBuilder();
                string outfilePath = null;
                if (itemVM == null)
                {
                    return;
                }
                StringBuilder builder = new StringBuilder();
                // On XP, "-loglevel quiet" stops ffmpeg from printing time= and error lines. The
                // stderr handler then sees nothing, progress jumps straight to 100 on exit, and
                // Successful keeps the value from Start.
                if (AssemblyInfoHelpBase.IsWindowsXP())
                {
                    builder.Append(" -loglevel quiet ");
                }
                builder.Append(" -i \"" + filePath + "\" ");
                if (itemVM.OutputFormatItem.CmbSaveSelectItem.Id == 0)
                {
                    outfilePath = System.IO.Path.GetDirectoryName(itemVM.FilePath);
                }
                else
                {
                    outfilePath = itemVM.OutputFormatItem.CmbSaveSelectItem.Contents;
                    outfilePath = PingOutPath(outfilePath);
                }
                // The chosen folder is created before the validity checks, so a folder that cannot
                // be created throws here and goes to the outer catch.
                if (!System.IO.Directory.Exists(outfilePath))
                {
                    System.IO.Directory.CreateDirectory(outfilePath);
                }
                LogHelpBase.LogException("第一步", "XP调试");
                if (!(FileHelpBase.IsValidPath(outfilePath) && FileHelpBase.CheckFolderAccess(outfilePath) && FileHelpBase.CheckDriveExists(outfilePath)))
                {
                    outfilePath = AssemblyInfoHelpBase.OutDefaultPath;
                    if (!System.IO.Directory.Exists(outfilePath))
                    {
                        System.IO.Directory.CreateDirectory(outfilePath);
                    }
                }
                LogHelpBase.LogException("第二步", "XP调试");
                // The name uses the fixed prefix, the start time formatted as yyyy_MM_dd_HH_mm_ss
                // and the lowercased Note. Two jobs started in the same second get the same base
                // name, which ReFileName then adjusts.
                outfilePath = System.IO.Path.Combine(outfilePath, "合并_" + System.DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss") + "." + itemVM.OutputFormatItem.CbxDCGSItem.Note.ToLower());
                outfilePath = FileHelpBase.ReFileName(outfilePath);
                var outputFormat = itemVM.OutputFormatItem;
                #region 赋值
                int sampleRate = 0;
                // These combos are read without null checks, so a missing sample-rate, channel or
                // bitrate item throws here and the outer catch logs and rethrows. "-1" again means
                // "same as source".
                if (outputFormat.CbxCYLItem.Contents == "-1")
                {
                    sampleRate = (int)itemVM.SampleRate;
                }
                else
                {
                    sampleRate = int.Parse(outputFormat.CbxCYLItem.Contents);
                }

                int channel = 0;
                if (outputFormat.CbxSDItem.Contents == "-1")
                {
                    channel = (int)itemVM.Channels;
                }
                else
                {
                    channel = int.Parse(outputFormat.CbxSDItem.Contents);
                }

                int bitrate = 0;
                if (outputFormat.CbxZLItem.Contents == "-1")
                {
                    bitrate = (int)itemVM.BitRate;
                }
                else
                {
                    bitrate = int.Parse(outputFormat.CbxZLItem.Contents);
                }

                AudioConfigValidatorHelpBase.ValidateAndFixConfig(outputFormat.CbxDCGSItem.Note, sampleRate, channel, bitrate, out ConfigOptionItemModels config);
                #endregion
                // The same sample-rate, channel, bitrate and codec rules as the conversion job:
                // AMR forced to 8000 Hz and mono, no -b:a for the PCM and lossless formats, and
                // -q:a for OGG only on an explicit choice.
                if (itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() != "OGG")
                {
                    if (itemVM.OutputFormatItem.CbxCYLItem.Contents != "-1")
                    {
                        builder.Append($" -ar {config.SampleRate}");
                    }
                    else
                    {
                        if (itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() == "AMR" && config.SampleRate != 8000)
                        {
                            builder.Append($" -ar 8000");
                        }
                        else
                        {
                            builder.Append($" -ar {config.SampleRate}");
                        }
                    }
                }
                else
                {
                    if (itemVM.OutputFormatItem.CbxCYLItem.Contents != "-1")
                    {
                        builder.Append($" -ar {config.SampleRate}");
                    }
                    else
                    {
                        builder.Append($" -ar {config.SampleRate}");
                    }
                }
                if (itemVM.OutputFormatItem.CbxSDItem.Contents != "-1")
                {
                    if (itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() == "AMR")
                    {
                        builder.Append($" -ac 1");
                    }
                    else
                    {
                        builder.Append($" -ac {config.Channels}");
                    }
                }
                else
                {
                    if (itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() == "AMR")
                    {
                        builder.Append($" -ac 1");
                    }
                    else
                    {
                        builder.Append($" -ac {config.Channels}");
                    }
                }
                if (itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() != "OGG")
                {
                    if (!(itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() == "WAV" || itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() == "AU" || itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() == "FLAC" || itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() == "AIFF"))
                    {
                        if (itemVM.OutputFormatItem.CbxZLItem.Contents != "-1")
                        {
                            var s = config.BitRates.ToString();
                            if (itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() == "AMR")
                            {
                                s = (config.BitRates / 100.0).ToString("f2");
                            }

                            if (!s.Contains("k")) s = s + "k";
                            builder.Append($" -b:a " + s);
                        }
                        else
                        {
                            builder.Append($" -b:a {config.BitRates}");
                        }
                    }
                }
                else
                {
                    if (itemVM.OutputFormatItem.CbxZLItem.Contents != "-1")
                    {
                        builder.Append($" -q:a {config.BitRates}");
                    }
                }
                switch (itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper())
                {
                    case "MP3":
                        builder.Append(" -c:a libmp3lame ");
                        break;
                    case "WAV":
                        builder.Append(" -c:a pcm_s16le  ");
                        break;
                    case "AU":
                        builder.Append(" -c:a pcm_mulaw ");
                        break;
                    case "AIFF":
                        builder.Append(" -c:a pcm_s16be  ");
                        break;
                    case "OGG":
                        builder.Append(" -c:a libvorbis  ");
                        break;
                    case "FLAC":
                        builder.Append(" -c:a flac  ");
                        break;
                    case "MP2":
                        builder.Append(" -c:a mp2  ");
                        break;
                    case "M4A":
                        builder.Append(" -c:a aac  ");
                        break;
                    case "M4R":
                        builder.Append(" -c:a aac -f ipod ");
                        break;
                    case "AC3":
                        builder.Append(" -c:a ac3  ");
                        break;
                    case "AAC":
                        builder.Append(" -c:a aac  ");
                        break;
                    case "AMR":
                        builder.Append(" -c:a libopencore_amrnb   ");
                        break;
                }
                if (itemVM.AudioInformationItem != null)
                {
                    builder.Append(" -metadata title=\"" + EscapeArgument(itemVM.AudioInformationItem.Title) + "\" ");
                    builder.Append(" -metadata artist=\"" + EscapeArgument(itemVM.AudioInformationItem.Artist) + "\" ");
                    builder.Append(" -metadata album=\"" + EscapeArgument(itemVM.AudioInformationItem.Album) + "\" ");
                    builder.Append(" -metadata date=\"" + EscapeArgument(itemVM.AudioInformationItem.Year) + "\" ");//时间 必须是4位数字
                    builder.Append(" -metadata genre=\"" + EscapeArgument(itemVM.AudioInformationItem.Genre) + "\" ");
                }

                #region 处理警告const
                // -compression_level 0 and the single-thread option precede the output path, which
                // stays last.
                builder.Append(" " + CPUNumberProcessorsStr() + " -compression_level 0 -y \"" + outfilePath + "\"");
                #endregion
                LogHelpBase.LogException("第三步", "XP调试");
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = System.IO.Path.Combine(AssemblyInfoHelpBase.FfmpegToolPath, "ffmpeg.exe"),
                    Arguments = builder.ToString(),
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    RedirectStandardInput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    StandardOutputEncoding = Encoding.UTF8,
                    StandardErrorEncoding = Encoding.UTF8,
                };

                var process = new Process
                {
                    StartInfo = startInfo,
                };

                // Reports progress through On2ProgressChanged on the reader thread, with the same
                // 50–100 mapping as elsewhere. For example, 45 s of a 90 s duration reports 75. An
                // error-looking line sets Successful to false and kills ffmpeg. Exceptions are
                // logged and swallowed so the reader keeps running.
                process.ErrorDataReceived += (sender, e) =>
                {
                    try
                    {
                        string data = e.Data;
                        if (data != null)
                        {
                            #region 进度解析（Probe 提前获得 Duration）
                            if (data.Contains("time="))
                            {
                                Match match = Regex.Match(data, @"time=(\d{2}:\d{2}:\d{2}\.\d{2})");
                                if (match.Success)
                                {
                                    if (TimeSpan.TryParse(match.Groups[1].Value, out TimeSpan currentTime))
                                    {
                                        if (itemVM.Duration.TotalSeconds > 0)
                                        {
                                            double progress = 50 + ((currentTime.TotalSeconds / itemVM.Duration.TotalSeconds) * 50);
                                            On2ProgressChanged?.Invoke(Math.Min(100, Math.Round(progress, 2)));
                                        }
                                        else
                                        {
                                            On2ProgressChanged?.Invoke(50);
                                        }
                                    }
                                }
                            }
                            #endregion
                            #region 错误检测
                            if (data.Contains("Error") || data.Contains("Invalid") || data.Contains("failed"))
                            {
                                try
                                {
                                    Successful = false;
                                    process.Kill();                                 // 你的 ffmpeg 正在跑的进程
                                }
                                catch
                                {
                                }
                            }
                            #endregion
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelpBase.LogException(ex.Message, "XP调试");
                    }
                    return;
                };
                process.EnableRaisingEvents = true;
                // Always reports 100 first, so listeners finish the bar even on error or
                // cancellation, then raises exactly one outcome event. OutFilePath is only set on
                // success.
                process.Exited += (sender, e) => {
                    try
                    {
                        On2ProgressChanged?.Invoke(100);
                        if (Successful == true)
                        {
                            itemVM.OutFilePath = outfilePath;
                            On2SuccessChanged?.Invoke(itemVM);
                        }
                        else
                        {
                            if (Successful == false)
                            {
                                On2ErrorChanged?.Invoke(itemVM);
                            }
                            else
                            {
                                On2CancelTheTaskChanged?.Invoke(itemVM);
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        LogHelpBase.LogException(ex.Message, "XP调试");
                    }

                };
                // Successful takes Start's return value, so it stays true for a normal launch and
                // the stderr handler can later turn it false.
                Successful = process.Start();
                LogHelpBase.LogException($"第四步{Successful}", "XP调试");
                process.BeginErrorReadLine();
                // Cancellation is polled every 100 ms. Unlike the merge job, a null Cts is treated
                // as "not cancelled" through the null-conditional check, so the job then simply
                // runs to completion.
                while (!process.WaitForExit(100))  // 每 0.1 秒检查一次
                {
                    try
                    {
                        if (itemVM.Cts?.IsCancellationRequested ?? false)
                        {
                            try
                            {
                                LogHelpBase.LogException("第五步", "XP调试");
                                Successful = null;
                                process?.Kill();                                     // 你的 ffmpeg 正在跑的进程
                            }
                            catch
                            {
                            }
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelpBase.LogException(ex.Message, "XP调试");
                        throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelpBase.LogException(ex, "XP调试");
                throw ex;
            }
        }
        #endregion

        /// <summary>
        /// 释放线程池
        /// </summary>
        /// <param name="hashCode"></param>
        public static void FfmpegSemaphoreRelease(string hashCode)
        {
            // Frees one semaphore slot and decrements activeTasks under lockObj; hashCode plays no
            // part. SemaphoreSlim(1) was created without a maximum count, so a Release without a
            // matching earlier Wait raises the count above one instead of throwing.
            FfmpegSemaphore?.Release();
            lock (FfmpegHelpBase.lockObj)
            {
                activeTasks--; // 减少当前任务数
            }
        }

        #region 音频切割
        /// <summary>
        /// Copies streams without re-encoding (-c copy) from filePath into one numbered segment
        /// "&lt;base&gt;_NNN.aiff" inside the outfilePath folder, and returns the exit code, or -1
        /// if Start returns false. arguments is placed after the input, so its options apply to the
        /// output, for example a start and length. Successful is never changed from true, so the
        /// Exited handler only records the folder on itemVM.
        /// </summary>
        public static int ExtractAndSegmentationAudioAiff(_4AudioSegmentationItemVM itemVM, string filePath, string arguments, string outfilePath, int index)
        {
            bool? Successful = true;
            try
            {
                StringBuilder builder = new StringBuilder();
                // index is zero-padded to three digits. For example, "D:\x\song.wav" with index 7
                // becomes "<outfilePath>\song_007.aiff". Stream copy into an .aiff file only works
                // when the source codec is one the AIFF container accepts.
                builder.Append("-i \"" + filePath + "\" " + arguments + " " + CPUNumberProcessorsStr() + " -c copy \"" + System.IO.Path.Combine(outfilePath, $"{System.IO.Path.GetFileNameWithoutExtension(filePath)}_{index:D3}.aiff") + "\" ");
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = System.IO.Path.Combine(AssemblyInfoHelpBase.FfmpegToolPath, "ffmpeg.exe"),
                    Arguments = builder.ToString(),
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                };
                using Process process = new Process
                {
                    StartInfo = startInfo,
                };
                process.EnableRaisingEvents = true;
                process.Exited += (sender, e) => {
                    if (Successful == true)
                    {
                        itemVM.OutFilePath = outfilePath;
                    }
                    else if (Successful == false)
                    {
                        On4ErrorChanged?.Invoke(itemVM);
                    }
                    else
                    {
                        On4CancelTheTaskChanged?.Invoke(itemVM);
                    }
                };
                if (!process.Start())
                {
                    return -1;
                }
                // A blocking wait; Exited may fire on another thread around the time this returns.
                process.WaitForExit();
                return process.ExitCode;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Re-encodes one segment into outfilePath, which here is a full file path, using the
        /// source's own sample rate, channels and bitrate after validation. There are no "-1" combo
        /// choices in this path. isCount marks the final segment: only then does success set
        /// progress to 100, release the semaphore, store the output folder and raise
        /// On4SuccessChanged. Earlier segments only save their progress.
        /// </summary>
        public static void ExtractAndSegmentationAudio(_4AudioSegmentationItemVM itemVM, string filePath, bool isCount, string outfilePath)
        {
            bool? Successful = true;
            StringBuilder builderError = new StringBuilder();
            try
            {
                if (itemVM == null)
                {
                    return;
                }
                StringBuilder builder = new StringBuilder();
                // Unregistered users get the jingle before and after every segment, not just once
                // for the whole file.
                if (AssemblyInfoHelpBase.UserConfig == null || AssemblyInfoHelpBase.UserConfig?.isreg != 1)
                {
                    builder.Append(" -i \"" + AssemblyInfoHelpBase.SloganDefaultPath + "\" -i \"" + filePath + "\" -i \"" + AssemblyInfoHelpBase.SloganDefaultPath + "\" -filter_complex \"[0:0][1:0][2:0]concat=n=3:v=0:a=1[out]\" -map \"[out]\" ");
                }
                else
                {
                    builder.Append("  -i \"" + filePath + "\" ");
                }
                var outputFormat = itemVM.OutputFormatItem;
                int sampleRate = (int)itemVM.SampleRate;
                int channel = (int)itemVM.Channels;
                int bitrate = (int)itemVM.BitRate / 1000;
                // Output parameters come only from the probed source values, so whatever the
                // validator returns is used unconditionally below.
                AudioConfigValidatorHelpBase.ValidateAndFixConfig(outputFormat.CbxDCGSItem.Note, sampleRate, channel, bitrate, out ConfigOptionItemModels config);
                // AMR is forced to 8000 Hz and mono; all other formats use the validated rate and
                // channels.
                if (itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() != "OGG")
                {
                    if (itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() == "AMR" && config.SampleRate != 8000)
                    {
                        builder.Append($" -ar 8000");
                    }
                    else
                    {
                        builder.Append($" -ar {config.SampleRate}");
                    }
                }
                else
                {
                    builder.Append($" -ar {config.SampleRate}");
                }
                if (itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() == "AMR")
                {
                    builder.Append($" -ac 1");
                }
                else
                {
                    builder.Append($" -ac {config.Channels}");
                }
                // Lossy non-OGG formats always get a bitrate with a "k" suffix, AMR divided by 100
                // (1220 becomes 12.20k). OGG always gets -q:a with the validated value.
                if (itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() != "OGG")
                {
                    if (!(itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() == "WAV" || itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() == "AU" || itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() == "FLAC" || itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() == "AIFF"))
                    {
                        var s = config.BitRates.ToString();
                        if (itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper() == "AMR")
                        {
                            s = (config.BitRates / 100.0).ToString("f2");
                        }
                        else
                        {
                            s = config.BitRates.ToString();
                        }
                        if (!s.Contains("k")) s = s + "k";
                        builder.Append($" -b:a " + s);
                    }
                }
                else
                {
                    builder.Append($" -q:a {config.BitRates}");
                }
                switch (itemVM.OutputFormatItem.CbxDCGSItem.Note.ToUpper())
                {
                    case "MP3":
                        builder.Append(" -c:a libmp3lame ");
                        break;
                    case "WAV":
                        builder.Append(" -c:a pcm_s16le  ");
                        break;
                    case "AU":
                        builder.Append(" -c:a pcm_mulaw ");
                        break;
                    case "AIFF":
                        builder.Append(" -c:a pcm_s16be  ");
                        break;
                    case "OGG":
                        builder.Append(" -c:a libvorbis  ");
                        break;
                    case "FLAC":
                        builder.Append(" -c:a flac  ");
                        break;
                    case "MP2":
                        builder.Append(" -c:a mp2  ");
                        break;
                    case "M4A":
                    case "AAC":
                        builder.Append(" -c:a aac  ");
                        break;
                    case "M4R":
                        builder.Append(" -c:a aac -f ipod ");
                        break;
                    case "AC3":
                        builder.Append(" -c:a ac3  ");
                        break;
                    case "AMR":
                        builder.Append(" -c:a libopencore_amrnb   ");
                        break;
                }
                if (itemVM.AudioInformationItem != null)
                {
                    builder.Append(" -metadata title=\"" + EscapeArgument(itemVM.AudioInformationItem.Title) + "\" ");
                    builder.Append(" -metadata artist=\"" + EscapeArgument(itemVM.AudioInformationItem.Artist) + "\" ");
                    builder.Append(" -metadata album=\"" + EscapeArgument(itemVM.AudioInformationItem.Album) + "\" ");
                    builder.Append(" -metadata date=\"" + EscapeArgument(itemVM.AudioInformationItem.Year) + "\" ");//时间 必须是4位数字
                    builder.Append(" -metadata genre=\"" + EscapeArgument(itemVM.AudioInformationItem.Genre) + "\" ");
                }
                builder.Append(" " + CPUNumberProcessorsStr() + " -compression_level 0 -y \"" + outfilePath + "\"");
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = System.IO.Path.Combine(AssemblyInfoHelpBase.FfmpegToolPath, "ffmpeg.exe"),
                    Arguments = builder.ToString(),
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    RedirectStandardInput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    StandardOutputEncoding = Encoding.UTF8,
                    StandardErrorEncoding = Encoding.UTF8,
                };
                var process = new Process
                {
                    StartInfo = startInfo,
                };
                // The same per-line handling as the other jobs: progress into the 50–100 band on
                // the item, and failure plus kill on an error-looking line. Exceptions are logged
                // so the reader thread continues.
                process.ErrorDataReceived += (sender, e) =>
                {
                    try
                    {
                        string data = e.Data;
                        if (data != null)
                        {
                            #region 进度解析（Probe 提前获得 Duration）
                            if (data.Contains("time="))
                            {
                                Match match = Regex.Match(data, @"time=(\d{2}:\d{2}:\d{2}\.\d{2})");
                                if (match.Success)
                                {
                                    if (TimeSpan.TryParse(match.Groups[1].Value, out TimeSpan currentTime))
                                    {
                                        if (itemVM.Duration.TotalSeconds > 0)
                                        {
                                            double progress = 50 + ((currentTime.TotalSeconds / itemVM.Duration.TotalSeconds) * 50);
                                            itemVM.Progress = Math.Min(100, Math.Round(progress, 2));
                                        }
                                        else
                                        {
                                            itemVM.Progress = 50;
                                        }
                                    }
                                }
                            }
                            #endregion
                            #region 错误检测
                            if (data.Contains("Error") || data.Contains("Invalid") || data.Contains("failed"))
                            {
                                try
                                {
                                    builderError.AppendLine(data);
                                    Successful = false;
                                    process.Kill();                                 // 你的 ffmpeg 正在跑的进程
                                }
                                catch
                                {
                                }
                            }
                            #endregion
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelpBase.LogException(ex, "XP调试");
                    }
                    return;
                };
                process.EnableRaisingEvents = true;
                process.Exited += (sender, e) => {
                    try
                    {
                        if (Successful == true)
                        {
                            // Each successful segment saves its final progress into
                            // ProgressIndexSum before the last-segment check.
                            itemVM.ProgressIndexSum = itemVM.Progress;
                            // Only the final segment completes the item. Earlier segments leave
                            // the semaphore held and raise no success event, so the caller must
                            // pass isCount true exactly once, on the last call.
                            if (isCount)
                            {
                                itemVM.Progress = 100;
                                FfmpegSemaphoreRelease(itemVM.HashCode);
                                // The item's output is reported as the folder holding the
                                // segments, not the last segment file.
                                itemVM.OutFilePath = System.IO.Path.GetDirectoryName(outfilePath);
                                On4SuccessChanged?.Invoke(itemVM);
                            }
                        }
                        else if (Successful == false)
                        {
                            On4ErrorChanged?.Invoke(itemVM);
                        }
                        else
                        {
                            On4CancelTheTaskChanged?.Invoke(itemVM);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelpBase.LogException(ex, "XP调试");
                    }
                };
                if (!process.Start())
                {
                    Successful = false;
                }
                process.BeginErrorReadLine();
                // Polls cancellation every 100 ms, and itemVM.Cts must be non-null. On cancel,
                // Successful becomes null before Kill so Exited raises On4CancelTheTaskChanged,
                // and the method returns without waiting.
                while (!process.WaitForExit(100))
                {
                    if (itemVM.Cts.Token.IsCancellationRequested)
                    {
                        try
                        {
                            Successful = null;
                            process.Kill();                                    // 你的 ffmpeg 正在跑的进程
                        }
                        catch
                        {
                        }
                        return;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
        /// <summary>
        /// 插件授权
        /// </summary>
        /// <returns></returns>
        public static string IsVIPTo60()
        {
            // Returns null, which the command builders concatenate as an empty string, so it
            // currently adds no arguments.
            return null;
        }

        /// <summary>
        /// Appends the application Title as a subfolder unless the path already contains a
        /// backslash followed by Title anywhere in it, and creates that subfolder when missing.
        /// With Title "T", "D:\Out" becomes "D:\Out\T" and "D:\Out\T\sub" is returned unchanged.
        /// The test is a plain case-sensitive substring match, and a null path throws.
        /// </summary>
        public static string PingOutPath(string outfilePath)
        {
            if (!outfilePath.Contains("\\" + AssemblyInfoHelpBase.Title))
            {
                outfilePath = System.IO.Path.Combine(outfilePath, AssemblyInfoHelpBase.Title);
                if (!System.IO.Directory.Exists(outfilePath))
                {
                    System.IO.Directory.CreateDirectory(outfilePath);
                }
            }
            return outfilePath;
        }

        /// <summary>
        /// CPU 多线程设置
        /// </summary>
        /// <returns></returns>
        public static string CPUNumberProcessorsStr()
        {
            // Returns a fixed single-thread option padded with spaces, so callers can concatenate
            // it between other arguments without adding separators.
            try
            {
                return " -threads 1 ";
            }
            catch (Exception ex)
            {
                return "-threads 1 ";
            }
        }

        /// <summary>
        /// 转义放在双引号内的命令行参数
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeArgument(object value)
        {
            // Escapes a value that the caller wraps in double quotes, following Windows
            // command-line parsing rules. A null or empty value is returned as is, null included.
            string text = value?.ToString();
            if (string.IsNullOrEmpty(text)) return text;
            // Backslashes directly before a quote are doubled and the quote is escaped. For
            // example, a"b becomes a\"b, and x\"y becomes x\\\"y, so the quote survives as a
            // literal character.
            text = Regex.Replace(text, @"(\\*)""", "$1$1\\\"");
            // Trailing backslashes are doubled because the caller appends a closing quote right
            // after the value. For example, C:\dir\ becomes C:\dir\\, which stops the last
            // backslash from escaping that quote.
            return Regex.Replace(text, @"(\\+)$", "$1$1");
        }
    }
}
