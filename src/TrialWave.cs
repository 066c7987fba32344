/*
 * Plays the end-of-trial sequence as a ModeShoot stage driven by a numbered state. Mode 1 closes a
 * transition, ends the round, and reopens on a Boss1 ship and the player shifted apart. It then
 * runs 182 ticks that slow down near the end, fades to black, and fades back onto a purchase
 * screen with smoke. Mode 2 starts at state 6, which reopens directly onto the same screen. Both
 * finish once SHOOT or BACK is pressed at the end, and Smoke defines one rising, fading particle.
 */
namespace _10SoS
{
    using System;
    using System.Diagnostics;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class TrialWave : ModeShoot
    {

        private bool isdone;

        private int state;

        private int ticker;

        private int updaterate;

        private int updatedelay;

        private int browserdelay;

        private float alpha;

        private Transition transition;

        private CigarSmoke cigareffects;

        Texture2D buy;
        Rectangle buyrect;

        public TrialWave(Game1 g, int mode)
            : base(g, g.pc, 8, false, 0)
        {
            this.isdone = false;
            this.ticker = 0;
            this.browserdelay = 0;
            this.updaterate = 0;
            this.updatedelay = 0;

            if (mode == 1)  //mid-wave
            {
                this.state = 0;

                // The ship is moved 20 pixels right and the player 30 pixels left of its reset
                // position.
                this.ships.Add(new Boss1(this.game, 60));
                this.ships[0].SetStage(this);
                this.ships[0].Position += new Vector2(20f, 0);
                
                this.game.pc.ResetPosition();
                this.pc.Position -= new Vector2(30f, 0);

                this.transition = new Transition(this.game);
                this.transition.Close();

                this.cigareffects = new CigarSmoke(game, 166, 196, 200);
                // The banner is drawn only in states 4 and 5, which mode 2 never reaches, so only
                // mode 1 loads it.
                buy = game.tm.GetTexture("title\\buy");
                buyrect = new Rectangle(106, 142, 426, 74);
            }
            else if (mode == 2)  //during boss

            {
                this.state = 6;

                this.transition = new Transition(this.game);
                this.transition.Close();

                this.cigareffects = new CigarSmoke(game, 166, 196, 200);
            }
        }

        public override bool IsDone()
        {
            return this.isdone;
        }

        public void Update()
        {
            if (this.isdone)
                return;

            if (this.browserdelay > 0)
                this.browserdelay--;

            if (this.state == 0)
            {
                this.transition.Update(false);

                // Once the screen is fully covered, the round ends and the background is replaced
                // behind it before the transition reopens.
                if (this.transition.WaitingForInput)
                {
                    this.state++;
                    this.EndRound();
                    this.game.bg.New(9, false, 1);
                    this.transition.Open();
                }
            }
            else if (this.state == 1)
            {
                this.transition.Update(false);

                if (this.transition.IsIdle)
                    state++;
            }
            else if (this.state == 2)
            {
                // Each tick is followed by updaterate idle frames. updaterate rises to 1, 2 and 3
                // at ticks 135, 155 and 170, so the last ticks run at a quarter of full speed
                // until tick 182 moves on.
                if (this.updatedelay > 0)
                {
                    this.updatedelay--;
                }
                else
                {
                    this.ticker++;

                    this.game.pc.Intro();

                    for (int i = ships.Count - 1; i >= 0; i--)
                    {
                        ships[i].Update();
                        if (ships[i].IsDone())
                            ships.RemoveAt(i);
                    }

                    if (this.ticker == 135)
                        this.updaterate++;
                    if (this.ticker == 155)
                        this.updaterate++;
                    if (this.ticker == 170)
                        this.updaterate++;

                    if (this.ticker == 182)
                    {
                        this.state++;
                    }
                    else
                        this.updatedelay = this.updaterate;
                } 
            }
            else if(state == 3)
            {
                // Fades to black by 0.01 per frame. Once fully black, it holds 90 frames before
                // moving on.
                this.alpha = Math.Min(1f, this.alpha + 0.01f);
                if (this.updatedelay > 0)
                {
                    this.updatedelay--;
                    if (this.updatedelay == 0)
                        state++;
                }
                else if (alpha == 1f)
                    this.updatedelay = 90;
            }
            else if(this.state == 4)
            {
                // Fading out reveals the end screen, which Draw shows in states 4 and 5.
                this.alpha = Math.Max(0f, this.alpha - 0.015f);
                if (this.alpha == 0f)
                    state++;

                this.cigareffects.Update();
            }
            else if(this.state == 5)
            {
                // While the banner is showing, SHOOT or BACK only shortens it to its 10-frame
                // fade-out. The stage finishes only on a press after the banner is gone.
                if (game.KeyPress(Game1.BTN.SHOOT) || game.KeyPress(Game1.BTN.BACK))
                {
                    if (browserdelay > 10)
                        browserdelay = 10;
                    else if (browserdelay == 0)
                        isdone = true;
                }

                else if (this.game.KeyPress(Game1.BTN.SUPER) && this.browserdelay == 0)
                {
                    // Opens the purchase page and shows the banner for 240 frames.
                    this.browserdelay = 240;
                    Process.Start(new ProcessStartInfo("http://store.example/game") { UseShellExecute = true });
                }

                this.cigareffects.Update();
            }
            else if(state == 6)
            {
                this.transition.Update(false);

                if (this.transition.WaitingForInput)
                {
                    this.state++;
                    this.EndRound();
                    this.game.bg.New(9, false, 1);
                    this.transition.Open();
                }
            }
            else if(state == 7)
            {
                this.transition.Update(false);

                if (this.transition.IsIdle)
                    state++;
            }
            else if (state == 8)
            {
                if (game.KeyPress(Game1.BTN.SHOOT) || game.KeyPress(Game1.BTN.BACK))
                    isdone = true;

                this.cigareffects.Update();
            }
        }

        public override void Draw()
        {
            // The stage itself is drawn only until the screen has gone black.
            if (this.state < 4)
                base.Draw();

            if (this.state > 6)
            {
                this.game.DrawSprite(this.game.tm.GetTexture("title\\trial-end"), Game1.Canvas, false, Color.White);
                this.cigareffects.Draw();
            }

            // The transition is drawn only in the states that animate it.
            if(this.state < 2 || state == 6 || state == 7)
                this.transition.Draw();

            if (this.state == 4 || this.state == 5)
            {
                this.game.DrawSprite(this.game.tm.GetTexture("title\\trial-end"), Game1.Canvas, false, Color.White);
                this.cigareffects.Draw();
                
                if(browserdelay > 0)
                {
                    // The banner fades in over its first 10 frames, holds, then fades out over its
                    // last 10. For example, browserdelay 235 or 5 gives alpha 0.5.
                    float a;
                    if (browserdelay > 230)
                        a= (240 - browserdelay) / 10f;
                    else if (browserdelay > 10)
                        a= 1f;
                    else
                        a= browserdelay / 10f;

                    game.DrawSprite(buy, buyrect, false, Color.White * a);
                }
            }

            // The black fade is drawn last so it covers everything else.
            if (this.alpha != 0f)
                this.game.DrawSprite(this.game.texblack, Game1.Canvas, false, Color.Black * this.alpha);
        }
    }

