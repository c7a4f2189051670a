namespace iTunesAnalyze.iTunesLibCom
{
    /// <summary>
    /// 搜索Track的字段
    /// </summary>
    public enum SearechEnum
    {
        SearchFieldAll,
        SearchFieldVisible,
        SearchFieldArtists,
        SearchFieldAlbums,
        SearchFieldComposers,
        SearchFieldSongNames
    }
}
