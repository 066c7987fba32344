#region Using Statements
using System; using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion
namespace _10SoS {
    /// <summary>
    /// Serpent boss driven by an integer state machine: 0 intro, 10 idle, 20-21 fireball, 30-33
    /// laser, 99 pushed off after a laser hit, 777-781 staged death.
    /// </summary>
    public class Boss2 : Ship {
        //Variables
            private int shotdelay;
            private int shooting;
            private int targetpos;
            private int consecutive;
            private int laserpixelticker;
            private bool GoUp, Recalculate;
            private bool flashing, drawlaser;
            /// <summary>
            /// Notified when the boss dies (state 777) and again when the death sequence finishes
            /// (state 781).
            /// </summary>
            private ModeBoss bossstage;
            //Levels - Difference from target height for when to move up/down
            static int YTOP = 110, YBOTTOM = 200;
            /// <summary>
            /// Ordered from the neck back; each part chases the one in front of it, so index order
            /// is the chain order.
            /// </summary>
            List<BodyPart> body;
            //Laser Beam
                private AniManager lasercharge;
                private AniManager laserbeam;
                private Rectangle laserrect;
        //Constructor
            public Boss2(Game1 g, float inithp) : base(g) {
                // hpm reads the static GetHPM, so max HP is always 75 whatever inithp is passed.
                score = 1000; hpm = GetHPM; hp = inithp;
                IMG.SetSprite("ships\\serpent-head");
                IMG.Width = 70; IMG.SimpleInitialize();
                pos = new Vector2(Game1.WIDTH, 130);
                targetpos = 170; state = 0;
                velocity = new Vector2(-3,3);
                shotdelay = 5; shooting = 0;
                confetti = 32; consecutive = 0;
                GoUp = false; Recalculate=false;
                flashing=false;
                //Body parts init
                body = new List<BodyPart>();
                body.Add(new BodyPart(game, pos + new Vector2(60,0), "ships\\serpent-body1"));
                body.Add(new BodyPart(game, pos + new Vector2(86,0), "ships\\serpent-body2"));
                body.Add(new BodyPart(game, pos + new Vector2(112,0), "ships\\serpent-body2"));
                body.Add(new BodyPart(game, pos + new Vector2(138,0), "ships\\serpent-body1"));
                body.Add(new BodyPart(game, pos + new Vector2(164,0), "ships\\serpent-body2"));
                body.Add(new BodyPart(game, pos + new Vector2(190,0), "ships\\serpent-body2"));
                // The last two parts start at the same X; UpdateBody spaces them 21 pixels apart
                // over the first frames.
                body.Add(new BodyPart(game, pos + new Vector2(190,0), "ships\\serpent-body2"));
                //Lasers Init
                lasercharge = new AniManager(game);
                lasercharge.SetSprite("bullets\\serpent-lasercharge");
                lasercharge.Width = 112;
                // Pose 0 is the charge-up, pose 1 the firing loop; state 32 switches to pose 1
                // when pose 0 finishes.
                lasercharge.SetPoses(new short[] { 7,15 });
                lasercharge.Initialize();
                laserbeam = new AniManager(game);
                laserbeam.SetSprite("bullets\\serpent-laserbeam");
                laserbeam.Width = 2;
                laserbeam.SimpleInitialize(); laserbeam.FRate=4;
                // laserrect (The hitbox) is set later when the beam should be fired.
                    //y value + 23-25 is the middle
            }
        //Getters
            public static float GetHPM { get { return 75; } }
            //Get whether a boss should move to the next level or not
            public override bool IsDone() { return state==781; }
        //Pass in reference
            public override void SetBossStage(ModeBoss bs) { bossstage = bs; }
        //Collision
            public override void Collision(Ship s) { //Crash into serpent
                // Every state above 80 is a retreat or death state, so the head stops destroying
                // ships it touches.
                if (state > 80) { return; } //termination
                if (!this.CanCollide() || !s.CanCollide() || s.IsDone()) return;
                if (!gHitbox().Intersects(s.gHitbox())) return;
                s.Destroy();
            }
            public override void Collision(Bullet b) {
                if (hp <= 0) { return; }
                base.Collision(b); //Boss code.
                #region Bullet hits the serpent walking body
                // While the head is flashing from a hit, bullets pass through the body instead of
                // being blocked.
                if(flash>0){return;} //no damage for body parts when invulnerable.
                Rectangle brect = b.gHitbox(); //get bullet hitbox.
                for(int i=0;i<body.Count;i++) {
                    // Blocks the bullet once for every part it overlaps, with no break after the
                    // first.
                    if(body[i].Hitbox.Intersects(brect)) b.Strikes(false); //body parts block the bullet
                }
                #endregion
            }
        //End-game Death Code
            public override void Destroy() {
                drawlaser = false; laserpixelticker = 0;
                // With HP left, Destroy means the boss was knocked out rather than killed, and it
                // drifts off in state 99.
                if (hp <= 0) {
                    hp = 0; state = 777; //DEATH
                    bossstage.BossDefeated();
                } else { //Deals with a laser scenario
                    state = 99; //FLAZOR
                }
            }
            public override void Damage(float dmg) {
                // Death and retreat states ignore damage, so HP cannot fall again after state 777
                // is set.
                if (state > 80) { return; } //Dying can't be damaged.
                base.Damage(dmg, true);
            }
            /// <summary>
            /// Automatically set the world-respect frame.
            /// </summary>
            private void SetFrame() {
                // Frame 1 is the open-mouth frame, held while shooting counts down or while
                // knocked out.
                if((state==99||shooting>0)&&IMG.Frame!=1) IMG.SetFrame(1);
                if(shooting==0&&IMG.Frame!=0) IMG.SetFrame(0);
            }
        /// <summary> 1- Movement Code.
        /// Grab a new target height, to get the serpent to move to.
        /// </summary>
            private void NewHeight() {
                int rand;
                // The most a single retarget can move targetpos.
                int maxstep=80;
                if(GoUp) {
                    //Make a new target position, at most {maxstep} pixels away.
                    if(pos.Y<YTOP+10) rand=YTOP; else rand = game.rand.Next(YTOP, Math.Max(YTOP+1, Game1.RoundFloat(pos.Y)-30));
                    // Steps at most 80 toward the new height. For example, targetpos 200 and rand
                    // 110 gives 120.
                    if(targetpos-rand>maxstep) targetpos-=maxstep; else targetpos = rand;
                } else { //Go down
                    // Mirror of the upward case. Math.Min keeps the lower bound under YBOTTOM, so
                    // the range never becomes empty.
                    if(pos.Y>YBOTTOM-10) rand=YBOTTOM; else rand = game.rand.Next(Math.Min(Game1.RoundFloat(pos.Y)+30, YBOTTOM-1), YBOTTOM);
                    if(rand-targetpos>maxstep) targetpos+=maxstep; else targetpos = rand;
                }
                // Alternates direction on every call, so the serpent weaves instead of drifting
                // one way.
                GoUp = !GoUp; Recalculate = false;
            }
            private void Slither(bool RecalculateOnPass) {
                // Retargets only when the head sits on targetpos almost at rest. A non-zero
                // vertical speed usually carries it past instead.
                if(Game1.RoundFloat(pos.Y)==targetpos && Math.Abs(velocity.Y) < 1.0f && RecalculateOnPass) {
                    NewHeight();
                } else {
                    // After an overshoot, waits until the speed is near zero (the turning point)
                    // before picking a new height.
                    if(Math.Abs(velocity.Y)<0.2f && Recalculate) NewHeight(); //Keep recalculating if not recalculated.
                    int dir=(targetpos-pos.Y>0)?1:-1;
                    //Move twoards the target height, the closer it gets, the slower it goes.
                    if(dir==1) velocity.Y = Math.Min(3.5f, velocity.Y+0.13f);
                    else velocity.Y = Math.Max(-3.5f, velocity.Y-0.13f);
                    pos.Y += velocity.Y;
                    // A negative product means the head has crossed the target since dir was
                    // computed.
                    if((targetpos-pos.Y)*dir<0 && RecalculateOnPass) { //Sign difference represents 'passing'
                        Recalculate = true;
                    }
                }
            }
        //2- Slithering Body Code
            private void UpdateBody() {
                // Iterates backward so RemoveAt(i) does not shift the parts still to be visited.
                for(int i=body.Count-1;i>=0;i--) { //Reversed
                    // The neck part is anchored to the head, offset from its right edge.
                    if(i==0) body[0].Update(pos + new Vector2(IMG.Width-22, 4f));
                    else body[i].Update(body[i-1].Position+new Vector2(21,0));
                    if(body[i].IsDone) body.RemoveAt(i);
                }
            }
        //Begin 'This hurt'
        public override void Update() {
            if(flash>0) flash--;
            if(laserpixelticker>0) laserpixelticker--;
            #region INTRO
            if(state==0) {
                Slither(false);
                pos.X += velocity.X;
                if(pos.X<Game1.WIDTH-200) { //Slow Stagger
                    velocity.X *= .95f;
                    if(velocity.X > -.25f) {
                        velocity = Vector2.Zero;
                        state = 10; //Easy start.
                    }
                }
            #endregion
            #region NORMAL
            } else if(state==10) {
                Slither(true);
                if(shooting>0) shooting--;
                shotdelay--;
                if(shotdelay<1) { //Pick an attack.
                    // About a 1 in 5 chance of a laser; otherwise a fireball.
                    if(game.rand.Next(5)==4) state=30; //Laser attack
                    else state = 20; //Fire ball attack
                }
            #endregion
            #region FIREBALL ATTACK
            } else if(state==20) {
                Slither(true);
                shooting = 21;
                state++;
            } else if(state==21) {
                Slither(true);
                shooting--;
                // The shot fires on the 11th frame of the 21-frame mouth-open window.
                if(shooting==10) {
                    //Fire a shot, normal.  Turn contains code to make one low or high.
                    float turn;
                    Bullet b = new Bullet(game, 8, true, pos+new Vector2(-40, 10));
                    // Vertical speed is random in [-1.5, 1.5).
                    b.Velocity = new Vector2(-5.5f, (float)game.rand.NextDouble()*3-1.5f);
                    turn = b.Velocity.Y;
                    stage.AddBullet(b, false);
                    game.sfx.Play("serpentfireball");
                    // At low HP a second fireball mirrors the first. At 15 HP or below it always
                    // fires; at 30 HP or below, half the time.
                    if(hp<=15 || (hp<=30 && game.rand.Next(2)==1)) {
                        if(turn==0) turn=.5f;
                        while(Math.Abs(turn)<.5f) turn*=2;
                        b = new Bullet(game, 8, true, pos+new Vector2(-40, 10));
                        b.Velocity = new Vector2(-5.5f, -turn);
                        stage.AddBullet(b, false);
                        game.sfx.Play("serpentfireball");
                    }
                    consecutive++;
                    // Every fifth fireball is followed by a long 70-frame rest instead of 25.
                    if(consecutive>=5) { shotdelay=70; consecutive=0; }
                    else shotdelay = 25; //Monetary risk reward setup.
                    state = 10;
                } //End of shot
            #endregion
            #region LASER ATTACK
            } else if(state==30) {
                consecutive=0; //Lasers don't get the consecutive bonus.
                Slither(true);
                shooting = 90;
                lasercharge.SetPose(0);
                lasercharge.FRate = 3;
                int last = body.Count-1;
                // Flashes the body front to back. The neck starts last (delay 42) and the tail
                // first (delay 0).
                for(int i=last;i>=0;i--) body[i].FlashMe((last-i) * 7);
                state++;
            } else if(state==31) {
                Slither(true);
                shooting--;
                // Waits 10 frames of mouth-open before the charge sprite appears.
                if(shooting<80) {
                    if(!drawlaser) drawlaser=true; //One time thing.
                    lasercharge.StepAnimation();
                    //Play the sound at a spot!
                    if(lasercharge.IsAnimationFinished()) {
                        state++;
                        game.sfx.Play("serpentlaser");
                    }
                }
            } else if(state==32) { //Pose 0 Firing aninmation.
                Slither(true);
                shooting--;
                //Fires a laser that's positin from the head to the edge of the screen.
                lasercharge.StepAnimation();
                if(lasercharge.IsAnimationFinished()) {
                    lasercharge.SetPose(1); lasercharge.FRate=4;
                    laserbeam.SetFrame(0);
                    // The beam runs from the left edge of the screen to just left of the head, 10
                    // pixels tall.
                    laserrect = new Rectangle(0,Game1.RoundFloat(pos.Y+30), Game1.RoundFloat(pos.X-73), 10);
                    //y vs. middle: y value +23-25 is the middle
                    state++;
                }
            } else if(state==33) { //Pose 1
                Slither(true);
                if(shooting>0) shooting--;
                //Fires a laser that's positin from the head to the edge of the screen.
                lasercharge.StepAnimation(); laserbeam.StepAnimation();
                // Rebuilt every frame so the beam follows the head while it keeps slithering.
                laserrect = new Rectangle(0,Game1.RoundFloat(pos.Y+30), Game1.RoundFloat(pos.X-73), 10);
                // The first frames of the beam cannot hurt the player, which gives a short grace
                // window.
                if(laserbeam.Frame>2 && laserrect.Intersects(game.pc.gHitbox())) game.pc.Destroy();
                // Fires once, on the last tick of frame 14. laserpixelticker then draws a thin
                // strip for 4 frames.
                if(lasercharge.Frame==14 && lasercharge.FRate==lasercharge.FCounter) laserpixelticker=4;
                if(lasercharge.IsAnimationFinished()) {
                    drawlaser=false;
                    shotdelay = 35; shooting = 15; //Delay spare/shooting time
                    state=10;
                }
            #endregion
            #region DEFEAT
            } else if(state==99) { //DOWN AND OUT.
                if(shooting<1) shooting=1;
                if(drawlaser) drawlaser=false;
                // Accelerates right up to 6 px/frame. The boss leaves by moving off the right side
                // of the screen.
                if(velocity.X<6.0f) velocity.X += 0.1f;
                pos.X+=velocity.X;
            } else if(state==777) { //Head hits middle.
                if(shooting<1){ shooting=1;} //Animation
                // Sets a vertical speed that reaches Y=90 over the 120 frames of state 778.
                velocity.Y = (90-pos.Y)/120;
                velocity.X=0.25f;
                shotdelay=120;
                state++;
            } else if(state==778) {
                pos += velocity; shotdelay--;
                // The mouth closes 30 frames before the body extends.
                if(shotdelay==30) shooting=0;
                else if(shotdelay==0) { //Body Extend.
                    // Each new part is placed 26 pixels behind the one added just before it, which
                    // grows the tail by seven segments.
                    body.Add(new BodyPart(game, body[body.Count-1].Position + new Vector2(26,0), "ships\\serpent-body1"));
                    body.Add(new BodyPart(game, body[body.Count-1].Position + new Vector2(26,0), "ships\\serpent-body2"));
                    body.Add(new BodyPart(game, body[body.Count-1].Position + new Vector2(26,0), "ships\\serpent-body2"));
                    body.Add(new BodyPart(game, body[body.Count-1].Position + new Vector2(26,0), "ships\\serpent-body2"));
                    body.Add(new BodyPart(game, body[body.Count-1].Position + new Vector2(26,0), "ships\\serpent-body1"));
                    body.Add(new BodyPart(game, body[body.Count-1].Position + new Vector2(26,0), "ships\\serpent-body2"));
                    body.Add(new BodyPart(game, body[body.Count-1].Position + new Vector2(26,0), "ships\\serpent-body2"));
                    //Vector from the center of the screen
                    velocity = Vector2.Multiply(Game1.GetAngle(new Vector2(Game1.WIDTH/2, Game1.HEIGHT/2-50), pos), 8);
                    //Shake.
                    shotdelay = 35;
                    shooting = 1;
                    state++;
                    game.sfx.Play("serpentdying");
                }
            } else if(state==779) { //Shaking briefly
                pos += velocity; shotdelay--;
                if(shotdelay==0) { //Confetti.
                    for(int i=0;i<confetti;i++) this.CreateConfetti(pos, false);
                    game.sfx.Play("serpentdead");
                    for(int i=0;i<body.Count;i++) {
                        //Boss will be moving upper-right, so the body explode down left since
                        //They are getting individually thrown by the serpent's body and
                        //The head would stop the "motion" from the body into the air.
                        //Make it also flash at close periods every once in a while.
                        if(i == body.Count-3) {
                            // Parts nearer the tail are thrown further left and higher. Their pop
                            // delays grow by 3 frames per index, so the chain bursts in sequence.
                            body[i].Explode(new Vector2(-3 + (6-i) * -.25f, -4 - (i-6) * .25f), 40 + i*3, false, true);
                        } else {
                            body[i].Explode(new Vector2(-3 + (6-i) * -.25f, -4 - (i-6) * .25f),
                                40 + i*3, i%2==0, false);
                        }
                    }
                    shotdelay = 150;
                    velocity = Vector2.Multiply(velocity, .6f); //Just to help the animation look better
                    state++;
                }
            } else if(state==780) { //MOVE IT
                pos += velocity;
                velocity.Y += 0.08f;
                // The head blinks by skipping every other frame in Draw.
                flashing = !flashing;
                shotdelay--;
                if(shotdelay<1) {
                    // After 150 frames the stage is told the death is complete. State 781 then
                    // makes IsDone true.
                    bossstage.BossDeathComplete();
                    state = 781;
                }
            #endregion
            } //End of brackets
            UpdateBody();
        } //Update
        //Body Drawing
        private void DrawBody(Color clr) {
            for(int i=body.Count-1;i>=0;i--) {
                body[i].Draw(clr);
            }
        }
        //Serpent Drawing
        public override void Draw() {
            SetFrame();
            //_Sorted to Be drawn in front of body parts_
            if(game.bg.Flashing) {
                DrawBody(Color.Black);
                if(!flashing) IMG.Draw(pos, Color.Black); //Draw head
                if(!flashing && drawlaser) { //Draw the lazor head
                    lasercharge.Draw(pos - new Vector2(74, 2), Color.Black);
                    if(lasercharge.Pose==1) laserbeam.Draw(laserrect, Color.Black);
                }
                if(laserpixelticker > 0) game.DrawSprite(game.tm.GetTexture("bullets\\serpent-laserpixels"),
                    new Rectangle(Game1.RoundFloat(pos.X-464), Game1.RoundFloat(pos.Y+32), 400,2), false, Color.Black);
            } else {
                DrawBody(flash==0 ? Color.White : Color.Red);
                if(!flashing) IMG.Draw(pos, flash==0?Color.White:Color.Red); //Draw head
                if(!flashing && drawlaser) { //Draw the lazor head
                    lasercharge.Draw(pos - new Vector2(74, 0)); //Which ever eye would imitrate
                    if(lasercharge.Pose==1) laserbeam.Draw(laserrect, Color.White);
                }
                if(laserpixelticker > 0) game.DrawSprite(game.tm.GetTexture("bullets\\serpent-laserpixels"),
                    new Rectangle(Game1.RoundFloat(pos.X-464), Game1.RoundFloat(pos.Y+34), 400,2), false, Color.White);
            } //End of flash
        } //Draw
        /// <summary>
        /// One serpent segment. State 0 follows a target point; state 1 falls and bursts once
        /// bombdelay reaches zero.
        /// </summary>
        private class BodyPart {
            //Variables
            private int state, bombdelay;
            //1 - shot looking
            private int flashdir, flashdelay;
            private bool flashing;
            private bool done;
            private bool playsound, finalsound;
            private Rectangle frame;
            private float flash;
            private Game1 game;
            /// <summary>
            /// CAPX and CAPY bound how far a part may lag behind its target: 6 pixels on X, 16 on
            /// Y.
            /// </summary>
            private static int CAPY = 16, CAPX = 6;
            private Texture2D img, imgw;
            private Vector2 pos, velocity;
            //Construct
            public BodyPart(Game1 g, Vector2 initpos, string texture) {
                game = g;
                img = game.tm.GetTexture(texture);
                // Needs a white overlay texture named after the base texture with "w" appended.
                imgw = game.tm.GetTexture(texture+"w");
                frame = new Rectangle(0,0, img.Width, img.Height);
                pos = initpos; state = 0;
                bombdelay = 0; flashing = false;
                done = false;
                flash = 0; flashdir = 0;
            }
            //White flash
            public void FlashMe(int fdelay) { flashdir = 1; flashdelay = fdelay; }
            public void StepFlash() { //Step 'flash' to see if it should be decreased.
                if(flashdir==0) return;
                if(flashdelay>0) flashdelay--; //Delay it starting up.
                else if(flashdir==1) {
                    // Fades up in steps of 0.075, holds for one frame at 1, then fades back down.
                    // That takes about 28 frames in all.
                    flash = Math.Min(1, flash+.075f);
                    if(flash==1) flashdir=-1; //Start dimming up again
                } else if(flashdir==-1) {
                    flash = Math.Max(0, flash-.075f);
                    if(flash==0) flashdir=0; //Stop, because its 0 again.
                }
            }
            //Getters
            public Vector2 Position { get { return pos; } }
            /// <summary>
            /// Trims 2 pixels on each side and the top 12 pixels of the sprite.
            /// </summary>
            public Rectangle Hitbox { get {
                return new Rectangle(Game1.RoundFloat(pos.X)+2,
                    Game1.RoundFloat(pos.Y)+12,
                    img.Width-4,
                    img.Height-12);
                } }
            public bool IsDone { get { return done; } }
            //Set for exploding
            public void Explode(Vector2 newvel, int popdelay, bool PlaySound, bool BigExplosion) { //Vel to give towards the front.
                state = 1;
                velocity = newvel;
                bombdelay = popdelay;
                playsound = PlaySound;
                finalsound = BigExplosion;
            }
            //Update
            public void Update(Vector2 target) { //Chases the body part / piece in the front
                if(done)return; //stop executing
                StepFlash();
                if(state==0) { //Walking Body part.
                    Vector2 vel;
                    // The difference is rounded, so differences under half a pixel count as
                    // arrived.
                    Vector2 dif = Game1.RoundVector(target-pos);
                    // A part stops only once it has arrived; StepFlash has still run this frame.
                    if(Math.Abs(dif.X)<0.001f && Math.Abs(dif.Y)<0.001f) return; //Arrived
                    vel = Vector2.Multiply(dif, .2f); //arbitrary slow speed.
                    //Cap the speed if it's too fast.
                    if(Math.Abs(dif.X)>.5f && Math.Abs(dif.X-vel.X)>CAPX) vel.X = dif.X > 0 ? dif.X-CAPX : dif.X+CAPX;
                    if(Math.Abs(dif.Y)>.5f && Math.Abs(dif.Y-vel.Y)>CAPY) vel.Y = dif.Y > 0 ? dif.Y-CAPY : dif.Y+CAPY;
                    pos+=vel;
                } else if(state==1) { //Dying.
                    pos += velocity;
                    flashing = !flashing;
                    velocity.Y += .16f;
                    bombdelay--;
                    // Uses ==, so a popdelay of 0 or below never reaches this check and the part
                    // never bursts.
                    if(bombdelay==0) { //Explode
                        for(int i=0;i<32;i++) Ship.CreateConfetti(game, pos + new Vector2(img.Width/2,26));
                        done = true;
                        if(finalsound) game.sfx.Play("serpentexplosion-final");
                        else if(playsound) game.sfx.Play("serpentexplosion"+
                            game.rand.Next(8)); //Plays explosion 0-7
                    }
                }
            }
            //Draw
            public void Draw(Color clr) {
                if(!flashing) {
                    game.DrawSprite(img, Game1.RoundVector(pos), frame, false, clr);
                    if(flash>0) game.DrawSprite(imgw, Game1.RoundVector(pos), frame, false,
                        Color.White * flash);
                }
            }
        }
    }
}
