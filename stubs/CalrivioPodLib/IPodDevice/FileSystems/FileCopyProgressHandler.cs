// Stand-in for the maker's device library and the device: progress of one file copy to or from the device.
namespace CalrivioPodLib.IPodDevice.FileSystems
{
    public delegate void FileCopyProgressHandler(long fileLength, long bytesTransferred, int byteCopy);
}
