/*
 * Checks that PathUtils.CombineUrl maps an image url onto the local folder when Config has an
 * empty server root.
 */
using System;
using System.IO;
using DRADELIN.Images;
using DRADELIN.Images.Dom.Utils;
using Xunit;

namespace Back.Tests.Images
{
    public class PathUtilsTests
    {
        [Fact]
        public void ALocalPathIsMadeWhenNoRootFolderOnTheServerIsSet()
        {
            var local = Path.Combine(Path.GetTempPath(), "paths-" + Guid.NewGuid().ToString("N"));
            Config.Init("http://127.0.0.1:1/images.ashx", local, "", false);

            // The file name "ab12.jpg" taken from the url is joined to the local folder with a
            // backslash.
            Assert.Equal(local + @"\ab12.jpg", PathUtils.CombineUrl("http://127.0.0.1:1/ab12.jpg", null));
        }
    }
}
