/*
 * A basic enemy that enters at the top right edge with a given velocity and bounces off the top
 * and bottom screen edges, with a 10-pixel margin. Its hp, speed and score scale with the level.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace _10SoS {
    public class Enemy4 : Ship {

        public Enemy4 ( Game1 g, Vector2 newvel ) : base ( g ) {
            IMG.SetSprite ( "ships\\enemy4" );
            IMG.Width = 86;
            IMG.SimpleInitialize ();
            IMG.FRate = 3;
            pos = new Vector2 ( Game1.WIDTH, 0 );
            hp = game.Easy ? 2 : 4.5f;
            hpm = hp;
            velocity = newvel;
            score = 20;
            confetti = 20;
            scouterpos = new Vector2 ( 32, 14 );
        }

        /// <summary>
        /// Level is capped at 30. At level 30, hp grows by 15%, velocity is multiplied by 2.01, and
        /// score becomes 20 x 3.9 = 78.
        /// </summary>
        public override void SetLevel ( int level ) {
            level = Math.Min ( 30, level );                  // 30 max
            hp *= (1 + 0.005f * level);
            velocity = Vector2.Multiply ( velocity, 0.96f + 0.035f * level );    // ~2 max speed
            score = (int)(score * (0.9f + 0.1f * level));
            hpm = hp;
        }

        public override void Update () {
            base.Update ();
            if (delay > 0) return;
            IMG.StepAnimation ();
            pos += velocity;
            // Reverses only when still heading toward the edge it has crossed, so it cannot flip
            // back and forth while inside the margin.
            if ((pos.Y < -10 && velocity.Y < 0)
              || (pos.Y + IMG.Height + 10 > Game1.HEIGHT && velocity.Y > 0))
                velocity.Y *= -1;
        }
        
    }
}
