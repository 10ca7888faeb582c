using System;
using System.Threading.Tasks;

namespace MIRINOR.Common.Portable
{
    public class PortableImageHelper
    {
        /// <summary>
        /// Init must run before either method; helper is used without a null check.
        /// </summary>
        public static IPortableImageHelper helper;
        public static void Init(IPortableImageHelper impl)
        {
            helper = impl;
        }
        /// <summary>
        /// Convenience method to get image from the asset path
        /// </summary>
        /// <param name="path"></param>
        /// <returns>Generically returns a retrieved image using the passed in path.</returns>
        public static async Task<PortableImageSource> GetImageFromPathAsync(string path)
        {
            // Returns whatever PortableImageSource the platform helper produces, unchanged.
            return await helper.GetImageFromPathAsync(path);
        }
        /// <summary>
        /// Get the Bitmap image from the resources
        /// </summary>
        /// <param name="uri">Uri of the image</param>
        /// <returns></returns>
        public static PortableImageSource GetBitmapImageByUri(Uri uri)
        {
            return helper.GetBitmapImageByUri(uri);
        }
    }

    /// <summary>
    /// Holds a platform image as object; callers cast GetImageSource's result to their platform
    /// type.
    /// </summary>
    public class PortableImageSource
    {
        public object native = null;

        public PortableImageSource(object impl)
        {
            native = impl;
        }

        public object GetImageSource()
        {
            return native;
        }
    }
}
