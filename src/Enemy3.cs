/*
 * Runs an enemy ship that enters at the top-right edge, drifts left ever faster and fires vertical
 * shots on a timer. The constructor picks sprite and shot pattern from dir. Update returns early
 * while the base delay lasts; after that it moves the ship, counts shotdelay down and, at zero,
 * fires and reloads the timer from the bullet's cooldown.
 */
#region Using Statements
using System; using System.Collections.Generic;
using Microsoft.Xna.Framework;
#endregion
namespace _10SoS {
    public class Enemy3 : Ship {
        int shotdelay, shotdir;
        public Enemy3(Game1 g, int dir, int ShotDelay) : base(g) {
            // A dir of 0 picks the b sprites and the two-way shot; HattrProper picks the other
            // art.
            if(dir==0) {
                if(g.pc.HattrProper) IMG.SetSprite("ships\\enemy3properb");
                else IMG.SetSprite("ships\\enemy3b");
            } else {
                if(g.pc.HattrProper) IMG.SetSprite("ships\\enemy3proper");
                else IMG.SetSprite("ships\\enemy3");
            }
            IMG.Width = 160; IMG.SimpleInitialize();
            IMG.FRate = 4;
            pos = new Vector2(Game1.WIDTH,0);
            hp = game.Easy ? 3f : 5.5f; //Health
            velocity = new Vector2(-3,0);
            state = 0; //Intro
            score = 18; confetti = 16;
            shotdelay = ShotDelay; shotdir = dir;
            scouterpos = new Vector2(20,2);
        }
        //Get collision rectangle
        public override Rectangle gHitbox() {
            // The box is 4 pixels narrower and 28 shorter than the sprite: 2 off each side, 14 off
            // top and bottom.
            return new Rectangle(Game1.RoundFloat(pos.X+2), Game1.RoundFloat(pos.Y+14), IMG.Width-4, IMG.Height-28);
        }
        public override void Update() {
            base.Update(); if(delay>0) return;
            IMG.StepAnimation();
            // Leftward speed grows by 0.03 each frame, so after 100 frames velocity.X is -6.
            pos += velocity; velocity.X-=.03f;
            if(shotdelay>0) shotdelay--;
            // While HattrShark is set, the timer stays at zero, so the ship fires on the first
            // frame after the flag clears.
            if(shotdelay==0 && !game.pc.HattrShark) {
                Bullet b = new Bullet(game, 3, true, pos + new Vector2(76,16));
                if(shotdir==0) { //Upshot, and Down shots.
                    b.SetDirection(new Vector2(0, -0.85f));
                    game.sfx.Play("lazor");
                    shotdelay = b.cooldown;
                    stage.AddBullet(b, false); //No big sfx
                    b = new Bullet(game, 3, true,  pos + new Vector2(76,16));
                    b.SetDirection(new Vector2(0, 0.85f));
                    game.sfx.Play("lazor");
                    shotdelay = b.cooldown;
                    stage.AddBullet(b, false); //No big sfx
                } else { //Just shoot up-only or down-only.
                    b.SetDirection(new Vector2(0, shotdir));
                    game.sfx.Play("lazor");
                    shotdelay = b.cooldown;
                    stage.AddBullet(b, false); //No big sfx
                }
            }
        }
    }
}
