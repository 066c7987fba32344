/*
 * Runs the between-round shop, where three random effects are offered for a limited time and the
 * highlighted one is applied to the player when time runs out or the player confirms early; also
 * holds a key-remapping screen and a license reader. SetUpShop must be called before each visit to
 * pick the effects, pictures and description texts. Update then slides the panels in, runs the
 * millisecond timer and input, applies the chosen effect and slides the panels out. Draw renders
 * whichever phase is current from the same offset and timer fields. Remap walks through eight
 * bindings in a fixed order, one key press each, and Lick reads a trial flag from a file in the
 * content directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace _10SoS
{
    /// <summary>
    /// The mode/state of play where the player is in the shop.
    /// </summary>
    public class ModeShop
    {
        private Game1 game;
        private Player pc;

        /// <summary>
        /// RID is the round the shop follows; cursorpos is the highlighted slot, 0 to 2; tick is
        /// milliseconds since the timer started; offset is how far the panels are pushed apart, 0
        /// when both sit in place; itemdir is the bobbing direction, 1 or -1.
        /// </summary>
        private int RID, cursorpos, tick, offset, itemdir;
        /// <summary>
        /// timestarted is the clock value when the timer began (0 until the panels have slid in,
        /// then reset when the selection is applied); countdown is milliseconds since that reset.
        /// </summary>
        private long timestarted, countdown;

        /// <summary>
        /// sloteffect holds the three offered effect indices, which index text2 and descwave and
        /// pick the switch case in Update; prev holds the previous visit's three so they are not
        /// offered twice in a row; bossbanned lists effects withheld before a boss round.
        /// </summary>
        private List<int> sloteffect, prev, bossbanned;
        /// <summary>
        /// Effects withheld for the current visit only; rebuilt in SetUpShop.
        /// </summary>
        private List<int> playbanned;
        private List<string> text1, text2, text3, description;
        private List<string> descwave, descwavehat;

        private bool selectionmade;
        /// <summary>
        /// The text1 and text3 indices used by each slot's description, so the three descriptions
        /// get different openings and endings.
        /// </summary>
        private int[] header, footer;

        public ModeShop(Game1 g, Player p)
        {
            game = g;
            pc = p;
            prev = new List<int>();
            // Seeded with three -1 values so the first visit excludes nothing; AddSlot reads all
            // three entries.
            prev.Add(-1);
            prev.Add(-1);
            prev.Add(-1);

            header = new int[3];
            footer = new int[3];

            // Digit textures are indexed by the digit they show, 0 to 9.
            digit = new Texture2D[10];
            for (int a = 0; a < 10; a++)
                digit[a] = game.tm.GetTexture("shop\\num" + a);
            clock = new AniManager(game);
            clock.SetSprite("shop\\clock");
            clock.Width = 48;
            clock.SimpleInitialize();

            shoptop = game.tm.GetTexture("shop\\shop-top");
            shopbtm = game.tm.GetTexture("shop\\shop-bottom");
            closed = game.tm.GetTexture("shop\\closed");
            cursor = new AniManager(game);
            cursor.SetSprite("shop\\cursor");
            cursor.Width = 128;
            cursor.SimpleInitialize();

            //Next few lines are all text.

            text1 = new List<string>();
            text1.Add("Installs a Crustacean Integration Module on the Primary Square Axle within the Combustion Reciprocator to enable ");
            text1.Add("Enhances the pistons of the Skeleton Grinder to crush skulls more effectively and awesomely, allowing ");
            text1.Add("We, uh...kind of lost your Bubble Clot Inhibitor. You can replace it with this Asynchronous Respirator for ");
            text1.Add("Hey! You should try out ");
            text1.Add("If you're a fish, don't miss this dish: ");
            text1.Add("Tired of getting kicked off of daytime TV talkshows? Get yourself the ALL NEW WONDER PRODUCT: ");
            text1.Add("You bet your round, sculpted BUTT we're excited to give you ");
            text1.Add("I was taking a walk in the park one day when I realized how much you'd like ");
            text1.Add("Are you a man, or a mouse? A man chooses nothing. A mouse chooses ");
            text1.Add("A buddy of mine was telling me about this new disease spreading overseas that infects the victim with ");
            text1.Add("There once was this goat heralded as the Prophet for predicting the coming of ");
            text1.Add("This morning there was a message in my cereal that said you wanted ");
            text1.Add("Let me tell you, I just hate those fortune cookies that suggest you get ");
            text1.Add("I'm ordering a couple pizzas. What toppings do you want? On mine, I'm definitely getting ");
            text1.Add("If your mobile phone contract is ending soon, I suggest you upgrade your plan and get ");
            text1.Add("Studies suggest that it's liable to make you a more violent individual, but you should really go with ");
            text1.Add("Keep calm and enjoy ");
            text1.Add("No matter what happens, never forget who it was that gave you ");
            text1.Add("When the going gets tough, the tough get ");
            text1.Add("Look, I know you've had it up to HERE with ");
            text1.Add("This is an exclusive! You're the only one ever to receive ");
            text1.Add("My sister was bitten by a moose once. No, really! She had to medicate the wound using ");
            text1.Add("Don't judge a book by its cover! Who knows, you may end up really liking ");
            text1.Add("Look, we need to talk. We care about you, and that's why you need to kick your addiction to ");
            text1.Add("Go! Right now! Get ");
            text1.Add("As soon as your new drivers are done downloading and installing you should receive ");
            text1.Add("System.Exception.FileNotFound: Unable to locate resource: ");
            text1.Add("Is it Shop Time already? Quickly, generate a description for ");
            text1.Add("It's a bird! It's a plane! It's ");
            text1.Add("Time. Is. Ticking! If you need help deciding what to pick, I would suggest ");
            text1.Add("Out of what's available, your best bet is to probably go with ");
            text1.Add("There used to be an overpowered weapon here. It's gone now. All that's left is ");
            text1.Add("It's a bird! It's a plane! It's ");
            text1.Add("Good news! You're finally respected enough to gain access to ");
            text1.Add("A friend of mine is having a problem to do with ");
            text1.Add("You would not believe how much effort is involved in acquiring ");
            text1.Add("Accented characters aren't supported, so we had to rename ");
            text1.Add("You know what's hard to find in stores these days? Something I like to call ");
            text1.Add("As revealed on Kickstopper, the 250k stretch goal upgrade: ");
            text1.Add("Before high-definition graphics were a thing, you couldn't have ");
            text1.Add("You won't believe these 7 crazy things you can do with ");
            text1.Add("The only thing cuter than a basket of kittens is a basket of kittens with ");
            text1.Add("Surgeon General's Warning: Waterproof cigars may contain ");
            text1.Add("This description was created for the tutorial, but made its way in-game through the power of ");

            // One name per effect index 0 to 27, in the same order as descwave and the effect
            // switch in Update; AddSlot draws indices from this list's count.
            text2 = new List<string>();
            text2.Add("enhanced time dilation");
            text2.Add("more friends");
            text2.Add("way too many friends");
            text2.Add("an innovative new control scheme");
            text2.Add("party-vision");
            text2.Add("this fancy hat");
            text2.Add("cookies for breakfast");
            text2.Add("an extra arm, or two");
            text2.Add("increased bullet hardness");
            text2.Add("reinforced tailfin");
            text2.Add("rapid fire");
            text2.Add("a spiffy (like) new hat");
            text2.Add("a brand new boomstick");
            text2.Add("a lint-free machine gun");
            text2.Add("an entire freakin' cannon");
            text2.Add("a sciencey 'pew-pew' machine");
            text2.Add("a kinda gross mucus launcher");
            text2.Add("ten seconds of heaven");
            text2.Add("severe loneliness");
            text2.Add("a brand new home");
            text2.Add("molecule miniturizing formula");
            text2.Add("a high-friction gun barrel");
            text2.Add("absolutely butts");
            text2.Add("a horrible night to have a curse");
            text2.Add("a rainbow arsenal");
            text2.Add("growth hormones");
            text2.Add("reduced buoyancy");
            text2.Add("the eyes of an eagle");

            text3 = new List<string>();
            text3.Add(". How do we pay for it, you ask? By putting the fun back into crowdfunding!");
            text3.Add(", if it suits your fancy. You cute little thing, you!");
            text3.Add("...n-not that I want you to, b-b-baka... Tsundere tropes suck!");
            text3.Add(", but it's not my fault if your mum finds out!");
            text3.Add(". It reminds me of when I was young...");
            text3.Add(". It's even better than that game everyone keeps talking about!");
            text3.Add(". This upgrade is seriously OP (maybe)!");
            text3.Add("! Grab it before the game gets rebalanced!");
            text3.Add(". ?yawyna ,nottub tceles eht s'erehW...tiaW .TCELES B HSUP");
            text3.Add("...You owe me, though. You owe me BIG TIME. Like, really big.");
            text3.Add(". So what do you say? That strike your fancy?");
            text3.Add("...but your senpai still won't notice you...");
            text3.Add(" dot tumbler dot com.");
            text3.Add("...But one of these days it's gonna bite you from behind.");
            text3.Add(". This one's crucial for speedruns!");
            text3.Add(". Banned in tournament play!");
            text3.Add(". According to the strategy guide, this one's kinda \"meh\".");
            text3.Add(". I saw it in a Let's Play video!");
            text3.Add(". Handy for getting at those hard-to-reach places.");
            text3.Add("! It was all over the Twitterverse a few hours back!");
            text3.Add(". It also comes with free Wi-Fi. So there's that, too.");
            text3.Add(". Online reviews are kind of all over the place as usual, though.");
            text3.Add(". Why are you still reading this? Just pick it already!");
            text3.Add("...Just...wash your hands first. You're filthy!");
            text3.Add(". It sure beats having a gambling problem, that's for sure!");
            text3.Add(" and with that by your side, there's nothing you can't do!");
            text3.Add(". And I better not be hearing any complaints about fairness, either!");
            text3.Add(" but it's up to YOU to prove all that R&D was worth the time and money.");
            text3.Add("! It's super effective!");
            text3.Add(". It's a secret to everybody.");
            text3.Add(". But enough talk - have at it!");
            text3.Add("...but don't cross the streams! Don't cross the rivers, either!");
            text3.Add(". It's even better in 1080p!");
            text3.Add(". You'll probably lose this round if you choose it, though.");
            text3.Add(". Take it, and ride into the sunset!");
            text3.Add(". Make your parents proud! Your sad, disappointed parents.");
            text3.Add(". Do not microwave!");
            text3.Add(" - but if you're not satisfied, you can always sell it online!");
            text3.Add(". It's something you actually CAN take from strangers!");
            text3.Add(", because it's as satisfying as shorts in the winter time!");
            text3.Add(", for those long, boring car rides.");
            text3.Add(" - Banned in over 190 countries, but these are international waters! Maybe!");
            text3.Add(". If this shows up in the Trial version, count yourself lucky.");
            text3.Add(". Only downside is, it tastes like battery acid. Don't ask how I know.");

            // Indexed by effect like text2; the chosen entry becomes game.waveupgrade, except for
            // the two hat effects, which use descwavehat instead.
            descwave = new List<string>();
            descwave.Add("at double speed!");
            descwave.Add("with more enemies!");
            descwave.Add("with way more enemies!");
            descwave.Add("with inverted movement!");
            descwave.Add("WHAT IS GOING ON");
            descwave.Add("with a dapper new hat!");
            descwave.Add("and you're slow!");
            descwave.Add("and you have 3 guns!");
            descwave.Add("and your damage increased!");
            descwave.Add("and you move faster!");
            descwave.Add("with rapid fire!");
            descwave.Add("with a dapper new hat!");
            descwave.Add("and now you have a shotgun.");
            descwave.Add("and now you have a machine gun.");
            descwave.Add("and now you shoot cannonballs.");
            descwave.Add("and now you shoot LASER BEAMS!");
            descwave.Add("and now you shoot large blobs.");
            descwave.Add("and there are no enemies!");
            descwave.Add("and there are fewer enemies!");
            descwave.Add("and you're in a fishbowl!");
            descwave.Add("and you're so tiny!");
            descwave.Add("with slow-moving bullets!");
            descwave.Add("No items. Only butts!");
            descwave.Add("during a thunderstorm.");
            descwave.Add("and you have EVERY WEAPON!");
            descwave.Add("and you're huge!");
            descwave.Add("and you're sinking!");
            descwave.Add("with increased damage and shot delay!");

            // Indexed by hat ID plus one, so entry 0 serves ID -1 and the 26 entries cover IDs -1
            // to 24.
            descwavehat = new List<string>();
            descwavehat.Add("and now you look cooler!");
            descwavehat.Add("and your hat makes you feel 10 again!");
            descwavehat.Add("and your hat fills you with swiftness!");
            descwavehat.Add("and your hat fills you with swiftness!");
            descwavehat.Add("and you look oh, so pretty today!");
            descwavehat.Add("and those are some sweet shades!");
            descwavehat.Add("an' ya look fierce in that eyepatch, matey!");
            descwavehat.Add("an' yer hat'd go well with a cannon, yar!");
            descwavehat.Add("and your power level is surging!");
            descwavehat.Add("and you can identify enemy power!");
            descwavehat.Add("and your hat fills you with power!");
            descwavehat.Add("and your hat makes you feel generous!");
            descwavehat.Add("and your new hair looks great!");
            descwavehat.Add("and ye crowne fills ye with much greede!");
            descwavehat.Add("and yer still not a wizard, but nice hat!");
            descwavehat.Add("and you're disguised as a cute kitty!");
            descwavehat.Add("and...you look vaguely familiar...?");
            descwavehat.Add("and your hat gives you mad street cred!");
            descwavehat.Add("and the sharks believe you're one of them!");
            descwavehat.Add("and you seem less approachable in that hat!");
            descwavehat.Add("and you're a gentlefish and a scholar.");
            descwavehat.Add("and your hat makes squids swim single-file!");
            descwavehat.Add("and your hat is causing overcrowding!");
            descwavehat.Add("and you have a fez now! Fezzes are cool.");
            descwavehat.Add("CHUG! CHUG! CHUG! CHUG! WOOOOOOOOO!");
            descwavehat.Add("and that stylish mask is ready to explode!");

            //items on here aren't supposed to show up on a boss round
            bossbanned = new List<int>();
            bossbanned.Add(0);  //Double speed
            bossbanned.Add(1);  //More enemies
            bossbanned.Add(2);  //Even more enemies
            bossbanned.Add(17); //Peaceful
            bossbanned.Add(18); //Alone
            bossbanned.Add(22); //Butts

            playbanned = new List<int>();

            //(playbanned.Add stuff will be initialized as it's needed)
        }

        /// <summary>
        /// Number of item pictures; SetUpShop picks three distinct ones from 0 to ITEMS - 1,
        /// independently of the offered effects.
        /// </summary>
        public static int ITEMS = 35;

        public void SetUpShop(int round)
        {
            //to prevent duplicates
            int a = game.rand.Next(ITEMS);
            // b and c are redrawn until they differ from the earlier picks, giving three distinct
            // pictures.
            int b;
            do
                b = game.rand.Next(ITEMS);
            while (b == a);
            int c;
            do
                c = game.rand.Next(ITEMS);
            while (c == a || c == b);

            item1 = game.tm.GetTexture("shop\\item" + a);
            item2 = game.tm.GetTexture("shop\\item" + b);
            item3 = game.tm.GetTexture("shop\\item" + c);

            RID = round;

            // Rebuilt each visit: effect 22 is withheld while the round is below 6, and effect 25
            // while the player already has Mega.
            playbanned.Clear();
            if (RID < 6)
                playbanned.Add(22); //Players can't get butts at the start
            if (pc.Mega)
                playbanned.Add(25); //Can't have Mega and steroids at once

            timestarted = 0;
            countdown = 0;
            tick = 0;
            selectionmade = false;
            cursorpos = 0;
            sloteffect = new List<int>();
            description = new List<string>();
            header[0] = -1;
            header[1] = -1;
            header[2] = -1;
            footer[0] = -1;
            footer[1] = -1;
            footer[2] = -1;
            // The panels start half a screen apart, and Update closes them by 18 per call.
            offset = Game1.HEIGHT / 2;
            clock.SetFrame(0);
            // Each AddSlot must come right before its NewDescription, because NewDescription uses
            // sloteffect.Count - 1 as the slot whose header and footer it records.
            AddSlot();
            description.Add(NewDescription(sloteffect[0]));
            AddSlot();
            description.Add(NewDescription(sloteffect[1]));
            AddSlot();
            description.Add(NewDescription(sloteffect[2]));

            //no dupes next time!
            prev.Clear();
            prev.Add(sloteffect[0]);
            prev.Add(sloteffect[1]);
            prev.Add(sloteffect[2]);
            countdown = 0;

            ResetItemMovement();
        }

        /// <summary>
        /// Draws effect indices until one passes every filter, then appends it. An index is
        /// rejected if it was offered last visit, is boss-banned when the next round is a boss
        /// round, is play-banned, is already in this set, is the weapon the player holds, or is the
        /// shield while one is active. At most 15 of the 28 indices can be excluded at once (3
        /// previous, 6 boss, 2 play, 2 in this set, 1 weapon, 1 shield), so a candidate always
        /// remains.
        /// </summary>
        private void AddSlot()
        {
            int n;
            while(true)
            {
                n = game.rand.Next(text2.Count);
                if (n == prev[0] || n == prev[1] || n == prev[2]) //no dupes from before
                    continue;
                if (game.IsBossRound(RID + 1) && bossbanned.Contains(n))
                    continue;
                if (playbanned.Contains(n))
                    continue;
                //no dupes in this set
                bool unique = true;
                for (int a = sloteffect.Count - 1; a >= 0; a--)
                {
                    if (n == sloteffect[a])
                    {
                        unique = false;
                        break;
                    }
                }
                if (!unique)
                    continue;
                //no exact dupes
                if (n == 12 && pc.Weapon == 2)
                    continue;
                // Weapon effects map to weapon numbers as 12 to 2, 13 to 1, 14 to 4, 15 to 3 and
                // 16 to 5, matching the SetWeapon calls in Update.
                if (n == 13 && pc.Weapon == 1)
                    continue;
                if (n == 14 && pc.Weapon == 4)
                    continue;
                if (n == 15 && pc.Weapon == 3)
                    continue;
                if (n == 16 && pc.Weapon == 5)
                    continue;
                // Effect 19 grants a shield, so it is skipped while Shield is above zero.
                if (n == 19 && pc.Shield > 0)
                    continue;
                sloteffect.Add(n);
                return;
            }
        }

        /// <summary>
        /// Builds opening, effect name and ending, choosing an opening and an ending not already
        /// used by another slot in this visit. It records both in header and footer at the slot
        /// just added, then wraps the result with game.WrapText(4, s, 556), using the same 4 that
        /// DrawText gets for the description.
        /// </summary>
        private string NewDescription(int ability)
        {
            string s;
            int n;
            while(true)
            {
                n = game.rand.Next(text1.Count);
                if (n == header[0] || n == header[1] || n == header[2]) //no dupes
                    continue;
                break;
            }
            s = text1[n];
            // The effect name is shown in capitals in Easy mode, or before round 5 outside boss
            // rush.
            if (game.Easy || (RID < 5 && !game.IsBossRush))
                s += text2[ability].ToUpper();
            else
                s += text2[ability];
            // Written only after the opening is picked, so the check above compares against
            // earlier slots; slots not yet filled hold -1 from SetUpShop.
            header[sloteffect.Count - 1] = n;
            while (true)
            {
                n = game.rand.Next(text3.Count);
                if (n == footer[0] || n == footer[1] || n == footer[2])
                    continue;
                break;
            }
            s += text3[n];
            footer[sloteffect.Count - 1] = n;
            return game.WrapText(4, s, 556);
        }

        /// <summary>
        /// Shop length in milliseconds; tick is compared against it, and the clock shows the
        /// remainder, 8.8 seconds at the start.
        /// </summary>
        private static int CLOSINGTIME = 8800;

        /// <summary>
        /// True once the timer has closed, at least one second has passed since the selection was
        /// applied, and the panels are back at half a screen apart.
        /// </summary>
        public bool IsDone()
        {
            return tick >= CLOSINGTIME && countdown >= 1000 && offset >= Game1.HEIGHT/2;
        }

        /// <summary>
        /// A nonzero offset means the panels are still sliding; cursor moves and confirming are
        /// ignored then.
        /// </summary>
        public bool ShopMoving()
        {
            return offset != 0;
        }

        /// <summary>
        /// Restarts the bobbing of the highlighted item from rest, rising first.
        /// </summary>
        private void ResetItemMovement()
        {
            itemoffset = 0;
            itemvelocity = 0;
            itemdir = 1;
        }

        /// <summary>
        /// Takes a running millisecond clock and advances one of three phases: sliding in, the
        /// timed selection, and, once the choice is applied, sliding out.
        /// </summary>
        public void Update(long milliseconds)
        {
            // The cursor animates only while the panels are fully in place.
            if (offset == 0)
                cursor.StepAnimation();

            if (timestarted == 0)   //first tick in shop
            {
                // The panels close by 18 per call and clamp at 0; the timer starts and the music
                // plays only on the following call.
                if (offset > 0)
                {
                    offset -= 18;
                    if (offset < 0)
                        offset = 0;
                }
                else
                {
                    timestarted = milliseconds;
                    tick = 0;
                    game.sfx.PlaySong("shopmusic");
                    game.sfx.Play("doors");
                }
            }
            else if (tick < CLOSINGTIME)
                tick = (int)(milliseconds - timestarted); //client clock
            else if (selectionmade)
                countdown = milliseconds - timestarted;

            // Once a selection is applied and countdown has become positive, every call widens the
            // panels by 18; input, effects and the player animation are skipped in this branch.
            if (countdown > 0 && selectionmade)
            {
                offset += 18;
            }
            else
            {
                // Reached both when the timer expires and on the call after SHOOT forces tick to
                // CLOSINGTIME; game.EndRound runs first, then the highlighted slot's effect is
                // applied to the player.
                if (tick >= CLOSINGTIME)
                {
                    game.EndRound();
                    switch (sloteffect[cursorpos])
                    {
                        case 0:
                            pc.DoubleDown = true;
                            break;
                        case 1: //More enemies.
                            pc.Densewave = true;
                            break;
                        case 2: //Much more enemies.
                            pc.VeryDensewave = true;
                            break;
                        case 3: //Inverted movement.
                            pc.ReverseControls = true;
                            break;
                        case 4: //Party-vision.
                            pc.PartyVision = true;
                            break;
                        case 5: //A hat.
                            pc.NewHat();
                            break;
                        case 6: //Slow.
                            pc.Slow = true;
                            break;
                        case 7: //Arms.
                            pc.Arms = true;
                            if (pc.Shield > 0)
                                game.SetAchievement(9);
                            break;
                        case 8: //Strong.
                            pc.PowerBoost = true;
                            break;
                        case 9: //Swift - movement speed increased.
                            pc.SpeedBoost = true;
                            break;
                        case 10: //Rapid fire.
                            pc.RapidFire = true;
                            break;
                        case 11: //A different hat.
                            pc.NewHat();
                            break;
                        case 12: //Shotgun.
                            pc.SetWeapon(2);
                            break;
                        case 13: //Machine gun.
                            pc.SetWeapon(1);
                            break;
                        case 14: //Cannon.
                            pc.SetWeapon(4);
                            break;
                        case 15: //Laser.
                            pc.SetWeapon(3);
                            break;
                        case 16: //Mucus.
                            pc.SetWeapon(5);
                            break;
                        case 17: //Peaceful. No enemies.
                            pc.Peaceful = true;
                            break;
                        case 18: //Lonely.
                            pc.Lonely = true;
                            break;
                        case 19: //Shield
                            pc.SetShield();
                            break;
                        case 20: //Miniscule.
                            pc.Mini = true;
                            break;
                        case 21: //Bullet time.
                            pc.BulletTime = true;
                            break;
                        case 22: //Butts.
                            pc.Butts = true;
                            break;
                        case 23: //Night.
                            pc.Night = true;
                            break;
                        case 24: //Rainbow.
                            pc.Rainbow = true;
                            break;
                        case 25: //Mega.
                            pc.Mega = true;
                            break;
                        case 26: //Heavy.
                            pc.Heavy = true;
                            break;
                        case 27: //Sniper.
                            pc.Sniper = true;
                            break;
                    }
                    // Restarting timestarted here makes countdown measure time since the
                    // selection, which IsDone needs to reach 1000.
                    timestarted = milliseconds;
                    selectionmade = true;
                    // The next background is built after the switch, so a Night effect chosen here
                    // already applies to it; boss rounds also pass game.NextBoss.
                    if (game.IsBossRound(RID + 1))
                        game.bg.New(RID + 1, pc.Night, game.NextBoss);
                    else
                        game.bg.New(RID + 1, pc.Night, 0);
                    // Hat effects 5 and 11 describe the hat actually received: GetHatID() + 1
                    // indexes descwavehat, so ID -1 uses entry 0 and IDs below -1 get placeholder
                    // text.
                    if (sloteffect[cursorpos] == 5 || sloteffect[cursorpos] == 11)
                    {
                        int a = pc.GetHatID();
                        if (a >= -1)
                            game.waveupgrade = descwavehat[a + 1];
                        else
                            game.waveupgrade = "HAT ID ERROR ???";
                    }
                    else
                        game.waveupgrade = descwave[sloteffect[cursorpos]];
                }
                else if (!ShopMoving() && game.KeyPress(Game1.BTN.RIGHT) && cursorpos < 2)
                {
                    // Moving the cursor resets the bob, so the newly highlighted item starts from
                    // its resting height.
                    cursorpos++;
                    ResetItemMovement();
                }
                else if (!ShopMoving() && game.KeyPress(Game1.BTN.LEFT) && cursorpos > 0)
                {
                    cursorpos--;
                    ResetItemMovement();
                }
                else if (!ShopMoving() && game.KeyPress(Game1.BTN.SHOOT)) //skip waiting period, only when in shop
                {
                    // delta is seconds left. Confirming with 2.7 to just under 2.8 seconds left
                    // sets achievement 19; for example, tick 6050 gives delta 2.75. Confirming
                    // with 8 or more seconds left, that is within the first 800 ms, counts toward
                    // TallyShopper.
                    float delta = (CLOSINGTIME - tick) * 0.001f;
                    if (delta >= 2.7f && delta < 2.8f)
                        game.SetAchievement(19);
                    else if (delta >= 8)
                        game.achievements.TallyShopper();
                    //otherwise, proceed as usual
                    if (tick < CLOSINGTIME)
                        game.sfx.PlaySong("ShopmusicFadeout");
                    // Forcing tick to CLOSINGTIME makes the next call apply the selection just as
                    // if time had run out.
                    tick = CLOSINGTIME;
                }
                else
                {
                    // Velocity grows by 0.025 per call in the current direction and flips
                    // direction once it passes 0.6; from rest it reaches 0.625 after 25 calls.
                    // itemoffset adds up the velocity, so the highlighted item rises and falls.
                    // This runs only on calls that no branch above handled.
                    itemvelocity += 0.025f * itemdir;
                    if (itemvelocity * itemdir > 0.6f)
                        itemdir *= -1;
                    itemoffset += itemvelocity;
                }
                // The player keeps animating during slide-in and selection but not during
                // slide-out.
                pc.StepAnimation();
            }
        }

        private Texture2D shoptop, shopbtm, closed;
        private Texture2D item1, item2, item3;
        private Texture2D[] digit;
        private AniManager clock;
        private AniManager cursor;

        /// <summary>
        /// Vertical lift of the highlighted item in pixels and its change per call, driven by the
        /// bobbing in Update.
        /// </summary>
        private float itemoffset, itemvelocity;

        /// <summary>
        /// The panels are pushed apart by offset: the top one is drawn at -offset and the bottom
        /// one at 180 + offset. Shop contents appear only when offset is 0; while the panels part
        /// after a selection, the closed sign rises with the top panel.
        /// </summary>
        public void Draw()
        {
            // a is the remaining time in seconds, e.g. tick 3563 gives 5.237.
            float a = (CLOSINGTIME - tick) * 0.001f;
            game.DrawSprite(shopbtm, new Rectangle(0, 180 + offset, Game1.WIDTH, shopbtm.Height), false, Color.White);
            game.DrawSprite(shoptop, new Rectangle(0, -offset, Game1.WIDTH, shoptop.Height), false, Color.White);
            if (offset == 0)
            {

                if (a < 0)
                    a = 0;
                //draw clock
                if (a > 0 && a < 8)
                {
                    // Frames count up as whole seconds run out. From 7 to 8 seconds left the clock
                    // keeps frame 0 from SetUpShop, from 6 to 7 it shows frame 1, and so on down
                    // to frame 7 in the last second. Once frame 7 is shown, every branch leaves
                    // it. The clock is hidden at zero and at 8 seconds or more.
                    if (a < 1)
                    {
                        if (clock.Frame != 7)
                            clock.SetFrame(7);
                    }
                    else if (a < 2)
                    {
                        if (clock.Frame != 7)
                            clock.SetFrame(6);
                    }
                    else if (a < 3)
                    {
                        if (clock.Frame != 7)
                            clock.SetFrame(5);
                    }
                    else if (a < 4)
                    {
                        if (clock.Frame != 7)
                            clock.SetFrame(4);
                    }
                    else if (a < 5)
                    {
                        if (clock.Frame != 7)
                            clock.SetFrame(3);
                    }
                    else if (a < 6)
                    {
                        if (clock.Frame != 7)
                            clock.SetFrame(2);
                    }
                    else if (a < 7)
                    {
                        if (clock.Frame != 7)
                            clock.SetFrame(1);
                    }
                    clock.Draw(new Vector2(226, 156));
                }
                //draw time
                game.DrawSprite(digit[(int)a], new Rectangle(300, 162, 22, 38), false, Color.White);
                // With the seconds digit drawn just above, these two draw tenths and hundredths; a
                // = 5.237 gives 5, 2 and 3, and a is clamped at 0 above.
                game.DrawSprite(digit[(int)((a * 10) % 10)], new Rectangle(342, 162, 22, 38), false, Color.White);
                game.DrawSprite(digit[(int)((a * 100) % 10)], new Rectangle(372, 162, 22, 38), false, Color.White);
                //draw items
                game.DrawSprite(item1, new Rectangle(244, 26 - Game1.RoundFloat(cursorpos == 0 ? itemoffset : 0), 124, 100), false, Color.White);
                // Only the highlighted picture is lifted by itemoffset; the middle picture sits 24
                // pixels higher than the outer two.
                game.DrawSprite(item2, new Rectangle(372, 2 - Game1.RoundFloat(cursorpos == 1 ? itemoffset : 0), 124, 100), false, Color.White);
                game.DrawSprite(item3, new Rectangle(500, 26 - Game1.RoundFloat(cursorpos == 2 ? itemoffset : 0), 124, 100), false, Color.White);

                // The cursor follows the same layout: x = 244 plus 128 per slot, with the middle
                // slot 24 pixels higher.
                cursor.Draw(new Vector2(244 + 128 * cursorpos, 26 - 24 * (cursorpos % 2)));
                game.DrawText(4, description[cursorpos], new Vector2(42, 236));
            }
            else if (selectionmade)
                game.DrawSprite(closed, new Rectangle(54, 54 - offset, 152, 44), false, Color.White);
        }
    }

    /// <summary>
    /// Remapping keys on the options menu.
    /// </summary>
    public class Remap
    {
        private Game1 game;
        /// <summary>
        /// Index of the binding being asked for, 0 for UP through 7 for PAUSE; 8 means finished.
        /// </summary>
        private int state;
        private string s;
        private Vector2 pos;

        public Remap(Game1 g)
        {
            game = g;
            Reset();
        }

        public bool IsDone
        {
            get { return state == 8; }
        }

        /// <summary>
        /// Starts again from UP and sets up a background with round 1, night off and boss 0, the
        /// same argument order ModeShop uses.
        /// </summary>
        public void Reset()
        {
            state = 0;
            game.bg.New(1, false, 0);
            s = "Press a new key for UP";
            SetPos();
        }

        private void SetPos()
        {
            // Centers the prompt horizontally using its width for 3, the same 3 that Draw passes
            // to DrawText.
            pos = new Vector2((Game1.WIDTH - game.StringLength(s, 3)) / 2f, 145f);
        }

        public void Update()
        {
            if (state == 8)
                return;
            // Escape or gamepad B is checked before any key is captured, so it ends the sequence
            // instead of being bound.
            if (game.KeyPress(Keys.Escape) || game.KeyPress(Buttons.B))
            {
                state = 8;
                return;
            }
            if (game.PressedKey())
            {
                Keys k = game.GetPressedKey();
                // The key is bound to the action numbered by state before state moves on, so the
                // new prompt names the next action.
                game.SetKey(k, state);
                //set next one or end
                state++;
                // States 1 to 6 name DOWN through SPECIAL; 7 and the finishing 8 both fall through
                // to the PAUSE text.
                if (state == 1)
                    s = "Press a new key for DOWN";
                else if (state == 2)
                    s = "Press a new key for LEFT";
                else if (state == 3)
                    s = "Press a new key for RIGHT";
                else if (state == 4)
                    s = "Press a new key for SHOOT";
                else if (state == 5)
                    s = "Press a new key for BACK";
                else if (state == 6)
                    s = "Press a new key for SPECIAL";
                else
                    s = "Press a new key for PAUSE";
                SetPos();
            }
        }

        public void Draw()
        {
            game.DrawText(3, s, pos);
            game.DrawText(4, "Press ESCAPE to stop input selection", new Vector2(160f, 338));
        }
    }

    /// <summary>
    /// License class. Read from the content directory to get whether this build is a paid version or a Trial version.
    /// </summary>
    public class Lick
    {
        private float version;
        private bool trial = false;

        /// <summary>
        /// Loads license from content directory.
        /// </summary>
        /// <param name="g"></param>
        public Lick(Game1 g)
        {
            // Arcade builds are treated as full. Otherwise a missing version.lic means trial, and
            // an existing one is read as a 4-byte float version followed by a 1-byte boolean trial
            // flag, in BinaryReader's little-endian layout.
            if (Game1.ARCADE)
            {
                version = 1;
                trial = false;
            }
            else if (!File.Exists(g.Content.RootDirectory + "\\version.lic"))
            {
                version = 1; //Default to full version.
                trial = true;
            }
            else
            {
                FileStream fs = new FileStream(g.Content.RootDirectory + "\\version.lic", FileMode.Open);
                BinaryReader br = new BinaryReader(fs);
                version = br.ReadSingle();
                trial = br.ReadBoolean();
                br.Close();
                fs.Close();
            }
        }

        /// <summary>
        /// Gets whether or not the current content build is a Trial.
        /// </summary>
        public bool IsTrial
        {
            get { return trial; }
        }
    }
}
