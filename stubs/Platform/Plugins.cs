// Stand-in for Plugin.CurrentActivity and Plugin.SimpleAudioPlayer (Android-only plugins): the
// current activity is the one last initialised; a played sound is reported to StandIns.Phone.
using System.IO;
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
            long length = -1;

            public bool Load(Stream audioStream)
            {
                length = audioStream?.Length ?? -1;
                return audioStream != null;
            }

            public void Play() => Phone.Say("sound", length < 0 ? "(nothing loaded)" : $"{length} bytes");
        }
    }
}
