/*
 * Drives a torpedo enemy that is launched up or down and slows to a near stop. It then aims at the
 * player's position once and accelerates along that line, turning its sprite one pose at a time
 * toward the aim. The state field splits this into a drift phase (0) and a run phase (1), and a
 * bubble effect is added to the stage every five updates throughout.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace _10SoS
{
    public class Torpedo : Ship
    {
        private int targetpose;
        private int frameticker;
        private int bubbleticker;

        public Torpedo(Game1 g, int dir, Vector2 position)
            : base(g)
        {
            this.IMG.SetSprite("ships\\torpedo");
            this.IMG.Width = 28;
            // Five two-frame poses: pose 0 is used when heading up, 4 when heading down and 2 for
            // the flattest aim.
            this.IMG.SetPoses(new short[] { 2, 4, 6, 8, 10 });
            this.IMG.Initialize();
            this.IMG.FRate = 4;

            this.pos = new Vector2(Game1.WIDTH, 0);
            this.hp = 3;
            if (dir == 1)
                this.velocity = new Vector2(0, -3);
            else
            {
                this.velocity = new Vector2(0, 3);
                // A downward launch starts on the downward pose.
                this.IMG.SetPose(4);
            }
            this.state = 0;
            this.score = 0;
            this.confetti = 8;
            this.pos = position;
            this.bubbleticker = 6;
            this.scouterpos = new Vector2(-999, -999);
        }

        /// <summary>
        /// Picks the bubble's offset from the current pose, and gives the bubble a quarter of the
        /// torpedo's horizontal speed plus an upward drift.
        /// </summary>
        private void CreateBubble()
        {
            Vector2 difpos;
            if (this.IMG.Pose == 0)
                difpos = new Vector2(2, 18);
            else if (this.IMG.Pose == 1)
                difpos = new Vector2(14, 14);
            else if (this.IMG.Pose == 2)
                difpos = new Vector2(18, 4);
            else if (this.IMG.Pose == 3)
                difpos = new Vector2(14, -6);
            else //IMG.Pose == 4
                difpos = new Vector2(2, -10);
            this.stage.AddImage(new ImageEffect(game, 8, this.pos + difpos, new Vector2(this.velocity.X/4, -1), 1.0f));
        }

        public override void Update()
        {
            base.Update();
            this.IMG.StepAnimation();
            // Bubbles are counted before the delay check, so they appear even while the torpedo is
            // delayed.
            this.bubbleticker--;
            if (bubbleticker < 1)
            {
                CreateBubble();
                this.bubbleticker = 5;
            }
            if (delay > 0) return;

            if (this.state == 0)
            {
                // Losing 4% per update, a launch speed of 3 falls below 0.5 after 44 updates,
                // which ends the drift.
                this.velocity.Y *= 0.96f;
                this.pos += this.velocity;
                if (Math.Abs(velocity.Y) < 0.5f)
                {
                    Vector2 angle = Game1.GetAngle(game.pc.Position, this.pos);
                    // A positive X aim gives a purely vertical move at speed 1 in the direction of
                    // Y's sign. Otherwise the torpedo moves along 1.5 times the aim vector and the
                    // pose follows the thresholds below, with a zero Y falling through to pose 2.
                    if (angle.X > 0)
                    {
                        if(angle.Y > 0)
                        {
                            this.velocity = new Vector2(0, 1);
                            this.targetpose = 4;
                        }
                        else
                        {
                            this.velocity = new Vector2(0, -1);
                            this.targetpose = 0;
                        }
                    }
                    else
                    {
                        this.velocity = Vector2.Multiply(angle, 1.5f);
                        if (angle.X >= -0.25f && angle.Y < 0)
                            this.targetpose = 0;
                        else if (angle.X >= -0.94f && angle.Y < 0)
                            this.targetpose = 1;
                        else if (angle.X >= -0.25f && angle.Y > 0)
                            this.targetpose = 4;
                        else if (angle.X >= -0.94f && angle.Y > 0)
                            this.targetpose = 3;
                        else
                            this.targetpose = 2;
                    }
                    // Set to 1 so the first turn happens on the first update of the run phase.
                    this.frameticker = 1;
                    this.state++;
                }
            }
            else if(this.state == 1)
            {
                // Turns one pose every 4 updates until the target pose is reached.
                if (this.IMG.Pose != this.targetpose)
                {
                    frameticker--;
                    if (frameticker <= 0)
                    {
                        if (IMG.Pose < targetpose)
                            this.IMG.SetPose(this.IMG.Pose + 1);
                        else
                            this.IMG.SetPose(this.IMG.Pose - 1);
                        this.frameticker = 4;
                    }  
                }
                else if (this.IMG.FRate != 5)
                {
                    this.IMG.FRate = 5;
                    game.sfx.Play("torpedo" + (game.rand.Next(3)+1));
                }

                // Speed compounds by 5% each update with no cap, so 1.5 becomes about 4 after 20
                // updates.
                this.velocity = Vector2.Multiply(velocity, 1.05f);
                this.pos += this.velocity;
            }
        }
    }
}
