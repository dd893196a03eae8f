/*
 * Converts a Silk audio file to MP3 in two external steps. The decoder executable embedded in the
 * assembly writes raw PCM into AssemblyInfoHelpBase.Silk_Path, then ffmpeg from FfmpegToolPath
 * encodes that PCM into an MP3 beside it. Both tools run synchronously without a window. The MP3
 * path is returned when the PCM file exists, otherwise null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Cyleto;

/// <summary>
/// 提供 解析 Silk 格式到 mp3 格式的相关帮助。
/// </summary>
public class SilkDecoderHelpBase
{
    /// <summary>
    /// 解析银色音乐的 音频 。
    /// </summary>
    /// <param name="silkPath"></param>
    /// <returns></returns>
    public static string? DecodeSilkToMp3(string silkPath)
    {
        string? mp3File = null;// mp3历史文件

        string tempDir = Path.Combine(Path.GetTempPath(), "SilkDecoder");
        Directory.CreateDirectory(tempDir);

        string decoderPath = Path.Combine(tempDir, "silk_v3_decoder.exe");

        //验证储存文件目录
        if (!Directory.Exists(AssemblyInfoHelpBase.Silk_Path)) { Directory.CreateDirectory(AssemblyInfoHelpBase.Silk_Path); }



        //黑底音频文件 存放的地方
        string pcmPath = Path.Combine(
            AssemblyInfoHelpBase.Silk_Path,
            Path.GetFileNameWithoutExtension(silkPath) + ".pcm"
        );
        pcmPath = FileHelpBase.ReFileName(pcmPath);


        // The embedded decoder is copied to the temp folder only when absent, so later calls reuse
        // the existing copy.
        if (!File.Exists(decoderPath))
        {
            using Stream resStream = Assembly.GetExecutingAssembly()
                                             .GetManifestResourceStream("Cyleto.silk_v3_decoder.exe");
            using FileStream fs = new FileStream(decoderPath, FileMode.Create, FileAccess.Write);
            resStream.CopyTo(fs);
        }

        // ----------------------
        // 2⃣ 解码 silk → pcm
        // ----------------------
        var psi = new ProcessStartInfo();
        psi.FileName = decoderPath;
        // Both paths are quoted so that paths containing spaces are passed as single arguments.
        psi.Arguments = $"\"{silkPath}\" \"{pcmPath}\"";
        psi.CreateNoWindow = true;
        psi.UseShellExecute = false;
        using (Process p = Process.Start(psi))
        {
            // WaitForExit blocks the caller with no timeout, and decoding must finish before the
            // check below; the PCM file's existence is the only test of decoder success.
            p.WaitForExit();
        }

        //需要转换，不然的话，无法播放。
        if (File.Exists(pcmPath))
        {
            // The MP3 takes the PCM file's folder and base name with an .mp3 extension.
            string mp3Path = Path.Combine(
                  Path.GetDirectoryName(pcmPath),
                  Path.GetFileNameWithoutExtension(pcmPath) + ".mp3"
              );

            mp3Path = FileHelpBase.ReFileName(mp3Path);

            // 调用ffmpeg 转成 mp3
            psi = new ProcessStartInfo();
            psi.FileName = Path.Combine(AssemblyInfoHelpBase.FfmpegToolPath, "ffmpeg.exe");
            // Input is raw signed 16-bit little-endian mono at 22050 Hz, so each second of audio
            // is 44100 bytes of PCM; -y overwrites an existing output file.
            psi.Arguments = $"-f s16le -ar 22050 -ac 1  -i \"{pcmPath}\"  -y \"{mp3Path}\" ";
            psi.CreateNoWindow = true;
            psi.UseShellExecute = false;
            using (Process p = Process.Start(psi))
            {
                p.WaitForExit();


            }

            mp3File = mp3Path;

        }

        return mp3File;
    }

}
