/*
 * Maps VR video layouts, meaning a projection (180 or 360 equirectangular) paired with a stereo
 * packing, to and from short text codes. Config strings resolve through allVRFormatsDict, while
 * filenames, URLs and parameters are first turned into one of those codes by a substring or exact
 * lookup and then resolved the same way. Any lookup that finds nothing returns a new instance
 * whose two modes are both UNKNOWN, the first member of each enum. Equality and hashing compare
 * the two modes by value, so ToString can recover a code from any equal instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dorvolin
{
    public sealed class VideoVRFormat
    {
        public StereoMode stereoMode;
        public ProjectionMode projectionMode;

        public enum ProjectionMode
        {
            UNKNOWN, NONE, EQUIRECT_180, EQUIRECT_360
        }

        public enum StereoMode
        {
            UNKNOWN, NONE, SIDE_BY_SIDE, TOP_BOTTOM
        }

        public static readonly string[] availableVRFormats = new string[]
        {
            "180mono", "180sbs", "180tb", "360mono", "360sbs", "360tb"
        };

        /// <summary>
        /// The values are shared instances, so FromString hands out the same object on every call
        /// for a given code.
        /// </summary>
        private static readonly Dictionary<string, VideoVRFormat> allVRFormatsDict =
            new Dictionary<string, VideoVRFormat>
            {
                {"180mono", new VideoVRFormat { projectionMode = ProjectionMode.EQUIRECT_180, stereoMode = StereoMode.NONE } },
                {"180sbs", new VideoVRFormat { projectionMode = ProjectionMode.EQUIRECT_180, stereoMode = StereoMode.SIDE_BY_SIDE } },
                {"180tb", new VideoVRFormat { projectionMode = ProjectionMode.EQUIRECT_180, stereoMode = StereoMode.TOP_BOTTOM } },
                {"360mono", new VideoVRFormat { projectionMode = ProjectionMode.EQUIRECT_360, stereoMode = StereoMode.NONE } },
                {"360sbs", new VideoVRFormat { projectionMode = ProjectionMode.EQUIRECT_360, stereoMode = StereoMode.SIDE_BY_SIDE } },
                {"360tb", new VideoVRFormat { projectionMode = ProjectionMode.EQUIRECT_360, stereoMode = StereoMode.TOP_BOTTOM } },
                {"none", new VideoVRFormat { projectionMode = ProjectionMode.NONE, stereoMode = StereoMode.NONE } },
            };

        /// <summary>
        /// Codes searched for as substrings of a lowercased file or URL name, where longer codes
        /// refine shorter ones they contain.
        /// </summary>
        private static readonly Dictionary<string, string> filenameCodesDict =
            new Dictionary<string, string>
            {
                {"_180x180", "180mono"},
                {"_mono360", "360mono"},
                {"3dv", "360tb"},
                {"_tb", "360tb"},
                {"3dh", "360sbs"},
                {"_lr", "360sbs"},
                {"_180x180_3dv", "180tb"},
                {"_180x180_3dh", "180sbs"},
            };

        /// <summary>
        /// Keys differ from the filename table only in dropping the leading underscore on the
        /// 180x180 codes.
        /// </summary>
        private static readonly Dictionary<string, string> parameterCodesDict =
            new Dictionary<string, string>
            {
                {"180x180", "180mono"},
                {"_mono360", "360mono"},
                {"3dv", "360tb"},
                {"_tb", "360tb"},
                {"3dh", "360sbs"},
                {"_lr", "360sbs"},
                {"180x180_3dv", "180tb"},
                {"180x180_3dh", "180sbs"},
            };

        public VideoVRFormat()
        { }

        /// <summary>
        /// A null or unmatched value yields UNKNOWN/UNKNOWN, while "none" yields NONE/NONE, which
        /// is an explicit flat video.
        /// </summary>
        public static VideoVRFormat FromString(string configValue)
        {
            if (configValue != null && allVRFormatsDict.ContainsKey(configValue))
            {
                return allVRFormatsDict[configValue];
            }
            else
            {
                return new VideoVRFormat();
            }
        }

        /// <summary>
        /// A null filename throws at ToLowerInvariant.
        /// </summary>
        public static VideoVRFormat GuessFromFilename(string filename)
        {
            var f = filename.ToLowerInvariant();
            string best = null;

            foreach (var keyValue in filenameCodesDict)
            {
                if (f.Contains(keyValue.Key))
                {
                    // The longest matching key wins, because the strict comparison keeps the
                    // earlier key on a tie. For example, "clip_180x180_3dv.mp4" matches
                    // "_180x180", "3dv" and "_180x180_3dv", and the 12-character key selects
                    // "180tb".
                    if (best == null || best.Length < keyValue.Key.Length)
                    {
                        best = keyValue.Key;
                    }
                }
            }

            if (best != null)
            {
                return FromString(filenameCodesDict[best]);
            }

            return new VideoVRFormat();
        }

        public static VideoVRFormat GuessFromURL(string videoUrl)
        {
            Uri uriResult;
            // Only absolute http or https URLs are inspected, and anything else falls through to
            // UNKNOWN.
            bool result = Uri.TryCreate(videoUrl, UriKind.Absolute, out uriResult)
                          && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);

            if (result)
            {
                string f = uriResult.Segments.LastOrDefault().Split(';').First().ToLowerInvariant();
                string best = null;

                foreach (var keyValue in filenameCodesDict)
                {
                    if (f.Contains(keyValue.Key))
                    {
                        if (best == null || best.Length < keyValue.Key.Length)
                        {
                            best = keyValue.Key;
                        }
                    }
                }

                if (best != null)
                {
                    return FromString(filenameCodesDict[best]);
                }
            }

            return new VideoVRFormat();
        }

        public static VideoVRFormat GetFromParameter(string parameter)
        {
            // The match is exact and case-sensitive. A null parameter makes ContainsKey throw.
            if (parameterCodesDict.ContainsKey(parameter))
            {
                return FromString(parameterCodesDict[parameter]);
            }
            else
            {
                return new VideoVRFormat();
            }
        }

        public override string ToString()
        {
            foreach (var keyValue in allVRFormatsDict)
            {
                // Compares by value through Equals, so any instance with matching modes gets its
                // code, and UNKNOWN modes fall through to "unknown".
                if (keyValue.Value.Equals(this))
                {
                    return keyValue.Key;
                }
            }
            return "unknown";
        }

        public override bool Equals(Object obj)
        {
            if (obj == null) return false;
            var other = obj as VideoVRFormat;
            if (other == null) return false;
            return other.projectionMode == projectionMode
                && other.stereoMode == stereoMode;
        }

        public override int GetHashCode()
        {
            int ret = projectionMode.GetHashCode();
            // Enum hashes are their underlying values, so EQUIRECT_180 (2) with SIDE_BY_SIDE (2)
            // gives 2*397 ^ 2 = 792.
            ret = (ret * 397) ^ stereoMode.GetHashCode();
            return ret;
        }
    }
}
