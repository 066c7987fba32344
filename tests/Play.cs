using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using Xunit;
using _10SoS;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// A real Game1, made as Program.Main makes it, on a storage folder of its own (XDG_DATA_HOME),
	/// driven frame by frame; keys reach it through MonoGame's keyboard state.
	/// </summary>
	public sealed class Play : IDisposable
	{
		const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
		public readonly string Data;
		Game1 game;

		public Play(string data = null)
		{
			Data = data ?? Directory.CreateTempSubdirectory("10sos").FullName;
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Data);
		}

		/// <summary>The game, made at its first use, so that files can be laid down before it starts.</summary>
		public Game1 Game
		{
			get
			{
				if (game == null) { game = new Game1(); Keys.Clear(); game.IsFixedTimeStep = false; }
				return game;
			}
		}

		/// <summary>
		/// The storage folder: the one folder that the game makes under Data when it opens its
		/// container. Asked for before this game has started, it lets a first game open the
		/// storage on Data and end, as a player's earlier session does.
		/// </summary>
		public string Saves
		{
			get
			{
				if (game == null && Directory.GetDirectories(Data).Length == 0)
					using (Play first = new Play(Data)) first.Until(() => first.Get<bool>("loadedData"), 10);
				return Directory.GetDirectories(Data).Single();
			}
		}

		static List<Keys> Keys
		{ get { return (List<Keys>)typeof(Keyboard).GetField("_keys", Any).GetValue(null); } }

		public void Frames(int n) { for (int i = 0; i < n; i++) Game.RunOneFrame(); }

		/// <summary>Runs frames until the condition holds; fails after the limit.</summary>
		public void Until(Func<bool> done, int limit = 10000)
		{
			for (int i = 0; i < limit; i++) { if (done()) return; Game.RunOneFrame(); }
			Assert.True(done(), "condition not reached in " + limit + " frames");
		}

		/// <summary>Holds a key for a frame, then lets it go for one.</summary>
		public void Press(Keys k)
		{
			Keys.Add(k); Frames(1); Keys.Remove(k); Frames(1);
		}
		public void Hold(Keys k) { Keys.Add(k); }
		public void Release(Keys k) { Keys.Remove(k); }

		public static T Get<T>(object o, string name)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, Any);
				if (f != null) return (T)f.GetValue(o);
				PropertyInfo p = t.GetProperty(name, Any);
				if (p != null) return (T)p.GetValue(o);
			}
			throw new MissingMemberException(o.GetType().Name, name);
		}
		public static void Set(object o, string name, object value)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, Any);
				if (f != null) { f.SetValue(o, value); return; }
			}
			throw new MissingMemberException(o.GetType().Name, name);
		}
		public T Get<T>(string name) { return Get<T>(Game, name); }
		public int Mode { get { return Get<int>("mode"); } }
		public object Title { get { return Get<object>("title"); } }
		public int TitleState { get { return Get<int>(Title, "state"); } }
		public int Cursor { get { return Get<int>(Title, "cursorpos"); } }

		/// <summary>Moves the title's cursor to a row with the arrows.</summary>
		public void MoveTo(int row)
		{
			while (Cursor < row) Press(Microsoft.Xna.Framework.Input.Keys.Down);
			while (Cursor > row) Press(Microsoft.Xna.Framework.Input.Keys.Up);
		}

		/// <summary>
		/// Lets the splash play until the title menu takes input; the shoot key (C unless bound
		/// otherwise) skips the story, as a player may, unless the whole story is to play.
		/// </summary>
		public void ToTitle(bool wholeStory = false, Keys shoot = Microsoft.Xna.Framework.Input.Keys.C)
		{
			Frames(1);
			if (!wholeStory && Get<System.Collections.IList>("splash").Count > 0)
			{
				Until(() => { var s = Get<System.Collections.IList>("splash"); return s.Count == 1 && Get<int>(s[0], "inputdelay") == 0; });
				Press(shoot);
			}
			Until(() => Get<System.Collections.IList>("splash").Count == 0 && Mode == 0 && Get<int>(Title, "inputdelay") == 0);
		}

		/// <summary>Writes a file of the storage folder as the game's XML.</summary>
		public void Save<T>(string file, T value)
		{
			using (Stream s = File.Create(Path.Combine(Saves, file)))
				new System.Xml.Serialization.XmlSerializer(typeof(T)).Serialize(s, value);
		}

		/// <summary>Leaves the tutorial marker, so that New Game starts at once.</summary>
		public void SkipPrompt()
		{
			File.WriteAllText(Path.Combine(Saves, "demo"), "");
		}

		/// <summary>A new game started from the title, on Normal when asked, past the tutorial prompt.</summary>
		public static Play NewGame(bool normal)
		{
			Play p = new Play();
			p.SkipPrompt();
			p.ToTitle();
			if (normal) p.Press(Microsoft.Xna.Framework.Input.Keys.Right);
			p.Press(Microsoft.Xna.Framework.Input.Keys.C);
			p.Until(() => p.Mode == 1);
			return p;
		}

		/// <summary>Points BROWSER at a script that notes the address it is given; returns that note.</summary>
		public string FakeBrowser()
		{
			string opened = Path.Combine(Data, "opened"), browser = Path.Combine(Data, "browser");
			File.WriteAllText(browser, "#!/bin/sh\necho \"$1\" > '" + opened + "'\n");
			File.SetUnixFileMode(browser, (UnixFileMode)Convert.ToInt32("755", 8));
			Environment.SetEnvironmentVariable("BROWSER", browser);
			return opened;
		}

		public ModeShoot Stage { get { return Get<ModeShoot>("stage"); } }
		public object Break { get { return Get<object>("breaktime"); } }
		public int BreakMode { get { return Break == null ? 0 : Get<int>(Break, "mode"); } }

		/// <summary>
		/// Plays until the condition holds: each frame the ship follows the nearest enemy ahead of
		/// it up and down, shooting it or, when not shooting, flying into it; the shop is passed
		/// with Shoot. All keys are let go at the end.
		/// </summary>
		public void Fight(bool shoot, Func<bool> done, int limit)
		{
			Until(() =>
			{
				Keys.Clear();
				if (Mode == 2) { Press(Microsoft.Xna.Framework.Input.Keys.C); return done(); }
				Player pc = Game.pc;
				Ship target = null;
				if (Mode == 1 && Stage.ships != null)
					foreach (Ship s in Stage.ships)
						if (s.gHitbox().Right > pc.Position.X && s.gHitbox().Left < Game1.WIDTH && (target == null || s.Position.X < target.Position.X)) target = s;
				if (target != null)
				{
					float dy = target.gHitbox().Center.Y - pc.gHitbox().Center.Y;
					if (dy < -2) Hold(Microsoft.Xna.Framework.Input.Keys.Up);
					else if (dy > 2) Hold(Microsoft.Xna.Framework.Input.Keys.Down);
				}
				if (shoot) Hold(Microsoft.Xna.Framework.Input.Keys.C);
				Frames(1);
				return done();
			}, limit);
			Keys.Clear();
		}

		public void Dispose()
		{
			if (game != null) { Keys.Clear(); game.Dispose(); }
		}
	}
}
