/*
 * Shows the start screen: a black canvas with a "press start" image that fades in by 0.02 per
 * frame, reaching full after 50 frames. When PAUSE is pressed the image fades out by 0.1 per
 * frame, and IsDone then tells the owner to move on.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace _10SoS
{
    public class Startup
    {
        private Game1 game;
        private float alpha;
        private int state;

        public Startup(Game1 g)
        {
            game = g;
            alpha = 0f;
            state = 1;
        }

        /// <summary>
        /// Math.Max clamps the fade-out to exactly 0, so this equality test is reliable.
        /// </summary>
        public bool IsDone { get { return state == 2 && alpha == 0f; } }

        public void Update()
        {
            if (state == 1)
            {
                // Pressing before the fade-in finishes starts the fade-out from the current alpha.
                if (game.KeyPress(Game1.BTN.PAUSE))
                    state = 2;
                else if (alpha < 1f)
                    alpha = Math.Min(1f, alpha + 0.02f);
            }
            else if (state == 2)
                if (alpha > 0f)
                    alpha = Math.Max(0f, alpha - 0.1f);
        }

        public void Draw()
        {
            game.DrawSprite(game.texblack, Game1.Canvas, false, Color.Black);
            if (alpha > 0)
                game.DrawSprite(game.tm.GetTexture("title\\press-start"), new Rectangle(163, 165, 314, 30), false, Color.White * alpha);
        }
    }
}
