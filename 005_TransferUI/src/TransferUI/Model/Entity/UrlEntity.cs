namespace TransferUI.Model.Entity
{
    /// <summary>
    /// A link shown on a result or support page.
    /// </summary>
    public class UrlEntity
    {
    }
}
