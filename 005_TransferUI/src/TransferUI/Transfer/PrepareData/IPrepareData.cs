/*
 * Two enums: the kind of data being imported, and an import outcome.
 */
namespace TransferUI.Transfer.PrepareData
{
    public enum ImportType
    {
        Media,
        Photo,
        Book,
        App,
    }

    public enum StateType
    {
        Success,
        Failed,
        NotSupport
    }
}
