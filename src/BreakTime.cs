/*
 * Shows a full-screen interlude picked by the constructor's type. Mode 3 shows the run's time and
 * the best time, modes 1, 2 and 4 fade in artwork over a score display, and mode 5 is a game-over
 * screen with scrolling bubbles. Update waits for a SHOOT press, which sets done and stops the
 * sound. The caller then polls IsDone, which in modes other than 5 also waits for alpha to fade
 * back to 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;


namespace _10SoS {
	public class BreakTime {
		Game1 game;
		bool done;
		List<AniManager> images;
		List<Vector2> imageposes;
		AniManager scorearm;
		Vector2 scorearmpos;
		Vector2 bestpos;
		Vector2 thispos;
		float scorepos;

		float alpha;

		float itemoffset;
		float itemvelocity;

		int mode;
		int itemdir;

		string Beststr;
		string Thisstr;

		CigarSmoke cigareffects;

		public BreakTime(Game1 g, int type) {
			game = g;
			done = false;
			mode = type;
			if (mode == 3) {
				game.sfx.PlaySong("victory");
				game.bg.New(15, false, 0);
				List<int> Time = game.ConvertToTime(game.CurrentTime);
				// The three parts print as Time[2]:Time[1]:Time[0], with the middle padded to 2
				// digits and the last to 3; 2, 7 and 45 give 2:07:045.
				Thisstr = Time[2]+":"+(Time[1]<10 ? "0" : "")+Time[1]+":"+(Time[0]<100 ? "0" : "")+(Time[0]<10 ? "0" : "")+Time[0];
				thispos = new Vector2((Game1.WIDTH-game.StringLength(Thisstr, 3))/2f-16, 136);
				// A BestTime of -1 means none is stored; in that case, or when the stored best is
				// slower, the current time is shown as the best.
				if (game.BestTime == -1 || game.BestTime > game.CurrentTime) Beststr = Thisstr;
				else {
					List<int> Best = game.ConvertToTime(game.BestTime);
					Beststr = Best[2]+":"+(Best[1]<10 ? "0" : "")+Best[1]+":"+(Best[0]<100 ? "0" : "")+(Best[0]<10 ? "0" : "")+Best[0];
				}
				bestpos = new Vector2((Game1.WIDTH-game.StringLength(Beststr, 3))/2f-16, 246);

				images = new List<AniManager>();
				AniManager a = new AniManager(game);
				a.SetSprite("title\\brclear");
				a.Width = 640;
				a.SimpleInitialize();
				images.Add(a);
				imageposes = new List<Vector2>();
				imageposes.Add(new Vector2());
			}
			else {
				alpha = 0;
				images = new List<AniManager>();
				imageposes = new List<Vector2>();
				if (mode == 1) {
					AniManager a = new AniManager(game);
					a.SetSprite("title\\break-time");
					a.Width = 640;
					a.SimpleInitialize();
					images.Add(a);
					imageposes.Add(new Vector2());
					AniManager b = new AniManager(game);
					b.SetSprite("title\\break-flicker");
					b.Width = 36;
					b.SimpleInitialize();
					images.Add(b);
					imageposes.Add(new Vector2(272, 190));
					AniManager d = new AniManager(game);
					d.SetSprite("title\\break-zs");
					d.Width = 40;
					d.SimpleInitialize();
					images.Add(d);
					imageposes.Add(new Vector2(358, 114));
				}
				else if (mode == 2) {
					game.sfx.PlaySong("victory");
					AniManager a = new AniManager(game);
					a.SetSprite("title\\victory");
					a.Width = 640;
					a.SimpleInitialize();
					images.Add(a);
					imageposes.Add(new Vector2());
					AniManager c = new AniManager(game, 2);
					c.SetSprite("title\\victory-text");
					c.Width = 446;
					c.SetPoses(new short[] { 7 });
					c.Initialize();
					images.Add(c);
					imageposes.Add(new Vector2(8, 10));
				}
				else if (mode == 4) {
					AniManager a = new AniManager(game);
					a.SetSprite("title\\guppy-clear");
					a.Width = 640;
					a.SimpleInitialize();
					images.Add(a);
					imageposes.Add(new Vector2());

					cigareffects = new CigarSmoke(game, 166, 196, 200);
				}
				else if (mode == 5) {
					AniManager a = new AniManager(game);
					a.SetSprite("title\\gameover");
					a.Width = 640;
					a.SimpleInitialize();
					images.Add(a);
					imageposes.Add(new Vector2());
					AniManager b = new AniManager(game);
					b.SetSprite("title\\gameover-bubbles");
					b.Width = 640;
					b.SimpleInitialize();
					images.Add(b);
					imageposes.Add(new Vector2());
					AniManager d = new AniManager(game);
					d.SetSprite("title\\gameover-bubbles");
					d.Width = 640;
					d.SimpleInitialize();
					images.Add(d);
					imageposes.Add(new Vector2(0, 500));
					AniManager c = new AniManager(game);
					c.SetSprite("title\\gameover-fishy");
					c.Width = 640;
					c.SimpleInitialize();
					images.Add(c);
					imageposes.Add(new Vector2());
					AniManager e = new AniManager(game);
					e.SetSprite("title\\gameover-text");
					e.Width = 358;
					e.SimpleInitialize();
					images.Add(e);
					imageposes.Add(new Vector2(4, 4));
					AniManager f = new AniManager(game);
					f.SetSprite("title\\gameover-text2"+(game.NextBoss==0 ? "b" : "a"));
					f.Width = 626;
					f.SimpleInitialize();
					images.Add(f);
					imageposes.Add(new Vector2(7, 312));

					// Game over starts fully opaque instead of fading in.
					alpha = 1;
					itemdir = 1;
					game.sfx.PlaySong("gameover");
				}
				// Offset that centres the score text 84 px into the arm sprite.
				scorepos = 84 - game.GetFont(3).MeasureString(game.Score.ToString()).X/2;
				scorearmpos = new Vector2(Game1.WIDTH-140, Game1.HEIGHT-124);

				scorearm = new AniManager(game);
				scorearm.SetSprite("effects\\beefy-arm");
				scorearm.Width = 140;
				scorearm.SimpleInitialize();
				scorearm.FRate = 10;
			}
		}

		public bool IsDone {
			get {
				// Mode 3 never sets alpha, so it stays 0 and the press finishes that screen at
				// once.
				if (mode == 5) return done;
				return (done && alpha == 0);
			}
		}

		public void UpdateGO() {
			// Indices follow mode 5's list. Bubble layers 1 and 2 start 500 px apart, rise 1 px
			// per frame and jump down 1000 px past -500, so together they tile endlessly. Image 4,
			// the text, bobs at up to about 0.55 px per frame.
			imageposes[1] -= new Vector2(0, 1);
			if (imageposes[1].Y < -500) imageposes[1] += new Vector2(0, 1000);
			imageposes[2] -= new Vector2(0, 1);
			if (imageposes[2].Y < -500) imageposes[2] += new Vector2(0, 1000);
			itemvelocity += 0.02f*itemdir;
			if (itemvelocity*itemdir > 0.55f) itemdir *= -1;
			itemoffset += itemvelocity;
			imageposes[4] = new Vector2(4, 4+itemoffset);
		}

		public void Update() {
			if (done) {
				if (alpha > 0) {
					// After the press, alpha drops 0.02 per frame, 50 frames from full; mode 5
					// keeps alpha at 1 and keeps scrolling.
					if (!(mode == 5)) alpha = Math.Max(0, alpha-0.02f);
				}
				if (mode == 5) UpdateGO();
			}
			else {
				if (mode == 3) {
					if (game.KeyPress(Game1.BTN.SHOOT)) {
						done = true;
						game.sfx.Stop(true);
					}
				}
				else {
					// The fade-in takes 50 frames; a press before then starts the fade-out from
					// the current alpha.
					if (alpha < 1f) alpha = Math.Min(1,alpha+0.02f);
					if (game.KeyPress(Game1.BTN.SHOOT) && !done) {
						done = true;
						game.sfx.Stop(true);
					}
					else {
						// Animations and smoke advance only until the press; after it only the
						// mode 5 scrolling continues.
						if (mode == 5) UpdateGO();
						foreach (AniManager img in images) img.StepAnimation();
						if (cigareffects != null) cigareffects.Update();
					}
				}
			}
		}

		public void Draw() {
			game.bg.Draw();
			if (mode == 3) {
				images[0].Draw(imageposes[0]);

				game.DrawText(2, Thisstr, thispos);
				game.DrawText(2, Beststr, bestpos);
			}
			else {
				scorearm.Draw(scorearmpos);
				// The text sits 32 px above the bottom on arm frame 0 and 30 px on other frames,
				// so it follows the arm.
				game.DrawText(3, game.Score.ToString(), new Vector2(scorearmpos.X+scorepos,
					Game1.HEIGHT-(scorearm.Frame == 0 ? 32 : 30)));

				// The artwork is drawn after the arm and score, tinted by alpha for the fades.
				for (int i = 0; i < images.Count; i++)
					images[i].Draw(imageposes[i], Color.White*alpha);

				if (cigareffects != null) cigareffects.Draw();

				game.DrawOverlays();
			}
		}
	}
}
