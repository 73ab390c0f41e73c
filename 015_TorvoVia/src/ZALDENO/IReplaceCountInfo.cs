/*
 * Declares one method that returns a status string for replacement consumable counts.
 */
namespace TorvoVia.ZALDENO
{
    public interface IReplaceCountInfo
    {
        /// <summary>
        ///交換用消耗品カウント状態を取得する
        /// </summary>
        /// <returns>交換用消耗品カウント状態</returns>
        string GetReplaceCountStatus();
    }
}
