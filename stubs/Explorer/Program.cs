//  Stands in for Windows Explorer: it loads the overlay handlers as their registration lists them and
//  asks them, for each path on the command line, which overlay the item gets. It draws nothing.
namespace Explorer
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using SharpShell.Attributes;
    using SharpShell.Interop;
    using SharpShell.SharpIconOverlayHandler;

    /// <summary>
    /// Prints, for each path given, the overlay handler that claims it, its icon file and priority.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            //  Every registered handler, created once, in the order of their registration names.
            var handlers = typeof(ReadOnlyFileIconOverlayHandler.BaseSeldedex).Assembly.GetTypes()
                .Where(type => type.IsPublic && !type.IsAbstract && typeof(SharpIconOverlayHandler).IsAssignableFrom(type))
                .Where(type => type.GetCustomAttributes(typeof(ComVisibleAttribute), false).Cast<ComVisibleAttribute>().Any(attribute => attribute.Value))
                .Select(type => new { Type = type, Name = type.GetCustomAttributes(typeof(RegistrationNameAttribute), false).Cast<RegistrationNameAttribute>().Select(attribute => attribute.RegistrationName).FirstOrDefault() ?? type.Name })
                .OrderBy(handler => handler.Name, StringComparer.Ordinal)
                .Select(handler => new { handler.Type, Identifier = (IShellIconOverlayIdentifier)Activator.CreateInstance(handler.Type) })
                .ToList();

            foreach (var path in args)
            {
                var attributes = Directory.Exists(path) ? FILE_ATTRIBUTE.FILE_ATTRIBUTE_DIRECTORY : FILE_ATTRIBUTE.FILE_ATTRIBUTE_NORMAL;
                // Takes the first match in name order and ignores priority, unlike Explorer, which
                // uses GetPriority to choose among several matches.
                var member = handlers.FirstOrDefault(handler => handler.Identifier.IsMemberOf(path, attributes) == 0);
                if (member == null)
                    Console.WriteLine($"{path}: no overlay");
                else
                    Console.WriteLine($"{path}: {member.Type.Name}, icon {member.Identifier.GetOverlayInfo()}, priority {member.Identifier.GetPriority()}");
            }
        }
    }
}
