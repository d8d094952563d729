// Stand-in for Plugin.SimpleAudioPlayer: a player of one named sound; the device has no speaker, so the
// last sound played is kept for the device to show.
namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer { void Play(); }

    public class SimpleAudioPlayer : ISimpleAudioPlayer
    {
        public SimpleAudioPlayer(string name) => Name = name;

        public string Name { get; }
        public static string LastPlayed { get; set; }

        public void Play() => LastPlayed = Name;
    }
}
