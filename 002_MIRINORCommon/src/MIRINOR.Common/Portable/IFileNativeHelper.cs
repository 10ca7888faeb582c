using MIRINOR.Common.Enums;

namespace MIRINOR.Common.Portable
{
    public interface IFileNativeHelper
    {
        /// <summary>
        /// Gets the OS. Android = 0, iOS, Windows, Mac, Linux
        /// </summary>
        /// <returns>The OS.</returns>
        OSType GetOSType();

        /// <summary>
        /// Gets the path separator.
        /// </summary>
        /// <returns>The path separator.</returns>
        string GetSeparator();
        /// <summary>
        /// Gets the base path. The current run path
        /// </summary>
        /// <returns>The base path.</returns>
        string GetBasePath();
        /// <summary>
        /// Gets the bundle path.
        /// </summary>
        /// <returns>The bundle path.</returns>
        string GetBundlePath();
        /// <summary>
        /// Copies the resource to local.
        /// </summary>
        /// <returns><c>true</c>, if resource to local was copied, <c>false</c> otherwise.</returns>
        /// <param name="asset">Asset.</param>
        bool CopyResourceToLocal(string asset, bool appversionchanged = false);
    }
}
