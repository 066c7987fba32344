/*
 * Scrolls a strip through a fixed window. It waits for delayrate frames, then shifts tex1's source
 * rectangle one pixel per frame until the rectangle's right end reaches the texture's edge. It
 * then waits again and snaps back. tex2 is drawn at the same origin from its own source rectangle,
 * which starts 22 pixels per remaining goal to the right and scrolls with tex1. Update must run
 * each frame for the cycle to advance.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace _10SoS
{
    public class Marquee
    {
        private Game1 game;
        private Rectangle Drawarea;
        private Rectangle Drawarea2;
        private Rectangle mask;
        private Rectangle mask2;
        private Texture2D tex1;
        private Texture2D tex2;
        private int delay;
        private int delayrate;
        private int goalsleft;

        public Marquee(Game1 g, String texture1, String texture2, Rectangle area, int tickerdelay)
        {
            game = g;
            tex1 = game.tm.GetTexture(texture1);
            tex2 = game.tm.GetTexture(texture2);
            Drawarea = area;
            Drawarea2 = new Rectangle(Drawarea.X, Drawarea.Y, tex2.Width / 2, tex2.Height);
            mask = new Rectangle(0, 0, area.Width, area.Height);
            // goalsleft is still its default 0 at this point, so mask2 starts at X 0 until
            // SetGoals sets the real offset.
            mask2 = new Rectangle(goalsleft * 22, 0, Drawarea2.Width, tex2.Height);
            delayrate = tickerdelay;
            delay = delayrate;
            goalsleft = 0;
        }

        public int SetGoals
        {
            set { goalsleft = value; mask2.X = goalsleft * 22; }
        }

        /// <summary>
        /// A positive delay is the pause before scrolling and a negative one the pause after. For
        /// example, with delayrate 60, tex1 500 wide and the area 300 wide: 60 still frames, 200
        /// scrolling frames, 60 still frames, then a reset.
        /// </summary>
        public void Update()
        {
            if (delay > 0)
                delay--;
            else if (delay < 0)
            {
                delay++;
                if (delay == 0)
                {
                    mask.X = 0;
                    mask2.X = goalsleft * 22;
                    delay = delayrate;
                }
            }
            else
            {
                mask.X += 1;
                mask2.X += 1;
                if (mask.X + mask.Width >= tex1.Width)
                    delay = -delayrate;
            }
        }

        public void Draw()
        {
            game.DrawSprite(tex1, mask, Drawarea, Color.White);
            // tex2 shows only while tex1's window starts inside the first half of tex2's width.
            if (mask.X < tex2.Width / 2)
                game.DrawSprite(tex2, mask2, Drawarea2, Color.White);
        }
    }
}
