/*
 * Loads PortableImageSource images, either asynchronously from a path or synchronously from a Uri.
 */
using System;
using System.Threading.Tasks;

namespace MIRINOR.Common.Portable
{
    public interface IPortableImageHelper
    {
        Task<PortableImageSource> GetImageFromPathAsync(string path);

        PortableImageSource GetBitmapImageByUri(Uri uri);
    }
}
