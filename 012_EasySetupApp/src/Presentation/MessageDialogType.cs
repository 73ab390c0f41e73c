namespace EasySetup.App.Presentation
{
    /// <summary>
    /// Sets the kind of message dialog: information, warning or question.
    /// </summary>
    public enum MessageDialogType
    {
        /// <summary>
        /// 情報
        /// </summary>
        Information,
        /// <summary>
        /// 警告
        /// </summary>
        Warning,
        /// <summary>
        /// 質問
        /// </summary>
        Question,
    }
}
