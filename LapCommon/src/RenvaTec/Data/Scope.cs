/*
 * A search cursor over one InnerDataList whose rewind sets its inherited remembered value and row
 * index back to zero.
 */
using LapCommon;

namespace RenvaTec.Data
{
    /// <summary>
    /// InnerDataList を検索するカーソル
    /// </summary>
    public class Scope : SeekHelper
    {
        private InnerDataList m_list;

        public Scope(InnerDataList list)
        {
            m_list = list;
        }

        /// <summary>
        /// 先頭に戻す
        /// </summary>
        public void rewind()
        {
            preSerchIndexDigitValue = 0;
            preSerchIndexDigitIndex = 0;
        }
    }
}
