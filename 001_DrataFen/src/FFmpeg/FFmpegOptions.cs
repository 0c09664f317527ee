namespace DrataFen.FFmpeg
{
    /// <summary>
    /// Where ffmpeg lives and how the screen recorder encodes with it.
    /// </summary>
    public class FFmpegOptions
    {
        /// <summary>
        /// Full path of the ffmpeg executable.
        /// </summary>
        public string CLIPath { get; set; }

        /// <summary>
        /// libx264 preset; a fast one keeps up with live screen capture.
        /// </summary>
        public string x264_Preset { get; set; } = "veryfast";

        /// <summary>
        /// libx264 constant rate factor for Normal quality; lower is better quality and larger files.
        /// </summary>
        public int x264_CRF { get; set; } = 23;

        /// <summary>
        /// AAC bitrate in kbit/s for recorded sound.
        /// </summary>
        public int AAC_Bitrate { get; set; } = 128;
    }
}
