/*
 * A short-lived animated sprite effect. LoadData picks sprite, frame width, animation mode and
 * rate from a type number, and for types 7 to 10 a fixed lifetime. Update counts life down,
 * advances the animation, ends a Mode 1 effect when its animation finishes, and moves the sprite
 * by a velocity multiplied by friction each frame. The owner drops the effect once IsDone reports
 * life at or below zero, and both Draw overloads show nothing from then on.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace _10SoS
{
    public class ImageEffect
    {
        protected Game1 game;
        protected AniManager IMG;
        protected Vector2 pos;
        protected Vector2 velocity;
        protected int life;
        protected float friction;
        protected Color clr;

        /// <summary>
        /// For types 1 to 6 life stays at its default of 0 here, so IsDone is true and nothing is
        /// drawn until SetLife gives the effect a lifetime.
        /// </summary>
        public ImageEffect(Game1 g, int type, Vector2 position, Vector2 initialVelocity, float friction)
        {
            game = g;
            IMG = new AniManager(game);
            this.friction = friction;
            pos = position;
            velocity = initialVelocity;
            clr = Color.White;
            LoadData(type);
        }
        /// <summary>
        /// duration is stored before LoadData runs, so types 7 to 10 overwrite it with their own
        /// fixed life.
        /// </summary>
        public ImageEffect(Game1 g, int type, Vector2 position, Vector2 initialVelocity, float friction, int duration)
        {
            game = g;
            IMG = new AniManager(game);
            this.friction = friction;
            pos = position;
            velocity = initialVelocity;
            life = duration;
            clr = Color.White;
            LoadData(type);
        }

        public void SetFrame(int newframe) { IMG.SetFrame(newframe); }

        /// <summary>
        /// A type outside 1 to 10 matches no case, leaving only the constructor's settings.
        /// </summary>
        public void LoadData(int type)
        {
            switch (type)
            {
                case 1:
                    IMG.SetSprite("effects\\confetti1");
                    IMG.Width = 12;
                    IMG.SimpleInitialize();
                    IMG.Mode = 3;
                    IMG.FRate = 2;
                    break;
                case 2:
                    IMG.SetSprite("effects\\starfetti");
                    IMG.Width = 12;
                    IMG.SimpleInitialize();
                    IMG.Mode = 3;
                    IMG.FRate = 3;
                    break;
                case 3:
                    IMG.SetSprite("effects\\glass-shards");
                    IMG.Width = 12;
                    IMG.SimpleInitialize();
                    IMG.Mode = 3;
                    IMG.FRate = 2;
                    break;
                case 4:
                    IMG.SetSprite("bullets\\shotgun");
                    IMG.Width = 128;
                    IMG.SimpleInitialize();
                    IMG.Mode = 1;
                    IMG.FRate = 2;
                    break;
                case 5:
                    IMG.SetSprite("bullets\\shotgunpk");
                    IMG.Width = 128;
                    IMG.SimpleInitialize();
                    IMG.Mode = 1;
                    IMG.FRate = 2;
                    break;
                case 6:
                    IMG.SetSprite("effects\\moneyfetti");
                    IMG.Width = 12;
                    IMG.SimpleInitialize();
                    IMG.Mode = 3;
                    IMG.FRate = 3;
                    break;
                case 7:
                    IMG.SetSprite("effects\\maskcrumble");
                    IMG.Width = 46;
                    IMG.SimpleInitialize();
                    IMG.Mode = 1;
                    IMG.FRate = 5;
                    // The fixed life is an upper bound; since this is Mode 1, Update can end the
                    // effect earlier when the animation finishes.
                    life = 20;
                    break;
                case 8:
                    IMG.SetSprite("effects\\bubble-trail");
                    IMG.Width = 20;
                    IMG.SimpleInitialize();
                    IMG.Mode = 1;
                    IMG.FRate = 5;
                    life = 32;
                    break;
                case 9:
                    IMG.SetSprite("effects\\sub-boom");
                    IMG.Width = 218;
                    IMG.SimpleInitialize();
                    IMG.Mode = 1;
                    IMG.FRate = 5;
                    life = 32;
                    break;
                case 10:
                    IMG.SetSprite("title\\cigar-puff");
                    IMG.Width = 66;
                    IMG.SimpleInitialize();
                    IMG.Mode = 1;
                    IMG.FRate = 18;
                    life = 70;
                    break;
            }
        }

        public void SetColor(Color newcolor) { clr = newcolor; }
        public void SetLife(int amount) { life = amount; }
        public void SetFriction(float amount) { friction = amount; }
        /// <summary>
        /// Zeroing life makes IsDone true and stops drawing at once.
        /// </summary>
        public void Destroy() { life = 0; }
        public virtual bool IsDone() { return life <= 0; }

        public virtual void Update()
        {
            if (life > 0)
                life--;
            IMG.StepAnimation();
            // Mode 1 effects end on the frame AniManager reports the animation finished, whatever
            // life remains.
            if (IMG.Mode == 1 && IMG.IsAnimationFinished())
                life = 0;
            // Friction multiplies velocity before each move. The cigar puff's (0.25, -1) with
            // 1.015 becomes (0.254, -1.015) on the first frame and keeps speeding up, whereas a
            // factor below 1 slows it. A zero velocity skips the step.
            if (velocity != Vector2.Zero)
            {
                velocity = Vector2.Multiply(velocity, friction);
                pos += velocity;
            }
        }

        public virtual void Draw(float alpha)
        {
            // alpha scales both the flash black and the tint.
            if (life>0)
                IMG.Draw(pos, game.bg.Flashing?Color.Black*alpha:clr*alpha);
        }
        public virtual void Draw()
        {
            if (life > 0)
                IMG.Draw(pos, game.bg.Flashing ? Color.Black : clr);
        }

    }
}
