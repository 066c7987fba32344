/*
 * Drives the title screen and provides a Sound class that wraps the XNA audio engine. Title is a
 * small state machine (main or options menu, help pages, extras, records) that Reset prepares,
 * Update advances once per frame from button presses, and Draw renders. Menu actions are
 * dispatched by MenuItem ID, and New Game either starts play directly or first closes a Transition
 * that reopens onto a DemoPrompt. Sound loads its engine and banks in Initialize and turns every
 * call into a no-op while loading has failed. Its Update hands an intro cue over to the looping
 * song once the intro stops.
 */
namespace _10SoS
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Storage;

    public class Title
    {
        private Game1 game;
        private int state;            //0 - at menu, 3-6 - at help, 7 - extras, 8 - records
        private int cursorpos;
        /// <summary>
        /// Pixel offset of the menu rows during the scroll animation. A cursor move sets it to plus
        /// or minus 20, and Update eases it back to 0 by 2 per frame, so a slide lasts 10 frames.
        /// </summary>
        private int scrolloffset;
        /// <summary>
        /// Frames left before the title accepts SHOOT after Reset. LoadedTitle is called on each of
        /// these frames.
        /// </summary>
        private int inputdelay;
        /// <summary>
        /// Shown by DrawMenuItem as 1 Guppy, 2 Normal and 3 Heartless. The RIGHT key caps it at 2
        /// in trial mode.
        /// </summary>
        private int difficulty;
        /// <summary>
        /// Frames before SUPER may open the browser again; each open sets it to 240.
        /// </summary>
        private int browserdelay;
        /// <summary>
        /// Consecutive frames with no keyboard key or pad use; reaching 3600 starts the attract
        /// demo.
        /// </summary>
        private int ticker;

        private Vector2 scorepos;
        private Color scoreclr;

        private AniManager IMG;
        private Texture2D fish;

        private string scorestr;

        private List<MenuItem> activemenu;
        private List<MenuItem> mainmenu;
        private List<MenuItem> optionsmenu;

        private Extras extras;

        private CigarSmoke cigareffects;

        private Marquee marquee;

        /// <summary>
        /// wastrial records that a trial session was seen, so leaving trial mode later can be
        /// detected. fullver is set only in the constructor. shoperror shows a modal error overlay
        /// that SHOOT or BACK dismisses.
        /// </summary>
        private bool goalsremain, wastrial, fullver, shoperror, skiptutorial;
        /// <summary>
        /// True while optionsmenu is the active list, so BACK on the menu returns to the main list
        /// instead of doing nothing.
        /// </summary>
        private bool options;

        /// <summary>
        /// While either of these is non-null, Update and Draw serve them instead of the menu.
        /// </summary>
        private Transition demotrans;
        private DemoPrompt demoprompt;

        private static string BUILDSTRING = "  v. 1.0";

        public Title(Game1 g)
        {
            this.game = g;
            this.browserdelay = 0;
            this.options = false;

            this.IMG = new AniManager(this.game);
            this.IMG.SetSprite("title\\hand-cursor");
            this.IMG.FRate = 8;

            this.fish = game.tm.GetTexture("title\\title");

            // The marquee rectangle lies inside the sticker box that Draw places at (394, 334).
            this.marquee = new Marquee(this.game, "title\\sticker-text", "title\\sticker-darkstars", new Rectangle(396, 336, 244, 20), 60);


            this.IMG.Width = 50;
            this.IMG.SimpleInitialize();

            this.cigareffects = new CigarSmoke(this.game, 554, 206, 200);

            this.extras = new Extras(this.game);

            // Entries are matched by their numeric ID in Update and DrawMenuItem, never by
            // position, so ARCADE builds can omit entries without breaking dispatch.
            this.mainmenu = new List<MenuItem>();
            this.mainmenu.Add(new MenuItem(this.game, 1, "New Game: "));
            if (!Game1.ARCADE)
                this.mainmenu.Add(new MenuItem(this.game, 9, "Boss Rush"));
                
            if(!Game1.ARCADE)
                this.mainmenu.Add(new MenuItem(this.game, 6, "Extras"));
                
            if (!Game1.ARCADE)
                this.mainmenu.Add(new MenuItem(this.game, 8, "Records"));

            this.mainmenu.Add(new MenuItem(this.game, 5, "How To Play"));
            this.mainmenu.Add(new MenuItem(this.game, 11, "Tutorial"));
            this.mainmenu.Add(new MenuItem(this.game, 13, "Options"));

            // In the options list, ID 3 is adjusted with LEFT/RIGHT scaling, ID 12 toggles a
            // setting, ID 10 opens remapping and ID 14 returns.
            this.optionsmenu = new List<MenuItem>();

            if (!Game1.ARCADE)
                this.optionsmenu.Add(new MenuItem(this.game, 3, "Display: "));
            this.optionsmenu.Add(new MenuItem(this.game, 12, "VFX: "));
            if (!Game1.ARCADE)
                this.optionsmenu.Add(new MenuItem(this.game, 10, "Remap Keys"));
            this.optionsmenu.Add(new MenuItem(this.game, 14, "Back"));

            // Quit is added after the options list is built, so outside ARCADE builds it is the
            // last main-menu entry.
            if (!Game1.ARCADE)
                this.mainmenu.Add(new MenuItem(this.game, 7, "Quit"));

            this.activemenu = this.mainmenu;
            this.scorepos = new Vector2(148f, 293f);
            this.scoreclr = new Color(0.945f, 0.796f, 0.6745f);
            this.scorestr = "NOT SET";

            this.cursorpos = 0;
            this.difficulty = 2;   //normal by default
            
            this.goalsremain = true;

            this.fullver = !game.IsTrialMode;

            this.shoperror = false;
        }

        public void SetDefaultDifficulty(int diff)
        {
            this.difficulty = diff;
        }

        public bool SkippedTutorial
        {
            get
            {
                return this.skiptutorial;
            }

            set
            {
                this.skiptutorial = value;
            }
        }


        public bool Partying
        {
            get
            {
                return this.extras.PartyTime;
            }
        }


        /// <summary>
        /// Prepares the title each time it is shown. It clears any demo flow, returns to the main
        /// list and counts unmet goals for the marquee. It locks input for 20 frames, starts the
        /// title music and background, and refreshes which entries are locked. Update also calls it
        /// when trial mode ends.
        /// </summary>
        public void Reset()
        {
            this.game.sfx.Initialize();
            this.demoprompt = null;
            demotrans = null;
            this.activemenu = mainmenu;
            this.options = false;

            this.ticker = 0;

            // Starts from the four goals and drops one per goal already met. For example, goals 0
            // and 2 met leaves 2 for the marquee, and all four met hides the sticker.
            int count = 4;
            for (int i = 0; i < 4; i++)
            {
                if (game.HasGoal(i))
                    count--;
            }

            if (count == 0)
                goalsremain = false;
            else
                marquee.SetGoals = count;

            this.state = 0;
            // Input stays locked until Update counts this down to 0.
            this.inputdelay = 20;
            this.game.LockInput(true);

            this.game.sfx.PlaySongWithIntro("Titletheme");
            this.game.bg.New(1, false, 0);

            // A high score of 0 is shown as None.
            this.scorestr = (this.game.HighScore == 0L) ? "None" : (this.game.HighScore.ToString());

            this.scrolloffset = 0;

            // Only the active list is scanned, which is mainmenu at this point. Boss Rush (ID 9)
            // needs achievement 14 and the full version; Extras (6) and Records (8) need the full
            // version.
            foreach (MenuItem mi in activemenu)
            {
                if (mi.ID == 9)
                    mi.Locked = !this.game.GetAchievement(14) || game.IsTrialMode;

                if (mi.ID == 6 || mi.ID == 8)
                    mi.Locked = game.IsTrialMode;
            }

        }


        /// <summary>
        /// Returns to the main list with the cursor on the Options entry (ID 13), or on the first
        /// entry if none has that ID.
        /// </summary>
        private void CloseOptionsMenu()
        {
            options = false;
            this.activemenu = mainmenu;
            this.cursorpos = 0;
            for (int i = 0; i < mainmenu.Count; i++)
            {
                if (this.mainmenu[i].ID == 13)
                {
                    this.cursorpos = i;
                    break;
                }
            }

        }

        public void Update()
        {
            // While the transition runs, only it is updated. Once it is fully closed, it reopens
            // over a new DemoPrompt that uses the selected difficulty, and the tutorial is marked
            // as seen. Once it is idle again it is dropped, leaving the prompt in charge.
            if (demotrans != null)
            {
                demotrans.Update(true);

                if (demotrans.WaitingForInput)
                {
                    demotrans.Open();
                    this.demoprompt = new DemoPrompt(game, this.difficulty);
                    this.skiptutorial = true;
                }
                else if(demotrans.IsIdle)
                {
                    demotrans = null;
                }
            }
            else if (demoprompt != null)
            {
                // Only Reset clears demoprompt, so the menu stays inactive until then.
                demoprompt.Update();
            }
            else 
            {
                // LoadedTitle is called on every frame of the delay, including the frame on which
                // input is unlocked, so 20 times after Reset.
                if (this.inputdelay > 0)
                {
                    inputdelay--;

                    if (this.inputdelay == 0)
                        this.game.LockInput(false);
                    this.game.LoadedTitle();
                }

                if (this.browserdelay > 0)
                    this.browserdelay--;

                // While the error overlay shows, the only input handled is its dismissal.
                if (this.shoperror)
                {
                    if (this.game.KeyPress(Game1.BTN.SHOOT) || this.game.KeyPress(Game1.BTN.BACK))
                        this.shoperror = false;
                }
                else
                {
                    // A copy that started in trial mode checks for an upgrade each frame. A trial
                    // frame sets wastrial, and the first later frame outside trial clears it and
                    // calls Reset, which refreshes lock states.
                    if (!this.fullver)
                    {
                        if (this.wastrial && !this.game.IsTrialMode)
                        {
                            this.wastrial = false;
                            this.Reset();
                        }
                        if (this.game.IsTrialMode)
                            this.wastrial = true;
                    }

                    this.cigareffects.Update();

                    // Moves the slide toward 0 by 2 pixels per frame from either side, clamping so
                    // it never passes 0.
                    if (this.scrolloffset > 0)
                    {
                        this.scrolloffset -= 2;
                        if (this.scrolloffset < 0)
                            this.scrolloffset = 0;
                    }
                    else if (this.scrolloffset < 0)
                    {
                        this.scrolloffset += 2;
                        if (this.scrolloffset > 0)
                            this.scrolloffset = 0;
                    }

                    // Extras handles its own input and hands control back to the menu when it
                    // reports done.
                    if (state == 7)
                    {
                        this.extras.Update();
                        if (this.extras.IsDone())
                            this.state = 0;
                    }
                    else
                    {
                        // Besides the input lock, SHOOT also waits for inputdelay to reach 0.
                        if (this.game.KeyPress(Game1.BTN.SHOOT) && this.inputdelay == 0)
                        {
                            if (this.state == 0)
                            {
                                // A locked entry only plays an error sound.
                                if (activemenu[cursorpos].Locked)
                                {
                                    game.sfx.Play("error");
                                }
                                else if (activemenu[cursorpos].ID == 1)    //new game
                                {
                                    // ARCADE builds always go through the demo prompt. Other
                                    // builds skip it once the tutorial has been seen.
                                    if (this.skiptutorial && !Game1.ARCADE)
                                    {
                                        this.game.NewGame(false, this.difficulty);                                        
                                    }
                                    else
                                    {
                                        // Closing the transition starts the sequence handled at
                                        // the top of Update.
                                        this.demotrans = new Transition(game);
                                        this.demotrans.Reset();
                                        this.demotrans.Close();
                                    }
                                }
                                else if (activemenu[cursorpos].ID == 9)    //boss rush
                                    this.game.NewGame(true, 2);
                                else if (activemenu[cursorpos].ID == 2)   //change resolution
                                {
                                    this.game.StartResolution();
                                    game.sfx.Play("menuselect");
                                }
                                else if (activemenu[cursorpos].ID == 5)    //how to play
                                {
                                    // Help pages are states 3 to 6, and SHOOT steps forward
                                    // through them.
                                    this.state = 3;
                                    game.sfx.Play("menuselect");
                                }
                                else if (activemenu[cursorpos].ID == 6)    //extras
                                {
                                    // Extras is reset on each entry and then runs as state 7.
                                    this.state = 7;
                                    game.sfx.Play("menuselect");
                                    this.extras.Reset();
                                }
                                else if (activemenu[cursorpos].ID == 7)   //quit
                                    this.game.Close();
                                else if (activemenu[cursorpos].ID == 8)   //Records
                                {
                                    this.state = 8;
                                    game.sfx.Play("menuselect");
                                }
                                else if (activemenu[cursorpos].ID == 10)   //remap controls
                                {
                                    this.game.StartRemap();
                                    game.sfx.Play("menuselect");
                                }
                                else if (activemenu[cursorpos].ID == 11)   //tutorial
                                {
                                    // Entering the tutorial counts as seeing it, so a later New
                                    // Game skips the prompt.
                                    this.game.StartDemo(false);
                                    if (!this.skiptutorial)
                                        this.skiptutorial = true;

                                    game.sfx.Play("menuselect");
                                }
                                else if (activemenu[cursorpos].ID == 13)   //options
                                {
                                    // Switching lists puts the cursor on the first option.
                                    this.activemenu = this.optionsmenu;
                                    this.cursorpos = 0;
                                    this.options = true;                                    
                                }
                                else if (activemenu[cursorpos].ID == 14)   //back
                                {
                                    CloseOptionsMenu();
                                }

                                
                            }
                            else if (this.state > 2 && this.state < 6)
                            {
                                // On help pages 3 to 5, SHOOT advances one page. On the last help
                                // page (6) or the records screen (8), it returns to the menu.
                                this.state++;
                                game.sfx.Play("menuup");
                            }
                            else if (this.state == 6 || this.state == 8)
                            {
                                this.state = 0;
                                game.sfx.Play("menuback");
                            }
                        }
                        else if (this.game.KeyPress(Game1.BTN.BACK))
                        {
                            if (this.state > 0)
                            {
                                // BACK from a help or records page also turns off PartyVision on
                                // the game's player.
                                this.game.pc.PartyVision = false;
                                this.state = 0;
                                game.sfx.Play("menuback");
                            }
                            else if (this.state == 0 && options)
                            {
                                CloseOptionsMenu();
                            }
                        }
                        else if (this.game.KeyPress(Game1.BTN.DOWN) && this.state == 0 && this.cursorpos < this.activemenu.Count - 1)
                        {
                            // The cursor is kept within the list. Rows start offset by 20 so that
                            // each row is first drawn where it was before the move and then slides
                            // into its new slot.
                            this.cursorpos++;
                            this.scrolloffset = 20;
                            game.sfx.Play("menudown");
                        }
                        else if (this.game.KeyPress(Game1.BTN.UP) && this.state == 0 && this.cursorpos > 0)
                        {
                            this.cursorpos--;
                            this.scrolloffset = -20;
                            game.sfx.Play("menuup");
                        }
                        else if (this.game.KeyPress(Game1.BTN.RIGHT) && this.state == 0 && activemenu[cursorpos].ID == 1)
                        {
                            // Raises difficulty by one up to 3, or up to 2 in trial mode. For
                            // example, Normal (2) stays 2 in trial.
                            this.difficulty = Math.Min(game.IsTrialMode? 2 : 3, this.difficulty + 1);
                        }
                        else if (this.game.KeyPress(Game1.BTN.LEFT) && this.state == 0 && activemenu[cursorpos].ID == 1)
                        {
                            // Lowers difficulty by one, never below Guppy (1).
                            this.difficulty = Math.Max(1, this.difficulty - 1);
                        }
                        else if (this.game.KeyPress(Game1.BTN.LEFT) && this.state == 0 && activemenu[cursorpos].ID == 3)
                            this.game.ScaleDown();
                        else if (this.game.KeyPress(Game1.BTN.RIGHT) && this.state == 0 && activemenu[cursorpos].ID == 3)
                            this.game.ScaleUp();
                        else if ((this.game.KeyPress(Game1.BTN.LEFT) || this.game.KeyPress(Game1.BTN.RIGHT)) && this.state == 0 && activemenu[cursorpos].ID == 12)
                            this.game.ToggleEpilepsy();
                        else if (this.game.IsTrialMode && this.game.KeyPress(Game1.BTN.SUPER) && this.browserdelay == 0)
                        {
                            // Opens the purchase page through the shell and blocks another open
                            // for 240 frames.
                            this.browserdelay = 240;
                            Process.Start(new ProcessStartInfo("http://store.example/game") { UseShellExecute = true });
                        }

                        // Any key or pad use resets the idle counter. Because the check uses ==
                        // rather than >=, the demo starts only once per idle spell even though
                        // ticker keeps counting. The tutorial is then marked as seen.
                        if (this.game.kb.GetPressedKeys().Length > 0 || this.game.PadUsed())
                            this.ticker = 0;
                        else
                        {
                            this.ticker++;
                            if (this.ticker == 3600)
                            {
                                this.game.StartDemo(true);
                                if (!this.skiptutorial)
                                    this.skiptutorial = true;
                            }
                        }

                        // Any LEFT or RIGHT press resets the arrows of the current entry, even
                        // when the press changed nothing.
                        if (this.game.KeyPress(Game1.BTN.LEFT) || this.game.KeyPress(Game1.BTN.RIGHT))
                            this.activemenu[this.cursorpos].ResetArrows();

                        // The hand cursor animates only on the menu. The marquee freezes in trial
                        // mode and once all goals are met.
                        if (this.state == 0)
                        {
                            IMG.StepAnimation();

                            if(goalsremain && !game.IsTrialMode)
                                this.marquee.Update();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws one row of the active list at a slot given by offset. Out-of-range indices are
        /// skipped, so Draw can request two rows on either side of the cursor without checks. Only
        /// offset 0 uses the larger font 3, so while scrolloffset is nonzero every row, the
        /// cursor's included, uses font 4. x moves left by the absolute offset and y moves by 1.25
        /// times offset; offset 40 gives x 36 and y 50 lower before font centring.
        /// </summary>
        private void DrawMenuItem(int id, int ypos, float offset)
        {
            if (id < 0 || id >= activemenu.Count)
                return;

            string extra;
            int fontsize = offset == 0 ? 3 : 4;
            bool clrfront = false;
            bool clrback = false;

            // The flags follow the ends of each range. The lowest value (scale 1, Guppy) sets only
            // clrback, the highest (Fullscreen at scale 4, Heartless) only clrfront, and middle
            // values set both.
            if (this.activemenu[id].ID == 3)
            {
                if (this.game.Scale == 4)
                {
                    extra = "Fullscreen";
                    clrback = false;
                    clrfront = true;
                }
                else if (this.game.Scale == 1)
                {
                    extra = "1x";
                    clrback = true;
                    clrfront = false;
                }
                else
                {
                    extra = game.Scale.ToString() + "x";
                    clrback = true;
                    clrfront = true;
                }
            }
            else if (this.activemenu[id].ID == 1)
            {
                if (this.difficulty == 1)
                {
                    extra = "Guppy";
                    clrfront = false;
                    clrback = true;
                }
                else if (this.difficulty == 2)
                {
                    extra = "Normal";
                    clrfront = true;
                    // In trial mode Normal is the highest reachable difficulty, so it takes the
                    // top-value flags.
                    clrback = !game.IsTrialMode;
                }
                else
                {
                    extra = "Heartless";
                    clrfront = true;
                    clrback = false;
                }
            }
            else if (this.activemenu[id].ID == 12)
            {
                // VFX is a two-way toggle that either key flips, so both flags are always set.
                clrfront = true;
                clrback = true;
                if (this.game.Epilepsy)
                    extra = "Mild";
                else
                    extra = "Flashy";
            }
            else
                extra = "";

            activemenu[id].Draw(fontsize, extra, new Vector2(76f - Math.Abs(offset), ypos - 8 + 1.25f * offset + game.GetFontSize(fontsize) / 2), clrfront, clrback);
        }

        /// <summary>
        /// Follows the same priority as Update: the demo prompt with its transition on top, then
        /// Extras alone when it does not want the menu beneath it, and otherwise the menu or a page
        /// followed by any overlays.
        /// </summary>
        public void Draw()
        {
            if(demoprompt != null)
            {
                this.demoprompt.Draw();

                if(demotrans != null)
                    this.demotrans.Draw();
            }
            else if (state == 7 && !extras.DrawUnderMe())
            {
                extras.Draw();
            }
            else
            {
               
                // State 7 reaches this branch only when Extras asks to be drawn over the menu.
                if (this.state == 0 || this.state == 7)
                {
                    // Five rows centred on the cursor, 20 pixels apart, all shifted together by
                    // scrolloffset while the scroll animation plays.
                    DrawMenuItem(cursorpos - 2, 170, -40 + this.scrolloffset);
                    DrawMenuItem(cursorpos - 1, 170, -20 + this.scrolloffset);
                    DrawMenuItem(cursorpos, 170, 0 + this.scrolloffset);
                    DrawMenuItem(cursorpos + 1, 170, 20 + this.scrolloffset);
                    DrawMenuItem(cursorpos + 2, 170, 40 + this.scrolloffset);

                    this.IMG.Draw(new Vector2(20f, 166f));

                    this.game.DrawSprite(this.game.tm.GetTexture("title\\keys"), new Rectangle(0, Game1.HEIGHT - 22, 358, 22), false, Color.White);

                    // Only one sticker shows: the buy banner in trial mode, the arcade label in
                    // ARCADE builds, or else the goals marquee while goals remain.
                    if (game.IsTrialMode)
                        game.DrawSprite(game.tm.GetTexture("title\\title-buy"), new Rectangle(450, 336, 190, 22), false, Color.White);

                    else if (Game1.ARCADE)
                        game.DrawText(4, "ARCADE VERSION", new Vector2(480, 338));

                    else if (goalsremain)
                    {
                        game.DrawSprite(game.tm.GetTexture("title\\sticker-box"), new Rectangle(394, 334, 246, 24), false, Color.White);
                        this.marquee.Draw();
                    }

                    
                    // The title artwork is drawn after the menu rows and cursor, so it layers
                    // above them.
                    this.game.DrawSprite(fish, Game1.Canvas, false, Color.White);
                    

                    this.cigareffects.Draw();

                    this.game.DrawText(3, this.scorestr, this.scorepos, this.scoreclr);
                }
                else if (this.state == 3)
                    this.game.DrawSprite(this.game.tm.GetTexture("title\\help1"), Game1.Canvas, false, Color.White);
                else if (this.state == 4)
                    this.game.DrawSprite(this.game.tm.GetTexture("title\\help2" + (game.UseGamepad ? "" : "k")), Game1.Canvas, false, Color.White);
                else if (this.state == 5)
                    this.game.DrawSprite(this.game.tm.GetTexture("title\\help3"), Game1.Canvas, false, Color.White);
                else if (this.state == 6)
                    this.game.DrawSprite(this.game.tm.GetTexture("title\\help4"), Game1.Canvas, false, Color.White);
                else if (this.state == 8)
                {
                    this.game.DrawSprite(this.game.tm.GetTexture("title\\records"), Game1.Canvas, false, Color.White);
                    // The records page prints six totals in one column at 48-pixel steps.
                    Color clr = new Color(105, 85, 55);
                    
                    game.DrawText(4, game.TotalScore.ToString(), new Vector2(304, 62), clr);
                    game.DrawText(4, game.TotalWaves.ToString(), new Vector2(304, 110), clr);
                    game.DrawText(4, game.HighWave.ToString(), new Vector2(304, 158), clr);                    
                    game.DrawText(4, game.TotalKills.ToString(), new Vector2(304, 206), clr);
                    game.DrawText(4, game.TotalBossKills.ToString(), new Vector2(304, 254), clr);
                    game.DrawText(4, game.TotalDeaths.ToString(), new Vector2(304, 302), clr);
                }

                // Help pages show the build string, plus a demo label in trial mode.
                if (this.state > 2 && this.state < 7)
                {
                    if (game.IsTrialMode)
                        game.DrawText(4, "   Demo\nVersion", new Vector2(568, 300));

                    game.DrawText(4, BUILDSTRING, new Vector2(566, 336));
                }

                // In this branch Extras is drawn over the menu rather than alone.
                if (state == 7)
                    extras.Draw();

                if (this.shoperror)
                {
                    // Dims the whole screen to 75% black before showing the error panel.
                    this.game.DrawSprite(this.game.texblack, Game1.Canvas, false, Color.Black * 0.75f);
                    this.game.DrawSprite(this.game.tm.GetTexture("title\\xbox-error"), new Rectangle(134, 81, 372, 198), false, Color.White);
                }

                // The transition is drawn last so it covers everything beneath it.
                if (demotrans != null)
                    this.demotrans.Draw();
            }
        }
    }

    public class Sound
    {
        private AudioEngine audioEngine;
        private WaveBank wBank;
        private SoundBank sBank;

        private Game1 game;

        /// <summary>
        /// bgm is the current music cue. scue holds only the most recent sound effect, so
        /// StopSounds can stop just that one.
        /// </summary>
        private Cue bgm, scue;

        /// <summary>
        /// Track number last chosen by PlayRandomSong, or -1 before any choice, so the same track
        /// is never picked twice in a row.
        /// </summary>
        private int lastsong;
        /// <summary>
        /// Track numbers excluded from random picks while the game's NextBoss is 1.
        /// </summary>
        private List<int> LockedBoss1;

        private static int Tracks = 9;
        private bool PlayingIntro;
        /// <summary>
        /// Starting true makes the first Initialize attempt a load. If loading throws, it stays
        /// true and every public method returns early.
        /// </summary>
        private bool nosound = true;
        private string introsong;

        public Sound(Game1 g)
        {
            this.game = g;

            this.Initialize();

            this.lastsong = -1;

            this.LockedBoss1 = new List<int>();
            this.LockedBoss1.Add(6);
            this.LockedBoss1.Add(7);
            this.LockedBoss1.Add(8);
            this.LockedBoss1.Add(9);
        }

        /// <summary>
        /// Loads only while nosound is set, so after a successful load further calls do nothing,
        /// and after a failure each call retries.
        /// </summary>
        public void Initialize()
        {
            if (this.nosound)
            {
                try
                {
                    this.audioEngine = new AudioEngine("Content\\audio\\audio.xgs");
                    this.wBank = new WaveBank(this.audioEngine, "Content\\audio\\Wave.xwb");
                    this.sBank = new SoundBank(this.audioEngine, "Content\\audio\\Sound.xsb");
                    this.nosound = false;
                }
                catch (Exception)
                {
                    this.nosound = true;
                }
            }
        }

        /// <summary>
        /// A missing audio setup or a null music cue counts as finished.
        /// </summary>
        public bool IsSongDone()
        {
            if (this.nosound)
                return true;

            if (this.bgm == null)
                return true;

            return this.bgm.IsStopped;
        }

        public void Play(String sfx)
        {
            if(this.nosound)
                return;

            // Effects are silent while the game's ChillParty flag is set.
            if (sfx == null || sfx == "" || this.game.ChillParty)
                return;

            this.scue = this.sBank.GetCue(sfx);
            this.scue.Play();
        }

        /// <summary>
        /// With n above 0, plays a random numbered variant; for example "hit" with n 3 plays hit1,
        /// hit2 or hit3. With n 0 it plays the bare name.
        /// </summary>
        public void Play(String sfx, int n)
        {
            if (this.nosound)
                return;

            if (sfx == null || sfx == "" || this.game.ChillParty)
                return;

            if (n == 0)
            {
                this.Play(sfx);
            }
            else
            {
                this.scue = this.sBank.GetCue(sfx + this.game.rand.Next(1, n + 1));
                this.scue.Play();
            }
        }

        /// <summary>
        /// Stops the old cue with AsAuthored rather than Immediate, so its authored stop behaviour
        /// plays out. It also cancels any pending intro handoff.
        /// </summary>
        public void PlaySongFadein(String muzic)
        {
            if (this.nosound)
                return;
            this.PlayingIntro = false;

            if (this.bgm != null)
                this.bgm.Stop(AudioStopOptions.AsAuthored);

            this.bgm = this.sBank.GetCue(muzic);
            this.bgm.Play();
        }

        /// <summary>
        /// Plays "&lt;name&gt;-intro" first. Update switches to the looping "&lt;name&gt;" cue once
        /// the intro cue has stopped, unless another song is played or the music is stopped first.
        /// </summary>
        public void PlaySongWithIntro(String muzic)
        {
            if (this.nosound)
                return;


            // Update uses the base name to start the looping cue once the intro ends.
            this.introsong = muzic;
            this.PlayingIntro = true;

            if (this.bgm != null)
                this.bgm.Stop(AudioStopOptions.Immediate);

            this.bgm = this.sBank.GetCue(muzic + "-intro");
            this.bgm.Play();
        }

        public void PlaySong(String muzic)
        {
            if (this.nosound)
                return;
            this.PlayingIntro = false;

            if (this.bgm != null)
                this.bgm.Stop(AudioStopOptions.Immediate);

            this.bgm = this.sBank.GetCue(muzic);
            this.bgm.Play();
        }

        /// <summary>
        /// Redraws from 1 to 9 until the pick differs from lastsong and, when NextBoss is 1, is
        /// outside 6 to 9. For example, lastsong 3 with NextBoss 1 allows 1, 2, 4 or 5.
        /// </summary>
        public void PlayRandomSong(bool doublespeed)
        {
            if (this.nosound)
                return;
            this.PlayingIntro = false;

            int next;
            while (true)
            {
                next = this.game.rand.Next(1, Sound.Tracks + 1);
                if (this.game.NextBoss == 1 && this.LockedBoss1.Contains(next))
                    continue;
                else if (next != this.lastsong)
                    break;
            }

            if (this.bgm != null)
                this.bgm.Stop(AudioStopOptions.Immediate);

            // Builds the cue name from the pick, for example Track4 or trackdouble4.
            this.bgm = this.sBank.GetCue((doublespeed ? "trackdouble" : "Track") + next);
            this.bgm.Play();

            this.lastsong = next;
        }

        public void Stop()
        {
            if (this.nosound)
                return;
            // Clearing PlayingIntro stops Update from starting the loop after a stopped intro.
            this.PlayingIntro = false;

            if (this.bgm != null)
            {
                this.bgm.Stop(AudioStopOptions.Immediate);
            }
        }

        public void Stop(bool AsAuthored)
        {
            if (this.nosound)
                return;
            this.PlayingIntro = false;

            if (this.bgm != null)
            {
                // AsAuthored lets the cue end as authored, while Immediate cuts it off.
                if (AsAuthored)
                    this.bgm.Stop(AudioStopOptions.AsAuthored);
                else
                    this.bgm.Stop(AudioStopOptions.Immediate);
            }
        }

        public void StopSounds()
        {
            if (this.nosound)
                return;

            if (this.scue != null)
                this.scue.Stop(AudioStopOptions.Immediate);
        }

        /// <summary>
        /// Must run every frame. It advances the engine and, once the intro cue has stopped, starts
        /// the looping song. PlaySong clears PlayingIntro, so the handoff happens once.
        /// </summary>
        public void Update()
        {
            if (this.nosound)
                return;

            this.audioEngine.Update();

            if (this.PlayingIntro && IsSongDone())
            {
                PlaySong(introsong);
            }
            
        }
    }
}
