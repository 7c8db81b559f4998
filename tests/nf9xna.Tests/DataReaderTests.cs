/* XLSLoader: a grid of strings read from an .xnb through ContentManager and DataReader. */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Xunit;

namespace nf9xna.Tests
{
    public class DataReaderTests
    {
        [Fact]
        public void LoadsTheGridOfAnXnbThroughContentManager()
        {
            ContentManager content = new ContentManager(new GameServiceContainer(), "Content");

            XLSLoader.Data data = content.Load<XLSLoader.Data>("grid");

            Assert.Equal(new[] { new[] { "track0", "0", "1" }, new[] { "track1", "2", "3" } }, data.Grid);
        }
    }
}
