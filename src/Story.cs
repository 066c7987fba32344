using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace _10SoS {
	
	// playback-story
	public class Story : Splash {
		private Texture2D	boxtex;
		private AniManager	fish;
		private List<Texture2D>	texts;
		private float fishalpha, boxalpha, textalpha, fishlimit, fishrate;
		private Rectangle	boxrect, textrect;
		private Vector2	fishpos;
		private bool		bgmplayed;
		private CigarSmoke cigareffects;

		// playback-story
		public Story( Game1 g ) : base( g ) {
			boxtex = game.tm.GetTexture( "title\\story" );
			// setup rects
			boxrect = new Rectangle( 60, 190, boxtex.Width, boxtex.Height );
			// setup fish guy
			fish=new AniManager(game);
			fish.SetSprite( "title\\story-fish" );
			fish.Width=250;
			fish.SetPoses( new short[] {3,7} );
			fish.Initialize();
			fish.Mode=1;fish.FRate=12;fish.FCounter=30;
			fishpos = new Vector2( 210, 6 );
			// setup texts
			texts = new List< Texture2D >();
			texts.Add( game.tm.GetTexture( "title\\story-text1" ) );
			texts.Add( game.tm.GetTexture( "title\\story-text2" ) );
			texts.Add( game.tm.GetTexture( "title\\story-text3" ) );
			texts.Add( game.tm.GetTexture( "title\\story-text4" ) );
			texts.Add( game.tm.GetTexture( "title\\story-text5" ) );
			// set text rect
			textrect = new Rectangle( boxrect.X + 64, boxrect.Y + 26, 406, 126 );
			// cigar effects
			cigareffects = new CigarSmoke(game,402,192,90);
			boxalpha = 0;
			fishalpha = 0; textalpha = 0; fishlimit = 0.25f; fishrate = 0.001f;
			// set state to special
			state = -1;
			bgmplayed = false;
		}

		// playback-splash
		public override bool IsDone {
			// Story adds a state for the box fade, so it finishes at 4 instead of 3.
			get { return state == 4 && ticker == 0; }
		}

		// playback-splash
		public override void Update( bool Skip ) {
			if( inputdelay > 0 )
				inputdelay--;
			// play BGM
			if( ! bgmplayed ) {
				bgmplayed = true;
				game.sfx.PlaySong( "story" );
			}
			// if state is below 3, skip
			if( Skip && inputdelay == 0 && state < 3 ) {
				ticker = 0;
				state = 3;
				// lock inputs
				game.LockInput(true);
			}
			// fish alpha
			if( fishalpha < fishlimit )
				fishalpha = Math.Min( fishlimit, fishalpha + fishrate );
			cigareffects.Update();
			// special 0-1 state
			if( state == -1 ) {
				fish.StepAnimation();
				// if fish animation is finished
				if( fish.IsAnimationFinished() ) {
					state = 0;
					fish.SetPose(1);
					fish.FCounter = 30;
					// After the intro the fish fades in four times as fast.
					fishrate = 0.004f;
				}
			}
			// anything but -1
			else {
				// only animate above 0.25
				if( fishlimit > 0.25f ) {
					if( ! fish.IsAnimationFinished() ) {
						fish.StepAnimation();
					}
				}
				// if time still left
				if( ticker > 0 ) {
					ticker--;
				}
				// state 0
				else if( state == 0 ) {
					boxalpha = Math.Min( 1f, boxalpha + 0.02f );
					if( boxalpha == 1f ) {
						state++; ticker = 30;
					}
				}
				// state 1
				else if( state == 1 ) {
					// when all texts vanished, go to end stage
					if( texts.Count == 0 ) state = 3;
					// if texts left
					else {
						textalpha = Math.Min( 1f, textalpha + 0.04f );
						if( textalpha == 1f ) {
							// Each text is held for 204 ticks before it fades.
							state++; ticker = 204;
							// return fish to original position if needed
							if( fishlimit > 0f && fishlimit < 0.5f )
								fishlimit = -1f;
							else if( fishlimit == -1f )
								fishlimit = 0.8f;
						}
					}
				}
				// state 2
				else if( state == 2 ) {
					textalpha = Math.Max( 0f, textalpha - 0.04f );
					if( textalpha == 0f ) {
						state--;
						// Removing the shown text moves the next one to index 0, and an empty list
						// ends the captions.
						texts.RemoveAt( 0 );
						ticker = 15;
					}
				}
				// state 3
				else if( state == 3 ) {
					if( textalpha != 0f )
						textalpha = Math.Max( 0f, textalpha - 0.08f );
					boxalpha = Math.Max( 0f, boxalpha - 0.025f );
					if( boxalpha == 0f ) {
						state ++;
						ticker = 60;
						// The song is stopped once the box is gone, leaving 60 silent ticks before
						// done.
						game.sfx.Stop( true );
					}
				}
			}
		}

		// playback-story
		public override void Draw() {
			game.DrawSprite( game.texblack, Game1.Canvas, false, Color.Black );
			// fish alpha
			if( fishalpha > 0f ) {
				fish.Draw( fishpos, Color.White * fishalpha );
				// draw the cigar effects now
				cigareffects.Draw(fishalpha);
			}
			// draw box
			if( boxalpha > 0f )
				game.DrawSprite( boxtex, boxrect, false, Color.White * boxalpha );
			// show first text
			if( textalpha > 0f && texts.Count > 0 )
				game.DrawSprite( texts[0], textrect, false, Color.White * textalpha );
		}

	}
}
