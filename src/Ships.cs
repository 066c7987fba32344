/*
 * Runs the side-scrolling shooting rounds. Ship is the base enemy, with health, level scaling, a
 * hit flash, confetti on death and an optional health bar. Enemy1 is a weaving enemy built on
 * Ship, and ModeShoot owns one round's ships, bullets and image effects. Each frame,
 * ModeShoot.Update plays a 130-frame intro, then spawns waves from GenerateWave on a millisecond
 * clock until the round time runs out, clears the field, and ends when the player flies off the
 * right edge or the death timer runs down. Ships need their stage from SetStage before SetLevel or
 * any instance confetti call, because both read it.
 */
using System.Collections.Generic;
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace _10SoS
{
    /// <summary>
    /// Base enemy. Subclass constructors set the sprite, hp, velocity and scouterpos, then the
    /// stage calls SetStage, SetYPosition, SetDelay and SetLevel. Damage and both Collision
    /// overloads end a ship through Destroy, which zeroes hp so IsDone reports it.
    /// </summary>
    public class Ship
    {
        protected Game1 game;
        protected AniManager IMG;

        protected Vector2 pos;
        protected Vector2 velocity;
        /// <summary>
        /// Offset of the health-bar overlay from pos; an X of -999 turns the overlay off in Draw.
        /// </summary>
        protected Vector2 scouterpos;

        protected float hp;
        /// <summary>
        /// Maximum hp, fixed by SetLevel; Draw divides hp by it to size the health bar.
        /// </summary>
        protected float hpm;
        protected int state;
        /// <summary>
        /// Frames of red tint left after a hit; Damage sets it to 3 and Update counts it down.
        /// </summary>
        protected int flash;
        /// <summary>
        /// Frames before the ship starts acting. While it is above zero, Destroy spawns no confetti
        /// and Enemy1 neither moves nor animates.
        /// </summary>
        protected int delay;
        /// <summary>
        /// Points added on a kill; a value of zero or below awards nothing and counts no kill.
        /// </summary>
        protected int score;
        /// <summary>
        /// Destroy spawns this many pieces plus one, because its loop bound is inclusive.
        /// </summary>
        protected int confetti;
        protected ModeShoot stage;
        /// <summary>
        /// Source rectangle of the 80 by 42 scouter texture drawn behind the health bar.
        /// </summary>
        Rectangle scoutrect;

        public Ship(Game1 g)
        {
            game = g;
            IMG = new AniManager(game);
            score = 10;
            confetti = 8;
            scoutrect = new Rectangle(0, 0, 80, 42);
        }

        public float HP
        {
            get { return hp; }
        }

        public float HPM
        {
            get { return hpm; }
        }

        public void SetStage(ModeShoot s)
        {
            stage = s;
        }

        public virtual void SetBossStage(ModeBoss bs)
        {
            
        }

        /// <summary>
        /// Scales hp and score by level, with level capped at 30, then stores the scaled hp as the
        /// maximum. Each call multiplies again, so it runs once, after the constructor sets hp. At
        /// level 10, hp grows by 1.05 and score by 1.95, so the base score of 10 becomes 19 after
        /// int truncation.
        /// </summary>
        public virtual void SetLevel(int level)
        {
            level = Math.Min(30, level);

            float r = 0.95f + 0.01f * level;
            hp *= r;
            r = 0.95f + 0.1f * level;
            score = (int)(score * r);

            // Taken after scaling so the health bar starts full.
            hpm = hp;
        }

        public void SetDelay(int amount)
        {
            delay = amount;
        }

        /// <summary>
        /// Chooses image 2 when HattrWizard is set, 6 when HattrGangsta is set, and 1 otherwise,
        /// then spawns one piece on the stage.
        /// </summary>
        public void CreateConfetti(Vector2 targetpos, bool infront)
        {
            int imgid = 0;
            if (game.pc.HattrWizard)
                imgid = 2;
            else if (game.pc.HattrGangsta)
                imgid = 6;
            else
                imgid = 1;
            CreateConfetti(targetpos, imgid, infront);
        }

        /// <summary>
        /// Static variant for callers without a ship. It spawns at targetpos as given, with no
        /// centering, and adds the piece to the game rather than to a stage.
        /// </summary>
        public static void CreateConfetti(Game1 game, Vector2 targetpos)
        {
            int imgid = 0;
            if (game.pc.HattrWizard)
                imgid = 2;
            else if (game.pc.HattrGangsta)
                imgid = 6;
            else
                imgid = 1;

            // randangle is drawn from -6 to 6, then scaled by a factor from 0.7 to 1.3; it becomes
            // the X part of the velocity. randx is 6·cos(|randangle|), scaled the same way with a
            // random sign, and becomes the Y part. For example, randangle 0 gives randx 6 times
            // the factor.
            float randangle = 12 * (float)game.rand.NextDouble();
            randangle -= 6;
            randangle *= 0.7f + (float)game.rand.NextDouble() * 0.6f;
            float randx = 6 * (float)Math.Cos(Math.Abs(randangle));
            randx *= 0.7f + (float)game.rand.NextDouble() * 0.6f;
            if (game.rand.Next(2) == 1)
                randx *= -1;
            // The third argument is a random value from 0.9 to 0.96 and the last is a random
            // integer from 20 to 49.
            ImageEffect i = new ImageEffect(game, imgid, targetpos,
                new Vector2(randangle, randx), 0.9f + (float)game.rand.NextDouble() * 0.06f, 20 + game.rand.Next(30));
            Color c;
            // Images 3 and 6 stay white. Other images draw one of 11 tints, and roll 10 falls to
            // the default, red.
            if (imgid == 3)
                c = Color.White;
            else if (imgid == 6)
                c = Color.White;
            else switch (game.rand.Next(11))
            {
                case 0: c = Color.White; break;
                case 1: c = Color.Yellow; break;
                case 2: c = Color.Orange; break;
                case 3: c = Color.Green; break;
                case 4: c = Color.Blue; break;
                case 5: c = Color.SkyBlue; break;
                case 6: c = Color.Purple; break;
                case 7: c = Color.Pink; break;
                case 8: c = Color.ForestGreen; break;
                case 9: c = Color.Fuchsia; break;
                default: c = Color.Red; break;
            }
            i.SetColor(c);
            // Random starting frame from 0 to 6.
            i.SetFrame(game.rand.Next(7));
            game.AddImage(i);
        }

        public void CreateConfetti(Vector2 targetpos, int imgid)
        {
            CreateConfetti(targetpos, imgid, false);
        }

        /// <summary>
        /// Uses the same scatter math as the static version, but centers the spawn on the ship by
        /// adding half the sprite size and adds the piece to the stage's back or front list. Image
        /// 3 is added without a tint or frame choice.
        /// </summary>
        public void CreateConfetti(Vector2 targetpos, int imgid, bool infront)
        {
            float randangle = 12 * (float)game.rand.NextDouble();
            randangle -= 6;
            randangle *= 0.7f + (float)game.rand.NextDouble() * 0.6f;
            float randx = 6 * (float)Math.Cos(Math.Abs(randangle));
            randx *= 0.7f + (float)game.rand.NextDouble() * 0.6f;
            if (game.rand.Next(2) == 1)
                randx *= -1;
            // IMG.Width / 2 is integer division, so for a 64-wide sprite the offset is 32.
            ImageEffect i = new ImageEffect(game, imgid, targetpos + new Vector2(IMG.Width / 2, IMG.Height / 2),
                new Vector2(randangle, randx), 0.9f + (float)game.rand.NextDouble() * 0.06f, 20 + game.rand.Next(30));

            if (imgid == 3)
            {
                stage.AddImage(i, infront);
            }
            else
            {
                Color c;
                if (imgid == 6)
                    c = Color.White;
                else switch (game.rand.Next(11))
                    {
                        case 0: c = Color.White; break;
                        case 1: c = Color.Yellow; break;
                        case 2: c = Color.Orange; break;
                        case 3: c = Color.Green; break;
                        case 4: c = Color.Blue; break;
                        case 5: c = Color.SkyBlue; break;
                        case 6: c = Color.Purple; break;
                        case 7: c = Color.Pink; break;
                        case 8: c = Color.ForestGreen; break;
                        case 9: c = Color.Fuchsia; break;
                        default: c = Color.Red; break;
                    }
                i.SetColor(c);
                i.SetFrame(game.rand.Next(7));
                stage.AddImage(i, infront);
            }
        }

        /// <summary>
        /// Zeroing hp first is what IsDone, CanCollide and the hp == 0 check in Collision(Bullet)
        /// rely on. A ship still in its spawn delay disappears with no confetti. By default it
        /// spawns 9 pieces, and 17 with PartyVision.
        /// </summary>
        public virtual void Destroy()
        {
            hp = 0;
            if (delay > 0)
                return;
            int num = 0;
            if (game.pc.PartyVision)
                num = confetti * 2;
            else
                num = confetti;
            for (int i = 0; i <= num; i++)
                CreateConfetti(pos, false);
        }

        /// <summary>
        /// Done when dead or when fully past the left edge with 50 pixels to spare; a 64-wide ship
        /// is done once x is below -114.
        /// </summary>
        public virtual bool IsDone()
        {
            return hp <= 0 || pos.X < -50 - IMG.Width;
        }

        public virtual void Damage(float dmg)
        {
            Damage(dmg, false);
        }

        /// <summary>
        /// Ignores hits on dead ships and on ships still parked at the right spawn edge (x of WIDTH
        /// - 2 or more). A lethal hit calls Destroy, adds score and a kill only when score is
        /// positive, and plays enemydeath1, 2 or 3, since the upper bound of Next is exclusive.
        /// </summary>
        public virtual void Damage(float dmg, bool isboss)
        {
            if (hp <= 0)
                return;
            if (pos.X >= Game1.WIDTH - 2)
                return;
            hp -= dmg;
            flash = 3;
            
            // Overkill leaves hp negative only until Destroy sets it back to exactly 0.
            if (hp <= 0)
            {
                Destroy();
                if (score > 0)
                {
                    game.AddPoints(score);
                    game.AddKill(isboss);
                }
                game.sfx.Play("enemydeath" + game.rand.Next(1, 4));
            }
        }

        public Vector2 Position
        {
            get { return pos; }
            set { pos = value; }
        }

        /// <summary>
        /// Hitbox inset 2 pixels on every side of the sprite, at the rounded position.
        /// </summary>
        public virtual Rectangle gHitbox()
        {
            return new Rectangle(Game1.RoundFloat(pos.X + 2), Game1.RoundFloat(pos.Y + 2), IMG.Width - 4, IMG.Height - 4);
        }

        public void SetYPosition(int val)
        {
            pos.Y = val;
        }

        /// <summary>
        /// Dead ships and ships not yet on screen take no collisions.
        /// </summary>
        public virtual bool CanCollide()
        {
            return pos.X < Game1.WIDTH && hp > 0;
        }

        /// <summary>
        /// Damage runs before Strikes, so Strikes sees hp == 0 exactly when this bullet killed the
        /// ship, because Destroy resets any overshoot to 0.
        /// </summary>
        public virtual void Collision(Bullet b)
        {
            if (!CanCollide())
                return;
            if (b.done)
                return;
            if (!gHitbox().Intersects(b.gHitbox()))
                return;
            Damage(b.Damage);
            b.Strikes(hp == 0);
        }

        /// <summary>
        /// On contact, both sides go through Destroy rather than Damage, so neither awards points,
        /// counts a kill or plays a death sound.
        /// </summary>
        public virtual void Collision(Ship s)
        {
            if (!CanCollide() || !s.CanCollide())
                return;
            if (s.IsDone())
                return;
            if (!gHitbox().Intersects(s.gHitbox()))
                return;
            Destroy();
            s.Destroy();
        }

        /// <summary>
        /// Subclasses call this first, so flash and delay keep ticking even while the subclass
        /// waits out its delay.
        /// </summary>
        public virtual void Update()
        {
            if (flash > 0)
                flash--;
            if (delay > 0)
                delay--;
        }

        /// <summary>
        /// Draws only live ships: a black silhouette during a background flash, otherwise red for
        /// the flash frames. The bar is 42 × hp / hpm pixels wide, so half health gives 21 pixels,
        /// placed 36 right and 10 down inside the scouter frame.
        /// </summary>
        public virtual void Draw()
        {
            if (hp > 0)
            {
                if (game.bg.Flashing)
                    IMG.Draw(pos, Color.Black);
                else IMG.Draw(pos, flash == 0 ? Color.White : Color.Red);

                if (game.pc.HattrScan && scouterpos.X != -999)
                {
                    Rectangle barrect = new Rectangle(Game1.RoundFloat(pos.X + scouterpos.X + 36), Game1.RoundFloat(pos.Y + scouterpos.Y + 10), Game1.RoundFloat((hp / hpm) * 42), 6);
                    game.DrawSprite(game.tm.GetTexture("effects\\scouter"), pos + scouterpos, scoutrect, false, Color.White);
                    game.DrawSprite(game.texblack, barrect, false, Color.Green);
                }
            }
        }
    }

    /*Enemy1
     * Basic line crossing space ship
     */
    public class Enemy1 : Ship
    {
        float waverate;
        float arclimit;

        /// <summary>
        /// Enters at the right edge, x = WIDTH, with y set later by SetYPosition. An initstate of 1
        /// starts moving down and keeps accelerating down; 0 starts moving up. hp is 1 on Easy and
        /// 1.75 otherwise, before SetLevel scales it.
        /// </summary>
        public Enemy1(Game1 g, int initstate, float rate)
            : base(g)
        {
            if (g.pc.HattrProper)
                IMG.SetSprite("ships\\enemy1proper");
            else if (game.pc.Butts)
                IMG.SetSprite("ships\\enemy1b");
            else IMG.SetSprite("ships\\enemy1");
            IMG.Width = 64;
            IMG.SimpleInitialize();
            pos = new Vector2(Game1.WIDTH, 0);
            hp = game.Easy ? 1 : 1.75f;
            velocity = new Vector2(-4.5f, 2 * (initstate == 1 ? 1 : -1));
            state = initstate;
            arclimit = 3.5f;
            waverate = rate;

            scouterpos = new Vector2(16, -18);
        }
        
        /// <summary>
        /// Reads stage.Round, so SetStage must run first. With HattrBowling the arc limit is fixed
        /// at 2.5. Before round 5 it is 3.5; after that it grows by 0.075 per level up to 5.5, so
        /// level 20 gives 5.0. waverate gains 0.01 per level, up to 0.1 from level 10 on.
        /// </summary>
        public override void SetLevel(int level)
        {
            base.SetLevel(level);

            if (game.pc.HattrBowling)
                arclimit = 2.5f;
            else if (stage.Round < 5)
                arclimit = 3.5f;
            else
                arclimit = Math.Min(3.5f + 0.075f * level, 5.5f);
            waverate += 0.01f * Math.Min(level, 10);
        }

        

        /// <summary>
        /// Weaves by pushing vertical velocity by waverate toward -arclimit in state 0 or +arclimit
        /// in state 1, switching state at each bound. Each switch enlarges arclimit by 10% before
        /// round 5 and by 20% after, so the swings widen: 3.5 becomes 3.85, then 4.235. Nothing
        /// moves while delay is positive, so staggered delays string a wave into a line.
        /// </summary>
        public override void Update()
        {
            base.Update();

            if (delay > 0)
                return;
            IMG.StepAnimation();
            if (state == 0)
            {
                velocity.Y -= waverate;
                if (velocity.Y <= -arclimit)
                {
                    state = state + 1;
                    if (stage.Round < 5)
                        arclimit *= 1.1f;
                    else arclimit *= 1.2f;
                }
            }
            else if (state == 1)
            {
                velocity.Y += waverate;
                if (velocity.Y >= arclimit)
                {
                    state = 0;
                    if (stage.Round < 5)
                        arclimit *= 1.1f;
                    else arclimit *= 1.2f;
                }
            }
            // Horizontal speed stays at -4.5 pixels per frame; only the vertical part changes.
            pos += velocity;
        }
    }

    /// <summary>
    /// One round of play. Callers construct it, then call Update and Draw each frame. IsDone
    /// reports a survived round and IsDead a lost one; EndRound resets the player's per-round flags
    /// and CleanUp empties every list.
    /// </summary>
    public class ModeShoot
    {
        protected Game1 game = null;
        protected Player pc = null;
        /// <summary>
        /// Enemy bullets; BulletCollisions tests them only against the player.
        /// </summary>
        protected List<Bullet> ebullets;
        /// <summary>
        /// Player bullets; BulletCollisions tests them only against ships.
        /// </summary>
        protected List<Bullet> pbullets;
        /// <summary>
        /// Frames after death before the round ends; Dead sets it to 120.
        /// </summary>
        protected int deathtimer = 0;
        /// <summary>
        /// Frames of intro banner left. When it reaches zero, input is unlocked with
        /// LockInput(false) and music starts.
        /// </summary>
        protected int introtimer = 0;
        protected int RID = 0;
        /// <summary>
        /// Milliseconds of round clock between waves.
        /// </summary>
        protected int wavefreq = 0;

        //These prevent the game from making too many of the same kind of wave back-to-back
        protected int prevwave1 = 0;
        protected int prevwave2 = 0;

        /// <summary>
        /// Frames of the mask super left; it starts at 150 and the blast lands at 129.
        /// </summary>
        protected int superticker = 0;
        /// <summary>
        /// Frames of the full-screen flash left after FlashScreen.
        /// </summary>
        protected int boomticker = 0;
        protected bool died = false;
        protected bool done = false;
        protected bool doublemode = false;
        /// <summary>
        /// Toggled inside each Update so that double mode runs exactly one extra pass per frame.
        /// </summary>
        protected bool isdouble = false;
        protected bool waveclear = false;
        /// <summary>
        /// Absolute milliseconds at which spawning stops; 0 means the clock has not started.
        /// </summary>
        protected long targettime = 0;
        protected long timestarted = 0;
        /// <summary>
        /// Round-clock time of the latest wave; it starts at -1500, so the first wave comes early.
        /// </summary>
        protected long wavetime = 0;
        protected float wavestrpos = 0;
        protected float scorepos = 0;
        protected float waveuppos = 0;
        protected AniManager scorearm = null;
        protected Vector2 scorearmpos;
        public List<Ship> ships;
        public List<ImageEffect> images;
        public List<ImageEffect> frontimages;

        /// <summary>
        /// Banner images for the intro; cleared on its last frame.
        /// </summary>
        List<WaveImage> waveimg;

        /// <summary>
        /// When nonzero, replaces the round number in the banner and switches the banner to image
        /// set 3.
        /// </summary>
        int victorylap = 0;

        /// <summary>
        /// A round of -1 returns before any field is set, so game, pc and the lists stay null. A
        /// round of -123 links the player and creates the lists, but skips the banner, wave
        /// frequency, timers and score arm.
        /// </summary>
        public ModeShoot(Game1 g, Player p, int round, bool newbg, int vicround)
        {
            if (round == -1)
                return;
            RID = round;
            victorylap = vicround;
            game = g;
            pc = p;
            pc.SetStage(this);
            // Sound is stopped only for rounds above 0.
            if (round > 0)
                game.sfx.Stop();
            pc.ResetPosition();
            ships = new List<Ship>();
            ebullets = new List<Bullet>();
            pbullets = new List<Bullet>();
            images = new List<ImageEffect>();
            frontimages = new List<ImageEffect>();
            wavetime = 0;
            targettime = 0;
            waveclear = false;
            if (round == -123)
                return;

            prevwave1 = -1;
            prevwave2 = -1;

            waveimg = new List<WaveImage>();
            // The banner is four images from set 1 (frames 0 to 3), or a single set-3 image on a
            // victory lap, followed by digits from set 2.
            if (victorylap == 0)
            {
                waveimg.Add(new WaveImage(game, 1, 0, 18, 12, 0.3f));
                waveimg.Add(new WaveImage(game, 1, 1, 15, 12, 0.3f));
                waveimg.Add(new WaveImage(game, 1, 2, 12, 12, 0.3f));
                waveimg.Add(new WaveImage(game, 1, 3, 9, 12, 0.3f));
            }
            else waveimg.Add(new WaveImage(game, 3, 0, 18, 12, 0.3f));
            int rt = 0;
            if (victorylap > 0)
                rt = victorylap;
            else
                rt = RID;
            // Digits go in most significant first, and % 1000 keeps at most three. The fourth
            // argument drops by 3 for each image already added, so round 12 gives 6 for the '1'
            // and 3 for the '2'.
            if (rt > 99)
                waveimg.Add(new WaveImage(game, 2, (rt % 1000) / 100, 18 - waveimg.Count * 3, 12, 0.3f));
            if (rt > 9)
                waveimg.Add(new WaveImage(game, 2, (rt % 100) / 10, 18 - waveimg.Count * 3, 12, 0.3f));
            waveimg.Add(new WaveImage(game, 2, rt % 10, 18 - waveimg.Count * 3, 12, 0.3f));
            // Centers the banner: WIDTH minus the sum of all Spacing values, halved.
            wavestrpos = Game1.WIDTH;
            foreach (WaveImage i in waveimg)
                wavestrpos -= i.Spacing;
            wavestrpos *= 0.5f;
            waveuppos = (Game1.WIDTH - game.GetFont(3).MeasureString(game.waveupgrade).X) / 2.0f;

            if (pc.DoubleDown)
                SetDouble();

            // The first match wins. Peaceful, VeryDensewave, Densewave and Lonely are cleared
            // here, so they last one round; the hat flags are not cleared. With 30000, no wave
            // ever spawns, because the first would need 28500 ms of round clock and spawning stops
            // at 9600.
            if (pc.Peaceful)
            {
                pc.Peaceful = false;
                wavefreq = 30000;
            }
            else if (pc.VeryDensewave)
            {
                pc.VeryDensewave = false;
                wavefreq = 1250;
            }
            else if (pc.Densewave)
            {
                pc.Densewave = false;
                wavefreq = 1500;
            }
            else if (pc.Lonely)
            {
                pc.Lonely = false;
                wavefreq = 4000;
            }
            else if (pc.HattrFedora)
                wavefreq = 3000;
            else if (pc.HattrMickey)
                wavefreq = 1750;
            else wavefreq = 2000;

            died = false;
            deathtimer = 0;
            // 130 matches the first sound cue in Update and the slide-in timing in DrawWave.
            introtimer = 130;
            if (newbg)
                game.bg.New(RID, pc.Night, 0);

            SetScorePos();

            // Anchors the 140-wide arm to the bottom-right corner.
            scorearmpos = new Vector2(Game1.WIDTH - 140, Game1.HEIGHT - 124);
            scorearm = new AniManager(game);
            scorearm.SetSprite("effects\\beefy-arm");
            scorearm.Width = 140;
            scorearm.SimpleInitialize();
            scorearm.FRate = 10;
        }

        public void SetScorePos()
        {
            // Centers the score text on x 84 from the arm's left edge, using font 3; the value
            // stays until the next call.
            scorepos = 84 - game.GetFont(3).MeasureString(game.Score.ToString()).X / 2;
        }

        public int Round
        {
            get
            {
                return RID;
            }
        }

        public bool TimeDilation
        {
            get { return doublemode; }
        }

        public bool WaveClear
        {
            get { return waveclear; }
        }

        /// <summary>
        /// Triggers the wave-done flag
        /// </summary>
        public void WaveDone()
        {
            // waveclear makes the tallies below run once per round, even though Update calls this
            // on every frame after time runs out.
            if (waveclear)
                return;
            waveclear = true;

            // An inversion counts only if the player is alive with controls still reversed, and
            // reversal ends here.
            if (pc.ReverseControls && pc.HP > 0)
            {
                game.achievements.TallyInversion();
                pc.ReverseControls = false;
            }
            if (pc.Mega && !pc.HaveIShot && pc.HP > 0)
                game.SetAchievement(17);
            if (pc.HattrParty)
                game.achievements.TallyFoamDome();
            else game.achievements.ResetFoamDome();
        }

        public void EndRound()
        {
            // Clears every per-round power state on the player, along with the super and flash
            // timers.
            pc.PartyVision = false;
            pc.RapidFire = false;
            pc.Arms = false;
            pc.BulletTime = false;
            pc.Night = false;
            pc.ReverseControls = false;
            pc.Rainbow = false;
            pc.ClearSmoke();
            pc.Slow = false;
            pc.Mini = false;
            pc.PowerBoost = false;
            pc.SpeedBoost = false;
            pc.Butts = false;
            pc.Heavy = false;
            pc.Sniper = false;
            superticker = 0;
            boomticker = 0;
        }

        /// <summary>
        /// True only for a survived round; a death ends the round through IsDead instead.
        /// </summary>
        public virtual bool IsDone()
        {
            return done && !died;
        }

        /// <summary>
        /// Consumes the DoubleDown flag. isdouble is false, so the next Update runs two passes.
        /// </summary>
        public void SetDouble()
        {
            pc.DoubleDown = false;
            doublemode = true;
            isdouble = false;
        }

        public void AddBullet(Bullet b, bool isPlayer)
        {
            if (isPlayer)
                pbullets.Add(b);
            else ebullets.Add(b);
        }

        /// <summary>
        /// Enemy bullets are always cleared; player bullets only when the flag is false.
        /// </summary>
        public void ClearBullets(bool KeepPlayerBullets)
        {
            ebullets.Clear();
            if (!KeepPlayerBullets)
                pbullets.Clear();
        }

        public void AddImage(ImageEffect img)
        {
            AddImage(img, false);
        }

        public void AddImage(ImageEffect img, bool infront)
        {
            if (infront)
                frontimages.Add(img);
            else images.Add(img);
        }

        public void AddShip(Ship s)
        {
            // The stage is set before listing the ship, so instance confetti and SetLevel calls
            // work.
            s.SetStage(this);
            ships.Add(s);
        }

        /// <summary>
        /// Update calls this once, on the first frame the player's hp is 0 or below.
        /// </summary>
        public void Dead()
        {
            deathtimer = 120;
            died = true;
        }
        public void CleanUp()
        {
            images.Clear();
            frontimages.Clear();
            pbullets.Clear();
            ebullets.Clear();
            ships.Clear();
        }

        public bool IsDead()
        {
            return died && deathtimer == 0;
        }

        public void HandleBullets(List<Bullet> bullets)
        {
            // Iterates backward so RemoveAt does not skip the next bullet.
            for (int i = bullets.Count - 1; i >= 0; i--)
            {
                bullets[i].Update();
                if (bullets[i].IsDone())
                    bullets.RemoveAt(i);
            }
        }

        /// <summary>
        /// CanHit is checked again for each ship, so a bullet that stops being able to hit partway
        /// through the loop spares the ships after it.
        /// </summary>
        public virtual void BulletCollisions()
        {
            foreach (Bullet b in pbullets)
            {
                foreach (Ship s in ships)
                {
                    if (b.CanHit)
                        s.Collision(b);
                }
            }
            foreach (Bullet eb in ebullets)
                pc.Collision(eb);
        }

        /// <summary>
        /// Starts the super only with HattrMask and when no super is already running.
        /// </summary>
        public void ActivateSuper()
        {
            if (superticker > 0)
                return;
            if (!pc.HattrMask)
                return;
            superticker = 150;
            game.sfx.Play("maskexplosion");
        }

        public void FlashScreen()
        {
            boomticker = 130;
        }

        /// <summary>
        /// Spawns one wave at ypos, with its type and ship count chosen by level.
        /// </summary>
        public void GenerateWave(int level, int ypos)
        {
            int num, wavetype;
            int wavemax = 1;
            int numlevels;
            // addlevel caps count growth at level 20. numlevels adds ships past level 24: level 40
            // gives sqrt(16) × 0.8 = 3.2, truncated to 3.
            int addlevel = Math.Min(level, 20);

            if (level <= 24)
                numlevels = 0;
            else numlevels = (int)(Math.Sqrt(level - 24) * 0.8f);

            // Returns before any random draw, so the prevwave history is untouched while the mask
            // is active.
            if (superticker > 0)
                return; //Disallow wave generation while MASK is active

            if (pc.Butts)
                wavetype = 1;
            else if (game.IsTrialMode)
            {
                // Trial mode picks from types 1, 3 and 4, because roll 2 is remapped to 4.
                wavetype = game.rand.Next(1, 4);
                if (wavetype == 2)
                    wavetype = 4;
            }
            else if (level < 7)
            {
                // Below level 7 only types 1 and 3 appear.
                wavetype = game.rand.Next(1, 3);
                if (wavetype == 2)
                    wavetype = 3;
            }
            else
            {
                // From level 7 the pool is types 1 to 3, widening to 4 from level 10 and to 5 from
                // level 14.
                if (level < 10)
                    wavemax = 3;
                else if (level < 14)
                    wavemax = 4;
                else wavemax = 5;

                bool threeinarow;
                // Rerolls while the pick matches both previous waves, so no type comes three times
                // in a row.
                do
                {
                    wavetype = game.rand.Next(wavemax) + 1;
                    threeinarow = (wavetype == prevwave1 && wavetype == prevwave2);
                }
                while (threeinarow);

                prevwave2 = prevwave1;
                prevwave1 = wavetype;
            }

            switch (wavetype)
            {
                case 1:
                    // For level 9: 3 + 0 + 3 = 6 ships, 15 frames apart, all on the same pattern
                    // and rate.
                    num = 3 + numlevels + addlevel / 3;
                    if (game.Heartless)
                        num++;
                    int forfirst = game.rand.Next(2); //Pick a random flight pattern to begin with
                    float randrate;
                    // Tests RID, not level, so the trial offset does not change the rate. Before
                    // round 5 it is 0.2; later it is drawn from 0.15 to 0.3.
                    if (RID < 5)
                        randrate = 0.2f;
                    else randrate = (float)(game.rand.NextDouble() * 0.15f + 0.15f);
                    for (int i = 0; i < num; i++)
                    {
                        ships.Add(new Enemy1(game, forfirst, randrate));
                        ships[ships.Count - 1].SetYPosition(ypos);
                        ships[ships.Count - 1].SetDelay(15 * i);
                        // SetStage comes before SetLevel because Enemy1.SetLevel reads
                        // stage.Round.
                        ships[ships.Count - 1].SetStage(this);
                        ships[ships.Count - 1].SetLevel(level);
                    }
                    break;
                case 2:
                    // Integer division truncates toward zero: level 9 gives 1 + 0 = 1, and level
                    // 20 gives 1 + 13 / 5 = 3.
                    num = 1 + numlevels + (addlevel - 7) / 5;
                    if (game.Heartless)
                        num++;
                    for (int i = 0; i < num; i++)
                    {
                        ships.Add(new Enemy2(game));
                        ships[ships.Count - 1].SetYPosition(ypos);
                        ships[ships.Count - 1].SetDelay(30 * i);
                        ships[ships.Count - 1].SetStage(this);
                        ships[ships.Count - 1].SetLevel(level);
                    }
                    break;
                case 3:
                    int shotdelay;
                    num = 1 + numlevels + (addlevel - 4) / 5;
                    if (game.Heartless)
                        num++;
                    for (int i = 0; i < num; i++)
                    {
                        // One time in three, a single Enemy3 spawns at ypos. Otherwise a pair
                        // spawns 96 above and 48 below, sharing one shot delay.
                        if (game.rand.Next(3) == 1)
                        {
                            ships.Add(new Enemy3(game, 0, game.rand.Next(0, 45)));
                            ships[ships.Count - 1].SetYPosition(ypos);
                            ships[ships.Count - 1].SetDelay(50 * i);
                            ships[ships.Count - 1].SetStage(this);
                            ships[ships.Count - 1].SetLevel(level);
                        }
                        else
                        {
                            shotdelay = game.rand.Next(0, 45);
                            ships.Add(new Enemy3(game, -1, shotdelay));
                            ships[ships.Count - 1].SetYPosition(ypos - 96);
                            ships[ships.Count - 1].SetDelay(50 * i);
                            ships[ships.Count - 1].SetStage(this);
                            ships[ships.Count - 1].SetLevel(level);
                            ships.Add(new Enemy3(game, 1, shotdelay));
                            ships[ships.Count - 1].SetYPosition(ypos + 48);
                            ships[ships.Count - 1].SetDelay(50 * i);
                            ships[ships.Count - 1].SetStage(this);
                            ships[ships.Count - 1].SetLevel(level);
                        }
                    }
                    break;
                case 4:
                    num = 2 + numlevels + (addlevel - 10) / 4;
                    if (game.Heartless)
                        num++;
                    // X speed is from -2 to -1 and Y magnitude from 2 to 3 with a random sign.
                    // Every ship gets the same vector, so the wave follows one line.
                    Vector2 shipvelocity = new Vector2((float)game.rand.NextDouble() * -1 - 1, (float)game.rand.NextDouble() * 1 + 2);
                    if (game.rand.Next(2) == 1)
                        shipvelocity.Y *= -1;
                    for (int i = 0; i < num; i++)
                    {
                        ships.Add(new Enemy4(game, shipvelocity));
                        ships[ships.Count - 1].SetYPosition(ypos);
                        ships[ships.Count - 1].SetDelay(45 * i);
                        ships[ships.Count - 1].SetStage(this);
                        ships[ships.Count - 1].SetLevel(level);
                    }
                    break;
                case 5:
                    // At level 14: 1 + 0 = 1 ship; at level 20: 1 + 6 / 4 = 2.
                    num = 1 + numlevels + (addlevel - 14) / 4;
                    if (game.Heartless)
                        num++;
                    for (int i = 0; i < num; i++)
                    {
                        ships.Add(new Enemy5(game, game.rand.Next(20, 45)));
                        ships[ships.Count - 1].SetYPosition(ypos);
                        ships[ships.Count - 1].SetDelay(45 * i);
                        ships[ships.Count - 1].SetStage(this);
                        ships[ships.Count - 1].SetLevel(level);
                    }
                    break;
            }
        }

        public void UpdateImages()
        {
            // Back and front effects are updated and pruned separately, both backward so removal
            // is safe.
            for (int i = images.Count - 1; i >= 0; i--)
            {
                images[i].Update();
                if (images[i].IsDone())
                    images.RemoveAt(i);
            }
            for (int i = frontimages.Count - 1; i >= 0; i--)
            {
                frontimages[i].Update();
                if (frontimages[i].IsDone())
                    frontimages.RemoveAt(i);
            }
        }

        /// <summary>
        /// The blast lands at 129, 21 frames after activation. It clears enemy bullets, deals 15
        /// damage to every ship, places effect 7 at the player and removes the hat.
        /// </summary>
        public void UpdateMask()
        {
            if (superticker > 0)
            {
                superticker--;
                if (superticker == 129)
                {
                    ebullets.Clear();
                    foreach (Ship s in ships)
                        s.Damage(15);
                    frontimages.Add(new ImageEffect(game, 7, pc.Position + new Vector2(14, 0), Vector2.Zero, 0));
                    pc.RemoveHat(false, false);
                }
            }
        }

        /// <summary>
        /// Does nothing once done. During the intro it plays cues at 130 and 20, picks the music
        /// when the timer ends and runs the player intro. After the intro it runs the round clock,
        /// player, ships, effects and bullets.
        /// </summary>
        public virtual void Update(long milliseconds)
        {
            if (done)
                return;
            UpdateMask();
            if (boomticker > 0)
                boomticker--;
            long target;
            if (introtimer > 0)
            {
                if (introtimer == 130)
                    game.sfx.Play("waveappear1");
                else if (introtimer == 20)
                    game.sfx.Play("waveappear3");
                introtimer--;
                if (introtimer == 0)
                {
                    game.LockInput(false);
                    if (pc.HattrGuile)
                    {
                        if (doublemode)
                            game.sfx.PlaySong("guilethemedouble");
                        else game.sfx.PlaySong("guiletheme");
                    }
                    else if (game.PartyTime)
                    {
                        if (doublemode)
                            game.sfx.PlaySong("partytimedouble");
                        else game.sfx.PlaySong("partytime");
                    }
                    else if (pc.HattrShades && pc.Night)
                        game.sfx.PlaySong("Sunglassestheme");
                    else
                    {
                        if (doublemode)
                            game.sfx.PlayRandomSong(true);
                        else game.sfx.PlayRandomSong(false);
                    }
                }

                if (pc.HattrPirate && pc.Weapon == 4)
                    game.SetAchievement(13);

                pc.Intro();
            }
            else
            {
                if (targettime == 0)
                {
                    // Starts on the first frame after the intro. Round-clock time runs double in
                    // double mode while the real limit halves, so waves keep the same schedule in
                    // half the time. With wavetime at -1500, a 2000 ms frequency brings the first
                    // wave at 500 ms of round clock.
                    targettime = milliseconds + (doublemode ? 4800 : 9600);
                    timestarted = milliseconds;
                    wavetime = -1500;
                }
                target = milliseconds - timestarted;
                if (doublemode)
                    target *= 2;
                if (waveclear)
                {
                    pc.Outro();
                    scorearm.StepAnimation();
                }
                else if (!died)
                    pc.Update();
                if (deathtimer > 0)
                    deathtimer--;

                // Either ends the round, spawns at most one wave per frame while time remains, or,
                // once time is up, destroys every ship (awarding no points), clears enemy bullets
                // and marks the wave clear. That last branch repeats each frame until the player
                // leaves the right edge.
                if ((milliseconds >= targettime && pc.Position.X - 64 > Game1.WIDTH && !died) || (died && deathtimer == 0))
                    done = true;
                else if (milliseconds < targettime && target - wavetime >= wavefreq)
                {
                    int tlev = RID;
                    if (game.IsTrialMode)
                        tlev += 4;
                    // Spawn heights run from 85 to 245 in steps of 40; trial mode plays 4 levels
                    // higher.
                    GenerateWave(tlev, 45 + 40 * game.rand.Next(1, 6));
                    wavetime += wavefreq;
                }
                else if (milliseconds >= targettime && !died)
                {
                    foreach (Ship s in ships)
                        s.Destroy();
                    ebullets.Clear();
                    WaveDone();
                }
            }
            int i;
            // Backward, so finished ships can be removed in place; each ship is also checked
            // against the player.
            for (i = ships.Count - 1; i >= 0; i--)
            {
                ships[i].Update();
                ships[i].Collision(pc);
                if (ships[i].IsDone())
                    ships.RemoveAt(i);
            }
            UpdateImages();
            BulletCollisions();
            HandleBullets(ebullets);
            HandleBullets(pbullets);
            if (!died && pc.HP <= 0)
                Dead();

            // The first pass sets isdouble and recurses. The inner pass sees it and resets it, so
            // every frame gets exactly two passes with the same milliseconds, doubling movement
            // and countdowns.
            if (doublemode)
            {
                if (isdouble)
                    isdouble = false;
                else
                {
                    isdouble = true;
                    Update(milliseconds);
                }
            }

        }

        public void DrawBullets(List<Bullet> bullets)
        {
            foreach (Bullet b in bullets)
                b.Draw();
        }

        public void DrawImages()
        {
            foreach (ImageEffect img in images)
                img.Draw();
        }

        public virtual void DrawWave()
        {
            // The banner slides in from the right at 32 pixels a frame: +640 at 130, reaching 0 at
            // 110. It holds, then leaves to the left from 20 and reaches -608 at 1. The images are
            // cleared on that last frame.
            float stagger;
            if (introtimer > 110)
                stagger = 32 * (introtimer - 110);
            else if (introtimer < 21)
                stagger = -32 * (20 - introtimer);
            else stagger = 0;
            float cpos = wavestrpos;
            foreach (WaveImage i in waveimg)
            {
                i.Draw(new Vector2(cpos + stagger, Game1.HEIGHT / 2));
                i.Update();
                cpos += i.Spacing;
            }
            game.DrawText(3, game.waveupgrade, new Vector2(waveuppos + stagger, 264));
            if (introtimer == 1)
                waveimg.Clear();
        }

        /// <summary>
        /// Draws back to front: player, ships, bullets, back effects, overlays, super and flash
        /// screens, front effects, ink, score arm, and last the intro banner.
        /// </summary>
        public virtual void Draw()
        {
            pc.Draw();
            foreach (Ship s in ships)
                s.Draw();
            DrawBullets(ebullets);
            DrawBullets(pbullets);
            DrawImages();
            game.DrawOverlays();
            float scale;
            int size;
            if (superticker > 129)
            {
                // Charge ring: at 140, scale is 0.5² = 0.25, so it is 100 pixels wide at 0.75
                // opacity; it shrinks toward the player as it turns opaque. Epilepsy mode caps
                // these overlays at 0.65 strength.
                scale = (superticker - 130) / 20.0f;
                scale *= scale;
                size = Game1.RoundFloat(400 * scale);
                game.DrawSprite(game.tm.GetTexture("effects\\maskcharge"), new Rectangle(Game1.RoundFloat(pc.Position.X) + 42 - size / 2, Game1.RoundFloat(pc.Position.Y) + 12 - size / 2, size, size),
                    false, Color.White * (1 - scale) * (game.Epilepsy ? 0.65f : 1));
            }
            else if (superticker > 99)
            {
                game.DrawSprite(game.texblack, Game1.Canvas, false, Color.White * (game.Epilepsy ? 0.65f : 1));
            }
            else if (superticker > 0)
            {
                scale = superticker / 100.0f;
                game.DrawSprite(game.texblack, Game1.Canvas, false, Color.White * scale * (game.Epilepsy ? 0.65f : 1));
            }
            // The flash holds full strength for 30 frames, then fades linearly over the last 100.
            if (boomticker > 99)
            {
                game.DrawSprite(game.texblack, Game1.Canvas, false, Color.White * (game.Epilepsy ? 0.65f : 1));
            }
            else if (boomticker > 0)
            {
                scale = boomticker / 100.0f;
                game.DrawSprite(game.texblack, Game1.Canvas, false, Color.White * scale * (game.Epilepsy ? 0.65f : 1));
            }
            foreach (ImageEffect img in frontimages)
                img.Draw();
            pc.DrawInk();

            scorearm.Draw(scorearmpos);
            // The text drops 2 pixels when the arm is on frame 0, so it moves with the arm.
            game.DrawText(3, game.Score.ToString(), new Vector2(scorearmpos.X + scorepos, Game1.HEIGHT - (scorearm.Frame == 0 ? 32 : 30)));

            if (introtimer > 0)
                DrawWave();
        }
    }
}
