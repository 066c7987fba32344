/*
 * Runs a boss round on top of the shooting mode. During an intro countdown a warning banner and
 * health bar slide in, and the boss chosen by game.NextBoss spawns when the countdown hits zero.
 * The round then ends through the boss dying, the player dying, or a 9.6 second time limit running
 * out. The three boss HP values are kept here and reported through game.SetBossHPs when a boss is
 * beaten or escapes. The bar's vertical offset is driven by bardir.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace _10SoS
{
    public class ModeBoss : ModeShoot
    {
        /// <summary>
        /// Remaining HP of each of the three bosses; only the entry at chosenboss is changed here.
        /// </summary>
        private float[] HP;
        private float barvelocity;
        /// <summary>
        /// Vertical offset added to the skull, bar and health positions: -128 is hidden and 0 is in
        /// place.
        /// </summary>
        private float baroffset;
        /// <summary>
        /// Displayed HP, which trails the boss's real HP so the bar drains smoothly.
        /// </summary>
        private float hptarget;

        private int chosenboss;
        /// <summary>
        /// 0 is still, 1 slides in, -1 slides out, and 3 falls after a defeat.
        /// </summary>
        private int bardir;

        private Texture2D bar;
        private Texture2D health;
        private AniManager skull;
        private AniManager warningtext;
        private AniManager warningstrips;

        private Vector2 skullpos;
        private Vector2 barpos;
        private Vector2 healthpos;

        public ModeBoss(Game1 g, Player p, int round, bool newbg, float bossHP1, float bossHP2, float bossHP3)
            : base(g, p, round, newbg, 0)
        {
            HP = new float[3];
            HP[0] = bossHP1;
            HP[1] = bossHP2;
            HP[2] = bossHP3;

            // NextBoss is treated as 1-based: a value of 1 selects HP[0] and Boss1.
            chosenboss = game.NextBoss-1;

            // Centers the WARNING text horizontally from its measured width in font 5.
            this.wavestrpos = (Game1.WIDTH - game.GetFont(5).MeasureString("WARNING!").X) / 2f;
            this.skull = new AniManager(game);
            this.skull.SetSprite("effects\\boss-skull");
            this.skull.Width = 54;
            this.skull.SimpleInitialize();
            this.bar = game.tm.GetTexture("effects\\boss-bar");
            this.health = game.tm.GetTexture("effects\\boss-health");
            this.skullpos = new Vector2(34, 18);
            this.barpos = new Vector2(88, 24);
            this.healthpos = new Vector2(90, 32);
            this.baroffset = -128;

            // The first character of the upgrade text is capitalized further down; an empty string
            // fails at index 0.
            char firstin = game.waveupgrade[0];

            // The strips use 4 rows and one 10-frame pose, and the text uses 5 rows and 15 frames,
            // so frames past the first row wrap onto later rows.
            this.warningstrips = new AniManager(game, 4);
            this.warningstrips.SetSprite("effects\\wave-strips");
            this.warningstrips.Width = 640;
            this.warningstrips.SetPoses(new short[] { 10 });
            this.warningstrips.Initialize();
            this.warningstrips.FRate = 4;
            this.warningtext = new AniManager(game, 5);
            this.warningtext.SetSprite("effects\\wave-warning");
            this.warningtext.Width = 544;
            this.warningtext.SetPoses(new short[] { 15 });
            this.warningtext.Initialize();
            this.warningtext.FRate = 5;
            if (Char.IsLetter(firstin))
            {
                game.waveupgrade = game.waveupgrade.Remove(0, 1);
                game.waveupgrade = game.waveupgrade.Insert(0, Char.ToUpper(firstin).ToString());
            }
        }

        #region Boss Functions
        /// <summary>
        /// Clears bullets, records the chosen boss at 0 HP and reports all three values. It then
        /// starts the bar falling: with velocity -5 and 0.35 added per update, the bar rises for 15
        /// updates before it drops.
        /// </summary>
        public void BossDefeated()
        {
            ClearBullets(true);
            this.bardir = 3;
            this.barvelocity = -5;
            this.waveclear = true;
            this.HP[chosenboss] = 0;
            game.SetBossHPs(this.HP[0], this.HP[1], this.HP[2]);
            game.sfx.Stop();
        }

        public void BossDeathComplete()
        {
            this.done = true;
        }
        #endregion

        #region Updates and Draws
        /// <summary>
        /// Each update first eases the displayed HP, counts down tickers and moves the bar. Unless
        /// done is set, it then plays the intro or runs the fight, followed by ships, images,
        /// collisions and bullets.
        /// </summary>
        public override void Update(long milliseconds)
        {
            UpdateMask();
            if (this.ships.Count > 0)
            {
                if (this.ships[0].HP != this.hptarget)
                {
                    // Moves 10% of the gap each update and snaps once within 0.3, so going from 0
                    // toward 100 shows 10, 19, 27.1 and so on.
                    if (Math.Abs(this.ships[0].HP - this.hptarget) < 0.3f)
                        this.hptarget = this.ships[0].HP;
                    else
                        this.hptarget += (this.ships[0].HP - this.hptarget) * 0.1f;
                }
            }
            if (this.superticker > 0)
                this.superticker--;
            if (this.boomticker > 0)
                this.boomticker--;
            if (this.bardir == 1)
            {
                // At 2 per update, the bar travels from -128 to 0 in 64 updates.
                this.baroffset += 2;
                if (this.baroffset >= 0)
                {
                    this.baroffset = 0;
                    this.bardir = 0;
                }
            }
            else if (this.bardir == -1)
            {
                this.baroffset -= 2;
                if (this.baroffset <= -128)
                {
                    this.baroffset = -128;
                    this.bardir = 0;
                }
            }
            // Once done is set, only the tickers and bar movement above still run.
            if (this.done)
                return;
            
            if (this.introtimer > 0)
            {
                // The countdown plays sounds at 130 and 20 and starts the bar sliding in at 80.
                if (this.introtimer == 130)
                    game.sfx.Play("waveappear1");
                else if (this.introtimer == 80)
                    this.bardir = 1;
                else if (this.introtimer == 20)
                    game.sfx.Play("waveappear3");

                this.introtimer--;
                
                // The boss spawns on the update the countdown reaches zero; the ship at index 0 is
                // treated as the boss everywhere else in this class.
                if (this.introtimer == 0)
                {
                    game.sfx.PlaySong("bossmusic" + (chosenboss + 1));
                    if (chosenboss == 0)
                        this.ships.Add(new Boss1(game, HP[0]));
                    else if (chosenboss == 1)
                        this.ships.Add(new Boss2(game, HP[1]));
                    else if (chosenboss == 2)
                        this.ships.Add(new Boss3(game, HP[2]));

                    this.ships[0].SetStage(this);
                    this.ships[0].SetBossStage(this);
                    // Starting the displayed HP at 0 makes the bar fill up to the boss's HP.
                    this.hptarget = 0;
                }

                if(this.scorearmpos.X < Game1.WIDTH)
                    this.scorearmpos += new Vector2(4, 0);
                this.pc.Intro();
            }
            else
            {
                // The first update after the intro starts the 9.6 second limit, with 0 marking it
                // as not started.
                if (this.targettime == 0)
                {
                    this.targettime = milliseconds + 9600;
                    this.timestarted = milliseconds;
                }
                #region Post-wave/death updates
                if (this.waveclear)
                {
                    this.pc.Outro();
                    if (this.scorearmpos.X > Game1.WIDTH - this.scorearm.Width)
                        this.scorearmpos -= new Vector2(4, 0);
                    this.scorearm.StepAnimation();
                    // If the boss is still alive after the round is cleared, the round ends once
                    // the player has flown more than 64 pixels past the right edge.
                    if (this.ships.Count > 0 && ships[0].HP > 0 && this.pc.Position.X-64 > Game1.WIDTH)
                        this.done = true;
                }
                else if (!this.died)
                    this.pc.Update();

                if (this.deathtimer > 0)
                    this.deathtimer--;

                if (died && this.deathtimer == 0)
                    this.done = true;
                else if (milliseconds >= targettime && !died && !this.waveclear)
                {
                    ebullets.Clear();
                    HP[chosenboss] = ships[0].HP;
                    game.SetBossHPs(HP[0], HP[1], HP[2]);
                    foreach (Ship s in this.ships)
                        s.Destroy();
                    this.bardir = -1;
                    this.waveclear = true;
                }
#endregion
            }
            // Walks backwards so RemoveAt does not skip the ship after a removed one.
            for (int i = this.ships.Count - 1; i >= 0; i--)
            {
                ships[i].Update();
                ships[i].Collision(this.pc);
                if(ships[i].IsDone())
                    this.ships.RemoveAt(i);
            }
            UpdateImages();

            BulletCollisions();

            #region Bullet and Death Updates... or final boss stupidness
            HandleBullets(this.ebullets);
            HandleBullets(this.pbullets);
            if (!this.died && this.pc.HP <= 0)
                Dead();
            // After a defeat the bar keeps falling until its top passes 100 pixels below the
            // screen; the round then ends once every ship has been removed.
            if (this.bardir == 3 && this.barpos.Y+this.baroffset < Game1.HEIGHT+100)
            {
                baroffset += barvelocity;
                barvelocity += 0.35f;
            }
            else if (this.bardir == 3 && this.ships.Count == 0)
                done = true;
            #endregion
        }

        public void DrawHP()
        {
            this.skull.StepAnimation();
            this.skull.Draw(skullpos + new Vector2(0, baroffset));
            game.DrawSprite(this.bar, this.barpos + new Vector2(0, baroffset), new Rectangle(0, 0, 506, 40), false, Color.White);
            // Health width is the displayed HP as a share of the boss's maximum, times 482 pixels,
            // so 100 of 200 gives 241.
            if(this.ships.Count > 0)
                game.DrawSprite(this.health, this.healthpos + new Vector2(0, baroffset), new Rectangle(0, 0, Game1.RoundFloat((this.hptarget / this.ships[0].HPM) * 482f), 24), false, Color.White);
        }

        public override void DrawWave()
        {
            float newpos;
            // Slides the banner in from the right at 32 pixels per tick while the intro timer is
            // above 110, so 130 starts it 640 pixels right. It holds still from 21 to 110, then
            // slides off left below 21 and reaches -640 at 0.
            if (this.introtimer > 110)
                newpos = 32 * (this.introtimer - 110);
            else if (this.introtimer < 21)
                newpos = -32 * (20-this.introtimer);
            else
                newpos = 0;

            this.warningstrips.Draw(new Vector2(newpos, 110));
            this.warningtext.Draw(new Vector2(this.wavestrpos + newpos, 138));
            // Both animations are stepped inside drawing, so their speed follows draw calls.
            this.warningtext.StepAnimation();
            game.DrawText(3, game.waveupgrade, new Vector2(this.waveuppos+newpos, 222));
            this.warningstrips.Draw(new Vector2(newpos, 250));
            this.warningstrips.StepAnimation();
        }

        public override void Draw()
        {
            // Shown when the round ended with the boss still above 0 HP.
            if (this.waveclear && this.ships.Count > 0 && ships[0].HP > 0)
                game.DrawSprite(game.tm.GetTexture("effects\\got-away"), new Rectangle(58, 25, 526, 32), false, Color.White);
            DrawHP();
            base.Draw();
        }
        #endregion
    }
}
