/*
 * Plays frame animations cut from one sprite sheet texture. A frame index is turned into a source
 * rectangle, frames are grouped into poses, and a per-update counter advances the frame within the
 * current pose under a loop, stop, freeze or ping-pong rule. Callers set the sprite, Width and the
 * pose table, then call Initialize or SimpleInitialize so the height and first rectangle exist.
 * After that they call StepAnimation once per update and Draw to render the current rectangle
 * through the game.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace _10SoS
{
    public class AniManager
    {
        /// <summary>
        /// Absolute frame index across the whole sheet, not relative to the pose; with poses
        /// {2,4,6}, pose 2 covers frames 4 and 5.
        /// </summary>
        private int frame;
        private int pose;
        /// <summary>
        /// Updates left before the next frame change; reloaded from frate each time the frame
        /// advances.
        /// </summary>
        private int fcounter;
        private int frate;
        private int mode;
        /// <summary>
        /// Number of frame rows in the sheet; the frame height is the texture height divided by
        /// this.
        /// </summary>
        private int rows;
        
        protected int height;
        protected int width;
        protected Texture2D sprite;
        private Rectangle currentSprite;
        /// <summary>
        /// Exclusive end frame of each pose, kept as a running total over the poses.
        /// </summary>
        public short[] frameEnd;
        /// <summary>
        /// Frame count of each pose, derived from frameEnd by SetPoses.
        /// </summary>
        public short[] poseFrames;
        
        protected Game1 game;

        private bool flipped;
        /// <summary>
        /// Step applied per frame change, +1 or -1; only PING_PONG flips it, and setting Mode
        /// resets it to +1.
        /// </summary>
        private short animdir;

        /// <summary>
        /// The animation modes that StepAnimation knows.
        /// </summary>
        public static class MODES
        {
            public const int LOOP = 0, STOP = 1, FREEZE = 2, PING_PONG = 3;
        }
        
        public AniManager(Game1 g)
        {
            rows = 1;
            mode = 0;
            frame = 0;
            pose = 0;
            frate = 8;
            fcounter = 0;
            game = g;
            sprite = null;
            animdir = 1;
        }

        public AniManager(Game1 g, int Rows)
        {
            rows = Rows;
            mode = 0;
            frame = 0;
            pose = 0;
            frate = 8;
            fcounter = 0;
            game = g;
            sprite = null;
            animdir = 1;
        }

        #region Setters
        public void SetSprite(string img)
        {
            sprite = game.tm.GetTexture(img);
        }

        public void SetSprite(Texture2D tex)
        {
            sprite = tex;
        }

        /// <summary>
        /// Turns running end indices into per-pose lengths: {2,4,6,8,10} gives lengths {2,2,2,2,2},
        /// so pose 3 spans frames 6 and 7. An empty array fails at index 0.
        /// </summary>
        public virtual void SetPoses(params short[] fr)
        {
            frameEnd = fr;
            int l = frameEnd.Length;
            poseFrames = new short[l];
            poseFrames[0] = frameEnd[0];
            for (int i = 1; i < l; i++)
                poseFrames[i] = (short)(frameEnd[i] - frameEnd[i - 1]);
        }
        public void SetHeight()
        {
            // Integer division, so a sheet 200 pixels high with 4 rows gives frames 50 high.
            height = sprite.Height/rows;
        }
        /// <summary>
        /// Maps the absolute frame index to a source rectangle and wraps onto later rows once the x
        /// offset passes the sheet width. With width 100 on a 300-wide sheet, frame 4 gives x = 400
        /// % 300 = 100 and row 400 / 300 = 1. With one row no wrapping is done.
        /// </summary>
        public void SetRectangle()
        {
            if (rows > 1 && frame * width >= sprite.Width)
            {
                int wrap = (frame * width) / sprite.Width;
                this.currentSprite = new Rectangle((width * frame) % sprite.Width , height * wrap, width, height);
            }
            else
                this.currentSprite = new Rectangle(width * frame, 0, width, height);
        }

        public void SetFrame(int newframe)
        {
            this.frame = newframe;
            // Reloading the counter keeps the new frame on screen for a full frame period.
            this.FCounter = this.FRate;
            SetRectangle();
        }

        public void SetFRate(int newrate)
        {
            this.frate = newrate;
        }

        public void SetPose(int newpose)
        {
            this.Pose = newpose;
            // Starts the pose at its first frame, which is its end index minus its length.
            this.Frame = frameEnd[this.Pose]-poseFrames[this.Pose];
            // Needed again because the Pose setter built the rectangle before Frame was moved.
            SetRectangle();
            this.FCounter = FRate;
        }

        public bool Flip
        {
            get { return flipped; }
            set { if (flipped != value) flipped = value; }
        }

        public short ADir
        {
            get { return animdir; }
            set { if (animdir != value) animdir = value; }
        }

        public int Height
        {
            get { return height; }
            set { if (height != value) height = value; }
        }

        public int Width
        {
            get { return width; }
            set { if (width != value) width = value; }
        }

        public int Mode
        {
            get { return mode; }
            // The value is taken modulo 4, and the direction is reset to forward on every
            // assignment, even when the mode is unchanged.
            set { if (mode != value % 4) mode = value % 4; animdir = 1; }
        }

        public int FRate
        {
            get { return frate; }
            // Changing the rate also reloads the counter, so the new rate applies from a full
            // period.
            set { if (frate != value) { frate = value; fcounter = frate; } }
        }

        public int FCounter
        {
            get { return fcounter; }
            set { if (fcounter != value) fcounter = value; }
        }

        public int Frame
        {
            get { return frame; }
            // Does not rebuild the source rectangle; SetFrame does.
            set { if (frame != value) frame = value; }
        }

        public int Pose
        {
            get { return pose; }
            // Wraps to the number of poses and refreshes the rectangle but leaves Frame where it
            // was; SetPose also moves the frame to the pose start.
            set { if (pose != value) { pose = value % frameEnd.Length; SetRectangle(); } }
        }
        #endregion

        #region The Getters
        public Rectangle gImgBox()
        {
            return currentSprite;
        }
        public Texture2D gImg()
        {
            return sprite;
        }

        public SpriteEffects gFlip()
        {
            if (flipped)
                return SpriteEffects.FlipHorizontally;
            return SpriteEffects.None;
        }

        public short[] gFrameEnd()
        {
            return frameEnd;
        }
        #endregion

        #region Shortcuts and easy methods
        public void EndAnimation()
        {
            // Jumps to the last frame of the current pose with a full counter.
            frame = frameEnd[pose] - 1;
            fcounter = frate;
            SetRectangle();
        }

        public void Initialize()
        {
            SetHeight();
            SetRectangle();
        }

        /// <summary>
        /// Builds one pose from the sheet's first row. A zero Width makes the whole texture one
        /// frame; otherwise the frame count is the texture width over Width, e.g. 270 / 54 gives 5
        /// frames.
        /// </summary>
        public void SimpleInitialize()
        {
            if (width == 0)
            {
                SetPoses(new short[] { 1 });
                width = sprite.Width;
            }
            else
                SetPoses(new short[] { (short)(sprite.Width / width) });

            SetHeight();
            SetRectangle();
        }

        /// <summary>
        /// Called once per update. FREEZE and a rate below 1 stop everything; otherwise the counter
        /// is decremented even for one-frame poses, and when it reaches zero the frame moves by
        /// animdir.
        /// </summary>
        public virtual void StepAnimation()
        {
            if (mode == 2) return;
            if (frate < 1) return;
            if (fcounter > 0)
                fcounter--;
            if (poseFrames[pose] < 2)
                return;
            if (fcounter < 1)
            {
                fcounter = frate;
                frame += animdir;
                // On leaving the pose's range, LOOP subtracts the pose length, so frame 6 in a
                // pose of frames 4–5 returns to 4. PING_PONG reverses and steps twice, so frame 6
                // also becomes 4. STOP, or any other mode, steps back one to hold the last frame.
                if (frame >= frameEnd[pose] || frame < frameEnd[pose]-poseFrames[pose])
                {
                    if (mode == 0)
                        frame -= poseFrames[pose];
                    else if (mode == 3)
                    {
                        animdir *= -1;
                        frame += animdir;
                        frame += animdir;
                    }
                    else
                        frame--;
                }
                SetRectangle();
            }
        }

        /// <summary>
        /// True on the pose's last frame while moving forward, or its first frame while moving
        /// backward, once the counter is down to 1 or 0, i.e. on the last update before the frame
        /// would change.
        /// </summary>
        public bool IsAnimationFinished()
        {
            if (frame == frameEnd[pose]-1 && fcounter < 2 && animdir == 1)
                return true;
            else if (frame == frameEnd[pose] - poseFrames[pose] && fcounter < 2 && animdir == -1)
                return true;
            return false;
        }

        /// <summary>
        /// Checks only the frame, not the counter or the direction.
        /// </summary>
        public bool AnimationEndFrame()
        {
            return frame == frameEnd[pose] - 1;
        }

        public void Draw(Vector2 pos)
        {
            Draw(pos, Color.White, 1.0f);
        }

        public void Draw(Vector2 pos, float addedscale)
        {
            Draw(pos, Color.White, addedscale);
        }

        public void Draw(Vector2 pos, Color clr)
        {
            Draw(pos, clr, 1.0f);
        }

        /// <summary>
        /// Stretches the current frame into the given rectangle, with no culling and no flip.
        /// </summary>
        public void Draw(Rectangle drawarea, Color clr)
        {
            game.DrawSprite(sprite, currentSprite, drawarea, clr);
        }

        public void Draw(Vector2 pos, Color clr, float addedscale)
        {
            // The on-screen box uses the rounded position and the unscaled frame size, and the
            // draw is skipped when that box does not touch Game1.Canvas.
            Rectangle drawarea = new Rectangle(Game1.RoundFloat(pos.X), Game1.RoundFloat(pos.Y), Width, Height);
            if(Game1.Canvas.Intersects(drawarea) || Game1.Canvas.Contains(drawarea))
                game.DrawSprite(sprite, Game1.RoundVector(pos), currentSprite, Flip, clr, addedscale);
        }

        public void Draw(Vector2 pos, Color clr, float addedscale, Rectangle drawarea)
        {
            drawarea.X -= Game1.RoundFloat(drawarea.Width * 0.25f);
            drawarea.Width = drawarea.Width * Game1.RoundFloat(drawarea.Width * 1.5f);
            drawarea.Y -= Game1.RoundFloat(drawarea.Height * 0.25f);
            drawarea.Height = drawarea.Height * Game1.RoundFloat(drawarea.Height * 1.5f);
            if (Game1.Canvas.Intersects(drawarea) || Game1.Canvas.Contains(drawarea))
                game.DrawSprite(sprite, Game1.RoundVector(pos), currentSprite, Flip, clr, addedscale);
        }
        #endregion
    }
}
