//  Stands in for the SharpShell package, which no registry here serves: only the members that the
//  overlay handlers and Explorer's stand-in use, in SharpShell's namespaces. No registration or logging.
namespace SharpShell.Attributes
{
    using System;

    /// <summary>
    /// The name that Explorer lists the handler under.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RegistrationNameAttribute : Attribute
    {
        public RegistrationNameAttribute(string registrationName)
        {
            RegistrationName = registrationName;
        }

        public string RegistrationName { get; }
    }
}

namespace SharpShell.Interop
{
    using System;

    /// <summary>
    /// The attribute flags of a shell item.
    /// </summary>
    [Flags]
    public enum FILE_ATTRIBUTE : uint
    {
        /// <summary>
        /// This stub defines only two flags, while SharpShell's enum also has the other Windows
        /// file attribute flags, such as read-only and hidden.
        /// </summary>
        FILE_ATTRIBUTE_DIRECTORY = 0x00000010,
        FILE_ATTRIBUTE_NORMAL = 0x00000080
    }

    /// <summary>
    /// The calls Explorer makes on an icon overlay handler.
    /// </summary>
    public interface IShellIconOverlayIdentifier
    {
        /// <summary>
        /// Returns S_OK (0) when the item gets this handler's overlay, else S_FALSE (1).
        /// </summary>
        int IsMemberOf(string path, FILE_ATTRIBUTE attributes);

        /// <summary>
        /// Returns the path of an .ico file that holds the overlay icon.
        /// </summary>
        string GetOverlayInfo();

        /// <summary>
        /// Returns the handler's priority, 0 (highest) to 100.
        /// </summary>
        int GetPriority();
    }
}

namespace SharpShell.SharpIconOverlayHandler
{
    using System;
    using System.Drawing;
    using System.IO;
    using SharpShell.Interop;

    /// <summary>
    /// Base class of icon overlay handlers.
    /// </summary>
    public abstract class SharpIconOverlayHandler : IShellIconOverlayIdentifier
    {
        protected abstract int GetPriority();

        protected abstract bool CanShowOverlay(string path, FILE_ATTRIBUTE attributes);

        protected abstract Icon GetOverlayIcon();

        int IShellIconOverlayIdentifier.IsMemberOf(string path, FILE_ATTRIBUTE attributes)
        {
            return CanShowOverlay(path, attributes) ? 0 : 1;
        }

        string IShellIconOverlayIdentifier.GetOverlayInfo()
        {
            var iconPath = Path.Combine(Path.GetTempPath(), GetType().FullName + ".ico");
            using (var stream = File.Create(iconPath))
                GetOverlayIcon().Save(stream);
            return iconPath;
        }

        int IShellIconOverlayIdentifier.GetPriority()
        {
            return Math.Max(0, Math.Min(100, GetPriority()));
        }
    }
}
