using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace _10SoS {
  //Spaceship enemy that enters from the right, zig-zags and fires at the player
  public class Enemy2 : Ship {
    private int shotdelay;
    private int ticker; //delay until the next movement change
    private int direction; //keeps the ship from moving wildly up and down

    public Enemy2(Game1 g) : base(g) {
      // hp is 2.5 on easy and 4.5 otherwise. The first shot comes after 20-89 updates.
      if(g.pc.HattrProper) IMG.SetSprite("ships\\enemy2proper");
      else IMG.SetSprite("ships\\enemy2");
      IMG.Width = 128;
      IMG.SimpleInitialize();
      IMG.FRate = 5;
      pos = new Vector2(Game1.WIDTH, 0);
      hp = game.Easy? 2.5f : 4.5f;
      velocity = new Vector2(-5, 0);
      state = 0; ticker = 60; direction = 0; score = 16;
      confetti = 12; shotdelay = game.rand.Next(20, 90);
      scouterpos = new Vector2(32, 22);
    }

    //Animates, shoots, moves
    public override void Update() {
      base.Update();
      // While the base delay runs the ship neither animates, moves nor shoots.
      if(delay>0) return;
      IMG.StepAnimation();
      if(ticker > 0) ticker--;
      pos += velocity;
      if(shotdelay > 0) shotdelay--;
      
      // Fires only while in the right three quarters of the screen. The bullet's own cooldown sets
      // the wait before the next shot.
      if(shotdelay == 0 && pos.X > Game1.WIDTH/4){
        //Shoot aimed bullet
        Bullet b = new Bullet(game, 2, true, pos + new Vector2(90, 10));
        b.SetDirection(Game1.GetAngle(game.pc.Position, pos));
        game.sfx.Play("eggshot");
        shotdelay = b.cooldown;
        stage.AddBullet(b, false);
      }
      
      if(state == 0 && ticker == 0){
        //Drift right while moving up or down
        ticker = 20; state++; velocity.X = 2;
        // A fresh ship picks a direction away from the nearer edge, or a random one. Afterwards it
        // only reverses near 190 or 130, so it weaves within the screen instead of drifting off.
        if(direction==0) {
          if(pos.Y>210) direction = -1;
          else if(pos.Y<45) direction = 1;
          else direction = game.rand.Next(2)*2-1;
        }
        else if(direction==1 && pos.Y>190) direction = -1;
        else if(direction==-1 && pos.Y<130) direction = 1;
        velocity.Y = 3.5f*direction;
      }
      else if(state == 1 && ticker == 0) {
        //Move straight left again
        if(pos.X > Game1.WIDTH/2) ticker = 45;
        else ticker = 6000;
        state--; velocity.X = -4; velocity.Y = 0;
      }
    }
  }
}
