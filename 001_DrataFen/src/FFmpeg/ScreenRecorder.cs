using DrataFen.Capture;
using DrataFen.Enums;
using DrataFen.Native;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;

namespace DrataFen.FFmpeg
{
    /// <summary>
    /// Records a part of the desktop to a video file with ffmpeg, run as an outside program
    /// (gdigrab for the picture, DirectShow for the sound).
    /// </summary>
    public class ScreenRecorder : IDisposable
    {
        /// <summary>
        /// DirectShow device that plays back what the computer outputs.
        /// </summary>
        private const string SystemAudioDevice = "virtual-audio-capturer";

        private readonly object processLock = new object();
        private Process process;
        private bool paused;

        public ScreencastOptions Options { get; private set; }

        /// <summary>
        /// Recorded part of the desktop in absolute screen pixels.
        /// </summary>
        public Rectangle CaptureRectangle { get; private set; }

        /// <summary>
        /// ffmpeg is the only output there is, and it grabs the screen itself (gdigrab), so
        /// neither the output type nor the screenshot taker is needed for the frames.
        /// </summary>
        public ScreenRecorder(ScreenRecordOutput outputType, ScreencastOptions options, Screenshot screenshot, Rectangle captureRectangle)
        {
            Options = options;
            CaptureRectangle = captureRectangle;
        }

        /// <summary>
        /// Starts ffmpeg on the capture area and returns once it runs; StopRecording ends it.
        /// </summary>
        public void StartRecording(bool withCursor)
        {
            lock (processLock)
            {
                if (process != null)
                {
                    return;
                }

                process = new Process
                {
                    StartInfo = CreateStartInfo(BuildRecordArgs(withCursor))
                };
                process.Start();
                // ffmpeg writes its progress to stderr without pause; it is read away so the pipe
                // never fills up and stalls the recording.
                process.BeginErrorReadLine();
            }
        }

        /// <summary>
        /// Holds ffmpeg still (its process is suspended). The screen grabber stamps frames with
        /// the clock, so the pause stays in the file as a still stretch; the window notes every
        /// kept stretch in trimmingTimeStamps on that clock and cuts the rest out with RunCommand.
        /// </summary>
        public void PauseRecording()
        {
            lock (processLock)
            {
                if (process != null && !process.HasExited && !paused)
                {
                    NativeMethods.NtSuspendProcess(process.Handle);
                    paused = true;
                }
            }
        }

        public void ResumeRecording()
        {
            lock (processLock)
            {
                if (process != null && paused)
                {
                    NativeMethods.NtResumeProcess(process.Handle);
                    paused = false;
                }
            }
        }

        /// <summary>
        /// Asks ffmpeg to finish ('q' on its input) and waits until the video file is complete. A
        /// second call, or a call before StartRecording, does nothing. A paused ffmpeg is resumed
        /// first, or it could not answer.
        /// </summary>
        public void StopRecording()
        {
            lock (processLock)
            {
                if (process == null || process.HasExited)
                {
                    return;
                }

                ResumeRecording();

                try
                {
                    process.StandardInput.Write('q');
                    process.StandardInput.Flush();
                    process.StandardInput.Close();
                }
                catch (Exception)
                {
                    // ffmpeg ended on its own between the check and the write.
                }

                process.WaitForExit();
            }
        }

        /// <summary>
        /// Runs ffmpeg with the given arguments and waits for it to end. True when ffmpeg ended
        /// without an error.
        /// </summary>
        public bool RunCommand(string args)
        {
            using (Process command = new Process { StartInfo = CreateStartInfo(args) })
            {
                command.Start();
                // Nothing answers ffmpeg's questions (such as whether to overwrite a file).
                command.StandardInput.Close();
                command.StandardError.ReadToEnd();
                command.WaitForExit();
                return command.ExitCode == 0;
            }
        }

