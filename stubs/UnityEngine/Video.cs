// Stand-in for the engine's UnityEngine.Video.VideoPlayer: settings and play state are kept, no video is decoded.
namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour
    {
        private bool m_playing;

        public VideoPlayer()
        {
            playOnAwake = true;
        }

        public bool playOnAwake { get; set; }
        public bool isLooping { get; set; }
        public RenderTexture targetTexture { get; set; }

        public bool isPlaying { get { return m_playing; } }

        public void Play()
        {
            m_playing = true;
        }
    }
}
