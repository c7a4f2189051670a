/*
 * Status codes for a device lookup, with None as the zero default.
 */
namespace TransferUI.DataAccess.Photo.PhotoFromXP
{
    public enum EnumDevice
    {
        None=0,
        RegSvrError =1,
        Success = 2,
        NoDevices =3
    }
}