        /// <summary>
        /// Converts a video into an animated GIF with a palette made from the video itself.
        /// A low quality GIF gets fewer colours and ordered dithering, which makes the file smaller.
        /// </summary>
        public bool FFmpegEncodeAsGIF(string input, string output, bool useLowQuality)
        {
            string palette = useLowQuality ? "palettegen=max_colors=128:stats_mode=diff" : "palettegen=stats_mode=full";
            string use = useLowQuality ? "paletteuse=dither=bayer:bayer_scale=5:diff_mode=rectangle" : "paletteuse=dither=sierra2_4a";

            return RunCommand(string.Format("-i \"{0}\" -lavfi \"split[a][b];[a]{1}[p];[b][p]{2}\" -y \"{3}\"", input, palette, use, output));
        }

        public void Dispose()
        {
            StopRecording();
            process?.Dispose();
            process = null;
        }

        private ProcessStartInfo CreateStartInfo(string args)
        {
            return new ProcessStartInfo
            {
                FileName = Options.FFmpeg.CLIPath,
                Arguments = args,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardError = true
            };
        }

        private string BuildRecordArgs(bool withCursor)
        {
            // libx264 with yuv420p needs even sizes, so an odd width or height loses its last pixel.
            int width = CaptureRectangle.Width & ~1;
            int height = CaptureRectangle.Height & ~1;

            List<string> args = new List<string>
            {
                "-rtbufsize 150M",
                string.Format("-f gdigrab -thread_queue_size 1024 -framerate {0} -offset_x {1} -offset_y {2} -video_size {3}x{4} -draw_mouse {5} -i desktop",
                    Options.FPS, CaptureRectangle.X, CaptureRectangle.Y, width, height, withCursor ? 1 : 0)
            };

            // Sound inputs follow the desktop (input 0) in this order.
            List<decimal> volumes = new List<decimal>();
            if (Options.RecordAudio)
            {
                args.Add(string.Format("-f dshow -thread_queue_size 1024 -i audio=\"{0}\"", SystemAudioDevice));
                volumes.Add(Options.RecordAudioVolume);
            }
            if (Options.RecordInput && !string.IsNullOrEmpty(Options.RecordInputDevice))
            {
                args.Add(string.Format("-f dshow -thread_queue_size 1024 -i audio=\"{0}\"", Options.RecordInputDevice));
                volumes.Add(Options.InputAudioVolume);
            }

            List<string> filters = new List<string>();
            string videoOut = "0:v";
            if (Options.ScaleRecording && Options.ScaleRecordingX > 1 && Options.ScaleRecordingY > 1)
            {
                filters.Add(string.Format("[0:v]scale={0}:{1}[v]", Options.ScaleRecordingX & ~1, Options.ScaleRecordingY & ~1));
                videoOut = "[v]";
            }

            string audioOut = null;
            for (int i = 0; i < volumes.Count; i++)
            {
                filters.Add(string.Format("[{0}:a]volume={1}[a{0}]", i + 1, volumes[i].ToString(CultureInfo.InvariantCulture)));
            }
            if (volumes.Count == 1)
            {
                audioOut = "[a1]";
            }
            else if (volumes.Count == 2)
            {
                filters.Add("[a1][a2]amix=inputs=2:duration=longest[a]");
                audioOut = "[a]";
            }

            if (filters.Count > 0)
            {
                args.Add("-filter_complex \"" + string.Join(";", filters) + "\"");
            }
            args.Add("-map " + videoOut);
            args.Add(string.Format("-c:v libx264 -preset {0} -crf {1} -pix_fmt yuv420p -r {2}", Options.FFmpeg.x264_Preset, GetCRF(), Options.FPS));
            if (audioOut != null)
            {
                args.Add(string.Format("-map {0} -c:a aac -b:a {1}k", audioOut, Options.FFmpeg.AAC_Bitrate));
            }
            args.Add(string.Format("-y \"{0}\"", Options.OutputPath));

            return string.Join(" ", args);
        }

        /// <summary>
        /// The quality choices run from lowest to highest; every step away from Normal moves the
        /// rate factor by 5.
        /// </summary>
        private int GetCRF()
        {
            int steps = (int)Options.RecordingQualityOption - (int)RecordingQualityOption.Normal;
            return Math.Max(0, Math.Min(51, Options.FFmpeg.x264_CRF - steps * 5));
        }
    }
}
