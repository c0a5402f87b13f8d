/*
 * Base for shell icon overlay handlers that read a file's or directory's SyncStatus alternate data
 * stream and show the subclass's icon when the text matches. CanShowOverlay first rejects paths
 * without a fixed substring, then passes the path to ReadADS and compares the result with
 * SyncStatusValue. GetOverlayIcon returns OverlayIcon.
 */
namespace ReadOnlyFileIconOverlayHandler
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using Microsoft.Win32.SafeHandles;
    using SharpShell.Attributes;
    using SharpShell.Interop;
    using SharpShell.SharpIconOverlayHandler;

    /// <summary>
    /// Base overlay handler that shows an icon on items whose sync status stream matches a given value.
    /// </summary>
    public abstract class BaseSeldedex : SharpIconOverlayHandler
    {
        /// <summary>
        /// The value has its high bit set, so an unchecked cast is needed to fit it into int.
        /// </summary>
        private const int GENERIC_READ = unchecked((int)0x80000000);
        private const int OPEN_EXISTING = 3;
        private const int FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;

        protected abstract string SyncStatusValue { get; }

        protected abstract Icon OverlayIcon { get; }

        [DllImport("kernel32.dll", EntryPoint = "CreateFile", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(
            string lpFileName,
            int dwDesiredAccess,
            FileShare dwShareMode,
            IntPtr lpSecurityAttributes,
            int dwCreationDisposition,
            int dwFlagsAndAttributes,
            IntPtr hTemplateFile);

        public static string ReadADS(string path, string streamName)
        {
            var adsPath = $"{path}:{streamName}";

            // CreateFile opens directories only with this flag, so it is set when the path is a
            // directory.
            var flags = Directory.Exists(path) ? FILE_FLAG_BACKUP_SEMANTICS : 0;

            using (SafeFileHandle handle = CreateFile(adsPath, GENERIC_READ, FileShare.Read, IntPtr.Zero, OPEN_EXISTING, flags, IntPtr.Zero))
            {
                // A missing stream or a failed open gives an invalid handle, and the method
                // returns an empty string instead of throwing.
                if (handle.IsInvalid)
                    return string.Empty;

                using (var stream = new FileStream(handle, FileAccess.Read))
                {
                    // The whole stream is returned as it is. A stream holding "Synced" plus a
                    // trailing newline will not equal "Synced".
                    using (var reader = new StreamReader(stream, Encoding.Default))
                        return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Gets the priority for this handler. The lower the number, the higher
        /// the priority of the handler.
        /// </summary>
        protected override int GetPriority()
        {
            return 90;
        }

        protected override bool CanShowOverlay(string path, FILE_ATTRIBUTE attributes)
        {
            try
            {
                // The check is ordinal and case-sensitive, so paths that differ only in casing are
                // rejected.
                if (!path.Contains("aDrive"))
                {
                    return false;
                }

                string adsName = "SyncStatus";
                var value = ReadADS(path, adsName);

                // The comparison is exact and case-sensitive.
                return value == SyncStatusValue;
            }
            catch
            {
                // Any failure hides the overlay instead of letting the exception escape into the
                // shell.
                return false;
            }
        }

        /// <summary>
        /// Gets the overlay icon.
        /// </summary>
        protected override Icon GetOverlayIcon()
        {
            return OverlayIcon;
        }
    }
}
