using UnityEngine;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using Debug = UnityEngine.Debug;

namespace Dorvolin {
    /// <summary>
    /// Bridge to the OS's media functions. On this machine these are Debian's ffprobe (meta info)
    /// and ffmpeg (preview frames), run as processes.
    /// </summary>
    public class NativeOSBridge : MonoBehaviour {
        /// The device's video folder; the preload scene sets it.
        public string videoFolder;

        // Formats that ffprobe reads with a video stream, but which are text or pictures.
        private static readonly string[] noVideoFormats = { "tty", "image2", "gif" };

        public List<VideoInfo> GetAllVideoInfos() {
            var videoInfos = new List<VideoInfo>();
            if (string.IsNullOrEmpty(this.videoFolder) || !Directory.Exists(this.videoFolder)) {
                return videoInfos;
            }

            var files = Directory.GetFiles(this.videoFolder);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (var file in files) {
                var videoInfo = this.GetVideoMetaInfo(file);
                if (videoInfo != null) {
                    videoInfos.Add(videoInfo);
                }
            }
            return videoInfos;
        }

        /// <summary>
        /// Full path, title and duration (ms) of a video file, or null when the file is missing or
        /// holds no video: no video stream, only a cover picture, a still image or a text file.
        /// </summary>
        public VideoInfo GetVideoMetaInfo(string path) {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) {
                return null;
            }
            var fullPath = Path.GetFullPath(path);
            // "V" selects the video streams that are no cover pictures. The "file:" prefix keeps
            // ffprobe from reading a colon in the name as a protocol.
            var output = this.Run("ffprobe", "-v", "quiet", "-select_streams", "V",
                "-show_entries", "stream=codec_name:format=format_name,duration",
                "-of", "default=noprint_wrappers=1", "file:" + fullPath);
            if (output == null) {
                return null;
            }

            string codec = null, formatName = "", duration = "";
            foreach (var line in Encoding.UTF8.GetString(output).Split('\n')) {
                var pair = line.Trim().Split('=', 2);
                if (pair.Length < 2) {
                    continue;
                }
                if (pair[0] == "codec_name" && codec == null) {
                    codec = pair[1];
                } else if (pair[0] == "format_name") {
                    formatName = pair[1];
                } else if (pair[0] == "duration") {
                    duration = pair[1];
                }
            }

            // ffprobe reads a text file as a video of codec ansi (tty format), and still images as
            // image2 or one of the *_pipe formats (png_pipe, jpeg_pipe).
            if (codec == null || codec == "ansi" || Array.IndexOf(noVideoFormats, formatName) >= 0 || formatName.EndsWith("_pipe")) {
                return null;
            }
            double seconds;
            long ms = double.TryParse(duration, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) ? (long)Math.Round(seconds * 1000) : 0;
            return new VideoInfo() { FullPath = fullPath, Title = Path.GetFileNameWithoutExtension(fullPath), Duration = ms };
        }

        /// <summary>
        /// PNG bytes of one frame, a tenth into the video (the first frame as a fallback), or an
        /// empty array. Called on a background thread, so it uses no engine objects.
        /// </summary>
        public byte[] GetPreview(string path) {
            var videoInfo = this.GetVideoMetaInfo(path);
            if (videoInfo == null) {
                return new byte[0];
            }

            // "0:V:0" is the first video stream that is no cover picture.
            var offsets = new long[] { videoInfo.Duration / 10, 0 };
            foreach (var offset in offsets) {
                var seek = (offset / 1000.0).ToString("0.000", CultureInfo.InvariantCulture);
                var png = this.Run("ffmpeg", "-nostdin", "-v", "error", "-ss", seek, "-i", "file:" + videoInfo.FullPath,
                    "-map", "0:V:0", "-frames:v", "1", "-f", "image2pipe", "-c:v", "png", "-");
                if (png != null && png.Length > 0) {
                    return png;
                }
            }
            return new byte[0];
        }

        /// Standard output of the tool, or null when it cannot be started or fails.
        private byte[] Run(string tool, params string[] args) {
            var psi = new ProcessStartInfo(tool) {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            foreach (var arg in args) {
                psi.ArgumentList.Add(arg);
            }

            try {
                using (var process = Process.Start(psi)) {
                    process.StandardInput.Close();
                    var error = process.StandardError.ReadToEndAsync();
                    var output = new MemoryStream();
                    process.StandardOutput.BaseStream.CopyTo(output);
                    error.Wait();
                    process.WaitForExit();
                    // A failure is an ordinary answer here (a file that is no video), so it is
                    // not logged.
                    return process.ExitCode == 0 ? output.ToArray() : null;
                }
            } catch (Win32Exception e) {
                Debug.LogError(tool + " could not be started: " + e.Message);
                return null;
            }
        }
    }
}
