namespace iTunesAnalyze.iTunesLibCom
{
    /// <summary>
    /// iTunes浏览器窗口状态
    /// </summary>
    public enum WindowType
    {
        Maximized,
        Minimized,
        Visible,
        Zoomed
    }
}
