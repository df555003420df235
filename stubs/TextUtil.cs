// Stand-in for the game's bundle decoding: not written (the resources it hides are not part of the
// mission), so it answers its input unchanged and packages are plain zips.
public static class TextUtil
{
    public static byte[] BitDecode(byte[] data, string key)
    {
        return data;
    }
}
