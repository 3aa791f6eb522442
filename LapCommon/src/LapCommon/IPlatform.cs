namespace LapCommon
{
    /// <summary>
    /// ライブラリの利用側が Platform.instance に渡す
    /// </summary>
    public interface IPlatform
    {
        void console(string msg);
        void saveBin(string path, byte[] bytes);
    }
}
