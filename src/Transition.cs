using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace _10SoS
{
    /// <summary>
    /// Door wipe between screens with states 1 closing, 2 closed, 3 waiting for input, 4 opening
    /// and 5 idle; the caller calls Update and Draw every frame.
    /// </summary>
    public class Transition
    {
        Game1 game = null;

        Texture2D top = null;
        Texture2D bottom = null;

        int offset = 0;
        int state = 0;

        int halfheight = 0;
        int delay = 0;

        public Transition(Game1 g)
        {
            game = g;
            top = game.tm.GetTexture("title\\door-top");
            bottom = game.tm.GetTexture("title\\door-bottom");
            halfheight = Game1.HEIGHT / 2;

            Reset();
        }

        public void Reset()
        {
            // -halfheight puts the top door just above the screen; Draw skips both doors at this
            // offset.
            offset = -halfheight;
            delay = 0;
            state = 5;
        }

        public void Close()
        {
            state = 1;
        }

        public void Open()
        {
            state = 4;
        }

        public bool Closing
        {
            get { return state == 1; }
        }

        public bool IsClosed
        {
            get { return state == 2; }
        }

        public bool WaitingForInput
        {
            get { return state == 3; }
        }

        public bool Opening
        {
            get { return state == 4; }
        }

        public bool IsIdle
        {
            get { return state == 5; }
        }

        public void Update(bool CanCutBGM)
        {
            if (state == 1)
            {
                // Slides 18 pixels a frame and clamps at 0, so the equality test below always ends
                // the close even when halfheight is not a multiple of 18.
                offset = Math.Min(offset + 18, 0);

                if (offset == 0)
                {
                    state = 2;
                    // IsClosed holds for 30 updates before WaitingForInput turns true.
                    delay = 30;

                    //Stop music and play doors
                    if (CanCutBGM)
                        game.sfx.Stop();
                    game.sfx.Play("doors");
                    game.sfx.Play("doors");
                }
            }
            else if (state == 2)
            {
                delay--;

                if (delay < 1)
                    state = 3;
            }
            else if (state == 4)
            {
                // Clamped to -halfheight so the check below always reaches idle.
                offset = Math.Max(offset - 18, -halfheight);

                if (offset == -halfheight)
                    state = 5;
            }
        }

        public void Draw()
        {
            if (offset > -halfheight)
            {
                // The bottom door mirrors the top one: at offset 0 it sits at y 180, and at
                // -halfheight it sits 180 + halfheight down.
                game.DrawSprite(bottom, new Rectangle(0, 180 - offset, Game1.WIDTH, bottom.Height), false, Color.White);
                game.DrawSprite(top, new Rectangle(0, offset, Game1.WIDTH, top.Height), false, Color.White);
            }
        }
    }
}
