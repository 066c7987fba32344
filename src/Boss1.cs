/*
 * Runs a submarine boss as a numbered state machine driven by Update. State 0 glides in from the
 * right edge, state 1 bobs and fires torpedo pairs, and state 99 drifts off to the right after a
 * non-lethal Destroy. States 777 to 781 play the death sequence, which ends with IsDone. Hit
 * points, with a maximum of 60, are read in tiers of 15 to choose the armor frame, the weak spot
 * and the body hitbox, so all three stay in step as armor is knocked off. Draw performs the final
 * burst itself and zeroes boomticker, which ends Update's countdown early.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;


namespace _10SoS {
	public class Boss1 : Ship {
		AniManager propellor;

		AniManager armor;

		Vector2 posprop;
		Vector2 posarmor;
		Vector2 armorvel;
		Vector2 shakeoffset;

		int shotdelay;
		int floatdir;
		int shooting;
		int shaketicker;

		int flashdelay;
		int boomticker;
		int sfxticker;

		bool jettisonarmor;
		bool armorflash;
		bool stopdrawingme;

		ModeBoss bossstage;

		bool steam;

		public Boss1(Game1 g, float inithp) : base(g) {
			score = 1000;
			hpm = GetHPM;
			hp = inithp;

			IMG.SetSprite("ships\\sub");
			IMG.Width = 218;
			IMG.SimpleInitialize();

			propellor = new AniManager(game);
			propellor.SetSprite("ships\\sub-prop");
			propellor.Width = 14;
			propellor.SimpleInitialize();
			SetPropFRate();

			armor = new AniManager(game);
			armor.SetSprite("ships\\sub-armor");
			armor.Width = 44;
			armor.SimpleInitialize();

			// At 15 hp or less the armor starts at Y 2013, past the 2000 cutoff that Update and
			// Draw both test, so it is neither moved nor drawn.
			if (hp <= 15) posarmor = new Vector2(0, 2013);
			else posarmor = new Vector2(-22, 68);
			posprop = new Vector2(206, 82);

			pos = new Vector2(Game1.WIDTH, 80);
			state = 0;
			velocity = new Vector2(-3.5f, 2);
			floatdir = -1;
			shotdelay = 1;
			shooting = 0;
			shaketicker = 0;
			shakeoffset = Vector2.Zero;
			confetti = 64;
			flashdelay = 20;
			SetArmorFrame();
			stopdrawingme = false;

			steam = true;

			sfxticker = 0;
		}

		public static float GetHPM {
			get { return 60; }
		}

		public override bool IsDone() {
			return (state == 781);
		}

		public override void SetBossStage(ModeBoss bs) {
			bossstage = bs;
		}

		public override void Collision(Ship s) {
			// Only states 0 and 1 collide; from state 99 onward ships and bullets are ignored.
			if (state > 10) return;
			if (!CanCollide() || !s.CanCollide() || s.IsDone()) return;
			if (!gHitbox().Intersects(s.gHitbox())) return;
			s.Destroy();
		}

		public override void Collision(Bullet b) {
			Rectangle weakspot;
			if (state > 10) return;
			if (!CanCollide()) return;
			if (b.done) return;
			if (hp > 45) weakspot = new Rectangle(Game1.RoundFloat(pos.X-22), Game1.RoundFloat(pos.Y+68), 24, 48);
			else if (hp > 30) weakspot = new Rectangle(Game1.RoundFloat(pos.X-16), Game1.RoundFloat(pos.Y+62), 24, 60);
			else if (hp > 15) weakspot = new Rectangle(Game1.RoundFloat(pos.X-10), Game1.RoundFloat(pos.Y+56), 24, 72);
			else weakspot = new Rectangle(Game1.RoundFloat(pos.X-2), Game1.RoundFloat(pos.Y+70), 24, 44);
			if (!weakspot.Intersects(b.gHitbox())) {
				// Bullets that hit the body or the extra box but miss the weak spot are spent with
				// Strikes(false) and do no damage.
				if (gHitbox().Intersects(b.gHitbox()) || gOtherHitbox().Intersects(b.gHitbox())) b.Strikes(false);
				return;
			}
			// BID 7 deals half damage and BID 4 deals one and a half times; the Strikes flag
			// reports whether this hit left hp at 0.
			if (b.BID == 7) Damage(b.Damage/2);
			else if (b.BID == 4) Damage(b.Damage*1.5f);
			else Damage(b.Damage);
			b.Strikes(hp == 0);
		}

		public override void Destroy() {
			// A lethal Destroy starts state 777 and destroys every ship still above 0 hp, so
			// SetBossStage must have been called before this.
			if (hp <= 0) {
				hp = 0;
				state = 777;
				bossstage.BossDefeated();
				foreach (Ship a in stage.ships) {
					if (a.HP > 0) a.Destroy();
				}
				return;
			}
			state = 99;
		}

		public void DamageArmor() {
			SetArmorFrame();
			game.sfx.Play("enemydeath"+game.rand.Next(1, 4));
			if (hp <= 15) {
				jettisonarmor = true;
				armorvel = new Vector2(-0.75f, 0);
			}
			for (int i = 0; i <= 16; i++) CreateConfetti(new Vector2(pos.X-(10+IMG.Width/2), pos.Y+16), true);
		}

		public override void Damage(float dmg) {
			if (state > 10) return;
			base.Damage(dmg, true);
			SetPropFRate();
			// hp+dmg is taken as the value before the hit, so armor is lost only on the hit that
			// crosses 45, 30 or 15 (47 minus 5 crosses 45); one hit crossing two thresholds loses
			// a single stage.
			if (hp <= 45 && hp+dmg > 45) DamageArmor();
			else if (hp <= 30 && hp+dmg > 30) DamageArmor();
			else if (hp <= 15 && hp+dmg > 15) DamageArmor();
		}

		public override Rectangle gHitbox() {
			// The body box reaches 20, 14, 8 or 0 px left of pos, shrinking with the armor.
			if (hp > 45) return new Rectangle(Game1.RoundFloat(pos.X-20), Game1.RoundFloat(pos.Y+20), IMG.Width+20, IMG.Height-20);
			else if (hp > 30) return new Rectangle(Game1.RoundFloat(pos.X-14), Game1.RoundFloat(pos.Y+20), IMG.Width+14, IMG.Height-20);
			else if (hp > 15) return new Rectangle(Game1.RoundFloat(pos.X-8), Game1.RoundFloat(pos.Y+20), IMG.Width+8, IMG.Height-20);
			else return new Rectangle(Game1.RoundFloat(pos.X), Game1.RoundFloat(pos.Y+20), IMG.Width, IMG.Height-20);
		}
		private Rectangle gOtherHitbox() {
			return new Rectangle(Game1.RoundFloat(pos.X+56), Game1.RoundFloat(pos.Y+24), 50, 36);
		}
		private void SetPropFRate() {
			int f;
			if (hp > 50) f = 3;
			else if (hp > 40) f = 4;
			else if (hp > 30) f = 5;
			else if (hp > 20) f = 6;
			else if (hp > 10) f = 8;
			else f = 10;
			if (!(propellor.FRate == f)) propellor.FRate = f;
		}
		private void SetArmorFrame() {
			if (hp > 45) armor.SetFrame(0);
			else if (hp > 30) armor.SetFrame(1);
			else armor.SetFrame(2);
		}
		private void SetSubImage() {
			int f;
			if (shooting > 0) f = 1;
			else f = 0;
			if (flash > 0 && hp <= 15) f += 2;
			if (!(IMG.Frame == f)) IMG.SetFrame(f);
		}

		private void Float() {
			// Vertical speed changes by 0.025 per frame and reverses once it passes 1.25 either
			// way, about 50 frames per swing from rest.
			velocity.Y += 0.025f*floatdir;
			if (velocity.Y*floatdir > 1.25f) floatdir *= -1;
			pos.Y += velocity.Y;
		}
		private void Shake() {
			shaketicker--;
			if (shaketicker < 1) {
				shaketicker = 3;
				shakeoffset = new Vector2(game.rand.Next(5)-2, game.rand.Next(5)-2);
			}
		}
		private void Flash() {
			sfxticker++;
			// Positive flash counts down, and twice per frame because Update also decrements it;
			// negative flash counts up. Near 0 it flips sign with magnitude flashdelay, which
			// shrinks by 2 per flip down to 2, so the flicker speeds up from 36.
			if (flash > 1) flash--;
			else if (flash < -1) flash++;
			else {
				if (flash == 0) flash = -1;
				if (flashdelay > 2) flashdelay -= 2;
				flash = flashdelay*-flash;
				stage.AddImage(new ImageEffect(game, 8, pos+new Vector2(game.rand.Next(200)-10, game.rand.Next(88)+50),
					new Vector2(0,-1), 1f));
				// Sounds play only on a flip at least 4 calls after the last one, with steam on
				// every other such flip.
				if (sfxticker > 3) {
					sfxticker = 0;
					if (steam) game.sfx.Play("bubblesteam");
					game.sfx.Play("bubble"+(game.rand.Next(4)+1));
					steam = !steam;
				}
			}
		}

		public override void Update() {
			// armorflash toggles each frame while the armor falls, so Draw skips it on alternate
			// frames.
			if (jettisonarmor && posarmor.Y < 2000) {
				armorvel.Y += 0.1f;
				posarmor += armorvel;
				armorflash = !armorflash;
			}
			if (flash > 0) flash--;
			if (state == 0) {
				pos += velocity;
				if (velocity.Y > 1) velocity.Y *= 0.965f;
				else Float();
				// Braking starts left of X 480: -3.5 loses 5% per frame and snaps to 0 past -0.5,
				// which moves the boss to state 1.
				if (pos.X < 480 && velocity.X < 0) {
					velocity.X *= 0.95f;
					if (velocity.X > -0.5f) velocity.X = 0;
				}
				if (velocity.X == 0) state++;
			}
			else if (state == 1) {//fire torpedoes
				// Once shotdelay drops below 11, shooting becomes shotdelay+11, keeping the firing
				// frame for the last 10 frames before launch and about 11 after.
				if (shooting > 0) shooting--;
				Float();
				shotdelay--;
				if (shotdelay <= 0) {
					stage.AddShip(new Torpedo(game, 1, pos+new Vector2(14, 42)));
					for (int i = -3; i <= 3; i++) {
						stage.AddImage(new ImageEffect(game, 8, pos+new Vector2(14, 62),
							new Vector2(i*0.5f, -0.5f), 0.95f));
					}
					stage.AddShip(new Torpedo(game, 2, pos+new Vector2(14, 138)));
					for (int i = -3; i <= 3; i++) {
						stage.AddImage(new ImageEffect(game, 8, pos+new Vector2(14, 128),
							new Vector2(i*0.5f, 0.5f), 0.95f));
					}
					// The reload shrinks with hp: 60 frames at 60 hp, 45 at 0.
					shotdelay = 45+Game1.RoundFloat(15*hp/hpm);
					game.sfx.Play("torpedorelease");
				}
				else if (shotdelay < 11 && shooting == 0) shooting = shotdelay+11;
			}
			else if (state == 99) {
				if (velocity.Y != 0) {
					velocity.Y *= 0.975f;
					if (Math.Abs(velocity.Y) < 0.2f) velocity.Y = 0;
				}
				velocity.X += 0.2f;
				pos += velocity;
			}
			else if (state == 777) {//kaboom - velocity setting
				// The velocity has scale 1.5 along GetAngle between the screen centre and the
				// sub's centre; state 778 moves until X reaches the horizontally centred position.
				velocity = Vector2.Multiply(Game1.GetAngle(new Vector2(Game1.WIDTH/2, Game1.HEIGHT/2),
					pos+new Vector2(IMG.Width/2, IMG.Height/2)), 1.5f);
				flashdelay = 36;
				flash = flashdelay;
				state++;  
			}
			else if (state == 778) {
				pos += velocity;
				Shake();
				Flash();
				if (pos.X <= (Game1.WIDTH-IMG.Width)/2) {
					boomticker = 230;
					state++;
					delay = 120;
				}
			}
			else if (state == 779) {
				if (!stopdrawingme) {
					Shake();
					Flash();
				}
				//boom
				if (delay > 0) {
					delay--;
					if (delay == 12) game.sfx.Play("subexplosion");
				}
				else {
					// Once the 120-frame wait is over, boomticker counts down from 230, but Draw
					// zeroes it when it reaches 189, so this branch moves to state 780 on the next
					// frame.
					boomticker--;
					if (boomticker < 1) {
						delay = 120;
						state++;
					}
				}
			}
			else if (state == 780) {
				delay--;
				if (delay < 1) {
					bossstage.BossDeathComplete();
					state++;
				}
			}
		}

		public override void Draw() {
			if (!stopdrawingme) {
				SetSubImage();
				propellor.StepAnimation();
				if (game.bg.Flashing) {
					propellor.Draw(pos+posprop+shakeoffset, Color.Black);
					IMG.Draw(pos+shakeoffset, Color.Black);
					if (posarmor.Y < 2000 && !armorflash) armor.Draw(pos+posarmor, Color.Black);
				}
				else {
					propellor.Draw(pos+posprop+shakeoffset);
					IMG.Draw(pos+shakeoffset);
					if (posarmor.Y < 2000 && !armorflash) armor.Draw(pos+posarmor,
						(flash > 0 && hp > 15) ? Color.Red : Color.White);
				}
			}
			if (boomticker > 189) {//grow
				// From boomticker 230 to 190, t falls from 1 to 0 and is squared, so the sprite
				// shrinks from 400 px as its opacity rises; at 210 it is 100 px at 75% opacity.
				float t = (boomticker-190)/40f;
				t *= t;
				int size = Game1.RoundFloat(400*t);
				game.DrawSprite(game.tm.GetTexture("effects\\maskcharge"), new Rectangle(
					Game1.RoundFloat(pos.X+IMG.Width/2-16)-(size/2),
					Game1.RoundFloat(pos.Y+IMG.Height/2+16)-(size/2), size, size), false, Color.White*(1-t));
			}
			else if (boomticker > 129) {//fade
				// Runs on the first Draw below 190, hiding the sub and scattering four effects and
				// 80 confetti pieces; zeroing boomticker prevents a repeat.
				stopdrawingme = true;
				stage.FlashScreen();
				stage.AddImage(new ImageEffect(game, 9, pos, new Vector2(1,1), 0.975f), true);
				stage.AddImage(new ImageEffect(game, 9, pos, new Vector2(-1,1), 0.975f), true);
				stage.AddImage(new ImageEffect(game, 9, pos, new Vector2(1,-1), 0.975f), true);
				stage.AddImage(new ImageEffect(game, 9, pos, new Vector2(-1,-1), 0.975f), true);
				boomticker = 0;
				for (int i = 0; i < 80; i++) {
					CreateConfetti(pos, false);
					stage.images[stage.images.Count-1].SetLife(160+game.rand.Next(50));
					stage.images[stage.images.Count-1].SetFriction(0.94f+(float)game.rand.NextDouble()*0.04f);
				}
			}
		}
	}
}
