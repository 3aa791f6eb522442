/*
 * Holds a search cursor's last key and row index as public fields.
 */
namespace RenvaTec.Data
{
    /// <summary>
    /// 前回の検索値と行番号を覚えておき、次の検索はそこから走査する
    /// </summary>
    public class SeekHelper
    {
        public double preSerchIndexDigitValue;
        public int preSerchIndexDigitIndex;
    }
}
