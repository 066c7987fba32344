/*
 * Animates a cigar tip with three parts. A glow sprite changes colour over a 300-frame loop. A
 * trail of Smoke particles is emitted from a point that sways left and right between two walls. A
 * larger puff effect is released once per loop. Update advances the loop and the trail; Draw can
 * take an alpha that fades the glow and every particle together. The constructor can run
 * UpdateSmoke several times so the trail starts already grown.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace _10SoS
{
    public class CigarSmoke
    {
        private List<ImageEffect> smokepuffs;
        private List<Smoke> smoketrail;
        /// <summary>
        /// Signed horizontal speed of the trail's emission point, capped at plus or minus smokemax.
        /// </summary>
        private float smokevel;
        private float smokepos;
        private Texture2D cigarglow;
        private Rectangle cigrect;
        private int cigarticker;
        private int smokedir;
        private int smokedelay;
        /// <summary>
        /// The walls sit 8 pixels left and 16 pixels right of the cigar's X; the emission point
        /// starts at X+4.
        /// </summary>
        private int smokewallL;//(-)
        private int smokewallR;//(+)
        private Game1 game;
        private static float smokemax = 1.0f;
        private static float smokeacc = 0.005f;

        public CigarSmoke(Game1 g, int ashposX, int ashposY, int startsmoke)
        {
            game = g;
            cigarglow = game.tm.GetTexture("title\\cigar-glow");
            cigrect = new Rectangle(Game1.RoundFloat(ashposX), Game1.RoundFloat(ashposY), 6, 8);
            smokepuffs = new List<ImageEffect>();
            smoketrail = new List<Smoke>();
            smokedir = -1;
            smokevel = -smokemax;
            smokedelay = 0;
            smokepos = cigrect.X + 4;
            smokewallL = cigrect.X - 8;
            smokewallR = cigrect.X + 16;
            for (int i = 0; i < startsmoke; i++)
                UpdateSmoke();
        }

        public void UpdateSmoke()
        {
            for (int i = smoketrail.Count - 1; i >= 0; i--)
            {
                smoketrail[i].Update();
                if (smoketrail[i].IsDone)
                    smoketrail.RemoveAt(i);
            }
            // After a turn, speed decays 5% per frame for 10 frames while still moving the old
            // way: 1.0*0.95^10 is about 0.60. Acceleration then resumes toward the new side at
            // 0.005 per frame, so going from -0.60 to +1.0 takes about 320 frames.
            if (smokedelay > 0)
            {
                smokedelay--;
                smokevel *= 0.95f;
                smokepos += smokevel;
            }
            else
            {
                if (smokedir == -1)
                    smokevel = Math.Max(-smokemax, smokevel - smokeacc);
                else if (smokedir == 1)
                    smokevel = Math.Min(smokemax, smokevel + smokeacc);
                smokepos += smokevel;
                // Checking the direction as well as the position stops a second flip while the
                // point is still past the wall it just turned at.
                if ((smokepos < smokewallL && smokedir == -1) || (smokepos > smokewallR && smokedir == 1))
                {
                    smokedir *= -1;
                    smokedelay = 10;
                }
            }
            // One Smoke is appended per call, so the trail grows by one entry per frame; entries
            // leave only when they report IsDone.
            smoketrail.Add(new Smoke(game, cigrect.X + 4, cigrect.Y, 4, 2, Game1.RoundFloat(smokepos), 180, Math.Abs(smokevel)*0.5f));
        }

        public void Update()
        {
            cigarticker = (cigarticker + 1) % 300;
            UpdateSmoke();
            // The puff appears at frame 115 of the 300-frame loop, while the glow is turning back
            // from red.
            if (cigarticker == 115)
                smokepuffs.Add(new ImageEffect(game, 10, new Vector2(cigrect.X - 58, cigrect.Y - 10), new Vector2(0.25f, -1f), 1.015f));
            for (int i = smokepuffs.Count - 1; i >= 0; i--)
            {
                smokepuffs[i].Update();
                if (smokepuffs[i].IsDone())
                    smokepuffs.RemoveAt(i);
            }
        }

        public void Draw() { Draw(1); }
        public void Draw(float alpha)
        {
            float flamefade;
            // flamefade scales green and blue, so 1 leaves the texture's colours and 0 keeps only
            // red. The glow goes from white to red over frames 0 to 44, stays red through 104, and
            // returns to white over 105 to 149. At frame 127 the value is 22/45, about 0.49.
            if(cigarticker<45)
                flamefade=((45-cigarticker)/45f);
            else if(cigarticker<105)
                flamefade=(0);
            else if(cigarticker<150)
                flamefade=((cigarticker-105)/45f);
            else
                flamefade=(1);
            Color glow = new Color(1, flamefade, flamefade);
            game.DrawSprite(cigarglow, cigrect, false, glow * alpha);
            foreach (ImageEffect puff in smokepuffs)
                puff.Draw(alpha);
            foreach (Smoke smoke in smoketrail)
                smoke.Draw(alpha);
        }
    }
}
