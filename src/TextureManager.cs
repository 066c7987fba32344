/*
 * Loads the game's images through the XNA content pipeline once and hands them out by path name.
 * Load registers each image under its path relative to the img folder, keeping the name and the
 * texture at the same index in two parallel lists. Exists and GetTexture walk those names in order
 * and use the matching index. Load has to run before any GetTexture call, such as those in the
 * Extras constructor, or the lookup throws.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace _10SoS
{
	public class TextureManager
	{
		/// <summary>
		/// path[i] names texture[i]. AddTexture is the only method that adds, and it appends to
		/// both, so the lists stay the same length and aligned.
		/// </summary>
		private List<string> path;
		private List<Texture2D> texture;
		private Game1 game;
		
		/// <summary>
		/// Only creates empty lists; nothing is available until Load runs.
		/// </summary>
		public TextureManager(Game1 g)
		{
			this.path = new List<string>(); this.texture = new List<Texture2D>();
			this.game = g;
		}
		/// <summary>
		/// The entry is keyed by imgpath exactly as given but loaded from "img\" + imgpath, so
		/// "title\trophy" reads the asset img\title\trophy. Keys must be lowercase to be found,
		/// because lookups lowercase only the query.
		/// </summary>
		private void AddTexture(string imgpath)
		{			
			this.path.Add(imgpath); this.texture.Add(game.Content.Load<Texture2D>("img\\" + imgpath));
		}
		/// <summary>
		/// Loads everything up front in one call. Calling it again appends a second copy of every
		/// entry, and lookups keep returning the first.
		/// </summary>
		public void Load()
		{
			//Bullet Graphics
			this.AddTexture("bullets\\bul1"); this.AddTexture("bullets\\beam");  this.AddTexture("bullets\\cannonball");
			this.AddTexture("bullets\\egg");  this.AddTexture("bullets\\fireball");  this.AddTexture("bullets\\ink");
			this.AddTexture("bullets\\laser"); this.AddTexture("bullets\\pbullet2");  this.AddTexture("bullets\\shotgun");
			this.AddTexture("bullets\\shotgunblank");
			
			//Party-Time Bullet Graphics
			this.AddTexture("bullets\\bul1pk");
			this.AddTexture("bullets\\cannonballpk");
			this.AddTexture("bullets\\kraken-shot");
			this.AddTexture("bullets\\laserpk");
			this.AddTexture("bullets\\meow-missile");
			this.AddTexture("bullets\\pbullet2pk");
			this.AddTexture("bullets\\serpent-laserbeam");
			this.AddTexture("bullets\\serpent-lasercharge");
			this.AddTexture("bullets\\serpent-laserpixels");
			this.AddTexture("bullets\\shotgunpk");

			//Demo Mode
			this.AddTexture("demo\\arrow1"); this.AddTexture("demo\\arrow2"); this.AddTexture("demo\\circle1");
			this.AddTexture("demo\\circle2"); this.AddTexture("demo\\continue"); this.AddTexture("demo\\dpad-left"); 
			this.AddTexture("demo\\dpad-right"); this.AddTexture("demo\\skip"); this.AddTexture("demo\\text1"); 
			this.AddTexture("demo\\text2"); this.AddTexture("demo\\text3"); this.AddTexture("demo\\text4"); 
			this.AddTexture("demo\\text5"); this.AddTexture("demo\\text6"); this.AddTexture("demo\\text7"); 
			this.AddTexture("demo\\text8"); this.AddTexture("demo\\text9"); this.AddTexture("demo\\text10"); 
			this.AddTexture("demo\\tutorial");

			//Effects
			this.AddTexture("effects\\background");  this.AddTexture("effects\\beefy-arm");  this.AddTexture("effects\\beefy-arms");
			this.AddTexture("effects\\boss-bar");  this.AddTexture("effects\\boss-health");  this.AddTexture("effects\\boss-skull"); 
			this.AddTexture("effects\\bubble-trail"); this.AddTexture("effects\\bubbles"); this.AddTexture("effects\\cliff"); 
			this.AddTexture("effects\\clouds"); this.AddTexture("effects\\confetti1"); this.AddTexture("effects\\eyepatch"); 
		    this.AddTexture("effects\\fishbowl"); this.AddTexture("effects\\fishbowl-crack1"); this.AddTexture("effects\\fishbowl-crack2");
			this.AddTexture("effects\\glass-shards"); this.AddTexture("effects\\got-away"); this.AddTexture("effects\\horrible-night-dark");
			this.AddTexture("effects\\horrible-night-lit"); this.AddTexture("effects\\lifebubble"); this.AddTexture("effects\\lives");
			this.AddTexture("effects\\maskbubble"); this.AddTexture("effects\\maskcharge"); this.AddTexture("effects\\maskcrumble");
			this.AddTexture("effects\\moneyfetti"); this.AddTexture("effects\\scouter"); this.AddTexture("effects\\serpent-bg");
			this.AddTexture("effects\\speedlines"); this.AddTexture("effects\\stars"); this.AddTexture("effects\\starfetti");
			this.AddTexture("effects\\sub-bg"); this.AddTexture("effects\\sub-boom"); this.AddTexture("effects\\sunglasses");
			this.AddTexture("effects\\wave-letters"); this.AddTexture("effects\\wave-numbers"); this.AddTexture("effects\\wave-strips");
			this.AddTexture("effects\\wave-victory"); this.AddTexture("effects\\wave-warning");
			
			//Hat Graphics
			for (int l = 0; l < Player.HATS; l++) 
			{
				// Registers hat0 to hat(HATS - 1) and shophat0 to shophat(HATS - 1), interleaved.
				// The cigar and cape after the loop sit outside that numbering; Extras draws them
				// for IDs -1 and Player.HATS.
				this.AddTexture("hats\\hat" + l); 
				this.AddTexture("hats\\shophat" + l);
			}
			this.AddTexture("hats\\cigar"); this.AddTexture("hats\\shopcigar"); this.AddTexture("hats\\cape"); 
			this.AddTexture("hats\\shopcape"); 

			//Ship Graphics
			this.AddTexture("ships\\enemy1");  this.AddTexture("ships\\enemy1b");  this.AddTexture("ships\\enemy1proper"); 
			this.AddTexture("ships\\enemy2");  this.AddTexture("ships\\enemy2proper"); this.AddTexture("ships\\enemy3"); 
			this.AddTexture("ships\\enemy3b");  this.AddTexture("ships\\enemy3proper");  this.AddTexture("ships\\enemy3properb");
			this.AddTexture("ships\\enemy4"); this.AddTexture("ships\\enemy4proper"); this.AddTexture("ships\\enemy5");
			this.AddTexture("ships\\enemy5proper"); this.AddTexture("ships\\enemy5-tail"); this.AddTexture("ships\\kraken-bottomswing"); 
			this.AddTexture("ships\\kraken-bottomtentacle"); this.AddTexture("ships\\kraken-eye"); this.AddTexture("ships\\kraken-head"); 
			this.AddTexture("ships\\kraken-topswing"); this.AddTexture("ships\\kraken-toptentacle"); this.AddTexture("ships\\pc");
			this.AddTexture("ships\\serpent-body1"); this.AddTexture("ships\\serpent-body1w"); this.AddTexture("ships\\serpent-body2");
			this.AddTexture("ships\\serpent-body2w"); this.AddTexture("ships\\serpent-head"); this.AddTexture("ships\\sub-armor");
			this.AddTexture("ships\\sub-prop"); this.AddTexture("ships\\sub"); this.AddTexture("ships\\torpedo");

			//Shop Graphics
			this.AddTexture("shop\\clock");  this.AddTexture("shop\\closed");  this.AddTexture("shop\\cursor");
			// Shop items are registered from ModeShop.ITEMS - 1 down to 0. The order makes no
			// difference to lookups, which match by name.
			for (int l = ModeShop.ITEMS-1; l >= 0; l--) this.AddTexture("shop\\item" + l);

			this.AddTexture("shop\\num0");  this.AddTexture("shop\\num1");  this.AddTexture("shop\\num2");
			this.AddTexture("shop\\num3");  this.AddTexture("shop\\num4");  this.AddTexture("shop\\num5");
			this.AddTexture("shop\\num6");  this.AddTexture("shop\\num7");  this.AddTexture("shop\\num8");
			this.AddTexture("shop\\num9");  this.AddTexture("shop\\shop-bottom"); this.AddTexture("shop\\shop-top");

			//Title Graphics
			for (int l = 0; l < AchievementEngine.COUNT; l++) this.AddTexture("title\\a" + l);
			this.AddTexture("title\\al"); this.AddTexture("title\\arrow-left"); this.AddTexture("title\\arrow-right");
		    this.AddTexture("title\\awardpopup"); this.AddTexture("title\\awardtitle"); this.AddTexture("title\\balloon");
			this.AddTexture("title\\balloon-locked"); this.AddTexture("title\\brclear"); this.AddTexture("title\\break-flicker");
			this.AddTexture("title\\break-time"); this.AddTexture("title\\break-time-popup"); this.AddTexture("title\\break-zs");
			this.AddTexture("title\\buy"); this.AddTexture("title\\cigar-glow"); this.AddTexture("title\\cigar-puff");
			this.AddTexture("title\\cigar-smoke"); this.AddTexture("title\\copyright"); this.AddTexture("title\\cpp");
			this.AddTexture("title\\cpptitle"); this.AddTexture("title\\door-bottom"); this.AddTexture("title\\door-top");
			this.AddTexture("title\\exit"); this.AddTexture("title\\extras-bg"); this.AddTexture("title\\extras-bottom");
			this.AddTexture("title\\extras-sticker"); this.AddTexture("title\\extras-top"); this.AddTexture("title\\gameover");
			this.AddTexture("title\\gameover-bubbles"); this.AddTexture("title\\gameover-fishy"); this.AddTexture("title\\gameover-text");
			this.AddTexture("title\\gameover-text2a"); this.AddTexture("title\\gameover-text2b"); this.AddTexture("title\\guppy-clear");
			this.AddTexture("title\\hand-cursor"); this.AddTexture("title\\help1"); this.AddTexture("title\\help2");
			this.AddTexture("title\\help2k"); this.AddTexture("title\\help3"); this.AddTexture("title\\help4");
			this.AddTexture("title\\keys"); this.AddTexture("title\\lock-large"); this.AddTexture("title\\lock-small");
			this.AddTexture("title\\logo"); this.AddTexture("title\\press-start"); this.AddTexture("title\\records");
			this.AddTexture("title\\sticker-box"); this.AddTexture("title\\sticker-darkstars"); this.AddTexture("title\\sticker-text");
			this.AddTexture("title\\story-fish"); this.AddTexture("title\\story-text1"); this.AddTexture("title\\story-text2");
			this.AddTexture("title\\story-text3"); this.AddTexture("title\\story-text4"); this.AddTexture("title\\story-text5");
			this.AddTexture("title\\story"); this.AddTexture("title\\title"); this.AddTexture("title\\title-buy");
			this.AddTexture("title\\the-fishy"); this.AddTexture("title\\trial-end"); this.AddTexture("title\\trophy");
			this.AddTexture("title\\victory"); this.AddTexture("title\\victory-text"); 
			
			//Other
			this.AddTexture("title\\xbox-error");
		}

		/// <summary>
		/// Linear search over every registered name: the query is lowercased and a match is a
		/// CompareTo result of 0. Mixed-case queries find the lowercase keys Load registers, at a
		/// cost of one pass over all entries per call.
		/// </summary>
		public bool Exists(String pathname)
		{
			for (int l = 0; l < this.path.Count; l++) { if (pathname.ToLower().CompareTo(this.path[l]) == 0) return true; }
			return false;
		}
		/// <summary>
		/// Same search as Exists, but returns the texture at the first matching index. An unknown
		/// name throws instead of returning null, so a caller unsure of a name can check Exists
		/// first. Example: "Title\Trophy" lowercases to title\trophy and finds the entry Load
		/// added.
		/// </summary>
		public Texture2D GetTexture(String pathname)
		{
			for (int l = 0; l < this.path.Count; l++) { if (pathname.ToLower().CompareTo(this.path[l]) == 0) return this.texture[l]; }
			throw new Exception("Texture [" + pathname + "] was not found!");
		}
	}
}
