// Stand-in for the game's bundle decoding: not written, so it answers its input
// unchanged and packages are plain zips.
public static class TextUtil
{
    public static byte[] BitDecode(byte[] data, string key)
    {
        return data;
    }
}
