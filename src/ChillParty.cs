/*
 * Runs an endless shooting stage that starts with the player at the screen centre and ends only
 * when BACK is pressed. The first Update starts the clock, and each later frame can add a wave,
 * then advances ships, image effects and both bullet lists. Draw renders ships, enemy bullets and
 * effects.
 */
namespace _10SoS
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class ChillParty : ModeShoot
    {
        public ChillParty(Game1 g, Player p)
            : base(g, p, -123, false, 0)
        {
            this.wavefreq = 1500;

            this.died = false;
            this.done = false;
            this.deathtimer = 0;
            this.RID = 16;
            this.pc.Position = new Vector2(Game1.WIDTH / 2, Game1.HEIGHT / 2);
        }

        public override bool IsDone()
        {
            return done;
        }

        public override void Update(long milliseconds)
        {
            if (game.KeyPress(Game1.BTN.BACK))
                this.done = true;

            // targettime serves as a first-frame flag. Setting wavetime to -1500 makes elapsed
            // minus wavetime already reach wavefreq on that frame, so the first wave spawns at
            // once.
            if (targettime == 0)
            {
                pc.PartyVision = true;
                targettime = 1;
                timestarted = milliseconds;
                wavetime = -1500;
            }

            long elapsed = milliseconds - timestarted;

            if (elapsed - wavetime >= wavefreq)
            {
                // Next(1, 6) yields 1 to 5, so the second argument is one of 85, 125, 165, 205 or
                // 245.
                GenerateWave(RID, 45 + 40 * game.rand.Next(1, 6));
                wavetime += wavefreq;
            }

            // Iterating backwards means RemoveAt never shifts a ship that has not been visited
            // yet.
            for (int i = ships.Count - 1; i >= 0; i--)
            {
                ships[i].Update();
                ships[i].Collision(pc);

                if (ships[i].IsDone())
                    ships.RemoveAt(i);
                        
            }

            for (int i = images.Count - 1; i >= 0; i--)
            {
                images[i].Update();
                if (images[i].IsDone())
                    images.RemoveAt(i);
            }

            HandleBullets(ebullets);
            HandleBullets(pbullets);
        }

        public override void Draw()
        {
            foreach (Ship s in ships)
                s.Draw();

            DrawBullets(ebullets);

            foreach (ImageEffect im in images)
                im.Draw();
        }
    }

}
