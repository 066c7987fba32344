/*
 * Defines an enemy that enters from the right edge, speeds up leftward every frame, and on a
 * countdown fires three torpedoes from one point: one straight left and two angled up and down.
 * The countdown starts from the constructor's delay. The body switches to its firing pose ten
 * frames before each volley, and the countdown reloads from the first torpedo's cooldown
 * afterwards. A separate tail animation is stepped and drawn alongside the body.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;

namespace _10SoS
{
    /// <summary>
    /// A fish that flies in from the right and shoots THREE torpedoes at once, in a spread.
    /// </summary>
    public class Enemy5 : Ship
    {
        private int shotdelay, shooting;

        private AniManager tail;
        private Vector2 tailpos;

        public Enemy5(Game1 g, int ShotDelay) : base(g)
        {
            tail = new AniManager(game);
            tail.SetSprite("ships\\enemy5-tail");
            tail.Width = 46;
            tail.SimpleInitialize();
            tail.FRate = 3;
            tailpos = new Vector2(46, 36);

            if (g.pc.HattrProper)
                IMG.SetSprite("ships\\enemy5proper");
            else
                IMG.SetSprite("ships\\enemy5");
            IMG.Width = 54;
            IMG.SetPoses(new short[] { 2, 3 });
            IMG.FRate = 8;
            IMG.Initialize();

            pos = new Vector2(Game1.WIDTH, 0); //offscreen
            if (game.Easy)
                hp = 3;
            else
                hp = 6;
            velocity = new Vector2(-2.5f, 0);
            state = 0;
            score = 24;
            confetti = 16;
            shotdelay = ShotDelay;
            scouterpos = new Vector2(24, 4);
            shooting = 0;
        }

        public override Rectangle gHitbox()
        {
            // Insets the box by 2 pixels on the left and right, 4 at the top and 2 at the bottom.
            return new Rectangle(Game1.RoundFloat(pos.X + 2f), Game1.RoundFloat(pos.Y + 4f), IMG.Width - 4, IMG.Height - 6);
        }

        public override void SetLevel(int level)
        {
            // Shifts the level down by 15 with a floor of 1, e.g. level 20 becomes 5 and any level
            // up to 16 becomes 1.
            base.SetLevel(Math.Max(1, level - 15));
        }

        /// <summary>
        /// Update clock. When the clock runs out, shoot three torpedoes in a spread.
        /// </summary>
        public override void Update()
        {
            base.Update();
            if (delay > 0) return;

            IMG.StepAnimation();
            tail.StepAnimation();

            if (shooting > 0)
            {
                shooting--;
                if (shooting == 0)
                    IMG.SetPose(0);
            }

            pos += velocity;
            velocity.X -= 0.01f; //speed up

            if (shotdelay > 0)
            {
                shotdelay--;
                // The firing pose starts 10 frames before release and lasts 20, so it covers the
                // volley and the 10 frames after it.
                if (shotdelay == 10)
                {
                    shooting = 20;
                    IMG.SetPose(1);
                }
            }
            // While HattrKitty is set, shotdelay stays at zero and no volley is released.
            if (shotdelay == 0 && !game.pc.HattrKitty)
            {
                game.sfx.Play("torpedorelease");
                game.sfx.Play("torpedorelease");

                #region Torpedoes

                Bullet b;
                b = new Bullet(game, 11, true, this.pos + new Vector2(-20, 46));
                b.Velocity = new Vector2(-6f, 0);
                shotdelay = b.cooldown;
                // Next(9) gives 0 to 8 and the loop runs one more time than that, so each torpedo
                // skips 1 to 9 animation steps and the three do not animate in lockstep.
                int a = game.rand.Next(9);
                while (a >= 0)
                {
                    b.IMG.StepAnimation();
                    a--;
                }
                b.SetStage(stage);
                stage.AddBullet(b, false);

                b = new Bullet(game, 11, true, this.pos + new Vector2(-20, 46));
                b.Velocity = new Vector2(-5f, -4.65f);
                a = game.rand.Next(9);
                while (a >= 0)
                {
                    b.IMG.StepAnimation();
                    a--;
                }
                b.SetStage(stage);
                stage.AddBullet(b, false);

                b = new Bullet(game, 11, true, this.pos + new Vector2(-20, 46));
                b.Velocity = new Vector2(-5f, 4.65f);
                b.SetStage(stage);
                a = game.rand.Next(9);
                while (a >= 0)
                {
                    b.IMG.StepAnimation();
                    a--;
                }
                stage.AddBullet(b, false);

                #endregion
            }
        }

        public override void Draw()
        {
            if (hp > 0)
            {
                // The tail is drawn before base.Draw so the body covers it; it turns black while
                // the background flashes and red while flash is nonzero.
                if (game.bg.Flashing)
                    tail.Draw(pos + tailpos, Color.Black);
                else
                    tail.Draw(pos + tailpos, flash == 0 ? Color.White : Color.Red);
                base.Draw();
            }
        }
    }
}
