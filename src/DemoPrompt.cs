/*
 * Runs the pre-game prompt screen as a state machine advanced by Update. State 1 slides wave
 * banners in and holds them, for 100 frames in all. State 2 slides the fish art in from the left.
 * State 3 shows the tutorial text and cigar smoke while the banners slide away. State 4 shows a
 * hand cursor that picks between the demo and a normal game at the given difficulty. Draw reads
 * the same state, timer and positions, so both must run each frame.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace _10SoS
{
    public class DemoPrompt
    {
        private Game1 game;
        private int cursorpos;
        private int difficulty;
        private int state;
        private int introtimer;
        private int fishypos;
        private bool done;
        private AniManager cursor;
        private List<WaveImage> waveimg;
        private Texture2D fishy;
        private Texture2D text;
        private CigarSmoke cigareffects;

        public DemoPrompt(Game1 g, int diff)
        {
            game = g;
            introtimer = 120;
            fishy = game.tm.GetTexture("title\\the-fishy");
            text = game.tm.GetTexture("demo\\tutorial");
            fishypos = -250;
            difficulty = diff;
            state = 1;
            done = false;
            game.bg.New(1, false, 0);
            cursor = new AniManager(game);
            cursor.SetSprite("title\\hand-cursor");
            cursor.FRate = 8;
            cursor.Width = 50;
            cursor.SimpleInitialize();
            waveimg = new List<WaveImage>();
            // startsmoke is 0, so the trail starts empty and only grows once state 3 begins
            // updating it.
            cigareffects = new CigarSmoke(game, 202, 202, 0);
            waveimg.Add(new WaveImage(game, 1, 0, 18, 12, 0.3f));
            waveimg.Add(new WaveImage(game, 1, 1, 15, 12, 0.3f));
            waveimg.Add(new WaveImage(game, 1, 2, 12, 12, 0.3f));
            waveimg.Add(new WaveImage(game, 1, 3, 9, 12, 0.3f));
            // Four images precede this one, so the spacing argument evaluates to 18-12=6.
            waveimg.Add(new WaveImage(game, 2, 1, 18 - (waveimg.Count * 3), 12, 0.3f));
        }

        public void Update()
        {
            if (done) return;
            if (state == 1)
            {
                introtimer--;
                // The timer starts at 120 and is decremented first, so 119 is hit on the very
                // first update.
                if (introtimer == 119)
                    game.sfx.Play("waveappear1");
                else if (introtimer == 20)
                {
                    state++;
                    game.sfx.Play("waveappear3");
                }
            }
            else if (state == 2)
            {
                fishypos += 20;
                // From -250 at 20 pixels per frame, the fish reaches 10 after 13 frames.
                if (fishypos >= 10)
                {
                    introtimer = 100;
                    state++;
                    game.sfx.Play("shotgun");
                }
            }
            else if (state == 3)
            {
                cigareffects.Update();
                introtimer++;
                if (introtimer > 119)
                {
                    waveimg.Clear();
                    state++;
                }
            }
            else if (state == 4)
            {
                cigareffects.Update();
                cursor.StepAnimation();
                // Only one key is handled per frame, with SHOOT first. Cursor position 0 (the
                // default) starts the demo; 1 starts a new game.
                if (game.KeyPress(Game1.BTN.SHOOT))
                {
                    if (cursorpos == 0)
                        game.StartDemo(false);
                    else
                        game.NewGame(false,difficulty);
                }
                else if (game.KeyPress(Game1.BTN.UP))
                {
                    cursorpos = 0;
                    game.sfx.Play("menuup");
                }
                else if (game.KeyPress(Game1.BTN.DOWN))
                {
                    cursorpos = 1;
                    game.sfx.Play("menudown");
                }
            }
        }

        private void DrawWave()
        {
            float shimmy;
            // Banners sit 32 pixels further right per frame above 100. In state 1 the timer falls
            // from 119, so they slide in from 608 pixels out. In state 3 it rises from 100 to 119,
            // so they slide back out.
            if (introtimer > 100)
                shimmy = 32 * (introtimer - 100);
            else
                shimmy = 0;
            float xpos = 130;
            foreach (WaveImage wave in waveimg)
            {
                wave.Draw(new Vector2(xpos + shimmy, Game1.HEIGHT / 2));
                // Updating inside Draw means the banner animation advances only while the banners
                // are drawn; Spacing accumulates each banner's left edge.
                wave.Update();
                xpos += wave.Spacing;
            }
        }

        public void Draw()
        {
            if (waveimg.Count > 0)
                DrawWave();
            // The fish stays hidden until state 2 first moves it off its start value.
            if (fishypos != -250)
                game.DrawSprite(fishy, new Rectangle(fishypos, 16, 250, 332), false, Color.White);
            if (state > 2)
            {
                // The text is anchored to the fish, so it lands at x 192 when the fish stops at
                // 10.
                game.DrawSprite(text, new Rectangle(fishypos+182, 44, 392, 282), false, Color.White);
                cigareffects.Draw();
            }
            if(state==4)
                cursor.Draw(new Vector2(286, 242+36*cursorpos));
        }
    }
}
