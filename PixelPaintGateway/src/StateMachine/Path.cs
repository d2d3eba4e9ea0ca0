/*
 * Derives every config, cache and log location from the user's roaming application-data folder,
 * under ABB\PixelPaintGateway. The fields are static and computed once, in textual order, so each
 * path builds on the one above it. Moving a line above its base would pass null to Combine and
 * fail.
 */
using System;
using System.IO;

namespace PixelPaintGateway.StateMachine
{
    internal static class Path
    {
        internal static string APPDATA_PATH = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        internal static string ABB_FOLDER_PATH = System.IO.Path.Combine(APPDATA_PATH, "ABB");
        internal static string PIXEL_PAINT_FOLDER_PATH = System.IO.Path.Combine(ABB_FOLDER_PATH, "PixelPaintGateway");
        internal static string CFG_FOLDER_PATH = System.IO.Path.Combine(PIXEL_PAINT_FOLDER_PATH, "config");
        internal static string CACHE_FOLDER_PATH = System.IO.Path.Combine(PIXEL_PAINT_FOLDER_PATH, "cache");
        internal static string CFGFILE_PATH = System.IO.Path.Combine(CFG_FOLDER_PATH, "config.txt");
        /// <summary>
        /// Unlike the other fields, this one is a literal with a $home prefix rather than a path
        /// under APPDATA_PATH.
        /// </summary>
        internal static string IMAGES_HOME_PATH = "$home\\images";
        internal static string LOG_FOLDER_PATH = System.IO.Path.Combine(PIXEL_PAINT_FOLDER_PATH, "logs");
        internal static string LOGFILE_PATH = System.IO.Path.Combine(LOG_FOLDER_PATH, "log.txt");
        internal static string LOG_OLD_FILE_PATH = System.IO.Path.Combine(LOG_FOLDER_PATH, "log.old");
        internal static string LOG_BAK_FILE_PATH = System.IO.Path.Combine(LOG_FOLDER_PATH, "log.bak");
    }
}
