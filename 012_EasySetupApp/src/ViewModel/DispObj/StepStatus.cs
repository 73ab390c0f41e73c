namespace EasySetup.App.ViewModel.DispObj
{
    /// <summary>
    /// Progress state of a wizard step in the display; NoCompleted covers both not yet reached and
    /// not yet completed.
    /// </summary>
    public enum StepStatus
    {
        /// <summary>
        /// 未達
        /// </summary>
        NoCompleted,

        /// <summary>
        /// 完了
        /// </summary>
        Completed,

        /// <summary>
        /// 失敗
        /// </summary>
        Failed
    }
}
