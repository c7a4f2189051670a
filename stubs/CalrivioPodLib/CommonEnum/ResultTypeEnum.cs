// Stand-in for the maker's device library and the device: the kind of job a result list belongs to.
namespace CalrivioPodLib.CommonEnum
{
    public enum ResultTypeEnum
    {
        Import
    }
}
