/*
 * Models one projectile. The constructor sets sprite, speed, cooldown and damage from an integer
 * type ID, and for some types also the starting velocity and a lifetime. Update moves the bullet
 * each frame and applies per-type behaviour: gravity for the cannonball, damage falloff for the
 * shotgun, and a trail of bubbles for type 11. Strikes, called for a hit, decides by type whether
 * the bullet ends, weakens or falls away, and feeds achievement counters. A bullet ends through
 * done, which is set on a hit, on timer expiry or far off screen. Type 11 adds effects to the
 * stage, so SetStage must come before it updates.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace _10SoS
{
    public class Bullet
    {
        protected Game1 game;
        public AniManager IMG;
        protected Vector2 pos;
        protected Vector2 velocity;
        protected float dmg;
        protected float speed; 
        protected ModeShoot stage;
        /// <summary>
        /// Set per type; some values are written as shifts, so 16&gt;&gt;1 is 8 and 90&gt;&gt;1 is
        /// 45. Types 8, 9 and 10 leave it at 0.
        /// </summary>
        public int cooldown;
        public int BID;
        public bool done;
        public bool falling;
        public bool flicker;
        /// <summary>
        /// -1 means no lifetime limit. A positive value counts down to removal: 12 for the shotgun
        /// blank and 45 for a falling cannonball.
        /// </summary>
        private int timer;
        /// <summary>
        /// Frames until the next bubble for type 11. It starts at a random 8 to 13, since
        /// Random.Next excludes its upper bound.
        /// </summary>
        private int ticker;

        public Bullet(Game1 g, int id, bool flip, Vector2 position)
        {
            game = g;
            IMG = new AniManager(game);
            dmg = 1.0f;
            BID = id;
            // Update counts down only a positive timer, so -1 turns the countdown off.
            timer = -1;
            // Types 2, 3, 8, 9, 10 and 11 get no velocity here and stay still until SetDirection
            // or the Velocity setter gives them one. SetDirection scales by speed, which type 11
            // never sets, so only the Velocity setter moves a type 11 bullet.
            if (BID == 1)
            {
                IMG.SetSprite("bullets\\bul1");
                IMG.Width = 16;
                IMG.SimpleInitialize();
                IMG.Flip = flip;
                speed = 18;
                velocity = new Vector2(flip?-speed:speed, 0.0f);
                cooldown = 16>>1;
            }
            else if (id == 2)
            {
                IMG.SetSprite("bullets\\egg");
                IMG.Width = 22;
                IMG.SimpleInitialize();
                speed = 4;
                cooldown = 110;
            }
            else if (id == 3)
            {
                IMG.SetSprite("bullets\\beam");
                IMG.Width = 8;
                IMG.SimpleInitialize();
                speed = 6;
                cooldown = 90>>1;
            }
            else if (id == 4)
            {
                IMG.SetSprite("bullets\\laser");
                IMG.Width = 40;
                IMG.SimpleInitialize();
                speed = 24;
                cooldown = 4;
                // Strikes takes 0.0045 off per hit down to a floor of 0.0215: 0.1125-21*0.0045 is
                // 0.018, so the floor applies from the 21st hit on.
                dmg = 0.1125f;
                velocity = new Vector2(flip ? -speed : speed, 0.0f);
            }
            else if (id == 5)
            {
                IMG.SetSprite("bullets\\cannonball");
                IMG.Width = 32;
                IMG.SimpleInitialize();
                speed = 10;
                cooldown = 70>>1;
                dmg = 3.5f;
                // Update adds 0.3 to the vertical speed each frame, so the upward -3 reaches zero
                // after 10 frames and the ball arcs down.
                velocity = new Vector2(flip ? -speed : speed, -3.0f);
            }
            else if (id == 6)
            {
                IMG.SetSprite("bullets\\pbullet2");
                IMG.Width = 32;
                IMG.SimpleInitialize();
                speed = 12;
                cooldown = 24>>1;
                dmg = 1.65f;
                velocity = new Vector2(flip ? -speed : speed, 0.0f);
            }
            else if (id == 7)
            {
                IMG.SetSprite("bullets\\shotgunblank");
                IMG.Width = 16;
                IMG.SimpleInitialize();
                IMG.Flip = flip;
                speed = 16;
                velocity = new Vector2(flip ? -speed : speed, 0.0f);
                cooldown = 33;
                // Update subtracts 0.05 per frame over the 12-frame life, so damage drops from 1.0
                // to 0.4 by the frame the blank ends.
                timer = 12;
            }
            else if (id == 8)
            {
                IMG.SetSprite("bullets\\fireball");
                IMG.Width = 64;
                IMG.SimpleInitialize();
                IMG.FRate = 3;
                speed = 6;
            }
            else if (id == 9)
            {
                IMG.SetSprite("bullets\\ink");
                IMG.Width = 64;
                IMG.SimpleInitialize();
                IMG.FRate = 6;
                speed = 3;
            }
            else if (id == 10)
            {
                IMG.SetSprite("bullets\\kraken-shot");
                IMG.Width = 24;
                IMG.SimpleInitialize();
                IMG.FRate = 4;
                speed = 5;
            }
            else if (id == 11)
            {
                IMG.SetSprite("bullets\\meow-missile");
                IMG.Width = 30;
                IMG.SimpleInitialize();
                cooldown = 60;
                ticker = game.rand.Next(8, 14);
            }
            pos = position;
            done = false;
            falling = false;
        }

        /// <summary>
        /// Only types 1, 4, 5 and 6 get a "pk" sprite; width and other settings stay as the
        /// constructor set them, and other IDs are ignored.
        /// </summary>
        public void MakeBall(int bulletID)
        {
            if (bulletID == 1)
                IMG.SetSprite("bullets\\bul1pk");
            else if (bulletID == 4)
                IMG.SetSprite("bullets\\laserpk");
            else if (bulletID == 5)
                IMG.SetSprite("bullets\\cannonballpk");
            else if (bulletID == 6)
                IMG.SetSprite("bullets\\pbullet2pk");
        }

        /// <summary>
        /// A laser survives hits with reduced damage. A cannonball that destroys its target keeps
        /// flying and counts toward bowling. A cannonball that does not destroy its target stops
        /// hitting, drifts back with velocity (-1.5, -3) whatever its facing, and flickers for 45
        /// frames. Every other type ends at once.
        /// </summary>
        public void Strikes(bool targetdestroyed)
        {
            if (BID == 4)//laser, loses some damage after each collision
                dmg = Math.Max(0.0215f,dmg - 0.0045f);
            else if (BID == 5)//cannonball, flies past and falls off screen
            {
                if (targetdestroyed)
                    game.achievements.TallyBowling();
                else
                {
                    falling = true;
                    flicker = false;
                    timer = 45;
                    velocity = new Vector2(-1.5f, -3.0f);
                }
            }
            else
                done = true;
            // This check sits outside the else chain, so a type 6 bullet both ends and tallies a
            // kill.
            if (BID == 6)//Sharpsnot
                if (targetdestroyed)
                    game.achievements.TallySnot();
        }

        public float Damage
        {
            get { return dmg; }
            // The setter multiplies rather than replaces: assigning 2 to a fresh cannonball gives
            // 3.5*2=7.0.
            set { dmg *= value; }
        }

        public void SetStage(ModeShoot s) { stage = s; }
        public virtual bool IsDone() { return done; }
        /// <summary>
        /// Falling cannonballs pass through targets.
        /// </summary>
        public bool CanHit { get { return !falling; } }
        public Vector2 Velocity
        {
            get { return velocity; }
            set { velocity = value; }
        }
        public Vector2 Position
        {
            get { return pos; }
            set { pos = value; }
        }
        /// <summary>
        /// A direction of length 1 moves the bullet speed pixels per frame.
        /// </summary>
        public void SetDirection(Vector2 shotangle) { velocity = Vector2.Multiply(shotangle, speed); }

        /// <summary>
        /// Type 8 uses a fixed 36x28 box inside its 64-wide sprite. Type 10 shrinks its box by 4
        /// pixels on each side.
        /// </summary>
        public Rectangle gHitbox()
        {
            if (BID == 8)
                return new Rectangle(Game1.RoundFloat(pos.X + 4), Game1.RoundFloat(pos.Y + 2), 36, 28);
            else if (BID == 10)
                return new Rectangle(Game1.RoundFloat(pos.X + 4), Game1.RoundFloat(pos.Y + 4), IMG.Width - 8, IMG.Height - 8);
            else
                return new Rectangle(Game1.RoundFloat(pos.X), Game1.RoundFloat(pos.Y), IMG.Width, IMG.Height);
        }

        /// <summary>
        /// The 100-pixel margin lets bullets travel well past the screen edge before removal.
        /// </summary>
        public bool OOB() 
        { 
            return pos.X + IMG.Width < -100 || pos.X - 100 > Game1.WIDTH 
                || pos.Y + IMG.Height < -100 || pos.Y - 100 > Game1.HEIGHT; 
        }

        public virtual void Update()
        {
            if (done)
                return;
            pos += velocity;
            IMG.StepAnimation();
            // Bullets with a running timer skip the off-screen check until the timer ends them. A
            // type 6 shot ending either way without a kill breaks the Sharpsnot streak.
            if (timer > 0)
            {
                timer--;
                if (timer == 0)
                {
                    done = true;
                    if (BID == 6)
                        game.achievements.ResetSnot();
                }
            }
            else if (OOB())
            {
                done = true;
                if (BID == 6)
                    game.achievements.ResetSnot();
            }
            // These per-type steps still run on the frame done is set.
            if (BID == 5)//gravity for cannonball
            {
                velocity.Y += 0.3f;
                if (falling)
                    flicker = !flicker;
            }
            else if (BID == 7)//shotgun
                dmg -= 0.05f;
            else if (BID == 11)//meow missile, vertical velocity decays to zero while X velocity slowly decreases
            {
                // Vertical speed shrinks 4.5% per frame and snaps to 0 below 0.25; X slows by
                // 0.015 only while Y is moving. For example, a Y of 2.0 needs about 45 frames,
                // since 2*0.955^45 is just under 0.25.
                if (velocity.Y!=0)
                {
                    velocity.Y *= 0.955f;
                    velocity.X -= 0.015f;
                    if (Math.Abs(velocity.Y) < 0.25f)
                        velocity.Y = 0;
                }
                if (ticker > 0)
                    ticker--;
                else
                {
                    // After the first bubble one is emitted every 6 frames (ticker 5 down to 0,
                    // then emit). Each bubble starts 26 right and 4 up, drifting upward at a
                    // quarter of the missile's X speed.
                    ticker = 5;
                    stage.AddImage(new ImageEffect(game, 8, pos + new Vector2(26, -4), new Vector2(velocity.X / 4, -1f), 1.0f));
                }
            }
        }

        public virtual void Draw()
        {
            // flicker toggles each frame while falling, so a falling cannonball shows every other
            // frame; bg.Flashing draws it black.
            if (!flicker)
                IMG.Draw(pos, game.bg.Flashing ? Color.Black : Color.White);
        }
    }
}
