namespace RenvaTec.AppVm
{
    public class AnalyzeVm
    {
        /// <summary>
        /// 検索キーの種類：経過時間ms か 走行距離m
        /// </summary>
        public enum SearchMode
        {
            TIME,
            DISTANCE
        }
    }
}
