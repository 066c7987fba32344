/*
 * Draws the scrolling level backdrop. New picks a tint and a set of layers for each normal, boss
 * or cursed level. Update advances the horizontal and vertical scroll offsets and the lightning
 * cycle once per frame. Draw paints the tinted base texture, then one of three things: the curse
 * night layers, a lightning flash, or the optional layers. Flashing reads the 280-tick lightning
 * cycle and is used by both Draw and DrawNight, while Update plays thunder at ticks inside each
 * flash window.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml.Serialization;

namespace _10SoS {
  public class Background {
    private static Rectangle canvas = new Rectangle(0, 0, Game1.WIDTH, Game1.HEIGHT);
    private Color clr;
    /// <summary>
    /// step is the horizontal scroll offset, step2 the vertical one, rate the per-frame advance,
    /// and stepcurse the position in the lightning cycle.
    /// </summary>
    private int step, step2, rate, stepcurse;
    private Texture2D bg, stars, bubbles, mountains, clouds;
    private Texture2D nightdark, nightlight;
    private Texture2D speed; //speed lines background
    private Texture2D weeds, ruins; //boss specific backgrounds
    private bool drawstars, drawbubbles, drawmountains, drawclouds;
    private bool drawcurse, lightning, drawspeed, drawweeds, drawruins;
    private bool fixedsfx; //lightning sound effects during scripted events
    private Game1 game;

    public Background(Game1 g) {
      game = g;
      bg = game.tm.GetTexture("effects\\background");
      stars = game.tm.GetTexture("effects\\stars");
      bubbles = game.tm.GetTexture("effects\\bubbles");
      mountains = game.tm.GetTexture("effects\\cliff");
      clouds = game.tm.GetTexture("effects\\clouds");
      nightdark = game.tm.GetTexture("effects\\horrible-night-dark");
      nightlight = game.tm.GetTexture("effects\\horrible-night-lit");
      speed = game.tm.GetTexture("effects\\speedlines");
      weeds = game.tm.GetTexture("effects\\sub-bg");
      ruins = game.tm.GetTexture("effects\\serpent-bg");
    }
    //Is the bg currently showing a lightning flash?
    public bool Flashing {
      get {
        // The flash windows are ticks 121–130, 251–258 and 269–276 of the cycle. With Epilepsy set
        // no flash is shown, but Update still plays the thunder.
        return (lightning && !game.Epilepsy && ((stepcurse > 120 && stepcurse <= 130) ||
          (stepcurse > 250 && stepcurse <= 258) || (stepcurse > 268 && stepcurse <= 276)));
      }
    }

    /// <summary>
    /// Value 0 is stars, 1 bubbles, 2 mountains and 3 clouds. It returns true only when that layer
    /// was off and is now on, so a repeat or any other value returns false and ends the loop in
    /// New.
    /// </summary>
    public bool SetEffect(int val) {
      if(val == 0 && !drawstars) drawstars = true;
      else if(val == 1 && !drawbubbles) drawbubbles = true;
      else if(val == 2 && !drawmountains) drawmountains = true;
      else if(val == 3 && !drawclouds) drawclouds = true;
      else return false;
      return true;
    }

    public void SetLightning(bool isenabled) {
      // Starting at 75 puts the first flash 46 ticks away, at tick 121. fixedsfx makes Update
      // choose a set thunder sound for each strike instead of a random one.
      lightning = isenabled; stepcurse = 75; fixedsfx = true;
    }

    public void New(int level, bool cursed, int bossID) {
      lightning = false; fixedsfx = false;
      if(cursed) {
        drawcurse = true; lightning = true; stepcurse = 0;
      } else {
        drawcurse = false; lightning = false;
      }
      drawspeed = false; drawweeds = false; drawruins = false;
      rate = level; drawstars = false; drawbubbles = false;
      drawmountains = false; drawclouds = false;
      // A cursed level overrides the boss look, so boss tints and layers apply only when the level
      // is not cursed.
      if (bossID>0 && !drawcurse) {
        step = 0;
        // Boss rush multiplies the scroll speed by five, capped at 100. For example, level 3 gives
        // 15 and level 25 gives 100.
        if(game.IsBossRush) rate = Math.Min(100, rate*5);
        if (bossID==1) {
          drawruins = true;
          clr = new Color(0.0f, 31/255.0f, 93/255.0f);
        }
        else if (bossID==2) {
          drawweeds = true; drawbubbles = true;
          clr = new Color(0.0f, 100/255.0f, 115/255.0f);
          // Scales the scroll speed to 80%, for example 10 becomes 8.
          rate = Game1.RoundFloat(rate*0.8f);
        }
        else {
          drawspeed = true;
          clr = Color.Red;
        }
      } else {
        // Each channel is one of 0, 50, ..., 250, and the roll repeats until the result is not
        // pure black.
        do {
          clr = new Color(50*game.rand.Next(6), 50*game.rand.Next(6), 50*game.rand.Next(6));
        } while (clr == Color.Black);
        if(!cursed) {
          //Extra background effects (but not when cursed)
          while(SetEffect(game.rand.Next(4))) { }
        }
        step = 0; step2 = 0;
      }
    }

    public void Update(bool allowlightning) {
      // step2 grows by half the rate, rounded up, so rate 5 adds 3. Bubbles therefore scroll
      // vertically slower than the horizontal layers.
      step += rate; step2 += rate / 2 + (rate % 2);
      if(lightning) {
        stepcurse++;
        // Tick 280 becomes 281 and wraps to 1, so ticks 1–280 repeat.
        if(stepcurse > 280) stepcurse -= 280;
        else if(allowlightning && (stepcurse==125 || stepcurse==255 || stepcurse==273)) {
          if(fixedsfx) {
            // In scripted events the second strike uses thunderstrike0 and the others
            // thunderstrike1. Otherwise the sound is random and is skipped when
            // game.pc.HattrShades is set.
            if(stepcurse==255) game.sfx.Play("thunderstrike0");
            else game.sfx.Play("thunderstrike1");
          } else if(!game.pc.HattrShades) game.sfx.Play("thunderstrike" + game.rand.Next(2));
        }
      }
      // The horizontal layers are drawn twice, one WIDTH apart, and step wraps at WIDTH and step2
      // at HEIGHT so the wrap is seamless.
      if(step > Game1.WIDTH) step -= Game1.WIDTH;
      if(step2 > Game1.HEIGHT) step2 -= Game1.HEIGHT;
    }

    public void DrawNight() {
      // Covers the screen with black at alpha 192, except during a flash so the flash stays
      // visible.
      if(!game.bg.Flashing) game.DrawSprite(game.texblack, Game1.Canvas, false, new Color(0, 0, 0, 192));
    }

    //Draws the background
    public void Draw() {
      // The base texture is drawn first, and every later layer is painted over it in order.
      game.DrawSprite(bg, Vector2.Zero, Game1.Canvas, false, clr);
      if(drawcurse && !Flashing) {
        // Each scrolling layer is drawn at -step and at -step + WIDTH, so two copies always span
        // the screen.
        game.DrawSprite(nightdark, new Vector2(-step, 0), canvas, false, clr);
        game.DrawSprite(nightdark, new Vector2(-step + Game1.WIDTH, 0), canvas, false, clr);
      } else if(Flashing) {
        // During a flash, texblack is drawn tinted white, and cursed levels add the lit night
        // layer. All other layers are skipped for those ticks.
        game.DrawSprite(game.texblack, Game1.Canvas, false, Color.White);
        if(drawcurse) {
          game.DrawSprite(nightlight, new Vector2(-step, 0), canvas, false, clr);
          game.DrawSprite(nightlight, new Vector2(-step + Game1.WIDTH, 0), canvas, false, clr);
        }
      } else {
        if(drawstars) {
          game.DrawSprite(stars, new Vector2(-step, 0), canvas, false, clr);
          game.DrawSprite(stars, new Vector2(-step + Game1.WIDTH, 0), canvas, false, clr);
        }
        if(drawbubbles) {
          game.DrawSprite(bubbles, new Vector2(0, -step2), canvas, false, clr);
          game.DrawSprite(bubbles, new Vector2(0, -step2+Game1.HEIGHT), canvas, false, clr);
        }
        if(drawclouds) {
          game.DrawSprite(clouds, new Vector2(-step, 0), canvas, false, clr);
          game.DrawSprite(clouds, new Vector2(-step + Game1.WIDTH, 0), canvas, false, clr);
        }
        if(drawmountains) {
          game.DrawSprite(mountains, new Vector2(-step, 0), canvas, false, clr);
          game.DrawSprite(mountains, new Vector2(-step + Game1.WIDTH, 0), canvas, false, clr);
        }
        // Only one boss layer is drawn. Weeds and ruins use White so they are not tinted by clr.
        if(drawspeed) {
          game.DrawSprite(speed, new Vector2(-step, 0), canvas, false, clr);
          game.DrawSprite(speed, new Vector2(-step + Game1.WIDTH, 0), canvas, false, clr);
        } else if(drawweeds) {
          game.DrawSprite(weeds, new Vector2(-step, 0), canvas, false, Color.White);
          game.DrawSprite(weeds, new Vector2(-step + Game1.WIDTH, 0), canvas, false, Color.White);
        } else if(drawruins) {
          game.DrawSprite(ruins, new Vector2(-step, 0), canvas, false, Color.White);
          game.DrawSprite(ruins, new Vector2(-step + Game1.WIDTH, 0), canvas, false, Color.White);
        }
      }
    }
  }
}
