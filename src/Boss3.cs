/*
 * Runs a boss fight as a state machine keyed on an integer `state`. The states cover an entry
 * glide, an orbiting idle that randomly picks a tentacle swing, an ink spray or a rapid bullet
 * burst, a rightward retreat, and a multi-step death sequence that ends when `state` reaches 782.
 * Each `Update` steps the eye and face animations, runs the boss's own ink bullets through the
 * stage and against the player, and updates and prunes tentacles before advancing the current
 * state. Tentacles are nested objects that own their animation, position and hitboxes, and they
 * kill or bounce the player on contact. The file also holds a calibration screen that changes
 * screen padding with the arrow keys and applies it through the game's resolution setter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace _10SoS {
    public class Boss3 : Ship {

        /// <summary>
        /// Types 1 and 2 are the top and bottom tentacles that stay for the whole fight, slide in
        /// from the right and bounce the player. Types 3 and 4 are one-shot swings. Each swing
        /// first plays a half-transparent warning pass, then a real pass whose hitboxes destroy the
        /// player, and it reports `IsDone` when that pass ends.
        /// </summary>
        private class Tentacle {
            private int type;
            /// <summary>
            /// Frames left to wait before the next animation step; set to 10 in the gap between the
            /// warning pass and the real swing.
            /// </summary>
            private int delay;
            private AniManager IMG;
            private Vector2 pos;
            private Game1 game;
            /// <summary>
            /// True only for types 3 and 4 during their warning pass; while set, the tentacle
            /// cannot kill and is drawn at half opacity.
            /// </summary>
            private bool prediction;

            public Tentacle ( Game1 g, int tentacletype ) {
                game = g;
                type = tentacletype;
                // Top vs Bottom, Static Animations vs Prediction Gestures
                if (type == 1) {
                    IMG = new AniManager ( game, 8 );
                    IMG.SetSprite ( "ships\\kraken-toptentacle" );
                    IMG.Width = 618;
                    IMG.SetPoses ( 8 );
                    IMG.Initialize ();
                    // Starts just past the right edge; `Update` then eases it left until it rests
                    // at x = 22.
                    pos = new Vector2( Game1.WIDTH, 0 );
                    IMG.FRate = 7;
                } else if (type == 2) {
                    IMG = new AniManager ( game, 7 );
                    IMG.SetSprite ( "ships\\kraken-bottomtentacle" );
                    IMG.Width = 620;
                    IMG.SetPoses ( 7 );
                    IMG.Initialize ();
                    // 122 is also the height of the bottom tentacle's tallest hitbox, so that box
                    // ends exactly at the bottom of the screen.
                    pos = new Vector2( Game1.WIDTH, Game1.HEIGHT - 122 );
                    IMG.FRate = 7;
                } else if (type == 3) {
                    IMG = new AniManager ( game, 3 );
                    IMG.SetSprite ( "ships\\kraken-topswing" );
                    IMG.Width = 544;
                    IMG.SetPoses ( 9 );
                    IMG.Initialize ();
                    // X is taken once, at creation, from the player's position, so the swing lands
                    // where the sub was when it spawned, not where it moves afterwards.
                    pos = new Vector2( game.pc.Position.X - 128, 0 );
                        // Centered on front of sub and can grab it all
                    IMG.FRate = 3;
                    prediction = true;
                } else if (type == 4) {
                    IMG = new AniManager ( game, 3 );
                    IMG.SetSprite ( "ships\\kraken-bottomswing" );
                    IMG.Width = 544;
                    IMG.SetPoses ( 9 );
                    IMG.Initialize ();
                    // Bottom-aligned by subtracting the sprite height, so the swing reaches up
                    // from the floor.
                    pos = new Vector2( game.pc.Position.X - 128, Game1.HEIGHT - IMG.Height );
                    IMG.FRate = 3;
                    prediction = true;
                }
            }

            /// <summary>
            /// The top and bottom tentacles never finish. The boss checks this right after each
            /// `Update` and removes swings once their animation has finished.
            /// </summary>
            public bool IsDone {
                get {
                    return ( type == 1 || type == 2 ) ?
                        false :
                        IMG.IsAnimationFinished ();
                }
            }

            /// <summary>
            /// Builds screen-space rectangles from `pos` plus per-frame offsets. For types 3 and 4,
            /// any frame not listed (including 0 and 1) gives an empty list, so those frames cannot
            /// hit. Type 4 mirrors type 3 vertically inside a 244-pixel band: frame 2 of type 3
            /// spans y 0..58, while type 4 spans 186..244.
            /// </summary>
            public List<Rectangle> GetHitBoxes () {
                List<Rectangle> hbs = new List<Rectangle> ();

                    // Static
                if (type == 1) {
                    // A thin 536x26 strip along the top, plus an 82x124 block at its right end.
                    hbs.Add ( new Rectangle( Game1.RoundFloat( pos.X ), Game1.RoundFloat( pos.Y ),
                        536, 26 ) );
                    hbs.Add ( new Rectangle( Game1.RoundFloat( pos.X + 536 ),
                        Game1.RoundFloat( pos.Y ), 82, 124 ) );
                } else if (type == 2) {
                    hbs.Add ( new Rectangle( Game1.RoundFloat ( pos.X ),
                        Game1.RoundFloat ( pos.Y + 84 ), 560, 38 ) );
                    hbs.Add ( new Rectangle( Game1.RoundFloat ( pos.X + 560 ),
                        Game1.RoundFloat ( pos.Y ), 60, 122 ) );
                }

                else if (type == 3) {
                    if (IMG.Frame == 2) hbs.Add ( new Rectangle ( Game1.RoundFloat ( pos.X + 304 ),
                        Game1.RoundFloat ( pos.Y ), 240, 58 ) );
                    else if (IMG.Frame == 3) hbs.Add ( new Rectangle ( Game1.RoundFloat ( pos.X + 270 ),
                        Game1.RoundFloat ( pos.Y ), 232, 90 ) );
                    else if (IMG.Frame == 4) hbs.Add ( new Rectangle ( Game1.RoundFloat ( pos.X + 254 ),
                        Game1.RoundFloat ( pos.Y ), 222, 120 ) );
                    else if (IMG.Frame == 5) {
                        // Three boxes stepping down and right: y 0..92, 92..152 and 136..162. Type
                        // 4 flips these to 152..244, 92..152 and 82..108.
                        hbs.Add ( new Rectangle ( Game1.RoundFloat ( pos.X + 256 ),
                            Game1.RoundFloat ( pos.Y ), 84, 92 ) );
                        hbs.Add ( new Rectangle ( Game1.RoundFloat ( pos.X + 282 ),
                            Game1.RoundFloat ( pos.Y + 92 ), 92, 60 ) );
                        hbs.Add ( new Rectangle ( Game1.RoundFloat ( pos.X + 374 ),
                            Game1.RoundFloat ( pos.Y + 136 ), 72, 26 ) );
                    } else if (IMG.Frame == 6) hbs.Add ( new Rectangle ( Game1.RoundFloat ( pos.X + 218 ),
                        Game1.RoundFloat ( pos.Y ), 148, 244 ) );
                    else if (IMG.Frame == 7) hbs.Add ( new Rectangle ( Game1.RoundFloat ( pos.X + 70 ),
                        Game1.RoundFloat ( pos.Y ), 124, 200 ) );
                    else if (IMG.Frame == 8) {
                        hbs.Add ( new Rectangle ( Game1.RoundFloat ( pos.X ),
                            Game1.RoundFloat ( pos.Y ), 112, 50 ) );
                        hbs.Add ( new Rectangle ( Game1.RoundFloat ( pos.X + 16 ),
                            Game1.RoundFloat ( pos.Y + 50 ), 74, 72 ) );
                    }
                }

                else if (type == 4) {
                    if (IMG.Frame == 2) hbs.Add ( new Rectangle ( Game1.RoundFloat ( pos.X + 304 ),
                        Game1.RoundFloat ( pos.Y + 186 ), 240, 58 ) );
                    else if (IMG.Frame == 3) hbs.Add ( new Rectangle ( Game1.RoundFloat ( pos.X + 270 ),
                        Game1.RoundFloat ( pos.Y + 154 ), 232, 90 ) );
                    else if (IMG.Frame == 4) hbs.Add ( new Rectangle ( Game1.RoundFloat ( pos.X + 254 ),
                        Game1.RoundFloat ( pos.Y + 124 ), 222, 120 ) );
                    else if (IMG.Frame == 5) {
                        hbs.Add ( new Rectangle ( Game1.RoundFloat ( pos.X + 256 ),
                            Game1.RoundFloat ( pos.Y + 152 ), 84, 92 ) );
                        hbs.Add ( new Rectangle ( Game1.RoundFloat ( pos.X + 282 ),
                            Game1.RoundFloat ( pos.Y + 92 ), 92, 60 ) );
                        hbs.Add ( new Rectangle ( Game1.RoundFloat ( pos.X + 374 ),
                            Game1.RoundFloat ( pos.Y + 82 ), 72, 26 ) );
                    } else if (IMG.Frame == 6) hbs.Add ( new Rectangle ( Game1.RoundFloat ( pos.X + 218 ),
                        Game1.RoundFloat ( pos.Y ), 148, 244 ) );
                    else if (IMG.Frame == 7) hbs.Add ( new Rectangle ( Game1.RoundFloat ( pos.X + 70 ),
                        Game1.RoundFloat ( pos.Y + 44 ), 124, 200 ) );
                    else if (IMG.Frame == 8) {
                        hbs.Add ( new Rectangle ( Game1.RoundFloat ( pos.X ),
                            Game1.RoundFloat ( pos.Y + 194 ), 112, 50 ) );
                        hbs.Add ( new Rectangle ( Game1.RoundFloat ( pos.X + 16 ),
                            Game1.RoundFloat ( pos.Y + 122 ), 74, 72 ) );
                    }
                }

                return hbs;
            }

            /// <summary>
            /// `cankill` is false once the boss is past its fighting states. `xvel` is nonzero only
            /// while the boss retreats, so the tentacles slide right with it.
            /// </summary>
            public void Update ( bool cankill, float xvel ) {
                if (delay > 0) {
                    delay--;
                    return;
                }

                IMG.StepAnimation ();

                // Hits are disabled for the whole warning pass, whatever `cankill` says. When the
                // pass ends, the tentacle pauses 10 frames, slows from `FRate` 3 to 5, and
                // restarts from frame 0 as the real swing.
                if ( prediction ) {
                    cankill = false;
                    if (IMG.IsAnimationFinished ()) {
                        prediction = false;
                        delay = 10;
                        IMG.FRate = 5;
                        IMG.SetFrame ( 0 );
                    }
                }

                // Without a push, the top and bottom tentacles move left each frame by 4% of X,
                // capped at 10 pixels. At X = 800 they move 10, at X = 100 they move 4, and the
                // clamp stops them landing below 22.
                if (type < 3) {
                    if (xvel > 0) pos.X += xvel;
                    else if (pos.X > 22) {
                        pos.X -= Math.Min ( 10, pos.X * 0.04f );
                        if (pos.X < 22) pos.X = 22;
                    }
                } else {
                    // Gating on `FCounter == FRate` limits the sound to one tick of frame 4, so
                    // the swing sound plays once per real swing instead of every tick of that
                    // frame.
                    if (!prediction && IMG.FRate == IMG.FCounter && IMG.Frame == 4)
                        game.sfx.Play ( "tentacleswing" );
                    if (xvel > 0) pos.X += xvel;
                }

                if (cankill) {
                    List<Rectangle> hbs = GetHitBoxes ();
                    Rectangle playerhitbox = game.pc.gHitbox ();
                    foreach ( Rectangle r in hbs ) {
                        // Checks each hitbox in turn and stops at the first one touching the
                        // player, so one contact triggers one reaction.
                        if ( r.Intersects ( playerhitbox ) || r.Contains ( playerhitbox ) ) {
                            // Swings destroy the player outright. The top and bottom tentacles
                            // only bounce the player, with direction 1 for the top tentacle and -1
                            // for the bottom one.
                            if (type > 2) game.pc.Destroy ();
                            else game.pc.Bunce ( type == 1 ? 1 : -1 );
                            break;
                        }
                    }
                }
            }

            public void Draw ( Color clr ) {
                if ( prediction ) IMG.Draw ( pos,  clr * 0.5f );
                else IMG.Draw ( pos, clr );
            }
        }

        /// <summary>
        /// Orbit tuning shared by every instance: `orbity` is the vertical acceleration per frame,
        /// `orbitx` the horizontal drift speed, and `orbitmax` the vertical speed at which the
        /// direction flips.
        /// </summary>
        private static float orbitmax = 0.8f;
        private static float orbitx = 0.15f;
        private static float orbity = 0.025f;
        /// <summary>
        /// Countdown before the next shot; also used as the pause between the ink spray and the
        /// bullet burst.
        /// </summary>
        private int shotdelay;
        /// <summary>
        /// Shots left in the current volley or burst.
        /// </summary>
        private int shotcounter;
        private int orbitdir;
        /// <summary>
        /// Frames the idle eye holds frame 0 before its next blink. `Random.Next(45, 120)` gives 45
        /// to 119.
        /// </summary>
        private int eyedelay;

        private int facestate; // 1 static, 2 throb, 3 throb
        /// <summary>
        /// Frames left before `Shake` picks a new random offset.
        /// </summary>
        private int shaketicker;

        private int eyestate; // 0 static, 1 dilate, 2, constrict
        /// <summary>
        /// Set through `SetBossStage`; `Destroy` calls `BossDefeated` on it, so it must be set
        /// before the boss can die.
        /// </summary>
        private ModeBoss bossstage;
        private Vector2 eyepos;
        private AniManager eye;

        private List<Tentacle> tentacles;
        /// <summary>
        /// Bullets owned by the boss rather than the stage. They are collided against the player
        /// here, drawn beneath the tentacles and head, and cleared as a group during the death
        /// sequence.
        /// </summary>
        private List<Bullet> ink;

        private Vector2 shakeoffset;

        /// <summary>
        /// Opacity of a full-screen black overlay; it rises in state 779 and falls back to 0 in
        /// state 781.
        /// </summary>
        private float black;    //  Transition opacity for when boss is destroyed
        private float eyeblack; //  Opacity in fifth phase

        /// <summary>
        /// Starts off the right edge at y 60, moving left at 4.35 pixels per frame. It waits 15
        /// frames before moving. Both of the tentacles that stay for the fight exist from the
        /// start.
        /// </summary>
        public Boss3 ( Game1 g, float inithp ) : base ( g ) {
            score = 1000;
            hpm = GetHPM;
            hp = inithp;
            IMG.SetSprite ( "ships\\kraken-head" );
            IMG.Width = 106;
            IMG.SetPoses ( 2, 4 );
            IMG.Initialize ();
            IMG.FRate = 20;
            pos = new Vector2 ( Game1.WIDTH, 60 );
            eye = new AniManager ( game );
            eye.SetSprite ( "ships\\kraken-eye" );
            eye.Width = 64;
            eye.SimpleInitialize ();
            eyepos = new Vector2 ( 42, 34 );
            state = 0;
            velocity = new Vector2 ( -4.35f, 0 );
            shotdelay = 1;
            confetti = 128;
            orbitdir = 1;
            shotcounter = 0;
            eyedelay = game.rand.Next ( 45, 120 );
            facestate = 1;
            tentacles = new List<Tentacle> ();
            tentacles.Add ( new Tentacle ( game, 1 ) );
            tentacles.Add ( new Tentacle ( game, 2 ) );
            delay = 15;
            shakeoffset = Vector2.Zero;
            eyestate = 0;
            black = 0;
            eyeblack = 0;
            ink = new List<Bullet> ();
        }

        public static float GetHPM { get { return 180; } }

        /// <summary>
        /// True only at the end of the death sequence, not when hp first reaches 0.
        /// </summary>
        public override bool IsDone () {
            return state == 782;
        }

        public override void SetBossStage ( ModeBoss bs ) {
            bossstage = bs;
        }

        /// <summary>
        /// In states above 90 (retreat and death) contact does nothing. Otherwise a touching ship
        /// is destroyed and the boss takes no harm.
        /// </summary>
        public override void Collision ( Ship s ) {
            if (state > 90)
                return;

            if (!CanCollide () || !s.CanCollide () || s.IsDone ())
                return;

            if (!gHitbox ().Intersects ( s.gHitbox () )) return;

            s.Destroy ();
        }

        /// <summary>
        /// Ignores bullets in states above 90. A hit applies damage, and `Strikes` is told whether
        /// that hit brought hp to exactly 0.
        /// </summary>
        public override void Collision ( Bullet b ) {
            if (state > 90)
                return;

            if (!CanCollide ()) return;

            if ( b.done ) return;

            if (!gHitbox ().Intersects ( b.gHitbox () )) {
                if ( gHitbox ().Intersects ( b.gHitbox () ) )
                    b.Strikes ( false );
                return;
            }

            Damage ( b.Damage );
            b.Strikes ( hp == 0 );
        }

        /// <summary>
        /// Damage is ignored in states above 90, so the boss cannot be hurt while retreating or
        /// dying.
        /// </summary>
        public override void Damage ( float dmg ) {
            if (state > 90)
                return;
            base.Damage ( dmg, true );
        }

        /// <summary>
        /// With hp used up, clamps hp to 0, starts the death sequence at 777 and notifies the
        /// stage. Any call with hp remaining switches to the retreat state 99 instead.
        /// </summary>
        public override void Destroy () {
            if ( hp <= 0 ) {
                hp = 0;
                state = 777;
                bossstage.BossDefeated ();
            } else state = 99;
        }

        /// <summary>
        /// Vertical speed ramps by 0.025 per frame until it passes ±0.8, then reverses. From 0 it
        /// takes about 33 frames to pass 0.8, and then about 66 more to pass -0.8. Horizontal speed
        /// flips with `orbitdir`, so the boss sways back and forth by 0.15 pixels per frame while
        /// it bobs.
        /// </summary>
        private void Orbit () {
            velocity.Y += orbity * orbitdir;
            velocity.X = orbitx * orbitdir;
            pos += velocity;
            if (orbitdir == 1 && velocity.Y > orbitmax) orbitdir = -1;
            else if (orbitdir == -1 && velocity.Y < -orbitmax) orbitdir = 1;
        }

        /// <summary>
        /// A new offset is chosen on every fifth call: 0 to 6 pixels in x and -4 to 4 in y. The
        /// ticker counts down 4, 3, 2, 1, 0 between picks.
        /// </summary>
        private void Shake () {
            if (shaketicker > 0) {
                shaketicker--;
            } else {
                shakeoffset = new Vector2 ( game.rand.Next ( 7 ), game.rand.Next ( 9 ) - 4 );
                shaketicker = 4;
            }
        }

        /// <summary>
        /// Eye state 1 steps until frame 3 and holds it, and state 2 steps until frame 0. In any
        /// other state the eye idles at frame 0 for `eyedelay` frames, plays a full blink, and
        /// rolls a new delay when the animation finishes.
        /// </summary>
        private void StepEye () {
            if (eyestate == 1) { // Dilate
                if (eye.Frame != 3)
                    eye.StepAnimation ();
            } else if (eyestate == 2) { // Constrict
                if (eye.Frame != 0)
                    eye.StepAnimation ();
            } else {
                if (eye.Frame == 0 && eyedelay > 0) {
                    eyedelay--;
                } else {
                    eye.StepAnimation ();
                    if (eye.IsAnimationFinished ())
                        eyedelay = game.rand.Next ( 45, 120 );
                }
            }
        }

        /// <summary>
        /// Face state 1 finishes any pose-1 animation and then returns to pose 0. States 2 and 3
        /// both let pose 0 finish before switching to pose 1. State 2 then loops frames 2 and 3 as
        /// a throb, while state 3 plays pose 1 freely. State 30 waits on that switch to pose 1.
        /// </summary>
        private void StepFace () {
            if (facestate == 1) {
                if (IMG.Pose == 0)
                    IMG.StepAnimation ();
                else {
                    IMG.StepAnimation ();
                    if (IMG.IsAnimationFinished ())
                        IMG.SetPose ( 0 );
                }
            } else if (facestate == 2) {
                if (IMG.Pose == 0) {
                    if (IMG.IsAnimationFinished ())
                        IMG.SetPose ( 1 );
                    else
                        IMG.StepAnimation ();
                } else {
                    IMG.StepAnimation ();
                    if (IMG.Frame == 3 && IMG.IsAnimationFinished ())
                        IMG.SetFrame ( 2 ); // Loop
                }
            } else if (facestate == 3) {
                if (IMG.Pose == 0) {
                    if (IMG.IsAnimationFinished ())
                        IMG.SetPose ( 1 );
                    else
                        IMG.StepAnimation ();
                } else
                    IMG.StepAnimation ();
            }
        }

        /// <summary>
        /// Tentacles, ink and animations run before the state switch, so they keep moving even
        /// while state 0 returns early during its start delay.
        /// </summary>
        public override void Update () {
            StepEye ();
            StepFace ();
            stage.HandleBullets ( ink );
            foreach (Bullet b in ink)
                game.pc.Collision ( b );

            float tentxvel;
            if (state == 99) tentxvel = velocity.X;
            else tentxvel = 0;
            // Walks backwards so `RemoveAt` does not skip the tentacle that moves into the removed
            // slot.
            for (int i = tentacles.Count - 1; i >= 0; i--) {
                tentacles[i].Update ( state < 90, tentxvel );
                if (tentacles[i].IsDone)
                    tentacles.RemoveAt ( i );
            }

            if (flash > 0) flash--;

            // Entry glide: speed decays by 4% per frame until it is no faster than 0.25. Starting
            // at -4.35, that takes about 70 frames (4.35 x 0.96^70 is about 0.25), after which the
            // boss stops and starts orbiting.
            if (state == 0) {
                if (delay > 0) {
                    delay--;
                    return;
                }
                pos += velocity;
                velocity.X *= 0.96f;
                if (velocity.X >= -0.25f) {
                    state++;
                    velocity = Vector2.Zero;
                }
            } else if (state == 1) {
                Orbit ();
                if (delay > 0)
                    delay--;
                else {
                    // `Next(5)` picks 0 for a top swing, 1 for a bottom swing and 2 for the bullet
                    // burst. Both 3 and 4 pick the ink spray, so the spray comes up 2 times in 5.
                    int move = game.rand.Next ( 5 );
                    if (move == 0) state = 10;
                    else if (move == 1) state = 20;
                    else if (move == 2) state = 40;
                    else state = 30;
                }
            } else if (state == 10) {
                // Spawns the swing and goes back to orbiting, with 90 frames before the next pick.
                tentacles.Add ( new Tentacle ( game, 3 ) );
                delay = 90;
                state = 1;
            } else if (state == 20) {
                tentacles.Add ( new Tentacle ( game, 4 ) );
                delay = 90;
                state = 1;
            } else if (state == 30) {
                // Waits until the face has switched to pose 1, then fires 2 volleys with the face
                // animation slowed to `FRate` 10.
                if (facestate != 3) facestate = 3;
                if (IMG.Pose == 1) {
                    state++;
                    shotcounter = 2;
                    IMG.FRate = 10;
                }
                Orbit ();
            } else if (state == 31) {
                // Fires once per animation cycle, on the tick of frame 2 where `FCounter` is 5.
                // Each volley is three ink blobs 12 pixels apart, centred on their spawn points
                // and fanned up, straight and down.
                if (IMG.Frame == 2 && IMG.FCounter == 5) {
                    Bullet blt = new Bullet ( game, 9, false, pos + new Vector2 ( 10, 130 ) );
                    blt.Position -= new Vector2 ( blt.IMG.Width / 2, blt.IMG.Height / 2 );
                    blt.Velocity = new Vector2 ( -3, -0.5f );
                    ink.Add ( blt );
                    blt = new Bullet ( game, 9, false, pos + new Vector2 ( 10, 142 ) );
                    blt.Position -= new Vector2 ( blt.IMG.Width / 2, blt.IMG.Height / 2 );
                    blt.Velocity = new Vector2 ( -3.5f, 0 );
                    ink.Add ( blt );
                    blt = new Bullet ( game, 9, false, pos + new Vector2 ( 10, 154 ) );
                    blt.Position -= new Vector2 ( blt.IMG.Width / 2, blt.IMG.Height / 2 );
                    blt.Velocity = new Vector2 ( -3, 0.5f );
                    ink.Add ( blt );
                    shotcounter--;
                    game.sfx.Play ( "bubble" + (game.rand.Next ( 4 ) + 1) );
                    // After the last volley, the face goes back to its static state and the boss
                    // skips straight to the burst state with a 45-frame pause.
                    if (shotcounter < 1) {
                        state = 40;
                        IMG.SetFrame ( 3 );
                        facestate = 1;
                        shotdelay = 45;
                    }
                }
                Orbit ();
            } else if (state == 40) {
                if (shotdelay > 0) shotdelay--;
                else {
                    // Sets up a burst of 3 x 4..7 shots, that is 12, 15, 18 or 21.
                    shotcounter = 3 * game.rand.Next ( 4, 8 );
                    facestate = 2;
                    state++;
                }
                Orbit ();
            } else if (state == 41) {
                Orbit ();
                // Holds fire until the throbbing face reaches frame 2.
                if (IMG.Frame == 2) state++;
            } else if (state == 42) {
                if (shotdelay > 0) shotdelay--;
                else {
                    Bullet blt = new Bullet ( game, 10, false, pos + new Vector2 ( 12, 130 ) );
                    // `yoff` is in [-0.3, 0.3). The direction (-1 + |yoff|, yoff) always points
                    // left and spreads up or down; for example, yoff 0.3 gives (-0.7, 0.3).
                    float yoff = ((float)game.rand.NextDouble () * 0.6f) - 0.3f;
                    blt.SetDirection ( new Vector2 ( -1 + Math.Abs ( yoff ), yoff ) );
                    // These shots go to the stage's bullet list, not to `ink`, so the stage
                    // handles them like other enemy bullets. They fire every 8 frames, and the
                    // burst ends with 45 idle frames.
                    stage.AddBullet ( blt, false );
                    game.sfx.Play ( "krakenbullets" );
                    shotdelay = 8;
                    shotcounter--;
                    if (shotcounter < 1) {
                        delay = 45;
                        state = 1;
                        facestate = 1;
                    } 
                }
                Orbit ();
            } else if (state == 99) {
                // Retreat accelerates right by 0.2 per frame; the tentacles receive this same x
                // velocity from the top of `Update`.
                velocity.X += 0.2f;
                pos.X += velocity.X;
            } else if (state == 777) { // Lightning: Screen and Face Blackens
                game.bg.SetLightning ( true );
                Shake ();
                Orbit ();
                facestate = 2; // Throb
                // Sets up the dying spray: 12 ink blobs, 10 frames apart.
                shotdelay = 10;
                shotcounter = 12;
                eyestate = 2;
                state++;
                game.sfx.Play ( "krakenmoan" );
            } else if (state == 778) { // Ink/Vomit Excess Calamari
                Orbit ();
                Shake ();
                if (shotdelay > 0) shotdelay--;
                else {
                    // Dying ink uses the same random leftward spread as the burst. It goes into
                    // `ink` so that state 779 can clear it.
                    Bullet blt = new Bullet ( game, 9, false, pos + new Vector2 ( 10, 142 ) );
                    blt.Position -= new Vector2 ( blt.IMG.Width / 2, blt.IMG.Height / 2 );
                    float yoff = ((float)game.rand.NextDouble () * 0.6f) - 0.3f;
                    blt.SetDirection ( new Vector2 ( -1 + Math.Abs ( yoff ), yoff ) );
                    ink.Add ( blt );
                    shotdelay = 10;
                    shotcounter--;                    
                    if (shotcounter < 1)
                        state++;
                }
            } else if (state == 779) {
                Shake ();
                // The black overlay rises 0.015 per frame, reaching full in about 67 frames. Then
                // tentacles and every bullet are removed and the eye starts dilating.
                if (black < 1) black = Math.Min ( 1, black + 0.015f );
                else {
                    tentacles.Clear ();
                    ink.Clear ();
                    stage.ClearBullets ( false );
                    eye.FRate = 15;
                    eyestate = 1;
                    delay = 20;
                    state++;
                    velocity.Y = 0;
                }
            }
            else if (state == 780) {
                // The boss sinks, accelerating by 0.02 up to about 1 pixel per frame. Once the eye
                // is fully dilated at frame 3, it waits 20 frames and then fades the eye over
                // about 100 frames before ending the lightning.
                if (velocity.Y < 1) velocity.Y += 0.02f;
                pos.Y += velocity.Y;
                if (eye.Frame == 3) {
                    if ( delay > 0 ) delay--;
                    else if (eyeblack < 1) eyeblack += 0.01f;
                    else {
                        delay = 60;
                        state++;
                        game.bg.SetLightning ( false );
                    }
                }
            }
            else if (state == 781) {
                // Keeps sinking. After 60 frames, the overlay fades out at 0.02 per frame (about
                // 50 frames), and then `state` 782 makes `IsDone` true.
                if (velocity.Y < 1) velocity.Y += 0.02f;
                pos.Y += velocity.Y;
                if (delay > 0) delay--;
                else if (black > 0) black -= 0.02f;
                else state++;
            }
        }
        
        /// <summary>
        /// Tints black while the background flashes and red while `flash` counts down after a hit.
        /// The draw order is ink, tentacles, head, black overlay and then the eye, so the eye stays
        /// visible on top of the darkened screen. The head and tentacles are skipped in state 781
        /// as the overlay fades away.
        /// </summary>
        public override void Draw () {
            Color clr;
            if (game.bg.Flashing) clr = Color.Black;
            else if (flash > 0) clr = Color.Red;
            else clr = Color.White;

            foreach (Bullet b in ink)
                b.Draw ();

            if (state != 781) {
                foreach (Tentacle t in tentacles)
                    t.Draw ( clr );
                IMG.Draw ( pos + shakeoffset, clr );
            }

            // Lowers the eye by 2 pixels whenever the head is not on frame 0.
            int shakeoff;
            if (IMG.Frame == 0) shakeoff = 0;
            else shakeoff = 2;

            if (black > 0)
                game.DrawSprite ( game.texblack, Game1.Canvas, false, Color.Black * black );

            if (eyeblack > 0)
                eye.Draw ( pos + eyepos + shakeoffset + new Vector2 ( 0, shakeoff ),
                    clr * (1 - eyeblack) );
            else
                eye.Draw ( pos + eyepos + shakeoffset + new Vector2 ( 0, shakeoff ), clr );
        }
    }

    /// <summary>
    /// Calibration screen: arrow keys change the screen padding in steps of 4 pixels, with a
    /// 45-frame lockout after each change. Back or Shoot ends it.
    /// </summary>
    public class Resolutionizer {
        private Game1 game;
        private int padx;
        private int pady;
        private int delx;
        private int dely;
        private int delay;
        private bool done;

        public Resolutionizer ( Game1 g, int x, int y ) {
            padx = x;
            pady = y;
            game = g;
            done = false;
            game.bg.New ( 1, false, 0 );
        }

        public bool IsDone { get { return done; } }

        public void Update () {
            if (done) return;

            // Back or Shoot finishes the screen on any frame, even during the lockout.
            if (game.KeyPress ( Game1.BTN.BACK ) || game.KeyPress ( Game1.BTN.SHOOT )) {
                done = true;
            } else if (delay > 0) {
                delay--;
            } else {
                delx = 0;
                dely = 0;
                // Up adds to the vertical padding and Down subtracts; Left adds to the horizontal
                // padding and Right subtracts.
                if (game.KeyPress ( Game1.BTN.UP )) dely = 4;
                else if (game.KeyPress ( Game1.BTN.DOWN )) dely = -4;
                if (game.KeyPress ( Game1.BTN.LEFT )) delx = 4;
                else if (game.KeyPress ( Game1.BTN.RIGHT )) delx = -4;
                // Applies only when something changed and neither new value would be negative. At
                // `padx` 0, pressing Right and Up together changes nothing, because the x sum is
                // -4. Accepted values are clamped to 0..1600 and 0..900.
                if (padx + delx >= 0 && pady + dely >= 0 && (delx != 0 || dely != 0)) {
                    padx = Math.Max ( 0, padx + delx );
                    padx = Math.Min ( 1600, padx );
                    pady = Math.Max ( 0, pady + dely );
                    pady = Math.Min ( 900, pady );
                    game.SetResolution ( padx, pady );
                    delay = 45;
                }
            }
        }

        /// <summary>
        /// Each corner gets a red 16x16 square with a white 14x14 square drawn over it, leaving a
        /// 2-pixel red strip along the two sides that touch the screen edges.
        /// </summary>
        public void Draw () {
            game.DrawText ( 3, "Use the arrows to adjust screen size until", new Vector2 ( 100, 180 ) );
            game.DrawText ( 3, "the white squares are in the corners of", new Vector2 ( 110, 200 ) );
            game.DrawText ( 3, "the screen", new Vector2 ( 250, 220 ) );
            game.DrawSprite ( game.texblack, new Rectangle ( 0, 0, 16, 16 ), false, Color.Red );
            game.DrawSprite ( game.texblack, new Rectangle ( 0, Game1.HEIGHT - 16, 16, 16 ), false, Color.Red );
            game.DrawSprite ( game.texblack, new Rectangle ( Game1.WIDTH - 16, 0, 16, 16 ), false, Color.Red );
            game.DrawSprite ( game.texblack, new Rectangle ( Game1.WIDTH - 16, Game1.HEIGHT - 16, 16, 16 ), false, Color.Red );
            game.DrawSprite ( game.texblack, new Rectangle ( 2, 2, 14, 14 ), false, Color.White );
            game.DrawSprite ( game.texblack, new Rectangle ( 2, Game1.HEIGHT - 16, 14, 14 ), false, Color.White );
            game.DrawSprite ( game.texblack, new Rectangle ( Game1.WIDTH - 16, 2, 14, 14 ), false, Color.White );
            game.DrawSprite ( game.texblack, new Rectangle ( Game1.WIDTH - 16, Game1.HEIGHT - 16, 14, 14 ), false, Color.White );
        }
    }
}