    /// <summary>
    /// One grey square particle that rises one pixel per Update, moves toward targetX by xvel per
    /// Update, and fades after a delay.
    /// </summary>
    public class Smoke
    {
        private Game1 game;

        private int duration;

        private int sizeX;
        private int sizeY;

        private int targetX;

        private float x;
        private float y;
        private float xvel;

        private Color clr;

        public Smoke(Game1 g, int x1, int y1)
        {
            this.game = g;
            this.x = x1;
            this.y = y1;

            this.clr = new Color(100, 100, 100, 160);
            this.sizeX = 2;
            this.sizeY = 2;

            // Its target is its own x and xvel is 0, so it never drifts. duration starts at 0, so
            // fading begins on the 46th Update.
            this.targetX = Game1.RoundFloat(x);
            this.xvel = 0f;
        }

        public Smoke(Game1 g, int x1, int y1, int SizeX, int SizeY, int target, int Duration, float xvelocity)
        {
            this.game = g;
            this.x = x1;
            this.y = y1;

            this.clr = new Color(100, 100, 100, 160);
            this.sizeX = SizeX;
            this.sizeY = SizeY;

            this.targetX = target;
            // Storing 45 minus Duration makes fading begin after Duration updates. For example,
            // Duration 30 stores 15, and the fade starts on the 31st Update.
            this.duration = 45 - Duration;
            this.xvel = xvelocity;
        }

        public bool IsDone
        {
            get
            {
                // Done once it has risen above the top edge or become nearly transparent.
                return y < -1 || clr.A < 2;
            }
        }

        public void EndMe()
        {
            // Setting y to -2 makes IsDone true at once.
            this.y = -2;
        }

        public void Update()
        {
            y--;

            if (x < targetX)
                x = Math.Min(targetX, x + xvel);
            else if (x > targetX)
                x = Math.Max(targetX, x - xvel);

            duration++;

            // Scales all four channels, so alpha shrinks geometrically until IsDone turns true.
            if (duration > 45 && clr.A > 1)
                clr *= 0.9f;
        }

        public void Draw(float alph)
        {
            game.DrawSprite(game.texblack, new Rectangle(Game1.RoundFloat(x), Game1.RoundFloat(y), sizeX, sizeY), false, clr * alph);
        }
        
        public void Draw()
        {
            game.DrawSprite(game.texblack, new Rectangle(Game1.RoundFloat(x), Game1.RoundFloat(y), sizeX, sizeY), false, clr);
        }
    }
}
