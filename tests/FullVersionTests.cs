/*
 * Drives a real game, frame by frame, through Play to check the full version's parts while the
 * game itself stays in trial: boss waves, victory, Boss Rush timing, Extras, lifetime records, the
 * trial's award lock, saving and loading, and the Guppy ending. Each test first reaches the title
 * or a new game as a player would. It then reaches the gated part by setting private fields such
 * as stage, profile or the title's state, or by calling methods such as NewGame or UpdateSaving
 * directly. Every edited Profile is stored back with SetProfile before the game is asked to use
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using Xunit;
using _10SoS;

namespace Tests
{
	/// <summary>
	/// The full version's parts. The game stays in trial (no licence file); each test reaches the
	/// title as usual and then starts the gated part itself, behind the check.
	/// </summary>
	public class FullVersionTests
	{
		/// <summary>Puts a boss wave on the game's stage, as SetUpStage does on a boss round, and waits for the boss.</summary>
		static Ship BossWave(Play p, float hp1, float hp2, float hp3)
		{
			// The same three hit points go both to the game and to the new wave, so the game's
			// record and the wave agree.
			p.Game.SetBossHPs(hp1, hp2, hp3);
			ModeBoss wave = new ModeBoss(p.Game, p.Game.pc, p.Get<int>("round"), false, hp1, hp2, hp3);
			Play.Set(p.Game, "stage", wave);
			// A fresh wave's intro timer starts at 130 frames.
			Assert.Equal(130, Play.Get<int>(wave, "introtimer"));
			// The boss counts as arrived once its X is more than two pixels inside the right edge;
			// Until ensures ships[0] exists.
			p.Until(() => wave.ships.Count > 0 && wave.ships[0].Position.X < Game1.WIDTH - 2);
			return wave.ships[0];
		}

		/// <summary>Passes the shop, and puts the next boss wave on the stage once the next round starts.</summary>
		static Ship NextBossWave(Play p, float hp1, float hp2, float hp3)
		{
			// Waits for the shop (mode 2); Fight then presses Shoot through it until the next
			// round's mode 1, within 3000 frames.
			p.Until(() => p.Mode == 2);
			p.Fight(false, () => p.Mode == 1, 3000);
			return BossWave(p, hp1, hp2, hp3);
		}

		static Profile GetProfile(Play p) { return p.Get<Profile>("profile"); }
		static void SetProfile(Play p, Profile profile) { Play.Set(p.Game, "profile", profile); }

		[Fact]
		public void BossWavesBringEachBossInTurnWithItsHP()
		{
			using (Play p = Play.NewGame(true))
			{
				// The first boss gets 40 HP; the later two get their full HP from GetHPM.
				Ship sub = BossWave(p, 40, Boss2.GetHPM, Boss3.GetHPM);
				Assert.IsType<Boss1>(sub);
				Assert.Equal(40f, sub.HP);
				p.Until(() => p.Stage.ships.Exists(s => s is Torpedo), 2000);
				sub.Damage(10);
				p.Frames(60);
				// 40 HP less 10 leaves 30; after 60 frames the health bar's target must read 30
				// within one decimal place.
				Assert.Equal(30f, Play.Get<float>(p.Stage, "hptarget"), 1);
				// Damage beyond the HP clamps it at 0 rather than going negative, and the game
				// moves on to boss 2.
				sub.Damage(100);
				Assert.Equal(0f, sub.HP);
				Assert.Equal(2, p.Game.NextBoss);

				// A first boss HP of 0 lets the wave bring the second boss, with the 20 HP given.
				Ship serpent = NextBossWave(p, 0, 20, Boss3.GetHPM);
				Assert.IsType<Boss2>(serpent);
				Assert.Equal(20f, serpent.HP);
				// The serpent slows down before it stops, well past where the slowdown begins.
				p.Until(() => Play.Get<int>(serpent, "state") == 10, 300);
				Assert.True(serpent.Position.X < Game1.WIDTH - 240);
				serpent.Damage(100);
				Assert.Equal(3, p.Game.NextBoss);

				Ship kraken = NextBossWave(p, 0, 0, 10);
				Assert.IsType<Boss3>(kraken);
				Assert.NotEmpty(Play.Get<System.Collections.IList>(kraken, "tentacles"));
				p.Until(() => Play.Get<int>(kraken, "state") == 1, 300);
				// After the third boss NextBoss wraps back to 0.
				kraken.Damage(100);
				Assert.Equal(0, p.Game.NextBoss);
				// While it dies, its face throbs on frames 2 and 3.
				AniManager face = Play.Get<AniManager>(kraken, "IMG");
				HashSet<int> frames = new HashSet<int>();
				// Samples every frame until the death sequence reaches state 780, keeping the
				// face's frame only while facestate is 2 and the pose is 1.
				p.Until(() =>
				{
					if (Play.Get<int>(kraken, "facestate") == 2 && face.Pose == 1) frames.Add(face.Frame);
					return Play.Get<int>(kraken, "state") >= 780;
				}, 1000);
				Assert.Equal(new HashSet<int> { 2, 3 }, frames);
			}
		}

		[Fact]
		public void BeatingAllThreeBossesShowsVictoryAndGivesTheCape()
		{
			using (Play p = Play.NewGame(false))
			{
				// All three bosses at 0 HP, so each falls to its first hit and the run reaches the
				// end.
				p.Game.SetBossHPs(0, 0, 0);
				p.Fight(true, () => p.Break != null, 3000);
				// Victory is break mode 2, shown while the game is in mode 2.
				Assert.Equal(2, p.BreakMode);
				Assert.Equal(2, p.Mode);
				Assert.True(Play.Get<bool>(p.Game.pc, "hascape"));
			}
		}

		[Fact]
		public void BossRushRecordsItsTimeAndKeepsTheFastest()
		{
			using (Play p = new Play())
			{
				p.SkipPrompt();
				p.ToTitle();
				// -1 means no Boss Rush time has been recorded yet.
				Assert.Equal(-1L, p.Game.BestTime);
				// Boss Rush is locked on the trial's menu: start it as the menu does.
				p.Game.NewGame(true, 1);
				p.Until(() => p.Mode == 1);
				Assert.True(p.Game.IsBossRush && !p.Game.Easy);
				Assert.Equal(1, p.Game.pc.Lives);
				// The first two bosses come with 0 HP and the third with 5, so one hit of 100 ends
				// the run.
				BossWave(p, 0, 0, 5).Damage(100);
				p.Until(() => p.Break != null, 2000);
				// Break mode 3 is the Boss Rush result screen.
				Assert.Equal(3, p.BreakMode);
				long time = p.Game.CurrentTime;
				Assert.True(time > 0);
				// With no earlier record, this run's time is also the best time.
				Assert.Equal(Play.Get<string>(p.Break, "Thisstr"), Play.Get<string>(p.Break, "Beststr"));
				p.Press(Keys.C);
				p.ToTitle();
				Assert.Equal(time, p.Game.BestTime);
				Assert.False(p.Game.IsBossRush);

				// A slower run keeps the record.
				Profile profile = GetProfile(p);
				// A 1 ms record is faster than any real run, so the next run must leave it.
				profile.RecordMS = 1;
				SetProfile(p, profile);
				p.Game.NewGame(true, 1);
				p.Until(() => p.Mode == 1);
				BossWave(p, 0, 0, 5).Damage(100);
				p.Until(() => p.Break != null, 2000);
				// The best string formats 1 ms as 0:00:001.
				Assert.Equal("0:00:001", Play.Get<string>(p.Break, "Beststr"));
				p.Press(Keys.C);
				p.ToTitle();
				Assert.Equal(1L, p.Game.BestTime);
			}
		}

		[Fact]
		public void ExtrasListsHatsAndAwardsAndOpensTheChillPartyOnceAllowed()
		{
			using (Play p = new Play())
			{
				p.ToTitle();
				Extras extras = Play.Get<Extras>(p.Title, "extras");
				// The Extras state: 1 is its menu, 2 and 3 are its two lists.
				Func<int> state = () => Play.Get<int>(extras, "state");
				Action opened = () => p.Until(() => !Play.Get<bool>(extras, "opening"));
				// Extras is locked on the trial's menu: open it as the menu does.
				Action open = () => { Play.Set(p.Title, "state", 7); extras.Reset(); p.Until(() => state() == 1); };
				open();
				p.Press(Keys.C);
				Assert.Equal(2, state());
				opened();
				p.Press(Keys.Down);
				Assert.Equal(1, Play.Get<int>(extras, "listpos"));
				p.Press(Keys.X);
				p.Until(() => state() == 1);
				p.Press(Keys.Right);
				p.Press(Keys.C);
				Assert.Equal(3, state());
				opened();
				p.Press(Keys.Right);
				// From position 0, one Right moves the list position to 5.
				Assert.Equal(5, Play.Get<int>(extras, "listpos"));
				p.Press(Keys.X);
				p.Until(() => state() == 1);
				p.Press(Keys.Right);
				p.Press(Keys.C);
				// The third entry stays shut with a high score of 0: the state stays 1 and no
				// party starts.
				Assert.Equal(1, state());
				Assert.False(p.Game.ChillParty);
				p.Press(Keys.Right);
				p.Press(Keys.C);
				// The fourth entry closes Extras and returns the title to state 0.
				p.Until(() => extras.IsDone() && p.TitleState == 0);

				Profile profile = GetProfile(p);
				// A high score of 9000 is enough to open the Chill Party entry.
				profile.HighScore = 9000;
				SetProfile(p, profile);
				open();
				p.Press(Keys.Right); p.Press(Keys.Right);
				p.Press(Keys.C);
				Assert.True(p.Game.ChillParty);
				p.Frames(120);
				// X ends the party after 120 frames and returns to the Extras menu; a second X
				// closes Extras.
				p.Press(Keys.X);
				p.Until(() => state() == 1);
				Assert.False(p.Game.ChillParty);
				p.Press(Keys.X);
				p.Until(() => extras.IsDone() && p.TitleState == 0);
			}
		}

		[Fact]
		public void RecordsAddUpTheLifetimeTotals()
		{
			using (Play p = new Play())
			{
				// Seeded totals, so each later check is the seed plus this session's play.
				p.Save("profile.sav", new Profile { Scale = 2, TotalScore = 100, TotalWaves = 3, HighWave = 3, TotalKills = 7, TotalBossKills = 1, TotalDeaths = 4 });
				p.SkipPrompt();
				p.ToTitle();
				p.Press(Keys.Right);
				p.Press(Keys.C);
				p.Until(() => p.Mode == 1);
				// Shoots until at least one kill beyond the seeded 7, then stops shooting and
				// flies into enemies until game over (break mode 5).
				p.Fight(true, () => p.Game.TotalKills > 7, 3000);
				p.Fight(false, () => p.BreakMode == 5, 12000);
				int score = p.Game.Score, round = p.Get<int>("round");
				long kills = p.Game.TotalKills;
				p.Press(Keys.C);
				p.ToTitle();
				Assert.Equal(100 + score, p.Game.TotalScore);
				// Only finished rounds count: dying in round 2 adds 1 wave, giving 4, while
				// HighWave stays max(3, 1) = 3.
				Assert.Equal(3 + round - 1, p.Game.TotalWaves);
				Assert.Equal(Math.Max(3, round - 1), p.Game.HighWave);
				Assert.Equal(kills, p.Game.TotalKills);
				Assert.Equal(1L, p.Game.TotalBossKills);
				// The seeded 4 deaths plus the two lives of this Normal game give 6.
				Assert.Equal(6L, p.Game.TotalDeaths);
				// Records is locked on the trial's menu: open it as the menu does.
				Play.Set(p.Title, "state", 8);
				p.Frames(5);
				p.Press(Keys.C);
				Assert.Equal(0, p.TitleState);
			}
		}

		[Fact]
		public void TrialEarnsNoAwardsOrHatsAndThePopUpShowsForItsTime()
		{
			using (Play p = Play.NewGame(true))
			{
				// In trial these calls change nothing, even for the out-of-range hat indexes -1
				// and Player.HATS.
				p.Game.SetAchievement(3);
				p.Game.SetHatFound(0); p.Game.SetHatFound(-1); p.Game.SetHatFound(Player.HATS);
				Assert.False(p.Game.GetAchievement(3) || p.Game.GetAchievement(1));
				Assert.False(p.Game.GetHatFound(0) || p.Game.GetHatFound(-1) || p.Game.GetHatFound(Player.HATS));
				Assert.Equal(0, Play.Get<int>(p.Game.achievements, "timer"));
				// The pop-up that SetAchievement raises behind the check.
				p.Game.achievements.EarnedAchievement(3);
				// After 179 frames the pop-up timer reads 1 and the earned index is still 3;
				// within 5 more frames the timer is 0.
				p.Frames(179);
				Assert.Equal(3, Play.Get<int>(p.Game.achievements, "getachievement"));
				Assert.Equal(1, Play.Get<int>(p.Game.achievements, "timer"));
				p.Frames(5);
				Assert.Equal(0, Play.Get<int>(p.Game.achievements, "timer"));
			}
		}

		[Fact]
		public void TheFullSaveIsReadBackInTheNextSession()
		{
			string data, saves;
			using (Play p = new Play())
			{
				p.ToTitle();
				// Options: C opens it, Left lowers the scale from 2 to 1, Down reaches the VFX row
				// and Right turns Epilepsy on.
				p.MoveTo(6);
				p.Press(Keys.C);
				p.Press(Keys.Left);
				p.Press(Keys.Down);
				p.Press(Keys.Right);
				Profile profile = GetProfile(p);
				profile.HighScore = 777; profile.TotalKills = 12; profile.RecordMS = 65432;
				profile.HatInfo[4] = true; profile.Cape = true; profile.Achievements[2] = true;
				SetProfile(p, profile);
				PlayerKeys keys = p.Get<PlayerKeys>("pkeys");
				keys.Shoot = Keys.J;
				Play.Set(p.Game, "pkeys", keys);
				// The full write, behind the trial's choice of the marker alone.
				FieldInfo saving = typeof(Game1).GetField("savingState", BindingFlags.NonPublic | BindingFlags.Instance);
				MethodInfo update = typeof(Game1).GetMethod("UpdateSaving", BindingFlags.NonPublic | BindingFlags.Instance);
				// Saving state 1 starts the full write; two UpdateSaving calls must bring it to
				// state 3 before WriteData writes the files.
				saving.SetValue(p.Game, Enum.ToObject(saving.FieldType, 1));
				update.Invoke(p.Game, new object[] { false });
				update.Invoke(p.Game, new object[] { false });
				Assert.Equal(3, (int)saving.GetValue(p.Game));
				p.Game.WriteData(false);
				((IDisposable)p.Get<object>("storageContainer")).Dispose();
				Play.Set(p.Game, "storageContainer", null);
				saving.SetValue(p.Game, Enum.ToObject(saving.FieldType, 0));
				Assert.True(File.Exists(Path.Combine(p.Saves, "profile.sav")) && File.Exists(Path.Combine(p.Saves, "keys.ini")));
				data = p.Data; saves = p.Saves;
			}
			using (Play p = new Play(data))
			{
				// Three frames are enough for the saved files to be read.
				p.Frames(3);
				Assert.Equal(1, p.Game.Scale);
				Assert.True(p.Game.Epilepsy);
				Assert.Equal(777L, p.Game.HighScore);
				Assert.Equal(12L, p.Game.TotalKills);
				Assert.Equal(65432L, p.Game.BestTime);
				// The cape is reported by GetHatFound at index Player.HATS.
				Assert.True(p.Game.GetHatFound(4) && p.Game.GetHatFound(Player.HATS) && p.Game.GetAchievement(2));
				Assert.Equal(Keys.J, p.Get<PlayerKeys>("pkeys").Shoot);
				Assert.Equal(Keys.Up, p.Get<PlayerKeys>("pkeys").Up);
			}
			// A file cut short, as by an interrupted save, is read as no file: its defaults stay.
			string keysfile = Path.Combine(saves, "keys.ini"), profilefile = Path.Combine(saves, "profile.sav");
			// Cutting keys.ini to 100 characters leaves the keys at their defaults (Shoot on C),
			// while the intact profile still loads.
			File.WriteAllText(keysfile, File.ReadAllText(keysfile).Substring(0, 100));
			using (Play p = new Play(data))
			{
				p.Frames(3);
				Assert.Equal(1, p.Game.Scale);
				Assert.Equal(777L, p.Game.HighScore);
				Assert.Equal(Keys.C, p.Get<PlayerKeys>("pkeys").Shoot);
			}
			// A cut profile.sav falls back to the default scale of 2 and a high score of 0.
			File.WriteAllText(profilefile, File.ReadAllText(profilefile).Substring(0, 100));
			using (Play p = new Play(data))
			{
				p.Frames(3);
				Assert.Equal(2, p.Game.Scale);
				Assert.Equal(0L, p.Game.HighScore);
			}
		}

		[Fact]
		public void GuppyEndsAtTheThirdBossWithItsScreen()
		{
			using (Play p = Play.NewGame(false))
			{
				// The first two bosses fall at once; the third keeps its full HP, and the run must
				// reach game mode -4.
				p.Game.SetBossHPs(0, 0, Boss3.GetHPM);
				p.Fight(true, () => p.Get<int>("mode") == -4, 3000);
				p.Until(() => p.Break != null);
				// Break mode 4 is the Guppy ending screen; its score becomes the high score.
				Assert.Equal(4, p.BreakMode);
				int score = p.Game.Score;
				p.Frames(10);
				p.Press(Keys.C);
				p.ToTitle();
				Assert.Equal((long)score, p.Game.HighScore);
			}
		}
	}
}
