// Stand-in for the engine's WWW: local files ("file://" URLs and plain paths) are read at once; images give their size, sounds their length.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class WWW
    {
        private readonly string m_url;
        private readonly byte[] m_bytes;

        public WWW(string url)
        {
            m_url = url;
            string path = url;
            if (path.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                path = path.Substring("file://".Length);
            }
            try
            {
                m_bytes = File.ReadAllBytes(path);
            }
            catch (IOException)
            {
                m_bytes = new byte[0];
            }
            catch (UnauthorizedAccessException)
            {
                m_bytes = new byte[0];
            }
        }

        // The file is read in the constructor.
        public bool isDone { get { return true; } }

        // Gives the texture the size of the PNG image; its pixels start blank. Data that is not a
        // PNG gives the engine's 8x8 error texture size.
        public void LoadImageIntoTexture(Texture2D texture)
        {
            int width, height;
            if (ReadPngSize(m_bytes, out width, out height))
            {
                texture.Resize(width, height);
            }
            else
            {
                texture.Resize(8, 8);
            }
        }

        public AudioClip GetAudioClip(bool threeD, bool stream)
        {
            string name = Path.GetFileNameWithoutExtension(m_url);
            return new AudioClip(name, ReadWavLength(m_bytes) ?? ReadOggLength(m_bytes) ?? 0f);
        }

        private static bool ReadPngSize(byte[] data, out int width, out int height)
        {
            width = 0;
            height = 0;
            // Signature (8 bytes), IHDR length and type (8 bytes), then width and height.
            if (data.Length < 24 || data[0] != 0x89 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G'
                || Encoding.ASCII.GetString(data, 12, 4) != "IHDR")
            {
                return false;
            }
            width = (int)ReadUInt32BigEndian(data, 16);
            height = (int)ReadUInt32BigEndian(data, 20);
            return true;
        }

        // RIFF WAVE: the data chunk's size over the format chunk's bytes per second.
        private static float? ReadWavLength(byte[] data)
        {
            if (data.Length < 12 || Encoding.ASCII.GetString(data, 0, 4) != "RIFF" || Encoding.ASCII.GetString(data, 8, 4) != "WAVE")
            {
                return null;
            }
            uint byteRate = 0;
            int offset = 12;
            while (offset + 8 <= data.Length)
            {
                string chunk = Encoding.ASCII.GetString(data, offset, 4);
                uint size = BitConverter.ToUInt32(data, offset + 4);
                if (chunk == "fmt " && offset + 16 <= data.Length)
                {
                    byteRate = BitConverter.ToUInt32(data, offset + 16);
                }
                else if (chunk == "data")
                {
                    return byteRate > 0 ? (float)size / byteRate : 0f;
                }
                offset += 8 + (int)size + (int)(size & 1);
            }
            return null;
        }

        // Ogg Vorbis: the last page's granule position (samples) over the sample rate in the
        // identification header of the first page.
        private static float? ReadOggLength(byte[] data)
        {
            if (data.Length < 44 || Encoding.ASCII.GetString(data, 0, 4) != "OggS")
            {
                return null;
            }
            int packet = 27 + data[26];
            if (packet + 16 > data.Length || data[packet] != 1 || Encoding.ASCII.GetString(data, packet + 1, 6) != "vorbis")
            {
                return null;
            }
            uint sampleRate = BitConverter.ToUInt32(data, packet + 12);
            for (int i = data.Length - 14; i >= 0; i--)
            {
                if (data[i] == 'O' && data[i + 1] == 'g' && data[i + 2] == 'g' && data[i + 3] == 'S')
                {
                    long samples = BitConverter.ToInt64(data, i + 6);
                    return sampleRate > 0 ? (float)samples / sampleRate : 0f;
                }
            }
            return null;
        }

        private static uint ReadUInt32BigEndian(byte[] data, int offset)
        {
            return ((uint)data[offset] << 24) | ((uint)data[offset + 1] << 16) | ((uint)data[offset + 2] << 8) | data[offset + 3];
        }
    }
}
