using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using System.IO;
using System.Xml.Serialization;

namespace _10SoS
{
#if WINDOWS || XBOX
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
                using (Game1 game = new Game1())
                {
                    game.Run();
                }
            }
            catch (Exception e)
            {
                StreamWriter sw = new StreamWriter("shuutlog.txt");
                sw.WriteLine(e.Message);
                sw.Write(e.StackTrace);
                sw.Close();
            }
        }
    }
#endif
}
