using System;
using System.Collections.Generic;
using System.IO;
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
		public readonly Game1 Game;
		public readonly string Data;

		public Play(string data = null)
		{
			Data = data ?? Directory.CreateTempSubdirectory("10sos").FullName;
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Data);
			Game = new Game1();
			Keys.Clear();
			Game.IsFixedTimeStep = false;
		}

		public string Saves { get { return Path.Combine(Data, "Shuutshimi"); } }

		static List<Keys> Keys
		{ get { return (List<Keys>)typeof(Keyboard).GetField("_keys", Any).GetValue(null); } }

		public void Frames(int n) { for (int i = 0; i < n; i++) Game.RunOneFrame(); }

		/// <summary>Runs frames until the condition holds; fails after the limit.</summary>
		public void Until(Func<bool> done, int limit = 10000)
		{
			for (int i = 0; i < limit; i++) { if (done()) return; Game.RunOneFrame(); }
			Assert.True(done(), "condition not reached in " + limit + " frames");
		}

		/// <summary>Holds a key for some frames, then lets it go for one.</summary>
		public void Press(Keys k, int hold = 1)
		{
			Keys.Add(k); Frames(hold); Keys.Remove(k); Frames(1);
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
		/// Lets the splash play until the title menu takes input; Shoot skips the story, as a
		/// player may, unless the whole story is to play.
		/// </summary>
		public void ToTitle(bool wholeStory = false)
		{
			Frames(1);
			if (!wholeStory && Get<System.Collections.IList>("splash").Count > 0)
			{
				Until(() => { var s = Get<System.Collections.IList>("splash"); return s.Count == 1 && Get<int>(s[0], "inputdelay") == 0; });
				Press(Microsoft.Xna.Framework.Input.Keys.C);
			}
			Until(() => Get<System.Collections.IList>("splash") != null && Get<System.Collections.IList>("splash").Count == 0
				&& Mode == 0 && Get<int>(Title, "inputdelay") == 0);
		}

		public void Dispose()
		{
			Keys.Clear();
			Game.Dispose();
		}
	}
}
