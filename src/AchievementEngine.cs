/*
 * Tracks progress counters toward in-run achievements and shows a short popup that slides up from
 * the bottom of the screen. The constructor fills two parallel lists, titles and descriptions, so
 * an achievement's ID is its index in both lists. Each Tally method stops early once
 * game.GetAchievement reports its ID earned; otherwise it bumps a counter and calls
 * game.SetAchievement when the counter hits its threshold. EarnedAchievement arms a 180-frame
 * timer that Draw counts down, so Draw must run once per frame for the popup to rise, hold and
 * sink. ResetAll clears the run counters but not the earned flags held by the game.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace _10SoS
{
    public class AchievementEngine
    {
        /// <summary>
        /// Matches the twenty AddCheeve calls in the constructor, so IDs run from 0 to 19.
        /// </summary>
        public static int COUNT = 20;

        private Game1 game;
        private List<String> deets;
        private List<String> titles;
        private int bowling;
        private int hats;
        private int sharpsnot;
        private int inversion;
        private int foamdome;
        private int shopper;
        private int timer;
        /// <summary>
        /// Index of the achievement whose popup is showing; it selects both the title and the
        /// "title\\a"+ID icon texture.
        /// </summary>
        private int getachievement;
        private float xpos;
        private Texture2D popup;
        private Color cheeveclr;
        private bool bowls;

        public AchievementEngine(Game1 g)
        {
            game = g;
            deets = new List<string>();
            titles = new List<string>();
            timer = 0;
            ResetAll();
            popup = game.tm.GetTexture("title\\awardpopup");
            xpos = 156;
            cheeveclr = new Color(255, 242, 212);

            AddCheeve("Perfectionist", "Clear a wave on Heartless without taking damage.");
            AddCheeve("No More Bald Spot", "Acquire your first hat. Does not need to be an actual hat; cigars and eyewear welcome!");
            AddCheeve("The Spice of Life", "Unlock 5 hats in the Chapeaupedia.");
            AddCheeve("Hat Hunter", "Unlock 10 hats in the Chapeaupedia.");
            AddCheeve("Wardrobe", "Unlock 15 hats in the Chapeaupedia.");
            AddCheeve("New Economy", "Unlock all hats in the Chapeaupedia.");
            AddCheeve("10-pin Bowling", "Kill 10 enemies with a single frame of cannonballs. That means two! Two cannonballs.");
            AddCheeve("Pacifish", "Reach Wave 11 with a score of 0.");
            AddCheeve("Invertafish", "Survive 3 rounds with inverted movement in a single game.");
            AddCheeve("4arms1bowl", "Acquire the Extra Arms upgrade with a fishbowl equipped.");
            AddCheeve("Snappy Dresser", "Wear three hats in a single game. Not all at once; are you mad!?");
            AddCheeve("Sharpsnot", "Kill 10 enemies without missing a single shot using the Mucus Launcher.");
            AddCheeve("Party Hard", "Survive 10 consecutive waves with the Foam Dome equipped.");
            AddCheeve("Buccaneer", "A pirate is never without his trusty sidearm!");
            AddCheeve("Rite of Passage", "Acquire the Hero's Cape by conquering all opposition.");
            AddCheeve("Crime Fighter", "A superhero mask AND the Hero's Cape? Good luck, champion!");
            AddCheeve("CONFETTI EVERYWHERE", "Unlock the Chill Party in the Extras menu.");
            AddCheeve("Big Softy", "While taking growth hormones, clear a round without shooting.");
            AddCheeve("Reckless Shopper", "Clear 10 shop rounds with at least 8 seconds remaining on the clock in a single game.");
            AddCheeve("Ludum Double-Dare", "Clear a shop round with 2.7 seconds left on the clock.");
        }
        /// <summary>
        /// Adding to both lists together keeps them the same length. Call order fixes each ID, so
        /// inserting an entry in the middle shifts every later ID used by the Tally methods and by
        /// DrawCheeveDeets.
        /// </summary>
        private void AddCheeve(string ttl, string desc) { titles.Add(ttl); deets.Add(desc); }

        public void ResetAll()
        {
            bowling = 0;
            hats = 0;
            sharpsnot = 0;
            inversion = 0;
            foamdome = 0;
            shopper = 0;
            bowls = false;
        }

        /// <summary>
        /// Setting timer to 180 restarts the popup even if one is already showing, and the new ID
        /// replaces the old one.
        /// </summary>
        public void EarnedAchievement(int ID) { timer = 180; getachievement = ID; }

        /// <summary>
        /// Counts kills until ResetBowling clears the count; the tenth kill unlocks ID 6, which is
        /// "10-pin Bowling" in the constructor's order.
        /// </summary>
        public void TallyBowling() { if (game.GetAchievement(6)) return; bowling++; if (bowling == 10) game.SetAchievement(6); }
        /// <summary>
        /// bowls flips on every call, so the count is zeroed only on every second call: the first
        /// call sets bowls true and keeps the count, and the second sets it false and clears it.
        /// </summary>
        public void ResetBowling() { bowls = !bowls; if (!bowls)  bowling = 0; }
        public void TallyInversion() { if (game.GetAchievement(8)) return; inversion++; if (inversion == 3) game.SetAchievement(8); }
        public void TallyHats() { if (game.GetAchievement(10)) return; hats++; if (hats == 3) game.SetAchievement(10); }
        public void TallySnot() { if (game.GetAchievement(11)) return; sharpsnot++; if (sharpsnot == 10) game.SetAchievement(11); }
        /// <summary>
        /// Bullet calls this when a type 6 shot expires or leaves the screen, so only an unbroken
        /// run of ten kills reaches the threshold in TallySnot.
        /// </summary>
        public void ResetSnot() { sharpsnot = 0; }
        public void TallyFoamDome() { if (game.GetAchievement(12)) return; foamdome++; if (foamdome == 10) game.SetAchievement(12); }
        public void ResetFoamDome() { foamdome = 0; }
        /// <summary>
        /// Unlocks ID 18 at ten. No single reset exists for this counter; only ResetAll clears it.
        /// </summary>
        public void TallyShopper() { if (game.GetAchievement(18)) return; shopper++; if (shopper == 10) game.SetAchievement(18); }
        
        /// <summary>
        /// Rows are 46 pixels apart, so lineNumber 2 puts the icon at y 62+92=154. The icon is
        /// "title\\a"+ID once the game reports the ID earned and "title\\AL" before that, and the
        /// text wraps at 510 pixels.
        /// </summary>
        public void DrawCheeveDeets(bool earned, int ID, int lineNumber)
        {
            game.DrawSprite(game.GetAchievement(ID)?game.tm.GetTexture("title\\a"+ID):game.tm.GetTexture("title\\AL"), new Rectangle(32, 62+46*lineNumber, 52, 40), false, Color.White);
            game.DrawText(4, game.WrapText(4, titles[ID] + ": " + deets[ID], 510), new Vector2(96, 58 + 46 * lineNumber), new Color(0.82f, 0.76f, 0.627f));
        }

        public void Draw()
        {
            // A timer of 0 means no popup is showing.
            if (timer == 0)
                return;
            float shimmy;
            // shimmy is the fraction of the 50-pixel popup raised above the bottom edge. Because
            // timer counts down, timers 180 to 171 come first: the popup rises over ten frames,
            // and timer 175 gives 0.5. It holds at 1, then sinks over the last 14 frames; timer 6
            // gives 0.4.
            if (timer < 15)//phase in
                shimmy = timer / 15f;
            else if (timer > 170)//phase out
                shimmy = (180-timer) / 10f;
            else
                shimmy = 1;
            // All three pieces share the same -50*shimmy offset, so the icon (16 right, 8 down)
            // and the title (92 right, 23 down) move with the frame.
            game.DrawSprite(popup,
                new Vector2(xpos, Game1.HEIGHT - 50 * shimmy),
                new Rectangle(0, 0, 332, 50),
                false, Color.White);
            game.DrawSprite(game.tm.GetTexture("title\\a" + getachievement),
                new Vector2(xpos + 16, Game1.HEIGHT + 8 - 50 * shimmy),
                new Rectangle(0, 0, 52, 40),
                false, Color.White);
            game.DrawText(4, titles[getachievement] + "!",
                new Vector2(xpos + 92, Game1.HEIGHT + 23 - 50 * shimmy),
                cheeveclr);
            // Decrementing after drawing makes timer 1 the last visible frame; the next call
            // returns early.
            timer--;
        }
    }
}
