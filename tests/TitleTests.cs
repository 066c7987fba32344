/*
 * Checks the trial title through Play, a real game driven with keys and reflection: the menu and
 * its locked rows, difficulty, the tutorial prompt and its saved marker, How to Play, Options with
 * key remapping, Quit, the store link and a saved profile. Each test starts on its own data
 * folder, except TheSkipIsKeptInALaterSession, which reuses the first session's folder.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Input;
using Xunit;
using _10SoS;

namespace Tests
{
	/// <summary>The title menu, its pages and options, Quit, the tutorial prompt and a saved profile.</summary>
	public class TitleTests
	{
		// Rows of the trial's main menu.
		const int NewGame = 0, BossRush = 1, Extras = 2, Records = 3, HowToPlay = 4, Tutorial = 5, Options = 6, Quit = 7;

		[Fact]
		public void MenuMovesLocksTrialEntriesAndChangesDifficulty()
		{
			using (Play p = new Play())
			{
				p.ToTitle();
				// Quit is the last row; Down there must not wrap to the top.
				p.MoveTo(Quit);
				Assert.Equal(Quit, p.Cursor);
				p.Press(Keys.Down);
				Assert.Equal(Quit, p.Cursor);
				// Locked rows take C but stay on the menu: title state 0, game mode 0 and an idle
				// transition after 30 frames.
				foreach (int row in new[] { BossRush, Extras, Records })
				{
					p.MoveTo(row);
					p.Press(Keys.C);
					p.Frames(30);
					Assert.Equal(0, p.TitleState);
					Assert.Equal(0, p.Mode);
					Assert.True(Play.Get<bool>(p.Get<object>("transition"), "IsIdle"));
				}
				p.MoveTo(NewGame);
				// Difficulty stays between 1 and 2 here: the second Right and the second Left
				// change nothing.
				Assert.Equal(1, Play.Get<int>(p.Title, "difficulty"));
				p.Press(Keys.Right); p.Press(Keys.Right);
				Assert.Equal(2, Play.Get<int>(p.Title, "difficulty"));
				p.Press(Keys.Left); p.Press(Keys.Left);
				Assert.Equal(1, Play.Get<int>(p.Title, "difficulty"));
			}
		}

		[Fact]
		public void FirstNewGameAsksForTheTutorialAndTheSaveKeepsTheMarker()
		{
			using (Play p = new Play())
			{
				p.ToTitle();
				p.Press(Keys.C);
				// With no marker, C on New Game raises the tutorial prompt; state 4 is where it
				// waits for a choice.
				p.Until(() => Play.Get<object>(p.Title, "demoprompt") != null && Play.Get<int>(Play.Get<object>(p.Title, "demoprompt"), "state") == 4);
				Assert.True(p.Game.Scale == 2 && p.Mode == 0);
				Assert.True(Play.Get<bool>(p.Title, "SkippedTutorial"));
				// Down then C takes the choice that starts the game at once, on the default five
				// lives.
				p.Press(Keys.Down);
				p.Press(Keys.C);
				p.Until(() => p.Mode == 1);
				Assert.Equal(5, p.Game.pc.Lives);
				// Save writes the demo marker but, in trial, no profile.sav.
				p.Game.Save();
				Assert.True(File.Exists(Path.Combine(p.Saves, "demo")));
				Assert.False(File.Exists(Path.Combine(p.Saves, "profile.sav")));
			}
		}

		[Fact]
		public void TheSkipIsKeptInALaterSession()
		{
			string data;
			using (Play first = new Play())
			{
				first.ToTitle();
				first.MoveTo(Tutorial);
				first.Press(Keys.C);
				first.Until(() => first.Get<object>("demo") != null);
				first.Game.Save();
				data = first.Data;
			}
			using (Play p = new Play(data))
			{
				p.ToTitle();
				Assert.True(Play.Get<bool>(p.Title, "SkippedTutorial"));
				p.Press(Keys.C);
				// With the marker read, New Game starts without the prompt's transition.
				Assert.Null(Play.Get<object>(p.Title, "demotrans"));
				p.Until(() => p.Mode == 1);
				Assert.Null(Play.Get<object>(p.Title, "demoprompt"));
			}
		}

		[Fact]
		public void HowToPlayStepsThroughFourPages()
		{
			using (Play p = new Play())
			{
				p.ToTitle();
				p.MoveTo(HowToPlay);
				p.Press(Keys.C);
				// C steps through title states 3 to 6 and a fifth C returns to 0; X leaves from
				// any page.
				Assert.Equal(3, p.TitleState);
				p.Press(Keys.C);
				Assert.Equal(4, p.TitleState);
				Assert.False(p.Game.UseGamepad);
				p.Press(Keys.C); p.Press(Keys.C);
				Assert.Equal(6, p.TitleState);
				p.Press(Keys.C);
				Assert.Equal(0, p.TitleState);
				p.Press(Keys.C); p.Press(Keys.C);
				Assert.Equal(4, p.TitleState);
				p.Press(Keys.X);
				Assert.Equal(0, p.TitleState);
			}
		}

		[Fact]
		public void OptionsChangeScaleVfxAndKeys()
		{
			using (Play p = new Play())
			{
				p.ToTitle();
				p.MoveTo(Options);
				p.Press(Keys.C);
				Assert.True(Play.Get<bool>(p.Title, "options"));
				p.Press(Keys.Right);
				// Each scale is a multiple of 640 × 360: scale 3 gives 1920 wide and scale 1 gives
				// 360 high; Left stops at 1.
				Assert.Equal(3, p.Game.Scale);
				Assert.Equal(1920, p.Game.GraphicsDevice.PresentationParameters.BackBufferWidth);
				p.Press(Keys.Left); p.Press(Keys.Left); p.Press(Keys.Left);
				Assert.Equal(1, p.Game.Scale);
				Assert.Equal(360, p.Game.GraphicsDevice.PresentationParameters.BackBufferHeight);
				p.Press(Keys.Down);
				Assert.False(p.Game.Epilepsy);
				p.Press(Keys.Right);
				Assert.True(p.Game.Epilepsy);
				p.Press(Keys.Down);
				p.Press(Keys.C);
				p.Frames(1);
				Assert.NotNull(p.Get<object>("remap"));
				// Keys are bound in the order Up, Down, Left, Right, Shoot, Cancel, Special,
				// Pause.
				Keys[] keys = { Keys.W, Keys.S, Keys.A, Keys.D, Keys.J, Keys.K, Keys.L, Keys.Enter };
				foreach (Keys k in keys) p.Press(k);
				Assert.Null(p.Get<object>("remap"));
				PlayerKeys bound = p.Get<PlayerKeys>("pkeys");
				Assert.Equal(keys, new[] { bound.Up, bound.Down, bound.Left, bound.Right, bound.Shoot, bound.Cancel, bound.Special, bound.Pause });
				// The new Down and Shoot keys reach Back, which returns with the cursor on Options.
				p.Frames(25);
				p.Press(Keys.S);
				p.Press(Keys.J);
				Assert.False(Play.Get<bool>(p.Title, "options"));
				Assert.Equal(Options, p.Cursor);
				// Escape stops a remap at once and keeps the keys bound so far.
				p.Press(Keys.J); p.Press(Keys.S); p.Press(Keys.S); p.Press(Keys.J);
				p.Frames(1);
				p.Press(Keys.Up);
				p.Press(Keys.Escape);
				Assert.Null(p.Get<object>("remap"));
				Assert.Equal(Keys.Up, p.Get<PlayerKeys>("pkeys").Up);
				Assert.Equal(Keys.S, p.Get<PlayerKeys>("pkeys").Down);
			}
		}

		[Fact]
		public void QuitSavesTheMarkerAndEnds()
		{
			using (Play p = new Play())
			{
				p.ToTitle();
				p.MoveTo(Tutorial);
				p.Press(Keys.C);
				p.Until(() => p.Get<object>("demo") != null);
				p.Frames(60);
				p.Press(Keys.X);
				p.ToTitle();
				// Leaving the tutorial with X writes no marker; Quit does write it.
				Assert.False(File.Exists(Path.Combine(p.Saves, "demo")));
				p.MoveTo(Quit);
				p.Press(Keys.C);
				Assert.True(File.Exists(Path.Combine(p.Saves, "demo")));
				Assert.False(File.Exists(Path.Combine(p.Saves, "profile.sav")));
				// Either flag shows the game has begun to exit.
				Assert.True(p.Get<bool>("_shouldExit") || Play.Get<int>(p.Get<object>("Platform"), "_isExiting") > 0);
			}
		}

		[Fact]
		public void SpecialOpensTheStoreLinkAndTheTitleGoesOn()
		{
			using (Play p = new Play())
			{
				string opened = p.FakeBrowser();
				p.ToTitle();
				p.Press(Keys.Z);
				p.Frames(2);
				Assert.Equal(0, p.Mode);
				// Z on the title starts a browser delay of over 200 frames while the title stays
				// in mode 0.
				Assert.True(Play.Get<int>(p.Title, "browserdelay") > 200);
				DateTime end = DateTime.Now.AddSeconds(20);
				while (!File.Exists(opened) && DateTime.Now < end) p.Frames(1);
				Assert.Equal("http://store.example/game", File.ReadAllText(opened).Trim());
				Assert.Equal(0, p.Mode);
			}
		}

		[Fact]
		public void ASavedProfileIsReadAtTheStart()
		{
			using (Play p = new Play())
			{
				// Short arrays must be padded to Player.HATS and Game1.CHEEVES entries on load.
				p.Save("profile.sav", new Profile { HighScore = 4321, Scale = 3, Epilepsy = true, RecordMS = 9999,
					HatInfo = new bool[] { true, false }, Achievements = new bool[] { false, true } });
				PlayerKeys keys = new PlayerKeys { Up = Keys.W, Down = Keys.S, Left = Keys.A, Right = Keys.D,
					Shoot = Keys.J, Cancel = Keys.K, Special = Keys.L, Pause = Keys.P };
				p.Save("keys.ini", keys);
				p.Frames(3);
				Assert.Equal(4321L, p.Game.HighScore);
				Assert.Equal(3, p.Game.Scale);
				// Scale 3 gives 1080 high.
				Assert.Equal(1080, p.Game.GraphicsDevice.PresentationParameters.BackBufferHeight);
				Assert.True(p.Game.Epilepsy);
				// BestTime reads -1 even though the profile holds 9999.
				Assert.Equal(-1L, p.Game.BestTime);
				Assert.Equal(Player.HATS, p.Get<Profile>("profile").HatInfo.Length);
				Assert.Equal(Game1.CHEEVES, p.Get<Profile>("profile").Achievements.Length);
				Assert.True(p.Game.GetHatFound(0) && p.Game.GetAchievement(1));
				Assert.Equal(keys, p.Get<PlayerKeys>("pkeys"));
				Assert.Equal(2, Play.Get<int>(p.Title, "difficulty"));
				// Shoot is bound to J here, so J skips the story.
				p.ToTitle(false, Keys.J);
				Assert.Equal("4321", Play.Get<string>(p.Title, "scorestr"));
			}
		}
	}
}
