namespace iTunesAnalyze.iTunesLibCom
{
    /// <summary>
    /// 添加至iTunesLib的文件类型
    /// </summary>
    public enum AddFileEnum
    {
        Music,
        Application,
        Book
    }
}
