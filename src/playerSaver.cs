/*
 * Saves and loads a player's record as a binary file named after the save, inside the storage
 * container's folder. SaveStats and LoadStats must keep the same layout: the name as a
 * length-prefixed string, the level as a 32-bit int, then exactly 200 star-coin booleans.
 */
using System.Text;
using System.IO;
using System.Timers;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;


/* READING AND WRITERING TO PLAYERDATA (SAVE)FILES */

namespace Pushy3D
{
    class playerSaver
    {
       /// <summary>
       /// Record exchanged with callers. starCoins must hold at least 200 entries when it is saved.
       /// </summary>
       public struct playerData
        {
            public int currentLevel;
            public string name;
            public bool[] starCoins;

        }

        public void SaveStats(string saveName, int currentLevel, string playerName, bool[] playersCoins, StorageContainer container)
        {
            playerData save;
            save.currentLevel = currentLevel;
            save.name = playerName;
            save.starCoins = playersCoins;

            // FileMode.Create replaces any existing save with the same name.
            string filename = Path.Combine(container.Path, string.Format("{0}.playerData", saveName));
            using FileStream stream = File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.None);
            BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
            // BinaryWriter prefixes the string with its length, which lets ReadString read it
            // back.
            writer.Write(save.name);
            writer.Write(save.currentLevel);
            // Exactly 200 flags are written. A shorter array throws IndexOutOfRangeException
            // partway through.
            for (int i = 0; i < 200; i++)
            {
                writer.Write(save.starCoins[i]);
            }

            writer.Close();
            stream.Close(); 
        }

        public playerData LoadStats(string saveName, StorageContainer container)
        {
            string filename = Path.Combine(container.Path, string.Format("{0}.playerData", saveName));
            // A missing file gives a default record: level 0, with name and starCoins both null.
            if (!File.Exists(filename))
            {
                return new playerData();
            } 
            using FileStream stream = File.Open(filename, FileMode.OpenOrCreate, FileAccess.Read);
            playerData save = new playerData();
            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
            save.name = reader.ReadString();
            save.currentLevel = reader.ReadInt32();
            save.starCoins = new bool[200];
            // Flags are read in the order SaveStats wrote them. A file with fewer than 200 throws
            // EndOfStreamException.
            for (int i = 0; i < 200; i++)
            {
                save.starCoins[i] = reader.ReadBoolean();
            }
            
            reader.Close();
            stream.Close();

            return save;
            
        }

    }
}
