/*
 * Player-controlled ship: reads pad and key input each frame to move, fire and take hits, and
 * draws the ship with its cosmetic layers. Update is the per-frame entry during play, while Intro
 * and Outro drive the scripted glide in and out of a wave. Hats, cigar, cape, fishbowl shield and
 * the size modes (Mini, Mega) feed both gameplay and drawing: hats set the Hattr flags that scale
 * shot damage, speed and sound, and the size mode picks among precomputed offsets for every layer
 * and the hitbox. flash acts as the invulnerability timer shared by collision, Destroy and the
 * blink in Draw.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace _10SoS
{
    public class Player : Ship
    {
        #region Fields
        #region Stat Fields
        /// <summary>
        /// moveamount is this frame's vertical step, inkstate the current darkness of the ink
        /// overlay, and bunce a vertical knock that decays over later frames.
        /// </summary>
        private float speed, dmg, moveamount, inkstate, bunce;
        /// <summary>
        /// hat is -1 when no hat is worn; bowlhp counts the shield's remaining hits (0 to 3); the
        /// tickers and timers count frames down.
        /// </summary>
        private int cooldown, hat, weapontype, bowlhp, rainbowshots, smoketicker, shotticker, prevx, prevy, biggiesmall, mbubbletimer, lives, deathticker, livesticker;
        private bool doubledown, reverse, densewave, verydensewave, partyvision, rapidfire,
            arms, peacemode, lonely, bulletTime, night, rainbow, slow, mini, mega,
            hascigar, hasshot, hascape, powerboost, speedboost, inked, butts, heavy, sniper;
        #endregion
        #region Effect Fields
        List<Texture2D> hats;
        List<Texture2D> bowltex;
        List<Smoke> smoke;
        Texture2D armtex;
        /// <summary>
        /// Offsets of each drawn layer from the ship position for normal, Mini (half scale) and
        /// Mega (double scale) drawing, all derived in the constructor.
        /// </summary>
        Vector2 hatpos, armpos, bowlpos, cigarpos, capepos, minipos, minihatpos, miniarmpos, minibowlpos, minicigarpos, minicapepos, megapos, megahatpos, megaarmpos, megabowlpos, megacigarpos, megacapepos;
        Rectangle hatrect, armrect, bowlrect;
        #endregion
        #region Hat Attribute Fields
        public bool HattrScan, HattrPower, HattrSpeed, HattrWizard, HattrShades, HattrEyepatch,
            HattrGuile, HattrRobin, HattrRich, HattrBalls, HattrPirate, HattrGangsta, HattrProper,
            HattrParty, HattrShark, HattrMask, HattrKitty, HattrMickey, HattrFedora, HattrBowling;
        #endregion

        AniManager cigar, cape, maskbubble, lbubble, lbubblenumber;
        #endregion
        #region Methods
        #region Basic
        /// <summary>
        /// Loads every sprite and texture once and precomputes the scaled layer offsets, so Draw
        /// only adds positions; ends with ResetPosition to place the ship off-screen left.
        /// </summary>
        public Player(Game1 g)
            : base(g)
        {
            IMG.SetSprite("ships\\pc");
            IMG.Width = 64;
            IMG.FRate = 9;
            IMG.SimpleInitialize();

            cigar = new AniManager(game);
            cigar.SetSprite("hats\\cigar");
            cigar.Width = 10;
            cigar.SimpleInitialize();
            cigar.FRate = 10;
            cigar.Mode = 3;
            cigarpos = new Vector2(60, 18);

            cape = new AniManager(game);
            cape.SetSprite("hats\\cape");
            cape.Width = 66;
            cape.SimpleInitialize();
            cape.FRate = 5;
            capepos = new Vector2(-2, -22);

            hats = new List<Texture2D>();
            // Loads textures hat0 through hat24; hat ids index this list directly in Draw.
            for (int i = 0; i < HATS; i++) hats.Add(game.tm.GetTexture("hats\\hat" + i));
            // Places the hat flush with the ship's bottom-right corner, based on hat0's size, and
            // every hat uses this same spot and source rectangle.
            hatpos = new Vector2(IMG.Width - hats[0].Width, IMG.Height - hats[0].Height);
            hatrect = new Rectangle(0, 0, hats[0].Width, hats[0].Height);

            armtex = game.tm.GetTexture("effects\\beefy-arms");
            armpos = new Vector2(16, -16);
            armrect = new Rectangle(0, 0, armtex.Width, armtex.Height);

            bowltex = new List<Texture2D>();
            bowltex.Add(game.tm.GetTexture("effects\\fishbowl"));
            bowltex.Add(game.tm.GetTexture("effects\\fishbowl-crack1"));
            bowltex.Add(game.tm.GetTexture("effects\\fishbowl-crack2"));
            bowlpos = new Vector2(2, -20);
            bowlrect = new Rectangle(0, 0, bowltex[0].Width, bowltex[0].Height);

            minipos = new Vector2(24, 8);
            // Mini offsets halve the normal offset and shift by minipos, e.g. the arms (16,-16)
            // become (8,-8)+(24,8) = (32,0).
            miniarmpos = Vector2.Divide(armpos, 2) + minipos;
            minibowlpos = Vector2.Divide(bowlpos, 2) + minipos;
            minicigarpos = Vector2.Divide(cigarpos, 2) + minipos;
            minicapepos = Vector2.Divide(capepos, 2) + minipos;
            minihatpos = Vector2.Divide(hatpos, 2) + minipos;

            megapos = new Vector2(56, 18);
            // Mega offsets double the normal offset and subtract megapos, e.g. the arms (16,-16)
            // become (32,-32)-(56,18) = (-24,-50), matching the ship being drawn at newpos -
            // megapos.
            megaarmpos = Vector2.Multiply(armpos, 2) - megapos;
            megabowlpos = Vector2.Multiply(bowlpos, 2) - megapos;
            megacigarpos = Vector2.Multiply(cigarpos, 2) - megapos;
            megacapepos = Vector2.Multiply(capepos, 2) - megapos;
            megahatpos = Vector2.Multiply(hatpos, 2) - megapos;

            confetti = 24;

            maskbubble = new AniManager(game);
            maskbubble.SetSprite("effects\\maskbubble");
            maskbubble.Width = 54;
            maskbubble.FRate = 15;
            maskbubble.SimpleInitialize();

            lbubble = new AniManager(game);
            lbubble.SetSprite("effects\\lifebubble");
            lbubble.Width = 74;
            lbubble.SimpleInitialize();

            lbubblenumber = new AniManager(game);
            lbubblenumber.SetSprite("effects\\lives");
            lbubblenumber.Width = 12;
            lbubblenumber.SimpleInitialize();

            // Leaves the ship off-screen left with its entry velocity set, ready for Intro.
            ResetPosition();
        }

        #region Collision
        public override Rectangle gHitbox()
        {
            return gHitbox(pos);
        }
        /// <summary>
        /// Builds the hitbox for any position so Draw can pass a hitbox for the position it draws
        /// at; the box is inset from the sprite edges and scaled for Mini or Mega.
        /// </summary>
        public Rectangle gHitbox(Vector2 newpos)
        {
            Rectangle h;
            // A dead player gets a 1x1 box far above the playfield so nothing can hit it.
            if (hp == 0) h = new Rectangle(0, -10000, 1, 1);
            else if (Mini) h = new Rectangle(Game1.RoundFloat(newpos.X + 12 + minipos.X), Game1.RoundFloat(newpos.Y + 2 + minipos.Y), IMG.Width / 2 - 7, IMG.Height / 2 - 2);
            else if (Mega) h = new Rectangle(Game1.RoundFloat(newpos.X + 12 - megapos.X), Game1.RoundFloat(newpos.Y + 2 - megapos.Y), IMG.Width * 2 - 28, IMG.Height * 2 - 8);
            else h = new Rectangle(Game1.RoundFloat(newpos.X + 12), Game1.RoundFloat(newpos.Y + 2), IMG.Width - 14, IMG.Height - 4);

            // The shield enlarges the box around its centre: a normal width of 50 (64 minus 14)
            // grows by 10, with X moved 5 left; height grows by half, with Y moved up a quarter.
            if (bowlhp > 0)
            {
                h.X -= Game1.RoundFloat(h.Width * 0.10f);
                h.Width += Game1.RoundFloat(h.Width * 0.20f);
                h.Y -= Game1.RoundFloat(h.Height * 0.25f);
                h.Height += Game1.RoundFloat(h.Height * 0.50f);
            }

            return h;
        }

        public override Boolean CanCollide()
        {
            // Any remaining flash frames make the player unhittable.
            return flash == 0;
        }

        public override void Collision(Bullet b)
        {
            // Bullet type 9 darkens the screen through InkMe instead of damaging; every other
            // bullet goes through the base handling.
            if (b.BID == 9)
            {
                if (!CanCollide()) return;
                if (b.done) return;
                if (!gHitbox().Intersects(b.gHitbox())) return;

                InkMe();
            }
            else base.Collision(b);
        }
        #endregion
        #endregion

        #region Checks for stuff
        // used mostly for game control
        public int Weapon { get { return weapontype; } }
        public int Shield { get { return bowlhp; } }

        public Boolean PowerBoost
        {
            get { return powerboost; }
            set { powerboost = value; }
        }
        public Boolean SpeedBoost
        {
            get { return speedboost; }
            set { speedboost = value; }
        }
        #endregion

        #region Hat stuff
        #region Hattr stuff
        /// <summary>
        /// Resets all twenty hat attributes; the andcape argument does not affect what is cleared.
        /// </summary>
        private void ClearHattributes(Boolean andcape)
        {
            HattrEyepatch = false; HattrGuile = false; HattrPower = false; HattrScan = false; HattrShades = false; HattrSpeed = false; HattrWizard = false;
            HattrRobin = false; HattrRich = false; HattrBalls = false; HattrPirate = false; HattrGangsta = false; HattrProper = false; HattrParty = false;
            HattrShark = false; HattrMask = false; HattrKitty = false; HattrMickey = false; HattrFedora = false; HattrBowling = false;
        }
        /// <summary>
        /// Pixel offset for shades that follows vertical motion, e.g. moving down at 3.5 gives -28.
        /// </summary>
        public int ShadesOffset { get { return (int)(moveamount * -8); } }
        /// <summary>
        /// Additive bonuses are applied first, then one multiplier; e.g. base 1 with power boost
        /// and cape gives 1.7, and a power hat turns that into 2.38. The pirate hat raises weapon 4
        /// and lowers weapon 3, and the power hat takes priority over it.
        /// </summary>
        private float ShotDamage
        {
            get
            {
                float newstat = dmg;
                if (powerboost) newstat += 0.5f;
                if (hascape) newstat += 0.2f;
                if (sniper) newstat += 2.5f;
                if (rapidfire) newstat -= 0.25f;
                if (HattrPower) return newstat * 1.4f;
                else if (HattrPirate && weapontype == 4) return newstat * 1.6f;
                else if (HattrPirate && weapontype == 3) return newstat * 0.6f;
                else return newstat;
            }
        }
        #endregion
        // Hat Stuff
        public void RemoveHat(Boolean andcigar, Boolean andcape)
        {
            // Hat id -1 means no hat; the cigar and cape are separate items kept unless their
            // flags say otherwise.
            hat = -1;
            ClearHattributes(andcape);
            if (andcape) hascape = false;
            if (andcigar) hascigar = false;
        }
        public void GetCape()
        {
            hascape = true;
            // The cape is recorded as found under index HATS, one past the last hat id.
            game.SetHatFound(HATS);
            if (hat == 24) game.SetAchievement(15);
            game.SetAchievement(14);
        }
        /// <summary>
        /// Returns -1 for a cigar with no hat, -2 for nothing at all, otherwise the hat id.
        /// </summary>
        public int GetHatID()
        {
            if (hascigar && hat == -1) return -1;
            else if (hat == -1) return -2;
            else return hat;
        }
        /// <summary>
        /// Rolls a random item in -1..24, where -1 is the cigar, and rerolls until the result
        /// differs from the current hat and is not a second cigar; then sets the single attribute
        /// that hat grants. Ids without a branch give a purely cosmetic hat.
        /// </summary>
        public void NewHat()
        {
            int newhat;
            do newhat = game.rand.Next(HATS + 1) - 1;
            while (newhat == hat || (newhat == -1 && hascigar));
            // Taking the cigar also drops any hat, because hat becomes -1.
            if (newhat == -1)
            {
                hascigar = true;
                hat = -1;
                game.SetHatFound(-1);
                game.achievements.TallyHats();
                ClearHattributes(false);
            }
            else
            {
                hat = newhat;
                ClearHattributes(false);

                if (hat == 0) HattrBalls = true;
                else if (hat == 1 || hat == 2) HattrSpeed = true;
                else if (hat == 4) HattrShades = true;
                else if (hat == 5) HattrEyepatch = true;
                else if (hat == 6)
                {
                    HattrPirate = true;
                    if (weapontype == 4) game.SetAchievement(13);
                }
                else if (hat == 7 || hat == 9) HattrPower = true;
                else if (hat == 8) HattrScan = true;
                else if (hat == 10) HattrRobin = true;
                else if (hat == 11) HattrGuile = true;
                else if (hat == 12) HattrRich = true;
                else if (hat == 13) HattrWizard = true;
                else if (hat == 14) HattrKitty = true;
                else if (hat == 16) HattrGangsta = true;
                else if (hat == 17) HattrShark = true;
                else if (hat == 18) HattrFedora = true;
                else if (hat == 19) HattrProper = true;
                else if (hat == 20) HattrBowling = true;
                else if (hat == 21) HattrMickey = true;
                else if (hat == 23) HattrParty = true;
                else if (hat == 24)
                {
                    HattrMask = true;
                    if (hascape) game.SetAchievement(15);
                    // The mask hat shows its speech bubble for 90 frames; any other hat cancels a
                    // bubble still showing.
                    mbubbletimer = 90;
                }
                if (hat != 24) mbubbletimer = 0;

                game.SetHatFound(hat);
                game.achievements.TallyHats();
            }
        }
        public void SetWeapon(int newwep)
        {
            weapontype = newwep;
            // Setting the cannon while wearing the pirate hat grants the same achievement as the
            // opposite order in NewHat.
            if (weapontype == 4 && HattrPirate) game.SetAchievement(13);
        }
        #endregion

        #region Actions
        // getting shot
        public override void Destroy()
        {
            // Hits are absorbed in order: ignored while flashing or already dead, then by the
            // shield, then by dropping out of Mega, and only then by losing a life.
            if (flash > 0) return;
            if (hp <= 0) return;
            if (bowlhp > 0)
            {
                bowlhp--;
                if (bowlhp == 0)
                {
                    game.sfx.Play("glassbreak");
                    // Breaking the last shield hit bursts 25 confetti pieces at the ship.
                    for (int i = 0; i <= 24; i++) CreateConfetti(pos, 3);
                }
                else game.sfx.Play("glasscrack" + game.rand.Next(1, 5));
                flash = 60;
            }
            else if (Mega)
            {
                Mega = false;
                // biggiesmall drives a 60-frame shrink flicker in Draw, and flash gives 70
                // invulnerable frames.
                biggiesmall = 60;
                flash = 70;
                game.sfx.Play("shrink");
            }
            else
            {
                base.Destroy();
                game.AddDeath();
                Lives -= 1;
                string snd;
                if (HattrKitty) snd = "meow";
                else snd = "youjustdied";
                // On the final life the death sound plays through PlaySong and the hat, cigar and
                // cape are all removed; otherwise the ship respawns through ResetDeath.
                if (Lives == 0)
                {
                    game.sfx.PlaySong(snd);
                    RemoveHat(true, true);
                }
                else
                {
                    game.sfx.Play(snd);
                    ResetDeath();
                }
            }
        }
        /// <summary>
        /// The damage amount is ignored: any damage counts as one hit through Destroy.
        /// </summary>
        public override void Damage(float dmg) { Destroy(); }

        // stuff that affects player controls
        private int Reverse { get { return reverse ? -1 : 1; } }
        public Boolean DoubleDown
        {
            get { return doubledown; }
            set { doubledown = value; }
        }
        public Boolean Densewave
        {
            get { return densewave; }
            set { densewave = value; }
        }
        public Boolean VeryDensewave
        {
            get { return verydensewave; }
            set { verydensewave = value; }
        }
        public Boolean PartyVision
        {
            // The party hat turns on party vision even when the flag itself is off.
            get { return partyvision || HattrParty; }
            set { partyvision = value; }
        }
        public Boolean RapidFire
        {
            get { return rapidfire; }
            set { rapidfire = value; }
        }
        public Boolean Arms
        {
            get { return arms; }
            set { arms = value; }
        }
        public Boolean Peaceful
        {
            get { return peacemode; }
            set { peacemode = value; }
        }
        public Boolean Lonely
        {
            get { return lonely; }
            set { lonely = value; }
        }
        public Boolean BulletTime
        {
            get { return bulletTime; }
            set { bulletTime = value; }
        }
        public Boolean Night
        {
            get { return night; }
            set { night = value; }
        }
        public Boolean Rainbow
        {
            get { return rainbow; }
            set { rainbow = value; }
        }
        public void SetShield()
        {
            // Three hits of shield; each hit moves the drawn bowl one crack stage further.
            bowlhp = 3;
        }
        public Boolean ReverseControls
        {
            get { return reverse; }
            set { reverse = value; }
        }
        public Boolean Slow
        {
            get { return slow; }
            set { slow = value; }
        }
        public Boolean Mini
        {
            get { return mini; }
            // Turning Mini on cancels Mega, but setting Mega does not cancel Mini; gHitbox and
            // Draw test Mini first, so Mini wins if both are set.
            set { if (value) mega = false; mini = value; }
        }
        public Boolean Mega
        {
            get { return mega; }
            set { mega = value; }
        }
        public Boolean Butts
        {
            get { return butts; }
            set { butts = value; }
        }
        public Boolean Heavy
        {
            get { return heavy; }
            set { heavy = value; }
        }
        public Boolean Sniper
        {
            get { return sniper; }
            set { sniper = value; }
        }
        public Boolean HaveIShot { get { return hasshot; } }
        #endregion

        #region Lives
        public int Lives
        {
            get { return lives; }
            set
            {
                // Clamps to 0..9, e.g. assigning -1 stores 0 and 12 stores 9; the number bubble's
                // frame is lives minus one, with frame 0 also used for zero lives.
                lives = Math.Min(9, Math.Max(0, value));
                if (lives > 0) lbubblenumber.SetFrame(value - 1);
                else lbubblenumber.SetFrame(0);
            }
        }
        #endregion

        #region Resets/Setting Defaults
        // resets stats after an (actual) game over
        public void ResetStats()
        {
            ClearHattributes(true);
            // Restores base stats for a fresh game: speed 3.5, damage 1, one hit point, no hat,
            // weapon 1.
            reverse = false; speed = 3.5f; dmg = 1f; hp = 1; hat = -1;
            weapontype = 1;
            bowlhp = 0;
            hascigar = false;
            hascape = false;
            inkstate = 0;
            inked = false;
        }
        // resets position for a new wave
        public void ResetPosition()
        {
            // Starts the ship 130 pixels left of the screen with a 2.5 rightward drift that Intro
            // slows to a stop.
            pos = new Vector2(-130, 164);
            deathticker = 0;
            velocity.X = 2.5f;
            cooldown = 0;
            hasshot = false;
            bunce = 0;
            biggiesmall = 0;
            flash = 0;
            rainbowshots = 0;
            // Resets the smoke trail so a stale previous cigar position cannot draw a streak
            // across the screen.
            ClearSmoke();
            shotticker = 0;
            moveamount = 0;
        }
        // Resets position after player getting shot
        public void ResetDeath()
        {
            ResetPosition();
            // After a death the ship enters faster and gets 150 invulnerable frames; deathticker
            // lets the respawn glide run up to 100 frames unless the player takes control.
            velocity.X = 3.5f;
            flash = 150;
            deathticker = 100;
            livesticker = 120;
            hp = 1;
            // Dying costs the hat and cigar but keeps the cape.
            RemoveHat(true, false);
        }
        #endregion

        #region movement
        /// <summary>
        /// Keeps the ship's 64x32 footprint inside the screen, whatever size it is drawn at.
        /// </summary>
        private void Bind()
        {
            if (pos.X < 0) pos.X = 0;
            if (pos.X > Game1.WIDTH - 64) pos.X = Game1.WIDTH - 64;
            if (pos.Y < 0) pos.Y = 0;
            if (pos.Y > Game1.HEIGHT - 32) pos.Y = Game1.HEIGHT - 32;
        }
        #endregion

        #region shooting
        private void Shoot(Vector2 shotpos, Boolean playsound)
        {
            // Firing is blocked once the wave is cleared; hasshot records that the player fired
            // this wave.
            if (stage.WaveClear) return;
            hasshot = true;
            Bullet b;
            string snd;
            int wep;
            // Rainbow mode cycles weapons over 35 shots: 7 of type 1, 3 of type 2, 15 of type 3, 3
            // of type 4, then 7 of type 5, after which the counter wraps to 0.
            if (rainbow)
            {
                rainbowshots++;
                if (rainbowshots < 8) wep = 1;
                else if (rainbowshots < 11) wep = 2;
                else if (rainbowshots < 26) wep = 3;
                else if (rainbowshots < 29) wep = 4;
                else wep = 5;
                if (rainbowshots >= 35) rainbowshots -= 35;
            }
            else wep = weapontype;

            // Moves the muzzle to the ship's nose with a few pixels of random jitter on each shot.
            shotpos += new Vector2(50 + game.rand.Next(4), 15 + game.rand.Next(3));
            // Single-bullet weapons map to bullet versions 1, 4, 5 and 6; weapon 2 is the spread
            // shot, and any other id fires nothing.
            if (wep == 1 || wep > 2)
            {
                int version;
                switch (wep)
                {
                    case 1: version = 1; snd = "playershot"; break;
                    case 3: version = 4; snd = "lazor"; break;
                    case 4: version = 5; snd = "canonball"; break;
                    case 5: version = 6; snd = "mucus"; break;
                    default: version = 1; snd = "playershot"; break;
                }
                b = new Bullet(game, version, false, shotpos);
                if (HattrBalls) b.MakeBall(version);
                // Shifts the bullet up by half its height so it is centred on the muzzle line.
                b.Position -= new Vector2(0, b.IMG.Height / 2);
                b.Damage = ShotDamage;
                // Only the first bullet after the cooldown ends sets it, so extra shots in the
                // same frame do not reset it.
                if (cooldown == 0) cooldown = b.cooldown;
                if (wep == 4) game.achievements.ResetBowling();
                // Bullet time slows only the horizontal speed, to a quarter.
                if (bulletTime) b.Velocity *= new Vector2(0.25f, 1.0f);
                stage.AddBullet(b, true);
            }
            else if (wep == 2)
            {
                // Five pellets with i from -2 to 2: each gets vertical speed 0.1*i of its forward
                // speed and loses 0.09*|i| forward, e.g. i=2 fans out at 0.2 of the forward speed.
                for (int i = -2; i < 3; i++)
                {
                    b = new Bullet(game, 7, false, shotpos);
                    if (cooldown == 0) cooldown = b.cooldown;
                    b.Damage = ShotDamage * 2.8f;
                    b.Velocity = new Vector2(b.Velocity.X - Math.Abs(0.09f * i), b.Velocity.X * 0.1f * i);
                    b.Position -= new Vector2(0, b.IMG.Height / 2);
                    stage.AddBullet(b, true);
                }
                snd = "shotgun";
                // Draws a muzzle-flash image behind the spread shot, using a separate image when
                // the balls hat is worn.
                stage.AddImage(new ImageEffect(game, HattrBalls ? 5 : 4, shotpos - new Vector2(-16, 46), Vector2.Zero, 0, 100));
                if (bulletTime) cooldown += 10;
            }
            else return;
            if (playsound) game.sfx.Play(snd);
            // Sniper doubles whatever cooldown is current at the end of each Shoot call.
            if (sniper) cooldown *= 2;
        }
        #endregion

        #region Visual
        /// <summary>
        /// Scripted entry step: animations and timers tick, and the ship drifts right, slowing by
        /// 5% a frame once past x=20 and stopping below 0.4.
        /// </summary>
        public void Intro()
        {
            if (livesticker > 0) livesticker--;
            StepInk();
            if (flash > 0) flash--;
            IMG.StepAnimation();
            if (mbubbletimer > 0) maskbubble.StepAnimation();
            if (velocity.X == 0) return;
            pos.X += velocity.X;
            if (pos.X > 20) velocity.X *= 0.95f;
            if (velocity.X < 0.4f) velocity.X = 0;
        }
        /// <summary>
        /// Scripted exit step: invulnerability is cleared and the ship accelerates right by 0.15 a
        /// frame from at least 0.5 up to about 8.
        /// </summary>
        public void Outro()
        {
            if (livesticker > 0) livesticker--;
            if (biggiesmall > 0) biggiesmall--;
            if (mbubbletimer > 0) maskbubble.StepAnimation();
            StepInk();
            if (flash > 0) flash = 0;
            IMG.StepAnimation();
            pos.X += velocity.X;
            if (velocity.X < 0.5f) velocity.X = 0.5f;
            else if (velocity.X < 8f) velocity.X += 0.15f;
        }

        public void InkMe()
        {
            // Each ink hit closes 2.5% of the gap to 0.9, so darkness approaches but never reaches
            // 90%; the first hit from clear gives 0.0225.
            inkstate += (0.9f - inkstate) * 0.025f;
            inked = true;
        }

        public void Bunce(int dir)
        {
            // Sets a vertical knock of 12 pixels a frame in the given direction; Update decays it.
            bunce = 12 * dir;
            game.sfx.Play("bounce");
        }

        public void ExtraLife()
        {
            if (Lives >= 9) return;
            Lives++;
            ShowLives();
            game.sfx.Play("extraguy");
        }

        public void ShowLives() { livesticker = 60; }

        public void StepInk()
        {
            // Decay pauses for the one frame after an ink hit; otherwise darkness fades 0.005 per
            // frame, so a full 0.9 clears in 180 frames.
            if (inked) inked = false;
            else if (inkstate > 0) inkstate = Math.Max(0, inkstate - 0.005f);
        }

        /// <summary>
        /// Per-frame play step: respawn glide, timers, super activation, speed calculation,
        /// movement, bounds, then shooting, in that order.
        /// </summary>
        public override void Update()
        {
            if (mbubbletimer > 0)
            {
                maskbubble.StepAnimation();
                mbubbletimer--;
            }

            if (deathticker > 0)
            {
                // During the respawn glide, any held input once the ship is on-screen ends it
                // early; otherwise the glide continues through Intro and normal control is
                // skipped.
                if (pos.X > 0 && (game.KeyHeld(Game1.BTN.SHOOT) || game.KeyHeld(Game1.BTN.LEFT) || game.KeyHeld(Game1.BTN.RIGHT) || game.KeyHeld(Game1.BTN.UP) || game.KeyHeld(Game1.BTN.DOWN))) deathticker = 0;
                else
                {
                    deathticker--;
                    Intro();
                    return;
                }
            }
            if (livesticker > 0) livesticker--;
            StepInk();
            if (biggiesmall > 0) biggiesmall--;
            // The super attack can be triggered only while wearing the mask hat.
            if (game.KeyPress(Game1.BTN.SUPER) && HattrMask) stage.ActivateSuper();
            if (flash > 0) flash--;

            // Movement
            float newspeed = (speed + (HattrSpeed ? 2 : 0)) * (Slow ? 0.7f : 1f);
            if (speedboost) newspeed += 2;
            if (hascape) newspeed *= 1.2f;
            if (stage.TimeDilation) newspeed *= 0.9f;
            // Dead ships skip movement and shooting but still had their timers advanced above.
            if (hp <= 0) return;

            // Left and Right Movement
            if (Math.Abs(game.pad.ThumbSticks.Left.X) > 0.15f) pos.X += newspeed * game.pad.ThumbSticks.Left.X * Reverse;
            else if (game.KeyHeld(Game1.BTN.LEFT)) pos.X -= newspeed * Reverse;
            else if (game.KeyHeld(Game1.BTN.RIGHT)) pos.X += newspeed * Reverse;
            // Up n Down
            if (Math.Abs(game.pad.ThumbSticks.Left.Y) > 0.15f) moveamount = newspeed * -game.pad.ThumbSticks.Left.Y * Reverse;
            else if (game.KeyHeld(Game1.BTN.UP)) moveamount = -newspeed * Reverse;
            else if (game.KeyHeld(Game1.BTN.DOWN)) moveamount = newspeed * Reverse;
            else moveamount = 0;
            // Vertical input is ignored while a bounce is strong; a 12 bounce takes 18 frames to
            // fall under 2 and is zeroed after 31.
            if (Math.Abs(bunce) < 2) pos.Y += moveamount;

            if (bunce != 0)
            {
                pos.Y += bunce;
                bunce *= 0.9f;
                if (Math.Abs(bunce) < 0.5f) bunce = 0;
            }
            if (Heavy && moveamount == 0)
            {
                pos.Y += 0.75f; // your character pulls down even when idling...
            }
            // Clamping comes after every vertical and horizontal change, so bounces and heavy
            // drift cannot push the ship off-screen.
            Bind();
            IMG.StepAnimation();
            if (cooldown > 0) cooldown--;
            // Rapid fire counts the cooldown down twice per frame.
            if (cooldown > 0 && rapidfire) cooldown--;
            // shotticker queues one shot when fire is held and the weapon is ready; the shot fires
            // in the block below.
            if (game.KeyHeld(Game1.BTN.SHOOT) && cooldown == 0 && shotticker == 0) shotticker = 1;

            // Shooting
            // Multiple bullets
            if (shotticker > 0 && cooldown == 0)
            {
                shotticker--;
                Shoot(pos, true);
                // Arms add two more shots above and below the nose, only one of which plays a
                // sound, and stretch the cooldown by half.
                if (arms)
                {
                    Shoot(pos + new Vector2(-8, -20), true);
                    Shoot(pos + new Vector2(-8, 20), false);
                    cooldown = (int)(cooldown * 1.5f);
                }
            }
        }

        public void StepAnimation()
        {
            IMG.StepAnimation();
        }

        /// <summary>
        /// prevx = -2 marks that there is no previous cigar position, so the next DrawCigar starts
        /// the trail where the cigar is.
        /// </summary>
        public void ClearSmoke()
        {
            smoke = new List<Smoke>();
            prevx = -2;
            smoketicker = 0;
        }

        public static int HATS = 25;

        #region Drawing
        #region Cigarettes
        /// <summary>
        /// Draws the cigar and manages its smoke: existing puffs move first, new puffs are added,
        /// finished ones are removed, then all are drawn; prevx and prevy carry the cigar position
        /// between frames.
        /// </summary>
        private void DrawCigar(Vector2 cigpos)
        {
            if (prevx == -2)
            {
                prevx = Game1.RoundFloat(cigpos.X);
                prevy = Game1.RoundFloat(cigpos.Y);
            }
            if (Mini) cigar.Draw(cigpos, game.bg.Flashing ? Color.Black : Color.White, 0.5f);
            else if (Mega) cigar.Draw(cigpos, game.bg.Flashing ? Color.Black : Color.White, 2f);
            else cigar.Draw(cigpos, game.bg.Flashing ? Color.Black : Color.White);
            cigar.StepAnimation();

            // Move smoke
            foreach (Smoke s in smoke)
                s.Update();

            // Make smoke after movement
            if (prevx != Game1.RoundFloat(cigpos.X) || prevy != Game1.RoundFloat(cigpos.Y))
            {
                var newX = Game1.RoundFloat(cigpos.X);
                var newY = Game1.RoundFloat(cigpos.Y);
                smoketicker = 0;
                // When the cigar moved, lays a puff at every pixel step from the old to the new
                // position, moving diagonally until one axis matches, so fast motion leaves an
                // unbroken trail.
                while (prevx != newX || prevy != newY)
                {
                    if (Mini) smoke.Add(new Smoke(game, prevx + 4, prevy));
                    else if (Mega) smoke.Add(new Smoke(game, prevx + 16, prevy));
                    else smoke.Add(new Smoke(game, prevx + 8, prevy));
                    if (prevx < newX) prevx++;
                    else if (prevx > newX) prevx--;
                    if (prevy < newY) prevy++;
                    else if (prevy > newY) prevy--;
                }
            }
            else
            {
                // While still, a 45-frame cycle advances; moving restarts it at 0.
                smoketicker++;
                if (smoketicker >= 45) smoketicker -= 45;
            }

            // make smoke based on timing
            int n;
            // Picks the puff's horizontal offset from the cycle phase so idle smoke sways between
            // 6 and 10 pixels; Mini takes 5 off and Mega adds 10.
            if (smoketicker == 11 || smoketicker == 20) n = 9;
            else if (smoketicker > 11 && smoketicker < 20) n = 10;
            else if (smoketicker == 31 || smoketicker == 45) n = 7;
            else if (smoketicker > 31 && smoketicker < 45) n = 6;
            else n = 8;

            if (Mini) n -= 5;
            else if (Mega) n += 10;
            smoke.Add(new Smoke(game, Game1.RoundFloat(cigpos.X) + n, Game1.RoundFloat(cigpos.Y)));

            // Remove complete smoke
            for (int i = smoke.Count - 1; i >= 0; i--)
            {
                if (smoke[i].IsDone) smoke.RemoveAt(i);
            }

            // Draw smoke after making
            foreach (Smoke s in smoke)
                s.Draw();

            prevx = Game1.RoundFloat(cigpos.X);
            prevy = Game1.RoundFloat(cigpos.Y);
        }
        #endregion

        public void DrawInk()
        {
            if (inkstate == 0) return;
            // Covers the whole canvas with black at inkstate opacity.
            game.DrawSprite(game.texblack, Game1.Canvas, false, Color.Black * inkstate);
        }

        public override void Draw() { Draw(pos); }

        public void Draw(Vector2 newpos)
        {
            // During the shrink after losing Mega, drawing alternates between large and normal
            // every 5 frames for the 60 frames of biggiesmall.
            bool drawmega;
            if (Mega) drawmega = true;
            else if (biggiesmall == 0) drawmega = false;
            else drawmega = (biggiesmall % 10 < 5);

            Color c;
            if (game.bg.Flashing) c = Color.Black;
            else c = Color.White;
            // While flashing, the ship shows for 2 frames and hides for 2; nothing is drawn when
            // dead.
            if (hp > 0 && flash % 4 < 2)
            {
                // arms go first
                if (arms)
                {
                    if (Mini) game.DrawSprite(armtex, Game1.RoundVector(newpos + miniarmpos), armrect, false, c, 0.5f);
                    else if (drawmega) game.DrawSprite(armtex, Game1.RoundVector(newpos + megaarmpos), armrect, false, c, 2);
                    else game.DrawSprite(armtex, Game1.RoundVector(newpos + armpos), armrect, false, c);
                }

                // cigar
                if (hascigar)
                {
                    if (Mini) DrawCigar(newpos + minicigarpos);
                    else if (drawmega) DrawCigar(newpos + megacigarpos);
                    else DrawCigar(newpos + cigarpos);
                }

                // ship otherwise
                if (Mini) IMG.Draw(newpos + minipos, c, 0.5f, gHitbox(newpos));
                else if (drawmega) IMG.Draw(newpos - megapos, c, 2f, gHitbox(newpos));
                else IMG.Draw(newpos, c, 1.0f, gHitbox(newpos));
                if (hascape)
                {
                    if (Mini) cape.Draw(newpos + minicapepos, c, 0.5f, gHitbox(newpos));
                    else if (drawmega) cape.Draw(newpos + megacapepos, c, 2, gHitbox(newpos));
                    else cape.Draw(newpos + capepos, c, 1.0f, gHitbox(newpos));
                    cape.StepAnimation();
                }
                if (hat != -1)
                {
                    if (Mini)
                        game.DrawSprite(hats[hat], Game1.RoundVector(newpos + minihatpos), hatrect, false, c, 0.5f);
                    else
                        if (drawmega) game.DrawSprite(hats[hat], Game1.RoundVector(newpos + megahatpos), hatrect, false, c, 2);
                        else game.DrawSprite(hats[hat], Game1.RoundVector(newpos + hatpos), hatrect, false, c);
                }
                if (bowlhp > 0)
                {
                    // bowltex[3 - bowlhp] selects the intact bowl at 3 hits left, crack1 at 2 and
                    // crack2 at 1.
                    if (Mini)
                        game.DrawSprite(bowltex[3 - bowlhp], Game1.RoundVector(newpos + minibowlpos), bowlrect, false, c, 0.5f);
                    else
                        if (drawmega) game.DrawSprite(bowltex[3 - bowlhp], Game1.RoundVector(newpos + megabowlpos), bowlrect, false, c, 2);
                        else game.DrawSprite(bowltex[3 - bowlhp], Game1.RoundVector(newpos + bowlpos), bowlrect, false, c);
                }
                Rectangle h;
                // The lives bubble takes priority over the mask bubble; both sit above the
                // top-right of the hitbox at the ship's current position, not at newpos.
                if (livesticker > 0)
                {
                    h = gHitbox();
                    lbubble.Draw(new Vector2(h.X + h.Width, h.Y - 44), Color.White);
                    lbubblenumber.Draw(new Vector2(h.X + h.Width + 50, h.Y - 38), Color.White);
                }
                else if (mbubbletimer > 0)
                {
                    h = gHitbox();
                    maskbubble.Draw(new Vector2(h.X + h.Width, h.Y - 44), Color.White);
                }
            }
        }
        #endregion
        #endregion
        #endregion
    }
}
