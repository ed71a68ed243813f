/*
 * Declares device services that shared code calls: picking files of a chosen kind, with the chosen
 * items returned as strings to a callback, resizing images from a file name or from bytes, reading
 * app and display details, and handling orientation and permissions.
 */
using System;
using System.Collections.Generic;

namespace Titan.Dependency
{
    public interface IDependencyCrossPlatform
    {
        void MediaPickFiles(MediaPickFilesType type, Action<List<string>> callback);
        byte[] ResizeImage(string sFileName, int iMaxSize);
        byte[] ResizeImage(byte[] bFileBytes, int iMaxSize);
        int DisplayDPI();
        string AppVersion();
        int AppVersionBuild();
        DateTime LastActivity();
        void LockScreenOrientation();
        void UnlockScreenOrientation();
        void OpenMarket();
        void RequestPermissionsCustom(string[] PermissionsList, Action fnCallback = null);
    }

    /// <summary>
    /// Selects which kind of file MediaPickFiles offers for picking.
    /// </summary>
    public enum MediaPickFilesType { Image, Audio, Video, PDF, Word, PowerPoint, Excel, Zip }
}
