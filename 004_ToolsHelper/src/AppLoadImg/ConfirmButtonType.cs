namespace ToolsHelper.AppLoadImg
{
    /// <summary>
    /// Buttons a progress window offers with its confirm message.
    /// </summary>
    public enum ConfirmButtonType
    {
        NONE,
        OKONLY,
        OKCANCEL
    }
}
