/*
 * Draws one glyph of a wave label that bobs up and down. Update accelerates offset by speed per
 * call, capped at 3 per frame, and reverses once offset passes plus or minus amplitude. The
 * constructor pre-runs phase updates so glyphs can start out of step. Draw takes frame index from
 * the strip and centres it vertically on offset, and Spacing tells callers how far to advance
 * before the next glyph.
 */
namespace _10SoS
{
    using System;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class WaveImage
    {
        private Game1 game;

        private Texture2D texture;

        private int index;
        private int dir;

        private int width;

        private int spacing;

        private int amplitude;

        private float offset;
        private float speed;

        private float halfheight;

        private float velocity;

        private static float maxspeed = 3f;


        public WaveImage(Game1 g, int ID, int Index, int phase, int height, float rate)
        {
            this.game = g;

            this.index = Index;

            this.amplitude = height;
            this.speed = rate;

            this.dir = -1;
            this.offset = 0;

            this.velocity = -maxspeed;

            // ID selects the strip and index the frame. For letters and numbers the advance can be
            // narrower than the 96-pixel frame, and an index without a case keeps spacing 0.
            if (ID == 1)
            {
                this.texture = game.tm.GetTexture("effects\\wave-letters");
                this.width = 96;

                if (index == 0)
                    this.spacing = 96;
                else if (index == 1)
                    this.spacing = 68;
                else if (index == 2)
                    this.spacing = 64;
                else if(index == 3)
                    this.spacing = 72;
            }
            else if (ID == 2)
            {
                this.texture = game.tm.GetTexture("effects\\wave-numbers");
                this.width = 96;
                if(index == 1)
                    this.spacing = 54;
                else
                    this.spacing = 96;
            }
            else if(ID == 3)
            {
                this.texture = game.tm.GetTexture("effects\\wave-victory");
                this.width = 398;
                this.spacing = 398;
            }

            this.halfheight = texture.Height / 2;

            for (int i = 0; i < phase; i++)
                this.Update();
        }

        public int Spacing
        {
            get
            {
                return spacing;
            }
        }

        public void Update()
        {
            // Velocity starts at -3, so the glyph first moves up at full speed. With speed 0.5, a
            // swing from -3 to +3 takes 12 updates.
            if (dir == -1 && velocity > -maxspeed)
                velocity = Math.Max(-maxspeed, velocity - speed);
            else if(dir == 1 && velocity < maxspeed)
                velocity = Math.Min(maxspeed, velocity + speed);

            offset += velocity;

            if (dir == -1 && offset < -amplitude)
                dir = 1;
            else if (dir == 1 && offset > amplitude)
                dir = -1;
        }

        public void Draw(Vector2 pos)
        {
            game.DrawSprite(texture, pos + new Vector2(0, offset - halfheight), new Rectangle(index * width, 0, width, texture.Height), false, Color.White);
        }
    }
}
