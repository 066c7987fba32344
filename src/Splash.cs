using Microsoft.Xna.Framework;

namespace _10SoS {

	// playback-splash
	public class Splash {
		protected Game1		game;
  	protected int		ticker;
  	protected int		state;
		protected int		inputdelay;
  	private bool		allowanimation;
  	private	float		alpha;
  	private AniManager	IMG;
  	private Vector2	drawpos;

		// playback-splash
		public Splash( Game1 g ) {
    	game = g;
    	ticker = 45;
			inputdelay = 60;
    	alpha = 0f;
    	state = 0;
    	// setup image (IMG)
    	IMG = new AniManager( game );
    	allowanimation = false;
    	IMG.SetSprite( "title\\logo" );
    	IMG.Width = 152;
    	IMG.FRate = 20;
    	IMG.FCounter = 20;
    	IMG.SimpleInitialize();
    	IMG.Mode = 1;
    	// Centred on the canvas with integer division.
    	drawpos = new Vector2( (Game1.WIDTH - IMG.Width) / 2, (Game1.HEIGHT - IMG.Height) / 2 );
		}

		// playback-splash
		public virtual bool IsDone {
    	get { return state == 3 && ticker == 0; }
    }
    // current state
    public int State {
    	get { return state; }
    }

		// playback-splash
		// also a kind of wrapper
		public virtual void Update( bool Skip ) {
			// inputdelay keeps a held button from skipping the screen on its first second.
			if( inputdelay > 0 )
				inputdelay--;
    	// skip if state is below 2
			// skip button must have its input delay zero
    	if( Skip && ! game.IsTrialMode && state < 2 && inputdelay == 0 )
      	state = 2;
      // check if animation allowed
    	if( allowanimation ) {
      	IMG.StepAnimation();
      	// check for max flickering
      	if( IMG.FCounter == 2 ) {
					if( IMG.Frame == 0 ) {
        		IMG.SetFRate( 5 );
        		this.game.sfx.Play( "neonlight" );
					}
					else if( IMG.Frame == 1 ) {
        		IMG.SetFRate( 20 );
        		game.sfx.StopSounds();
					}
					else if( IMG.Frame == 2 ) {
        		IMG.SetFRate( 6 );
        		game.sfx.Play( "neonlight" );
					}
					else if( IMG.Frame == 3 ) { game.sfx.StopSounds(); }
					else if( IMG.Frame == 4 ) {
        		IMG.SetFRate( 30 );
       	 	game.sfx.Play( "neonlight" );
					}
					else if( IMG.Frame == 5 ) {
        		IMG.SetFRate( 8 );
        		game.sfx.StopSounds();
					}
					else if( IMG.Frame == 6 ) {
        		IMG.SetFRate( 30 );
        		game.sfx.Play( "neonlight" );
					}
				}
				// end animation
				if( IMG.IsAnimationFinished() && state == 1 )
					state ++;
    	}
    	// if state == 0
    	if( state == 0 ) {
      	// if there is still time left
      	if( ticker > 0 ) ticker--;
      	// wait until glow up
      	else if( alpha >= 1f ) {
          // ticker is set to 150, but nothing in this class counts it down in state 1.
          ticker = 150;
        	state ++;
        	allowanimation = true;
      	}
      	// if alpha less than 1
      	else alpha += 0.01f;
    	}
    	// state == 2
    	else if( state == 2 ) {
      	// if alpha still left
      	if( alpha > 0f ) alpha -= 0.01f;
      	// if gone, next
      	else {
        	// The 30-tick black hold before IsDone becomes true.
        	state++; ticker = 30;
      	}
    	}
    	// state == 3
    	else if( state == 3 ) {
					if( ticker > 0 )
						ticker--;
    	}
		}

		// playback-splash/title
		public virtual void Draw() {
			game.DrawSprite( game.texblack, Game1.Canvas, false, Color.Black );
			IMG.Draw( drawpos, Color.White * alpha );
		}

	}
}
