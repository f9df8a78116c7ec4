// Stand-in for Plugin.CurrentActivity and Plugin.SimpleAudioPlayer (Android-only plugins): the
// current activity is the one last initialised; a played sound is reported to StandIns.Phone.
using System;
using System.IO;
using System.Text;
using Android.App;
using Android.OS;
using StandIns;

namespace Plugin.CurrentActivity
{
    public sealed class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();
        public Activity Activity { get; set; }
        public void Init(Activity activity, Bundle bundle) => Activity = activity;
    }
}

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        bool Load(Stream audioStream);
        void Play();
    }

    public static class CrossSimpleAudioPlayer
    {
        public static ISimpleAudioPlayer Current { get; } = new Player();

        sealed class Player : ISimpleAudioPlayer
        {
            string loaded;

            public bool Load(Stream audioStream)
            {
                loaded = audioStream == null ? null : Title(audioStream);
                return audioStream != null;
            }

            public void Play() => Phone.Say("sound", loaded ?? "(nothing loaded)");

            /// <summary>The sound's title from its RIFF INFO "INAM" chunk, else its size.</summary>
            static string Title(Stream stream)
            {
                var bytes = new byte[stream.Length];
                stream.ReadExactly(bytes);
                int i = bytes.AsSpan().IndexOf("INAM"u8);
                if (i < 0) return bytes.Length + " bytes";
                return Encoding.ASCII.GetString(bytes, i + 8, BitConverter.ToInt32(bytes, i + 4)).TrimEnd('\0');
            }
        }
    }
}
