namespace Application
{
    /// <summary>The channel a sound plays on (DataStore.playSound(name, loop, channel), passed as ulong).</summary>
    public enum SoundChannels : ulong
    {
        DEFAULT = 0
    }
}
