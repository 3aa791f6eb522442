/*
 * Static forwarding to whichever IPlatform is assigned to instance; each call does nothing while
 * instance is unset.
 */
namespace LapCommon
{
    public class Platform
    {
        public static IPlatform instance { get; set; }
        public static void console(string msg)
        {
            if (instance == null) return;
            instance.console(msg);
        }
        public static void saveBin(string path, byte[] bytes)
        {
            if (instance == null) return;
            instance.saveBin(path, bytes);
        }

    }
}
