/*
 * Checks a first start with no saved files: two splash screens, then the trial title with data
 * loaded, scale 2 at 1280 wide and no high score.
 */
using System.IO;
using Xunit;

namespace Tests
{
	public class StartTests
	{
		[Fact]
		public void SplashAndStoryLeadToTheTrialTitleWithDefaults()
		{
			using (Play p = new Play())
			{
				p.Frames(1);
				Assert.Equal(2, Play.Get<System.Collections.IList>(p.Game, "splash").Count);
				p.ToTitle(true);
				Assert.True(p.Game.IsTrialMode);
				Assert.True(p.Get<bool>("loadedData"));
				Assert.True(Directory.Exists(p.Saves));
				Assert.Equal(2, p.Game.Scale);
				Assert.Equal(1280, p.Game.GraphicsDevice.PresentationParameters.BackBufferWidth);
				Assert.Equal(0L, p.Game.HighScore);
			}
		}
	}
}
