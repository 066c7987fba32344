/*
 * Plays the trial game through Play, a real game driven frame by frame with keys and reflection,
 * to check waves and scoring, the shop, breaks, game over, the trial's end after wave 8, the
 * tutorial and the attract demo. Buy waits until the shop has settled before moving its cursor.
 */
using System;
using System.Collections;
using System.IO;
using Microsoft.Xna.Framework.Input;
using Xunit;
using _10SoS;

namespace Tests
{
	/// <summary>The trial game as a player meets it: waves, the shop, breaks, losing, the trial's end, the tutorial and the attract demo.</summary>
	public class GameTests
	{
		static int Round(Play p) { return p.Get<int>("round"); }
		static object Shop(Play p) { return p.Get<object>("shop"); }

		/// <summary>Waits for the shop to open and settle, then takes the item at the given slot.</summary>
		static void Buy(Play p, int slot)
		{
			// The shop takes a pick only with no break showing, its slide finished and timestarted
			// set; pressing earlier could be lost.
			p.Until(() => p.Mode == 2 && p.Break == null && !((ModeShop)Shop(p)).ShopMoving() && Play.Get<long>(Shop(p), "timestarted") != 0);
			for (int i = 0; i < slot; i++) p.Press(Keys.Right);
			p.Press(Keys.C);
		}

		[Fact]
		public void AWaveComesInAndAShotEnemyScores()
		{
			using (Play p = Play.NewGame(false))
			{
				Assert.Equal(1, p.Stage.Round);
				Assert.Equal(5, p.Game.pc.Lives);
				p.Until(() => p.Stage.ships.Count > 0);
				// A new enemy appears within 8 pixels of the right edge.
				Assert.True(p.Stage.ships[0].Position.X >= Game1.WIDTH - 8);
				float x = p.Game.pc.Position.X;
				// Holding Right for 20 frames must carry the ship more than 30 pixels.
				p.Hold(Keys.Right); p.Frames(20); p.Release(Keys.Right);
				Assert.True(p.Game.pc.Position.X > x + 30);
				p.Fight(true, () => p.Game.Score > 0, 3000);
				// Guppy quarters the points; reaching the next 5000 gives a life.
				int score = p.Game.Score, lives = p.Game.pc.Lives, next = score - score % 5000 + 5000;
				p.Game.AddPoints(4 * (next - score));
				Assert.Equal(next, p.Game.Score);
				Assert.Equal(lives + 1, p.Game.pc.Lives);
			}
		}

		[Fact]
		public void TheShopOpensAfterTheWaveAndThePickLeadsToRoundTwo()
		{
			using (Play p = Play.NewGame(false))
			{
				Buy(p, 1);
				Assert.True(Play.Get<bool>(Shop(p), "selectionmade"));
				Assert.Equal(1, Play.Get<int>(Shop(p), "cursorpos"));
				// A pick fills waveupgrade with something other than a single space.
				Assert.NotEqual(" ", p.Game.waveupgrade);
				p.Until(() => p.Mode == 1);
				Assert.Equal(2, Round(p));
				Assert.Equal(2, p.Stage.Round);
			}
		}

		[Fact]
		public void SpaceTakesABreakAfterTheWaveOrAfterTheShop()
		{
			using (Play p = Play.NewGame(false))
			{
				// Space during a wave only queues the break; it appears once the wave ends, in
				// break mode 1.
				p.Press(Keys.Space);
				Assert.True(p.Get<bool>("dobreaktime"));
				p.Until(() => p.Break != null);
				Assert.Equal(1, p.BreakMode);
				p.Frames(10);
				p.Press(Keys.C);
				Buy(p, 0);
				// Space in the shop gives a break too, after round 2 has been set but before its
				// wave starts.
				p.Press(Keys.Space);
				p.Until(() => p.Break != null);
				Assert.Equal(1, p.BreakMode);
				Assert.Equal(2, Round(p));
				p.Frames(10);
				p.Press(Keys.C);
				p.Until(() => p.Break == null && p.Mode == 1 && p.Stage.Round == 2);
			}
		}

