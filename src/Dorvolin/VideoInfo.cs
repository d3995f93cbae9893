/*
 * Mutable holder for one video's path, title, duration in milliseconds, VR format, thumbnail file
 * path and favorite flag.
 */
using System;

namespace Dorvolin {
    /// InfoObject used for managing video related information
    public class VideoInfo {
        public String FullPath { get; set; }
        public String Title { get; set; }
        public long Duration { get; set; }
        public VideoVRFormat VRFormat { get; set; }
        public String PathToThumbnail { get; set; }
        public bool Favorite { get; set; }
    }
}
