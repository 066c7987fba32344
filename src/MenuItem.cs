/*
 * Holds one menu entry's number, label and lock flag, and draws it through the game's text and
 * sprite helpers. The constructor loads two 16-pixel-wide animated arrow sprites. Draw shows the
 * label plus an appended string, or, when locked, a grayed "LOCKED" shifted right past a padlock
 * icon. Arrows appear only for unlocked items drawn in font 3 with Left or Right set; a requested
 * arrow advances one frame per Draw, the other is drawn gray. ResetArrows rewinds both to frame 0.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

namespace _10SoS
{
    public class MenuItem
    {
        private Game1 game;
        private int id;
        private String text;
        private bool locked;
        private AniManager LeftArrow;
        private AniManager RightArrow;

        public MenuItem(Game1 g, int newid, String newtext)
        {
            game = g;
            id = newid;
            text = newtext;
            locked = false;
            
            LeftArrow = new AniManager(game);
            LeftArrow.SetSprite("title\\arrow-left");
            LeftArrow.Width = 16;
            LeftArrow.SimpleInitialize();
            LeftArrow.FRate = 16;

            RightArrow = new AniManager(game);
            RightArrow.SetSprite("title\\arrow-right");
            RightArrow.Width = 16;
            RightArrow.SimpleInitialize();
            RightArrow.FRate = 16;
        }

        public int ID
        {
            get
            {
                return id;
            }
        }

        public String Text
        {
            get
            {
                return text;
            }
        }

        public bool Locked
        {
            get
            {
                return locked;
            }
            set
            {
                locked = value;
            }
        }

        public void ResetArrows()
        {
            LeftArrow.SetFrame(0);
            RightArrow.SetFrame(0);
        }

        public void Draw(int fontid, string appendstring, Vector2 pos, bool Left, bool Right)
        {
            Vector2 textpos = pos;
            string t;

            if (locked) t = "LOCKED";
            else t = text + "  " + appendstring;

            // Moves the text 14 pixels right for font 4 and 20 for any other font, leaving room
            // for the padlock drawn at pos.
            if (locked) textpos = textpos + new Vector2(fontid == 4 ? 14 : 20, 0);

            // For a locked item the same text is drawn again below in gray at the same spot.
            game.DrawText(fontid, t, textpos);
            if (locked)
            {
                // Only fonts 4 and 3 get a padlock icon; other fonts still get the shifted text.
                if (fontid == 4) game.DrawSprite(game.tm.GetTexture("title\\lock-small"), pos, new Rectangle(0, 0, 10, 20), false, Color.White);
                else if (fontid == 3) game.DrawSprite(game.tm.GetTexture("title\\lock-large"), pos, new Rectangle(0, 0, 14, 18), false, Color.White);

                game.DrawText(fontid, t, textpos, Color.Gray);
            }
            else
            {
                if (fontid == 3 && (Left || Right))
                {
                    if (Left)
                    {
                        LeftArrow.StepAnimation();
                        // Placed from the width of the label alone, so the left arrow sits between
                        // the label and the appended string.
                        LeftArrow.Draw(pos + new Vector2(game.StringLength(text, 3)-2, 2));
                    }
                    else LeftArrow.Draw(pos + new Vector2(game.StringLength(text, 3)-2, 2), Color.Gray);

                    if (Right)
                    {
                        RightArrow.StepAnimation();
                        // Placed 6 pixels past the full string, so the right arrow follows the
                        // appended part.
                        RightArrow.Draw(pos + new Vector2(6 + game.StringLength(t, 3), 2));
                    }
                    else RightArrow.Draw(pos + new Vector2(6 + game.StringLength(t, 3),2), Color.Gray);
                }
            }

        }
    }
}
