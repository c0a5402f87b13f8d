using System;
using SharpShell.Attributes;
using SharpShell.SharpIconOverlayHandler;
using SharpShell.Interop;
using System.IO;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Text;
using ReadOnlyFileIconOverlayHandler.Properties;


namespace ReadOnlyFileIconOverlayHandler
{
    /// <summary>
    /// An icon overlay handler for items that are ignored by sync.
    /// </summary>
    [ComVisible(true)]
    [RegistrationName("       Seldedex6")]
    public class Seldedex6 : SharpIconOverlayHandler
    {
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateFile(
             string lpFileName,
             System.IO.FileAccess dwDesiredAccess,
             System.IO.FileShare dwShareMode,
             IntPtr lpSecurityAttributes,
             System.IO.FileMode dwCreationDisposition,
             System.IO.FileAttributes dwFlagsAndAttributes,
             IntPtr hTemplateFile);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// Gets the priority - which is relative to other icon overlay handlers.
        /// </summary>
        /// <returns></returns>
        protected override int GetPriority()
        {
            // Every handler returns 90, so none outranks another. They stay apart because each
            // matches a different SyncStatus value, here "5".
            return 90;
        }

        private static async Task<string> GetCustomProperty(string filePath, string propertyName)
        {
            if (System.IO.Directory.Exists(filePath) || System.IO.File.Exists(filePath))
            {
                IntPtr fileHandle = CreateFile(
             filePath + ":" + propertyName,
             System.IO.FileAccess.Read,
             System.IO.FileShare.Read,
             IntPtr.Zero,
             System.IO.FileMode.Open,
             0,
             IntPtr.Zero);

                if (fileHandle == IntPtr.Zero)
                {
                    throw new System.Exception("Failed to open the file.");
                }
                try
                {
                    using (
                  var fs = new FileStream(fileHandle, System.IO.FileAccess.Read, false))
                    using (var reader = new StreamReader(fs, Encoding.Default))
                    {
                        return await reader.ReadToEndAsync();
                    }
                }
                finally
                {
                    CloseHandle(fileHandle);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// This should return whether the icon handler can show an overlay on the
        /// particular item.
        /// </summary>
        /// <param name="path">The path to the file.</param>
        /// <param name="attributes">The attributes of the file or folder.</param>
        /// <returns>
        /// 	<c>True</c> if this instance [can show overlay] the specified path; otherwise, <c>false</c>.
        /// </returns>
        protected override bool CanShowOverlay(string path, FILE_ATTRIBUTE attributes)
        {

            // Explorer calls this once per item. Every exception ends in false, so a missing item
            // or stream gets no overlay instead of an error.
            try
            {
                // A null, empty or malformed path makes FileInfo throw into the catch. FullName
                // resolves a relative path before ReadADS reads it.
                var fileInfo = new FileInfo(path);
                var customPropertyName = "SyncStatus";
                // Each call waits 100 ms on the calling thread first.
                Task.Delay(100).Wait();
                // This class matches status "5", not 6, and only that exact text; null, "05", or
                // "5" followed by a newline or space gives no ignored overlay.
                var customPropertyValue = BaseSeldedex.ReadADS(fileInfo.FullName, customPropertyName);

                // SyncStatus is an integer value: 0= offline, 1= online, 2= syncing, 3= not synced, 4= default status, 5= ignored, 6= new file/folder, synced, but metadata not uploaded.
                return customPropertyValue == "5";
            }
            catch (Exception e)
            {
                Console.WriteLine("Custom Property Value: " + e.Message);
                // Returning false keeps a failed read from marking the item as ignored.
                return false;
            }

        }

        /// <summary>
        /// Gets the overlay icon.
        /// </summary>
        /// <returns></returns>
        protected override Icon GetOverlayIcon()
        {
            //  Return the ignored icon.
            return Properties.Resources.icon_ignored;
        }
    }
}