		[Fact]
		public void LosingTheLastLifeShowsGameOverAndKeepsTheHighScore()
		{
			using (Play p = Play.NewGame(true))
			{
				// Normal starts with two lives.
				Assert.Equal(2, p.Game.pc.Lives);
				p.Fight(true, () => p.Game.Score > 0, 3000);
				p.Fight(false, () => p.BreakMode == 5, 12000);
				int score = p.Game.Score;
				Assert.Equal(0, p.Game.pc.Lives);
				p.Frames(10);
				p.Press(Keys.C);
				p.ToTitle();
				Assert.Equal((long)score, p.Game.HighScore);
				Assert.Equal(score.ToString(), Play.Get<string>(p.Title, "scorestr"));
				// The trial writes no profile.sav.
				Assert.False(File.Exists(Path.Combine(p.Saves, "profile.sav")));
			}
		}

		[Fact]
		public void TheTrialEndsAfterWaveEight()
		{
			using (Play p = Play.NewGame(false))
			{
				// Enough lives that the idle first wave and the bought upgrade can't end the game.
				p.Game.pc.Lives = 9;
				string opened = p.FakeBrowser();
				p.Until(() => p.Mode == 2);
				// Round 7 set while in the shop makes the next round 8.
				Play.Set(p.Game, "round", 7);
				Buy(p, 0);
				p.Until(() => p.Mode == 1 && p.Stage.Round == 8);
				p.Fight(true, () => p.Get<object>("trial") != null, 3000);
				TrialWave trial = p.Get<TrialWave>("trial");
				p.Until(() => Play.Get<int>(trial, "state") == 5);
				// Z on the trial screen's state 5 opens the store link through the fake browser.
				p.Press(Keys.Z);
				DateTime end = DateTime.Now.AddSeconds(20);
				while (!File.Exists(opened) && DateTime.Now < end) p.Frames(1);
				Assert.Equal("http://store.example/game", File.ReadAllText(opened).Trim());
				Assert.False(trial.IsDone());
				p.Press(Keys.C);
				// C starts a 9-frame browser delay; the screen is done only after the delay
				// reaches 0 and C is pressed again.
				Assert.Equal(9, Play.Get<int>(trial, "browserdelay"));
				p.Until(() => Play.Get<int>(trial, "browserdelay") == 0);
				p.Press(Keys.C);
				Assert.True(trial.IsDone());
				p.ToTitle();
				Assert.Null(p.Get<object>("trial"));
			}
		}

		[Fact]
		public void TheTutorialPlaysItsScriptToTheEnd()
		{
			using (Play p = new Play())
			{
				p.ToTitle();
				// Row 5 is the tutorial.
				p.MoveTo(5);
				p.Press(Keys.C);
				p.Until(() => p.Get<object>("demo") != null);
				Demo demo = p.Get<Demo>("demo");
				Assert.False(Play.Get<bool>(demo, "autoplay"));
				int enemies = 0, ticker = 0;
				// Presses C every frame to move the script on, keeping the most enemies seen and
				// the highest ticker.
				p.Until(() =>
				{
					p.Press(Keys.C);
					enemies = Math.Max(enemies, Play.Get<IList>(demo, "enemies").Count);
					ticker = Math.Max(ticker, Play.Get<int>(demo, "ticker"));
					return p.Get<object>("demo") == null;
				}, 6000);
				Assert.True(enemies > 0);
				Assert.InRange(ticker, 1445, 1999);
				p.ToTitle();
			}
		}

		[Fact]
		public void AnIdleTitlePlaysTheAttractDemo()
		{
			using (Play p = new Play())
			{
				p.ToTitle();
				// An idle title starts the demo within 4000 frames, in autoplay, and the demo ends
				// by itself within 12000.
				p.Until(() => p.Get<object>("demo") != null, 4000);
				Assert.True(Play.Get<bool>(p.Get<object>("demo"), "autoplay"));
				p.Until(() => p.Get<object>("demo") == null, 12000);
				p.ToTitle();
			}
		}

		[Fact]
		public void SquidsStartOnThePatternTheyAreGiven()
		{
			using (Play p = Play.NewGame(false))
			{
				// The second argument picks the starting pattern: 1 starts the squid moving down,
				// 0 moving up.
				Ship down = new Enemy1(p.Game, 1, 0.2f), up = new Enemy1(p.Game, 0, 0.2f);
				Assert.True(Play.Get<Microsoft.Xna.Framework.Vector2>(down, "velocity").Y > 0);
				Assert.True(Play.Get<Microsoft.Xna.Framework.Vector2>(up, "velocity").Y < 0);
			}
		}
	}
}
