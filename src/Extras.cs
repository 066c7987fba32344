/*
 * Runs a menu screen with four options: a list of found hats, a list of awards, a party mode, and
 * exit. Two door panels slide shut over the screen beneath, the menu sits on them, and the doors
 * slide apart to reveal the chosen view or, on exit, the screen underneath again. Update advances
 * this one frame at a time through the shared state, offset, opening and closing fields, and Draw
 * renders what those same fields describe. The caller therefore needs both once per frame, plus
 * DrawUnderMe, IsDone and PartyTime to know what to draw beneath and when to leave. All textures
 * come from TextureManager, so its Load must have run before this class is built.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace _10SoS
{
    public class Extras
    {
        private Game1 game;
        Texture2D top, bottom, cpp, cheeves, party, locked, exit, bg, titlecpp, titleaward;
        /// <summary>
        /// state is 0 while the doors first close, 1 on the menu, 2 the hat list, 3 the award list,
        /// 4 the party and 5 leaving. offset is how far each panel is pushed from its shut
        /// position, from 0 (shut) to Game1.HEIGHT / 2 (fully open). listpos is the first list
        /// entry shown.
        /// </summary>
        private int cursorpos, offset, state, itemdir, listpos;
        /// <summary>
        /// Drive the up-and-down bob of the selected menu icon; Update integrates velocity into
        /// itemoffset and Draw lifts only the icon under the cursor by it.
        /// </summary>
        private float itemoffset, itemvelocity;
        bool closing, opening, partyunlocked;

        AniManager cursor, sticker;
        string[] desc;

        ChillParty chillparty;

        public Extras(Game1 g)
        {
            game = g;
            cursorpos = 0;
            top = game.tm.GetTexture("title\\extras-top");
            bottom = game.tm.GetTexture("title\\extras-bottom");
            cpp = game.tm.GetTexture("title\\cpp");
            cheeves = game.tm.GetTexture("title\\trophy");
            party = game.tm.GetTexture("title\\balloon");
            locked = game.tm.GetTexture("title\\balloon-locked");
            exit = game.tm.GetTexture("title\\exit");
            bg = game.tm.GetTexture("title\\extras-bg");
            titlecpp = game.tm.GetTexture("title\\cpptitle");
            titleaward = game.tm.GetTexture("title\\awardtitle");

            this.cursor = new AniManager(game);
            cursor.SetSprite("shop\\cursor");
            cursor.Width = 128;
            cursor.SimpleInitialize();

            this.sticker = new AniManager(game);
            sticker.SetSprite("title\\extras-sticker");
            sticker.Width = 50;
            sticker.Mode = AniManager.MODES.PING_PONG;
            sticker.FRate = 5;
            sticker.SimpleInitialize();
            sticker.FCounter = 90;

            // Entries 0 to 3 follow cursorpos; entry 4 replaces entry 2 in Draw while the party is
            // locked. The text is wrapped once here at width 560, so Draw only prints it.
            desc = new string[5];
            desc[0] = game.WrapText(4, "Chapeaupedia - View the list of hats you've unlocked, as well as interesting snippets of trivia that have been made up completely on-the-spot!", 560);
            desc[1] = game.WrapText(4, "Awardments - If you've accomplished anything, here's where you can remind yourself how awesome you are. If you haven't, here's a list of words to type into your favorite search engine!", 560);
            desc[2] = game.WrapText(4, "Chill Party - What it says on the box. Just come on in, and chill! (Use of recreational Party-Time enhancers is not endorsed.)", 560);
            desc[3] = game.WrapText(4, "Exit - Select this option and you, too, can experience what it's like to leave this menu!", 560);
            desc[4] = game.WrapText(4, "????? ????? - If you would just apply yourself a little more, we might let you in with the high rollers.", 560);

            // Reset leaves the doors fully open with closing set, so a freshly built menu begins
            // by sliding its panels shut.
            this.Reset();
        }

        public bool IsDone()
        {
            // State 5 alone isn't enough: the doors are still sliding apart until opening clears.
            return (!opening && !closing && state == 5);
        }

        public bool PartyTime
        {
            get
            {
                return (state == 4);
            }
        }

        public void Reset()
        {
            // With state 0 during this slide, DrawUnderMe keeps asking the caller to draw the
            // previous screen until the doors meet.
            closing = true;
            state = 0;
            cursorpos = 0;
            ResetItemMovement();
            offset = Game1.HEIGHT / 2;

            // Re-evaluated on every Reset, so a high score raised since the last visit unlocks the
            // party on the next entry.
            if (game.HighScore >= 9000)
                partyunlocked = true;
            else
                partyunlocked = false;
        }

        private void ResetItemMovement()
        {
            this.itemoffset = 0;
            this.itemvelocity = 0;
            this.itemdir = 1;
        }

        public bool DrawUnderMe()
        {
            // Once offset reaches 0 the panels cover the whole view, so nothing beneath needs
            // drawing. In state 5 it also stays true after the doors are fully open.
            return (state == 0 || state == 5) && offset != 0;
        }

        public void Update()
        {
            cursor.StepAnimation();
            sticker.StepAnimation();
            // When one cycle of the sticker animation ends, it restarts from its first pose, with
            // its counter at 120 rather than the 90 set in the constructor.
            if (sticker.IsAnimationFinished())
            {
                sticker.SetPose(0);
                sticker.FCounter = 120;
            }
            // Door movement takes priority over everything below; while a slide is running no key
            // is read. At 18 pixels a frame, a slide lasts Game1.HEIGHT / 36 frames, rounded up.
            if (closing && offset > 0)
            {
                offset -= 18;
                if (offset <= 0)
                {
                    // Leaving the party calls game.ClearImages only once the doors fully cover it.
                    if (this.state == 4)
                        game.ClearImages();
                    // Clamped because the 18-pixel steps can overshoot past 0; the opening branch
                    // clamps the other end the same way.
                    offset = 0;
                    state = 1;
                    closing = false;
                    game.sfx.Play("doors");
                }
            }
            else if (opening && offset < Game1.HEIGHT / 2)
            {
                offset += 18;
                if (offset >= Game1.HEIGHT / 2)
                {
                    offset = Game1.HEIGHT / 2;
                    opening = false;
                }
            }
            else if (state == 1)
            {
                // BACK on the menu counts as exit, the same as choosing the exit icon.
                if (game.KeyPress(Game1.BTN.BACK))
                {
                    state = 5;
                    game.sfx.Play("menuback");
                    opening = true;
                }
                else if (game.KeyPress(Game1.BTN.SHOOT))
                {
                    if (cursorpos == 0)
                    {
                        state = 2;
                        game.sfx.Play("menuselect");
                    }
                    else if (cursorpos == 1)
                    {
                        state = 3;
                        game.sfx.Play("menuselect");
                    }
                    else if (cursorpos == 2)
                    {
                        if (partyunlocked)
                        {
                            state = 4;
                            game.sfx.Play("menuselect");
                            chillparty = new ChillParty(game, game.pc);
                        }
                        else
                        {
                            game.sfx.Play("error");
                            // A locked party only plays the error sound. The return skips setting
                            // opening, so the menu stays shut and state stays 1.
                            return;
                        }
                    }
                    else if (cursorpos == 3)
                    {
                        state = 5;
                        game.sfx.Play("menuback");
                    }
                    // Every other choice opens the doors onto its state, and both lists start at
                    // the top.
                    opening = true;
                    if (cursorpos == 0 || cursorpos == 1)
                        listpos = 0;
                }
                else if (game.KeyPress(Game1.BTN.RIGHT) && cursorpos < 3)
                {
                    cursorpos++;
                    ResetItemMovement();
                    game.sfx.Play("menudown");
                }
                else if (game.KeyPress(Game1.BTN.LEFT) && cursorpos > 0)
                {
                    cursorpos--;
                    ResetItemMovement();
                    game.sfx.Play("menuup");
                }
                else
                {
                    // With no key pressed, velocity moves 0.025 a frame toward itemdir and
                    // reverses once it passes 0.6 in that direction. Starting from rest, this
                    // makes itemoffset swing between 0 and a peak of about 15 pixels. Moving the
                    // cursor restarts the bob from rest.
                    itemvelocity += 0.025f * itemdir;
                    if (itemvelocity * itemdir > 0.6f)
                        itemdir *= -1;
                    itemoffset += itemvelocity;
                }
            }
            else if (game.KeyPress(Game1.BTN.BACK))
            {
                // Reached only with the doors fully open outside the menu. Closing slides them
                // shut, and the closing branch then returns to state 1.
                closing = true;
                game.sfx.Play("menuback");
            }
            else if (state == 2 || state == 3)
            {
                // The hat list has Player.HATS + 2 entries (cigar at -1, hats 0 to HATS - 1, cape
                // at HATS) and the award list has AchievementEngine.COUNT entries. Six rows show
                // at a time, so listpos stops six short of the count. LEFT and RIGHT page by 5, UP
                // and DOWN step by 1. Example: if HATS were 25, the cap is 21, so RIGHT from 18
                // gives Math.Min(21, 23) = 21 and rows show IDs 20 to 25.
                if (game.KeyPress(Game1.BTN.LEFT))
                    listpos = Math.Max(0, listpos - 5);
                else if (game.KeyPress(Game1.BTN.UP) && listpos > 0)
                    listpos--;
                else if (game.KeyPress(Game1.BTN.RIGHT))
                    listpos = Math.Min(((state == 2) ? Player.HATS + 2 : AchievementEngine.COUNT) - 6, listpos + 5);
                else if (game.KeyPress(Game1.BTN.DOWN) && listpos < ((state == 2) ? Player.HATS + 2 : AchievementEngine.COUNT) - 6)
                    listpos++;
            }
            else if (state == 4)
            {
                // The party is fed the game timer's total elapsed milliseconds each frame.
                chillparty.Update(game.timer.ElapsedMilliseconds);
            }
        }

        /// <summary>
        /// Draws one hat row at lineNumber 0 to 5, 46 pixels apart. ID -1 is the cigar, Player.HATS
        /// the cape, and any other ID its numbered shop hat. The mixed-case "ShopHat" name still
        /// resolves, because GetTexture lowercases its query. Hats not found are tinted black and
        /// their text is replaced with question marks.
        /// </summary>
        private void DrawHatInfo(int hatID, int lineNumber)
        {
            if (hatID == -1)
                game.DrawSprite(game.tm.GetTexture("hats\\shopcigar"), new Rectangle(30, 70 + 46 * lineNumber, 48, 32), false, (game.GetHatFound(hatID)) ? Color.White : Color.Black);
            else if (hatID == Player.HATS)
                game.DrawSprite(game.tm.GetTexture("hats\\shopcape"), new Rectangle(30, 70 + 46 * lineNumber, 48, 32), false, (game.GetHatFound(hatID)) ? Color.White : Color.Black);
            else
                game.DrawSprite(game.tm.GetTexture("hats\\ShopHat" + hatID), new Rectangle(32, 66 + 46 * lineNumber, 48, 32), false, (game.GetHatFound(hatID)) ? Color.White : Color.Black);

            string Desc;
            if (!game.GetHatFound(hatID))
                Desc = "????????????????";
            else
            {
                switch (hatID)
                {
                    case -1:
                        Desc = "This is just the thing you need to make you look cool.";
                        break;
                    case 0:
                        Desc = "For those times you have to be the very best, like no one ever was!";
                        break;
                    case 1:
                        Desc = "Don't forget to slow down so people can scout your beautiful earpiece.";
                        break;
                    case 2:
                        Desc = "This is the most foul, cruel, and bad-tempered hat you ever laid eyes on!";
                        break;
                    case 3:
                        Desc = "That bow really brings out your eyes. Your creepy, creepy fish eyes.";
                        break;
                    case 4:
                        Desc = "Try wearing these at night if you need to see visions in your eyes.";
                        break;
                    case 5:
                        Desc = "Hah! I see what you've done there. You've chosen these words very carefully...";
                        break;
                    case 6:
                        Desc = "Arrgh! This voyage would be much easier if'n I could find me ship!";
                        break;
                    case 7:
                        Desc = "If the game included dialog, this would make it take MUCH LONGER.";
                        break;
                    case 8:
                        Desc = "What's it say about his power level? What? No. It's nowhere NEAR that high.";
                        break;
                    case 9:
                        Desc = "\"They didn't really have horns on them!\" -Everyone";
                        break;
                    case 10:
                        Desc = "I rob from the rich and give to the poor. It's very rewarding! Wait a second...forget I said that!";
                        break;
                    case 11:
                        Desc = "A stylish hairdo that goes with everything.";
                        break;
                    case 12:
                        Desc = "You never really know what it is you have, until you're the king. Then...you have EVERYTHING.";
                        break;
                    case 13:
                        Desc = "Wearing this could give you an irrational fear of broomsticks.";
                        break;
                    case 14:
                        Desc = "This is so ironic it's not even funny.";
                        break;
                    case 15:
                        Desc = "The de-facto accessory for returning to places you've previously been banned from.";
                        break;
                    case 16:
                        Desc = "Gives you street smarts. Now, if only there were streets in the ocean.";
                        break;
                    case 17:
                        Desc = "The sharks actually see through the disguise - they're just being polite.";
                        break;
                    case 18:
                        Desc = "You're from the Internet, aren't you? I recognize the hat.";
                        break;
                    case 19:
                        Desc = "Show those bottom-feeders the true meaning of \"class\"! No offense, Plecostomus.";
                        break;
                    case 20:
                        Desc = "We've spared no expense on this striking headwear!";
                        break;
                    case 21:
                        Desc = "Went to the Happiest Place On Earth. Too crowded; didn't stay there very long.";
                        break;
                    case 22:
                        Desc = "YOUR ADVENTURE START TODAY!";
                        break;
                    case 23:
                        Desc = "With this handy little gadget you too can drink like a fish.";
                        break;
                    case 24:
                        Desc = "Your identity is now a secret. Was it even worth knowing?";
                        break;
                    case 25:
                        Desc = "Welcome to Cape Town! Population: YOU!";
                        break;
                    default:
                        // Any ID without a case prints the ID itself in the row.
                        Desc = "This indicates that hatID \"" + hatID + "\" doesn't have a description! Oops!";
                        break;
                }
            }

            // Wrapped narrower than the menu text (510 against 560) to leave room for the icon at
            // the left.
            game.DrawText(4, game.WrapText(4, Desc, 510), new Vector2(96, 62 + 46 * lineNumber), new Color(0.82f, 0.76f, 0.627f));
        }

        public void Draw()
        {
            // The party draws its own full scene; the two lists share one background.
            if (state == 4)
            {
                chillparty.Draw();
            }
            else if (state == 2 || state == 3)
            {
                game.DrawSprite(bg, Game1.Canvas, false, Color.White);
            }
            if (state == 2)
            {
                game.DrawSprite(titlecpp, new Rectangle(70, 14, 260, 30), false, Color.White);
                // Row 0 shows listpos - 1, so at listpos 0 the first row is the cigar (ID -1).
                DrawHatInfo(listpos - 1, 0);
                DrawHatInfo(listpos, 1);
                DrawHatInfo(listpos + 1, 2);
                DrawHatInfo(listpos + 2, 3);
                DrawHatInfo(listpos + 3, 4);
                DrawHatInfo(listpos + 4, 5);
            }
            else if (state == 3)
            {
                game.DrawSprite(titleaward, new Rectangle(70, 14, 260, 30), false, Color.White);
                // Award rows start at listpos itself, unlike the hat list.
                game.DrawAchievement(listpos, 0);
                game.DrawAchievement(listpos + 1, 1);
                game.DrawAchievement(listpos + 2, 2);
                game.DrawAchievement(listpos + 3, 3);
                game.DrawAchievement(listpos + 4, 4);
                game.DrawAchievement(listpos + 5, 5);
            }
            // The panels are drawn over whatever view lies beneath until they are fully open.
            if (offset < Game1.HEIGHT / 2)
            {
                // When shut, the top panel sits at y 0 and the bottom at y 180. A growing offset
                // moves the top up and the bottom down by the same amount.
                game.DrawSprite(bottom, new Rectangle(0, 180 + offset, Game1.WIDTH, bottom.Height), false, Color.White);
                game.DrawSprite(top, new Rectangle(0, -offset, Game1.WIDTH, top.Height), false, Color.White);

                // Icons ride the top panel 96 pixels apart, at alternating heights 54 and 36. Only
                // the icon under the cursor is raised by the rounded bob offset.
                game.DrawSprite(cpp, new Rectangle(252, 54 - offset - ((cursorpos == 0) ? Game1.RoundFloat(itemoffset) : 0), 62, 62), false, Color.White);
                game.DrawSprite(cheeves, new Rectangle(348, 36 - offset - ((cursorpos == 1) ? Game1.RoundFloat(itemoffset) : 0), 62, 62), false, Color.White);
                game.DrawSprite(partyunlocked ? party : locked, new Rectangle(444, 54 - offset - ((cursorpos == 2) ? Game1.RoundFloat(itemoffset) : 0), 62, 62), false, Color.White);
                game.DrawSprite(exit, new Rectangle(540, 36 - offset - ((cursorpos == 3) ? Game1.RoundFloat(itemoffset) : 0), 62, 62), false, Color.White);
                // The cursor uses the same 96-pixel step and rises 18 pixels on odd positions to
                // match the icons placed at 36 instead of 54.
                cursor.Draw(new Vector2(220 + 96 * cursorpos, 32 - offset - ((cursorpos % 2 == 1) ? 18 : 0)));

                // Party selected while locked shows the teaser text at index 4 instead of the
                // party's description.
                game.DrawText(4, desc[((cursorpos == 2 && !partyunlocked)) ? 4 : cursorpos], new Vector2(42, 230 + offset), new Color(0.82f, 0.76f, 0.627f));

                // One sticker per goal 0 to 3, at four fixed spots on the bottom panel.
                if (game.HasGoal(0))
                    sticker.Draw(new Vector2(28, 306 + offset));
                if (game.HasGoal(1))
                    sticker.Draw(new Vector2(170, 306 + offset));
                if (game.HasGoal(2))
                    sticker.Draw(new Vector2(310, 306 + offset));
                if (game.HasGoal(3))
                    sticker.Draw(new Vector2(452, 306 + offset));
            }
        }
    }
}
