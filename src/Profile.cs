/*
 * Plain data structs for key bindings and the saved player profile, with hat, achievement, option
 * and score totals. Both are marked for XML serialization.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Input;

namespace _10SoS {
  [XmlInclude(typeof(PlayerKeys))]
  public struct PlayerKeys {
    public Keys Up, Down, Left, Right, Shoot, Special, Cancel, Pause;
  }

  [XmlInclude(typeof(Profile))]
  public struct Profile {
    public bool[] HatInfo, Achievements;
    public bool Cigar, Cape, Epilepsy;
    public long HighScore, TotalScore, TotalWaves, HighWave;
    public long TotalKills, TotalBossKills, TotalDeaths, RecordMS;
    public int Scale, padX, padY;
  }
}
