/*
 * Builds VideoInfo lists for the menu and player and keeps per-video state in the database. Local
 * files are keyed by file name and byte length, web addresses by the URL. In both file scans, a
 * video's VR format comes from the database, else from the OS bridge, else from a file-name guess,
 * and the chosen format is written back so later scans read it from the database. Thumbnails are
 * cached as randomly named files in a thumbs folder under persistent data, with their paths stored
 * in the database. The device scan only reuses existing thumbnails; CreateThumbnail and the
 * directory scan make missing ones.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace Dorvolin {
    public class VideoLibrary : MonoBehaviour {
        private string thumbnailDirectory;

        void Awake() {
            // The object is kept across scene loads, and the thumbnail folder is created up front;
            // CreateDirectory does nothing if the folder already exists.
            DontDestroyOnLoad(this);

            thumbnailDirectory = Application.persistentDataPath + "/thumbs";
            Directory.CreateDirectory(thumbnailDirectory);
        }

        /// <summary>
        /// A limit of zero or less returns every video. Entries whose format equals a
        /// default-constructed VideoVRFormat come after all others, each group in the bridge's
        /// order. With limit 5 and 3 such entries among 8 videos, the 5 other entries fill the
        /// result.
        /// </summary>
        public List<VideoInfo> GetVideoFilesFromDevice(int limit) {
            var spatialVideoInfos = new List<VideoInfo>();
            var pseudoVideoInfos = new List<VideoInfo>();

            var allVideoInfos = Grid.osBridge.GetAllVideoInfos();
            foreach (var videoInfo in allVideoInfos) {
                var fi = new FileInfo(videoInfo.FullPath);

                VideoVRFormat vrFormat = null;

                // Overwrite VRFormat
                try {
                    // An exception anywhere in this block is logged and the video is still listed,
                    // with whatever format, thumbnail and favorite values it had reached.
                    var s = Grid.database.GetVRFormat(fi.Name, fi.Length);

                    if (s != null) {
                        vrFormat = VideoVRFormat.FromString(s);
                    }

                    // If there is no VR format in the database (or the database entry is empty), guess it from file name
                    if (vrFormat == null) {
                        // 1st choice: ask OSBridge if it can give us a format information
                        if (videoInfo.VRFormat != null) {
                            vrFormat = videoInfo.VRFormat;
                        } else {
                            // 2nd choice: guess it from file name
                            vrFormat = VideoVRFormat.GuessFromFilename(fi.Name);
                        }
                        // Writing the chosen format back lets the next scan take it from the
                        // database and skip the bridge and the guess.
                        Grid.database.UpdateVRFormat(fi.Name, fi.Length, vrFormat.ToString());
                    }
                    videoInfo.VRFormat = vrFormat;

                    // Load thumbnail from database
                    var path = Grid.database.GetThumbnailPath(fi.Name, fi.Length);
                    // Only an existing file is used; otherwise the tile creates the thumbnail when
                    // it is shown.
                    if (path != null && File.Exists(path)) {
                        // thumbnail is setted in VRThumnailPrefab on creation
                        videoInfo.PathToThumbnail = path;
                    }

                    // Read favorite status from database
                    videoInfo.Favorite = Grid.database.IsFavorite(fi.Name, fi.Length);

                } catch (Exception e) {
                    Debug.LogError("Exception on parsing file " + fi.FullName + ": " + e.GetType() + " (" + e.Message +  ")");
                }
                
                if (new VideoVRFormat().Equals(videoInfo.VRFormat)) {
                    pseudoVideoInfos.Add(videoInfo);
                } else {
                    spatialVideoInfos.Add(videoInfo);
                }
            }

            // Return only a certain amount of context-aware data set
            var retVideoInfos = new List<VideoInfo>();

            retVideoInfos.AddRange(spatialVideoInfos);
            retVideoInfos.AddRange(pseudoVideoInfos);

            if (limit > 0 && retVideoInfos.Count > limit) {
                retVideoInfos = retVideoInfos.GetRange(0, limit);
            }

            return retVideoInfos;
        }

        public List<VideoInfo> GetVideoFilesFromDirectory(string videoDirectory) {
            DirectoryInfo dirInfo = new DirectoryInfo(videoDirectory);

            var videoInfos = new List<VideoInfo>();

            // Files are ordered newest first by creation time. Files the bridge returns no
            // metadata for are skipped, and a file that throws is logged and left out.
            var files = dirInfo.GetFiles().OrderByDescending(f => f.CreationTime).ToArray();
            foreach (var file in files) {

                try {
                    var videoInfo = Grid.osBridge.GetVideoMetaInfo(file.FullName);
                    if (videoInfo != null) {

                        // Load thumbnail from database
                        var path = Grid.database.GetThumbnailPath(file.Name, file.Length);
                        // Unlike the device scan, this scan creates missing thumbnails at once and
                        // records them in the database.
                        if (path == null || !File.Exists(path)) {
                            path = CreateCachedThumbnail(file.FullName);
                            Grid.database.UpdateThumbnailPath(file.Name, file.Length, path);
                        }
                        videoInfo.PathToThumbnail = path;

                        // Load format from database
                        VideoVRFormat vrFormat = null;
                        var s = Grid.database.GetVRFormat(file.Name, file.Length);
                        if (s != null) {
                            vrFormat = VideoVRFormat.FromString(s);
                        }

                        // If there is no VR format in the database (or the database entry is empty, guess it from file name)
                        if (vrFormat == null) {
                            // 1st choice: ask OSBridge if it can give us a format information
                            if (videoInfo.VRFormat != null) {
                                vrFormat = videoInfo.VRFormat;
                            } else {
                                // 2nd choice: guess it from file name
                                vrFormat = VideoVRFormat.GuessFromFilename(file.Name);
                            }
                            Grid.database.UpdateVRFormat(file.Name, file.Length, vrFormat.ToString());
                        }
                        videoInfo.VRFormat = vrFormat;

                        // Read favorite status from database
                        videoInfo.Favorite = Grid.database.IsFavorite(file.Name, file.Length);

                        videoInfos.Add(videoInfo);
                    }
                } catch (Exception e) {
                    Debug.LogError("Exception on parsing file " + file.FullName + ": " + e.GetType() + " (" + e.Message + ")");
                }
            }

            return videoInfos;
        }

        // Just called from VRThumbnailPrefab
        public void CreateThumbnail(VideoInfo videoInfo) {
            var fi = new FileInfo(videoInfo.FullPath);

            try {
                // If no thumbnail in database, create it!
                var path = Grid.database.GetThumbnailPath(fi.Name, fi.Length);
                // A stored path whose file no longer exists counts as missing, so the thumbnail is
                // recreated and the new path replaces the old record.
                if (path == null || !File.Exists(path)) {
                    path = CreateCachedThumbnail(fi.FullName);
                    Grid.database.UpdateThumbnailPath(fi.Name, fi.Length, path);
                }

                // The calling tile learns the new path through PathToThumbnail on the object it
                // passed in.
                videoInfo.PathToThumbnail = path;

            } catch (Exception e) {
                Debug.LogError("Exception when creating thumbnail " + fi.FullName + ": " + e.GetType() + " (" + e.Message + ")");
            }
        }

        private string CreateCachedThumbnail(string videoFile) {
            byte[] preview = Grid.osBridge.GetPreview(videoFile);

            // If there is no preview image, set dummy image
            if (preview.Length == 0) {
                // Create dummy image
                preview = new byte[] {
                    137, 80 ,78, 71, 13, 10, 26, 10, 0, 0, 
                    0, 13, 73, 72, 68, 82, 0, 0, 0, 1, 
                    0, 0, 0, 1, 8, 6, 0, 0, 0, 31, 
                    21, 196, 137, 0, 0, 0, 11, 73, 68, 65, 
                    84, 120, 218, 99, 96, 0, 2, 0, 0, 5, 
                    0, 1, 233, 250, 220, 216, 0, 0, 0, 0, 
                    73, 69, 78, 68, 174, 66, 96, 130 };
            }

            string path = null;
            // Draws random names until one is unused in the thumbnail folder, so an existing
            // cached thumbnail is never overwritten.
            do {
                path = string.Format("{0}/{1}", thumbnailDirectory, Path.GetRandomFileName());
            } while (File.Exists(path));

            // Save plugin thumbnail in file cache
            File.WriteAllBytes(path, preview);
            // The buffer is zeroed after it has been written; the returned path is what callers
            // store in the database.
            Array.Clear(preview, 0, preview.Length);
            preview = null;

            return path;
        }

        public void UpdateVRFormat(VideoInfo videoInfo, VideoVRFormat.ProjectionMode projectionMode, VideoVRFormat.StereoMode stereoMode) {
            videoInfo.VRFormat = new VideoVRFormat() { projectionMode = projectionMode, stereoMode = stereoMode };

            // Web addresses have no local file length, so they are keyed by the full URL. Local
            // files are keyed by name and byte length, as in the scans.
            if (videoInfo.FullPath.StartsWith("http://") || videoInfo.FullPath.StartsWith("https://")) {
                Grid.database.UpdateVRFormat(videoInfo.FullPath, videoInfo.VRFormat.ToString());
            } else {
                FileInfo fi = new FileInfo(videoInfo.FullPath);
                Grid.database.UpdateVRFormat(fi.Name, fi.Length, videoInfo.VRFormat.ToString());
            }
        }

        public void UpdateFavorite(VideoInfo videoInfo) {
            // Uses the same name-and-length key as the scans, so IsFavorite reads the flag back on
            // the next scan.
            FileInfo fi = new FileInfo(videoInfo.FullPath);
            Grid.database.UpdateVideoFavorite(fi.Name, fi.Length, videoInfo.Favorite);
        }

        public VideoInfo GetVideoFromURL(string url) {
            // Looks up a stored format for the URL, else guesses one from it. Unlike the file
            // scans, the guess is not written to the database. If any step throws, the returned
            // VideoInfo has a null format.
            VideoVRFormat vrFormat = null;
            
            try {
                var s = Grid.database.GetVRFormat(url);

                if (s != null) {
                    vrFormat = VideoVRFormat.FromString(s);
                }

                if (vrFormat == null) {
                    vrFormat = VideoVRFormat.GuessFromURL(url);
                }
            } catch (Exception e) {
                Debug.LogError("Exception on parsing URL " + url + ": " + e.GetType() + " (" + e.Message + ")");
            }

            return new VideoInfo() { FullPath = url, VRFormat = vrFormat };
        }
    }
}
