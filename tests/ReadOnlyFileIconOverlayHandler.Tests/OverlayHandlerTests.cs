/*
 * Tests the overlay handlers through the interface Explorer calls, not their protected members.
 * Each test makes files or folders in its own temp folder, writes a SyncStatus alternate data
 * stream where given, and checks which handlers answer S_OK from IsMemberOf. xUnit builds a new
 * instance per test, so each test gets a fresh folder and fresh handlers.
 */
namespace ReadOnlyFileIconOverlayHandler.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using SharpShell.Interop;
    using Xunit;

    /// <summary>
    /// The handlers as Explorer calls them, on items made in a temp folder with their SyncStatus stream.
    /// </summary>
    public class OverlayHandlerTests : IDisposable
    {
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        private readonly IShellIconOverlayIdentifier[] handlers =
        {
            new Seldedex1(), new Seldedex2(), new Seldedex3(), new Seldedex5(), new Seldedex6()
        };

        public void Dispose()
        {
            // Recursive, so the items and their streams go with the folder.
            Directory.Delete(folder, true);
        }

        private string MakeFile(string name, string syncStatus)
        {
            var path = Path.Combine(folder, name);
            File.WriteAllText(path, "content");
            // A null status writes no stream, for items that should have no overlay.
            if (syncStatus != null)
                File.WriteAllText(path + ":SyncStatus", syncStatus);
            return path;
        }

        private IShellIconOverlayIdentifier[] Members(string path, FILE_ATTRIBUTE attributes)
        {
            return handlers.Where(handler => handler.IsMemberOf(path, attributes) == 0).ToArray();
        }

        [Fact]
        public void EachStatusGetsOnlyItsOwnHandlersOverlay()
        {
            // Status expected[i] must be claimed by handlers[i] alone, so this order follows the
            // handlers array.
            var expected = new[] { "1", "6", "3", "2", "5" };
            for (var i = 0; i < expected.Length; i++)
            {
                var members = Members(MakeFile("item" + i + ".txt", expected[i]), FILE_ATTRIBUTE.FILE_ATTRIBUTE_NORMAL);

                Assert.Equal(new[] { handlers[i] }, members);
                // The base class saves the icon to the temp folder and returns that path.
                Assert.True(File.Exists(members[0].GetOverlayInfo()));
                Assert.Equal(90, members[0].GetPriority());
            }
        }

        [Fact]
        public void FolderWithStreamGetsItsOverlay()
        {
            var path = Directory.CreateDirectory(Path.Combine(folder, "folder")).FullName;
            File.WriteAllText(path + ":SyncStatus", "2");

            // Status 2 is handlers[3]'s status in the first test, so the directory flag must not
            // change which handler claims it.
            Assert.Equal(new[] { handlers[3] }, Members(path, FILE_ATTRIBUTE.FILE_ATTRIBUTE_DIRECTORY));
        }

        [Fact]
        public void NoHandlerClaimsItemWithoutItsStatus()
        {
            Assert.Empty(Members(MakeFile("none.txt", null), FILE_ATTRIBUTE.FILE_ATTRIBUTE_NORMAL));
            // Status 4 belongs to none of the five handlers.
            Assert.Empty(Members(MakeFile("default.txt", "4"), FILE_ATTRIBUTE.FILE_ATTRIBUTE_NORMAL));
            Assert.Empty(Members(Path.Combine(folder, "missing.txt"), FILE_ATTRIBUTE.FILE_ATTRIBUTE_NORMAL));
        }
    }
}
