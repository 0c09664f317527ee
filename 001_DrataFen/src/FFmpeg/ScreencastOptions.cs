using DrataFen.Enums;
using System.Drawing;

namespace DrataFen.FFmpeg
{
    /// <summary>
    /// Everything one screen recording is made with.
    /// </summary>
    public class ScreencastOptions
    {
        public FFmpegOptions FFmpeg { get; set; }

        /// <summary>
        /// The video file ffmpeg writes.
        /// </summary>
        public string OutputPath { get; set; }

        public int FPS { get; set; }
        public bool IsRecording { get; set; }
        public RecordingQualityOption RecordingQualityOption { get; set; }

        /// <summary>
        /// Records the sound the computer plays, through the virtual-audio-capturer DirectShow device.
        /// </summary>
        public bool RecordAudio { get; set; }

        /// <summary>
        /// Records the DirectShow input device named by RecordInputDevice (a microphone).
        /// </summary>
        public bool RecordInput { get; set; }
        public string RecordInputDevice { get; set; }

        /// <summary>
        /// Volume factors, 1 leaves the sound as it is.
        /// </summary>
        public decimal RecordAudioVolume { get; set; } = 1;
        public decimal InputAudioVolume { get; set; } = 1;

        /// <summary>
        /// When set, the video is scaled to ScaleRecordingX by ScaleRecordingY pixels.
        /// </summary>
        public bool ScaleRecording { get; set; }
        public int ScaleRecordingX { get; set; }
        public int ScaleRecordingY { get; set; }

        /// <summary>
        /// Recorded part of the desktop in absolute screen pixels.
        /// </summary>
        public Rectangle CaptureArea { get; set; }
    }
}
