/*
 * Declares byte-array image resizing and async gallery access; gallery reads return image bytes
 * keyed by string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LanvaTix
{
    public interface IMediaService
    {
        byte[] ResizeImage(byte[] imageData, float width, float height, int quality);
        Task<Dictionary<string, byte[]>> GetImageFromGallery();
        Task<bool> SaveImageToGallery(byte[] imageByte, string filename);
    }
}
