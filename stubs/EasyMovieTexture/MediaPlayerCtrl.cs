// Stand-in for MediaPlayerCtrl of the EasyMovieTexture plug-in (video decoder and renderer): it checks the video with ffprobe and plays it as a clock.
using UnityEngine;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Debug = UnityEngine.Debug;

public class MediaPlayerCtrl : MonoBehaviour {
    public enum MEDIAPLAYER_STATE { NOT_READY, READY, END, PLAYING, PAUSED, STOPPED, ERROR }

    // The values of Android's MediaPlayer error codes.
    public enum MEDIAPLAYER_ERROR {
        MEDIA_ERROR_NOT_VALID_FOR_PROGRESSIVE_PLAYBACK = 200, MEDIA_ERROR_IO = -1004, MEDIA_ERROR_MALFORMED = -1007,
        MEDIA_ERROR_UNSUPPORTED = -1010, MEDIA_ERROR_UNKNOWN = 1
    }

    public delegate void VideoReady();
    public delegate void VideoFirstFrameReady();
    public delegate void VideoEnd();
    public delegate void VideoError(MEDIAPLAYER_ERROR errorCode, MEDIAPLAYER_ERROR errorCodeExtra);

    public event VideoReady OnReady;
    public event VideoFirstFrameReady OnVideoFirstFrameReady;
    public event VideoEnd OnEnd;
    public event VideoError OnVideoError;

    /// The objects whose materials would show the video; nothing is drawn here.
    public GameObject[] m_TargetMaterial;

    private string url;
    private bool checkPending, loaded, playRequested;
    private MEDIAPLAYER_STATE state = MEDIAPLAYER_STATE.NOT_READY;
    private int duration;
    private double position; // ms, a double so that short frames add up
    private float volume = 1f;

    public void Load(string url) {
        this.UnLoad();
        this.url = url;
        this.checkPending = true;
    }

    void Update() {
        if (this.checkPending) {
            // The check waits for this frame, so the scene shows the loading state for a frame.
            this.checkPending = false;
            this.Check();
        } else if (this.state == MEDIAPLAYER_STATE.PLAYING) {
            this.position += Time.deltaTime * 1000.0;
            if (this.position >= this.duration) {
                this.position = this.duration;
                this.state = MEDIAPLAYER_STATE.END;
                this.OnEnd?.Invoke();
            }
        }
    }

    private void Check() {
        bool remote = this.url.StartsWith("http://") || this.url.StartsWith("https://");
        string source = this.url.StartsWith("file://") ? this.url.Substring("file://".Length) : this.url;
        if (!remote && !File.Exists(source)) {
            this.Fail(MEDIAPLAYER_ERROR.MEDIA_ERROR_IO);
            return;
        }

        // "V" selects the video streams that are no cover pictures. The "file:" prefix keeps
        // ffprobe from reading a colon in a file name as a protocol.
        var psi = new ProcessStartInfo("ffprobe") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var arg in new[] { "-v", "quiet", "-rw_timeout", "10000000", "-select_streams", "V", "-show_entries", "stream=codec_name:format=format_name,duration",
                                    "-of", "default=noprint_wrappers=1", remote ? source : "file:" + Path.GetFullPath(source) }) {
            psi.ArgumentList.Add(arg);
        }
        string output;
        try {
            using (var process = Process.Start(psi)) {
                process.StandardInput.Close();
                var error = process.StandardError.ReadToEndAsync();
                output = process.StandardOutput.ReadToEnd();
                error.Wait();
                process.WaitForExit();
                if (process.ExitCode != 0) {
                    this.Fail(remote ? MEDIAPLAYER_ERROR.MEDIA_ERROR_IO : MEDIAPLAYER_ERROR.MEDIA_ERROR_UNSUPPORTED);
                    return;
                }
            }
        } catch (Win32Exception e) {
            Debug.LogError("ffprobe could not be started: " + e.Message);
            this.Fail(MEDIAPLAYER_ERROR.MEDIA_ERROR_UNSUPPORTED);
            return;
        }

        // ffprobe reads a text file as a video of codec ansi (tty format), and still images as
        // image2 or one of the *_pipe formats.
        string codec = this.Value(output, "codec_name"), format = this.Value(output, "format_name");
        if (codec == "" || codec == "ansi" || format == "tty" || format == "image2" || format.EndsWith("_pipe")) {
            this.Fail(MEDIAPLAYER_ERROR.MEDIA_ERROR_UNSUPPORTED);
            return;
        }
        double seconds;
        if (double.TryParse(this.Value(output, "duration"), NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)) {
            this.duration = (int)Math.Round(seconds * 1000);
        }

        this.loaded = true;
        this.state = MEDIAPLAYER_STATE.READY;
        this.OnReady?.Invoke();
        this.OnVideoFirstFrameReady?.Invoke();
        if (this.playRequested) {
            this.Play();
        }
    }

    private string Value(string output, string key) {
        var line = Array.Find(output.Split('\n'), l => l.StartsWith(key + "="));
        return line == null ? "" : line.Substring(key.Length + 1).Trim();
    }

    private void Fail(MEDIAPLAYER_ERROR extra) {
        Debug.LogWarning("MediaPlayerCtrl: cannot play " + this.url + " (" + extra + ")");
        this.state = MEDIAPLAYER_STATE.ERROR;
        this.playRequested = false;
        this.OnVideoError?.Invoke(MEDIAPLAYER_ERROR.MEDIA_ERROR_UNKNOWN, extra);
    }

    public void Play() {
        this.playRequested = this.state == MEDIAPLAYER_STATE.NOT_READY && this.url != null;
        if (this.loaded && this.state != MEDIAPLAYER_STATE.PLAYING) {
            // A play at the end starts over.
            if (this.position >= this.duration) {
                this.position = 0;
            }
            this.state = MEDIAPLAYER_STATE.PLAYING;
        }
    }

    public void Pause() {
        this.playRequested = false;
        if (this.state == MEDIAPLAYER_STATE.PLAYING) {
            this.state = MEDIAPLAYER_STATE.PAUSED;
        }
    }

    public void Stop() {
        this.playRequested = false;
        this.position = 0;
        // A load that is still to be checked goes on; the check sets the state.
        if (!this.checkPending) {
            this.state = MEDIAPLAYER_STATE.STOPPED;
        }
    }

    public void UnLoad() {
        this.url = null;
        this.checkPending = this.loaded = this.playRequested = false;
        this.state = MEDIAPLAYER_STATE.NOT_READY;
        this.duration = 0;
        this.position = 0;
    }

    public MEDIAPLAYER_STATE GetCurrentState() { return this.state; }
    public int GetSeekPosition() { return (int)this.position; }
    public int GetDuration() { return this.duration; }
    public float GetSeekBarValue() { return this.duration == 0 ? 0f : (float)(this.position / this.duration); }

    /// Takes a long: Videoplayer passes its Int64 position plus or minus some seconds.
    public void SeekTo(long ms) { this.position = Math.Max(0, Math.Min(ms, this.duration)); }
    public void SetSeekBarValue(float value) { this.SeekTo((long)(value * this.duration)); }
    public void SetVolume(float volume) { this.volume = Math.Max(0f, Math.Min(volume, 1f)); }
}
