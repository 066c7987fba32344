/*
 * Plays a scripted tutorial: the player's ship slides in, moves and fires, enemies arrive, the
 * ship leaves, and a shop panel slides in while a cursor walks across three items. Update adds one
 * to ticker per frame, and a chain of ticker checks fires each scripted step. Overlays added
 * through AddTexture share one fade, and while a pausing overlay is shown the ticker freezes until
 * SHOOT, or 210 frames in autoplay, starts its fade. UpdateObjects runs collisions, removals and
 * the shop countdown. Draw picks the shop view or the shooting scene from shopoff.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace _10SoS {

	// playback-tutorial
	public class Demo : ModeShoot {
		/// <summary>
		/// Frame counter that drives the script; it stops advancing while a pausing overlay is on
		/// screen.
		/// </summary>
		private int		ticker;
  	/// <summary>
  	/// Slide offset of the shop panels: 0 in the shooting scene, then up by 20 per frame to 200,
  	/// when shop contents and countdown become active.
  	/// </summary>
  	private int		shopoff;
		/// <summary>
		/// Index 0 to 2 of the highlighted item; it picks the cursor position, the bobbing item and
		/// the description.
		/// </summary>
		private int		shoppos;
  	private int		shoptimer;
  	/// <summary>
  	/// Cycles from 120 down to 1; the skip hint is drawn only at 60 or below, so it blinks.
  	/// </summary>
  	private int		skipticker;
  	/// <summary>
  	/// Sign of the acceleration on itemvelocity; it flips when speed passes 0.6, so the selected
  	/// item bobs.
  	/// </summary>
  	private int		itemdir;
  	private int		textticker;
  	private AniManager	pctex;
  	private AniManager	cursor;
	private	AniManager	timeclock;
  	private Vector2		pcpos;
  	private Vector2		pcvel;
  	private List<Ship>		enemies;
  	private List<Bullet>	bullets;
  	/// <summary>
  	/// textures and texpos are parallel: entry i of each is one overlay and its position, so they
  	/// are added and cleared together.
  	/// </summary>
  	private List<AniManager>	textures;
  	private List<Vector2>		texpos;
  	private Texture2D	contex, shoptop, shopbot, shopitem1, shopitem2, shopitem3, time1, time2, time3;
		private Texture2D	skippy;
  	private Rectangle	contrect;
		private Rectangle	skiprect;
  	/// <summary>
  	/// One opacity shared by every overlay, so they all fade as a group.
  	/// </summary>
  	private float		alpha, itemoffset, itemvelocity;
  	private bool		texturefading, texturepauses;
		private bool		autoplay;
		private string	description, desc1, desc2, desc3;


		// playback-tutorial
		public Demo( Game1 g, bool AutoPlayMode ) : base( g, g.pc, -1, false, 0 ) {
			this.game = g;
      ticker = 0;
			skipticker = 0;
			skippy = this.game.tm.GetTexture( "demo\\skip" );
			skiprect = new Rectangle( 248, 340, 184, 20 );
			// ============ setup the pctexture ==============
			pctex = new AniManager( game );
			pctex.SetSprite( this.game.tm.GetTexture("ships\\pc") );
			pctex.Width = 64;
			pctex.FRate = 9;
			pctex.SimpleInitialize();
			// ============ set the textures ==============
      contex = this.game.tm.GetTexture( "demo\\continue" );
			// load clock
			timeclock = new AniManager(this.game);
			timeclock.SetSprite( "shop\\clock" );
			timeclock.Width = 48;
			timeclock.SimpleInitialize();
      contrect = new Rectangle( 504, 302, 136, 58 );
			this.game.bg.New( 3, false, 0 );
      pcpos = new Vector2( -130f, 164f );
      pcvel = new Vector2( 2.5f, 0f );
      // setup lists
      enemies = new List< Ship >();
      bullets = new List< Bullet >();
      textures = new List< AniManager >();
      texpos = new List< Vector2 >();
      images = new List< ImageEffect >();
      frontimages = new List< ImageEffect >();
			// load shop textures
			shoptop = this.game.tm.GetTexture( "shop\\shop-top" );
			shopbot = this.game.tm.GetTexture( "shop\\shop-bottom" );
			shopitem1 = this.game.tm.GetTexture( "shop\\item3" );
			shopitem2 = this.game.tm.GetTexture( "shop\\item33" );
			shopitem3 = this.game.tm.GetTexture( "shop\\item29" );
			this.time1 = this.game.tm.GetTexture( "shop\\num8" );
			this.time2 = this.game.tm.GetTexture( "shop\\num7" );
			this.time3 = this.game.tm.GetTexture( "shop\\num7" );
			// ============ setup cursor ==============
			cursor = new AniManager( game );
			cursor.SetSprite( "shop\\cursor" );
			cursor.Width = 128;
			cursor.SimpleInitialize();
			// shopping
			this.shopoff = 0;
			this.shoppos = 0;
			this.shoptimer = 479;
			// Wrapped once here so Draw can print description directly; the script swaps
			// description among these three.
			this.desc1 = game.WrapText(4, "This description was created for the tutorial, but made its way in-game through the power of RAPID FIRE. You'll probably lose this round if you choose it, though.", 556);
			this.desc2 = game.WrapText(4, "When the going gets tough, the tough get COOKIES FOR BREAKFAST. It sure beats having a gambling problem, that's for sure!", 556);
			this.desc3 = game.WrapText(4, "There used to be an overpowered weapon here. It's gone now. All that's left is A BRAND NEW HOME - but if you're not satisfied, you can always sell it online!", 556);
			description = desc1;
			this.autoplay = AutoPlayMode;
			// setup BGM
			game.sfx.PlaySongWithIntro("tutorial");
			ResetItemMovement();
		}

		// Add new texture to demo
		private void AddTexture(string path, int width, int frate, Vector2 newpos, bool pauses ) {
			// add new texture
      AniManager temp = new AniManager(game);
			temp.SetSprite( path );
			// set width
			temp.Width = width;
			temp.FRate = frate;
			temp.SimpleInitialize();
			// add texture and its position
			textures.Add( temp );
			texpos.Add( newpos );
			// set alpha
			alpha = 0f;
			texturefading = false;
			texturepauses = pauses;
		}

		// playback-tutorial
		public override bool IsDone() {
			// Strictly greater, so frame 1444, which stops the music, still runs.
			return ticker > 1444;
		}

		// playback-tutorial
		private void ResetItemMovement() {
			itemoffset	= 0f;
			itemvelocity = 0f;
			itemdir = 1;
		}

		// PC intro
		private void PCIntro() {
			// From x -130 at 2.5 per frame the ship passes x 20 after 60 frames; then speed drops
			// 5% per frame and is zeroed under 0.4, about 36 frames later.
			if( pcvel.X == 0f ) return;
			pcpos.X += pcvel.X;
			if( pcpos.X > 20f ) {
				pcvel.X *= 0.95f;
			}
			if( pcvel.X < 0.4f )
				pcvel.X = 0f;
		}

		// PC outro
		public void PCOutro() {
			pcpos.X += pcvel.X;
			// After the intro velocity is 0, so the first call moves nothing and sets 0.5; later
			// calls add 0.15 until the speed reaches 8.
			if( pcvel.X < 0.5f )
				pcvel.X = 0.5f;
			else if( pcvel.X < 8f )
				pcvel.X += 0.15f;
		}

		// update objects
		private void UpdateObjects() {
			// check for collision
			foreach( Bullet b in bullets ) {
				foreach( Ship e in enemies ) {
					if( b.CanHit )
						e.Collision( b );
				}
			}
			pctex.StepAnimation(); cursor.StepAnimation();
			// update objects
			int i = enemies.Count - 1;
			while( i >= 0 ) {
				enemies[i].Update();
				if( enemies[i].IsDone() )
					enemies.RemoveAt(i);
				i--;
			}
			i = bullets.Count - 1;
			while( i >= 0 ) {
				bullets[i].Update();
				if( bullets[i].IsDone() )
					bullets.RemoveAt(i);
				i--;
			}
			// update shop stuff
			if( shopoff == 200 && shoptimer > 0 ) {
				shoptimer--;
				// Integer math before the float assignment scales frames to hundredths: 479 gives
				// 798, so the digits read 479/60 = 7, then (int)(79.8 % 10) = 9, then 798 % 10 =
				// 8.
				float nshoptimer = shoptimer * 10 / 6;
				time1 = game.tm.GetTexture("shop\\num"+shoptimer/60);
				time2 = game.tm.GetTexture("shop\\num"+(int) (nshoptimer/10 % 10) );
				time3 = game.tm.GetTexture("shop\\num"+(int) (nshoptimer % 10 ) );
				// Clock frame rises from 0 at 479 frames to 7 at zero.
				timeclock.SetFrame( 7 - shoptimer / 60 );
				// shop item offsets
				itemvelocity += 0.025f * itemdir;
				if( itemvelocity * itemdir > 0.6f )
					itemdir *= -1;
				itemoffset += itemvelocity;
			}
		}

		// playback-tutorial
		public void Update() {
			// A ticker of 2000 makes IsDone true at once.
			if (game.KeyPress(Game1.BTN.BACK)) { ticker = 2000; game.sfx.Stop(); }
			skipticker--;
			if( skipticker < 1 ) skipticker = 120;
			// textures based
			if (textures.Count > 0) {
				foreach (AniManager s in textures)
					if (s.FRate != 100)
						s.StepAnimation();
				if (texturefading) {
					alpha = Math.Max(0f, alpha - 0.05f);
					// Emptying both lists ends the early return below, so the ticker resumes.
					if (alpha == 0f) {
						// force to get rid
						textures.Clear();
						texpos.Clear();
					}
				}
				else if (alpha == 1f) {
					// A pausing overlay waits only once fully faded in; a non-pausing one stays
					// until a scripted step sets texturefading.
					if (texturepauses) {
						// in autoplay mode, wait for 3.5 seconds then fade OR keypress to fade
						if ( autoplay ) {
							textticker++;
							if( textticker >= 210 ) {
								textticker = 0;
								texturefading = true;
							}
						}
						else if( game.KeyPress( Game1.BTN.SHOOT ) )
							texturefading = true;
					}
				}
				else
					alpha = Math.Min(1f, alpha + 0.05f);
				// return if this texture pauses
				if( texturepauses ) return;
			}
			// increase ticker
			ticker++;
			int i;
			// PC intro
			if( ticker < 150 ) {
				PCIntro();
			}
			else if( ticker == 150 ) {
				// Both calls pause, so the ticker holds at 150 until this pair is dismissed and
				// faded out.
				AddTexture( "demo\\text1", 560, 100, new Vector2( 40f, 20f ), true );
				AddTexture( "demo\\circle1", 156, 8, new Vector2( 45f, 98f ), true );
			}
			else if( ticker == 180 ) {
				AddTexture( "demo\\text2", 560, 100, new Vector2( 40f, 20f ), false );
			}
			else if( ticker > 210 && ticker <= 240 ) {
				pcpos.X += 2f;
			}
			else if( ticker > 250 && ticker <= 265 ) {
				pcpos.Y -= 2f;
			}
			else if( ticker > 270 && ticker <= 300 ) {
				pcpos.Y += 2f;
			}
			else if( ticker > 305 && ticker <= 320 ) {
				pcpos.Y -= 2f;
			}
			// pc shoot
			else if( ticker == 340 || ticker == 348 || ticker == 356 || ticker == 364 || ticker == 372 || ticker == 380 || ticker == 388 || ticker == 396 ) {
				game.sfx.Play("playershot");
				bullets.Add( new Bullet( this.game, 1, false, pcpos + new Vector2( 58f, 13f ) ) );
			}
			// fade on this message
			else if( ticker == 420 ) {
				texturefading = true;
			}
			// enemy sequence #1
			else if( ticker == 510 ) {
				// make 4 enemies
				for( i=0; i<4; i++ ) {
					enemies.Add( new Enemy1( this.game, 1, 0.2f ) );
					enemies[enemies.Count-1].SetYPosition( 200 );
					enemies[enemies.Count-1].SetDelay( 15 * i );
					enemies[enemies.Count-1].SetStage( this );
					enemies[enemies.Count-1].SetLevel( 3 );
				}
			}
			// the enemy text
			else if( ticker == 580 ) {
				AddTexture( "demo\\text3", 600, 100, new Vector2( 20f, 20f ), true );
				AddTexture( "demo\\circle2", 160, 8, new Vector2( 254f, 94f ), true );
			}
			// another enemy appears
			else if( ticker == 610 ) {
				enemies.Add( new Enemy1( this.game, 1, 0.2f ) );
				enemies[enemies.Count-1].SetYPosition( 190 );
				enemies[enemies.Count-1].SetStage( this );
				enemies[enemies.Count-1].SetLevel( 3 );
			}
			// pc shoot
			else if( ticker == 640 || ticker == 648 || ticker == 656 || ticker == 664 || ticker == 672 || ticker == 680 || ticker == 688 || ticker == 696 ) {
				game.sfx.Play("playershot");
				bullets.Add( new Bullet( this.game, 1, false, pcpos + new Vector2( 58f, 13f ) ) );
			}
			// WOW
			else if( ticker == 690 ) {
				AddTexture( "demo\\text4", 608, 100, new Vector2( 16f, 20f ), true );
			}
			else if( ticker == 760 ) {
				AddTexture( "demo\\text5", 608, 100, new Vector2( 16f, 20f ), false );
			}
			// leave stage and go inside door
			else if( ticker > 789 && ticker < 910 ) {
				PCOutro();
			}
			// WOW<TM> artifacts
			else if( ticker == 940 ) {
				// No overlay is added; this makes the text5 still on screen pause, so the shop
				// waits until it is dismissed.
				texturepauses = true;
			}
			// prepare shop to slide in
			else if( ticker > 960 && ticker <= 970 ) {
				// Ten frames of +20 bring shopoff to exactly 200, the value Draw and UpdateObjects
				// test.
				shopoff += 20;
			}
			// play door sound
			else if( ticker == 971 ) {
				game.sfx.Play( "doors" );
			}
			// you are now inside the shop
			else if( ticker == 1040 ) {
				AddTexture( "demo\\text6", 640, 100, Vector2.Zero, true );
			}
			// controls
			else if( ticker == 1045 ) {
				AddTexture( "demo\\text7", 640, 100, Vector2.Zero, false );
				AddTexture( "demo\\dpad-left", 32, 30, new Vector2( 246f, 242f ), false );
				AddTexture( "demo\\dpad-right", 32, 30, new Vector2( 350f, 242f ), false );
				// Moves the continue prompt to the corner for the pause set at 1225; 1230 moves it
				// back.
				contrect.X = 0; contrect.Y = 0;
			}
			// continue
			else if( ticker == 1090 ) {
				// Scripted cursor walk 0, 1, 2, 1, 0; each move swaps the description and restarts
				// bobbing from rest.
				this.shoppos = 1;
				this.description = desc2;
				this.ResetItemMovement();
			}
			else if( ticker == 1135 ) {
				this.shoppos = 2;
				this.description = desc3;
				this.ResetItemMovement();
			}
			else if( ticker == 1180 ) {
				this.shoppos = 1;
				this.description = desc2;
				this.ResetItemMovement();
			}
			else if( ticker == 1205 ) {
				this.shoppos = 0;
				this.description = desc1;
				this.ResetItemMovement();
			}
			// pause
			else if( ticker == 1225 ) {
				// Makes the controls overlays added at 1045 pause until dismissed.
				texturepauses = true;
			}
			// press shoot to buy something
			else if( ticker == 1230 ) {
				AddTexture( "demo\\text8", 640, 100, Vector2.Zero, true );
				AddTexture( "demo\\arrow1", 60, 8, new Vector2( 290f, 138f ), true );
				contrect.X = 504; contrect.Y = 302;
			}
			// arrow
			else if( ticker == 1235 ) {
				AddTexture( "demo\\text9", 640, 100, Vector2.Zero, true );
				AddTexture( "demo\\arrow2", 68, 8, new Vector2( 272f, 144f ), true );
			}
			// closing
			else if( ticker == 1240 ) {
				AddTexture( "demo\\text10", 640, 100, Vector2.Zero, false );
			}
			else if( ticker == 1440 ) {
				// Makes text10 pause, so the music only stops after it is dismissed.
				texturepauses = true;
			}
			// cancel music
			else if( ticker == 1444 ) {
				game.sfx.Stop();
			}
			// clean up
			UpdateObjects(); UpdateImages();
		}

		// playback-tutorial
		public override void Draw() {
			if( shopoff > 0 ) {
	    	// draw tops and bottom
			  game.DrawSprite( shopbot, new Rectangle( 0, 380-shopoff, Game1.WIDTH,180 ), false, Color.White );
			  // As shopoff goes 0 to 200, the bottom panel rises from y 380 to 180 and the top
			  // drops from -200 to 0.
			  game.DrawSprite( shoptop, new Rectangle( 0, shopoff-200,Game1.WIDTH,208 ), false, Color.White );
			  // at correct time, put other contents
			  if( shopoff == 200 ) {
				  // draw shop
				  game.DrawSprite( shopitem1, new Rectangle( 244, 26-((shoppos==0) ? (int)itemoffset : 0), 124, 100 ), false, Color.White );
				  game.DrawSprite( shopitem2, new Rectangle( 372,  2-((shoppos==1) ? (int)itemoffset : 0), 124, 100 ), false, Color.White );
				  game.DrawSprite( shopitem3, new Rectangle( 500, 26-((shoppos==2) ? (int)itemoffset : 0), 124, 100 ), false, Color.White );
				  // draw shop stuff
					timeclock.Draw( new Vector2( 226f, 156f ) );
				  game.DrawSprite( time1, new Rectangle( 300, 162, 22, 38 ), false, Color.White );
				  game.DrawSprite( time2, new Rectangle( 342, 162, 22, 38 ), false, Color.White );
				  game.DrawSprite( time3, new Rectangle( 372, 162, 22, 38 ), false, Color.White );
				  game.DrawText( 4, description, new Vector2( 42, 236 ) );
				  // draw cursor
			  	cursor.Draw( new Vector2( 244+128*shoppos, 26-24*(shoppos%2) ) );
				}
				// draw textures
				if (textures.Count > 0) {
					for (int i = 0; i < textures.Count; i++)
						textures[i].Draw ( texpos[i], Color.White * alpha);
					// The continue prompt shows only when the player must press to go on, never in
					// autoplay.
					if (texturepauses)
						if ( ! autoplay )
							game.DrawSprite( contex, contrect, false, Color.White * alpha );
				}
				// skip
				if( skipticker <= 60 )
					game.DrawSprite( skippy, skiprect, false, Color.White );
			}
			// else ignore BG
      else {
				// texture stuff
				if (textures.Count > 0) {
					// Dims the screen by up to 70% under the overlays; drawn before the ship,
					// enemies and bullets, so those stay undimmed.
					game.DrawSprite( game.texblack, Game1.Canvas, false, Color.Black * alpha * 0.7f );
					if( texturepauses )
						if( ! autoplay )
							game.DrawSprite( contex, contrect, false, Color.White * alpha );
				}
				// draw ship
				pctex.Draw( pcpos );
				// draw bullets and enemies
				foreach( Ship e in enemies ) e.Draw();
	  		foreach( Bullet p in bullets ) p.Draw();
				// draw textures
				for (int i = 0; i < textures.Count; i++)
					textures[i].Draw ( texpos[i], Color.White * alpha);
				// images post stuff
				DrawImages();
				// skip
				if( skipticker <= 60 )
					game.DrawSprite( skippy, skiprect, false, Color.White );
      }
    }

	}
}
