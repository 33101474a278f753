// Stand-in for the engine's UnityEngine.Video (VideoPlayer, VideoClip): shows nothing, but reports playing for the
// clip's length in stepped unscaled time, then raises loopPointReached and stops (or starts over when looping).
using System;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip = 0 }

    public enum VideoAudioOutputMode { None = 0, Direct = 2 }

    public class VideoClip : Object
    {
        public double length { get; private set; }

        public VideoClip(string name, double length)
        {
            this.name = name;
            this.length = length;
        }
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler loopPointReached;

        RenderTexture m_Texture;

        public VideoClip clip { get; set; }
        public VideoSource source { get; set; } = VideoSource.VideoClip;
        public bool isLooping { get; set; }
        public bool playOnAwake { get; set; } = true;
        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        public double time { get; set; }

        public Texture texture => isPrepared ? m_Texture : null;

        public void Prepare()
        {
            if (m_Texture == null) m_Texture = new RenderTexture(Screen.width, Screen.height, 0) { name = "VideoTexture" };
            isPrepared = true;
        }

        // Without a clip there is nothing to play.
        public void Play()
        {
            if (clip == null) return;
            if (!isPrepared) Prepare();
            isPlaying = true;
            isPaused = false;
        }

        public void Stop()
        {
            isPlaying = false;
            isPaused = false;
            isPrepared = false;
            time = 0;
        }

        void Update()
        {
            if (!isPlaying) return;
            if (clip == null) { Stop(); return; }
            time += Time.unscaledDeltaTime;
            // A small tolerance so that float frame steps summing to the length count as reaching it.
            if (time < clip.length - 1e-6) return;
            if (isLooping) time = clip.length > 0 ? Math.Max(0, time - clip.length) : 0;
            else { isPlaying = false; time = 0; }
            loopPointReached?.Invoke(this);
        }
    }
}
