/*
 * Holds a message's preview image and source image, each given as an image path, a local path and
 * a relative path.
 */
namespace TransferUI.Model
{
   public class MessageAtts
    {
       public string PerviewImgPath{ get; set; }
       public string SourceImgPath { get; set; }

       public string PerviewlocalPath { get; set; }
       public string SourcelocalPath { get; set; }

       public string PerviewRelativePath { get; set; }
       public string SourceRelativePath { get; set; }

    }
}
