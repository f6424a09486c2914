/*
 * Saves and loads one fastest-time record (minutes, seconds, milliseconds and owner name). The
 * record lives in a binary file named saveName plus ".stats" inside the given storage container's
 * folder. SaveStats writes three Int32 values followed by a UTF-8 length-prefixed string, and
 * LoadStats reads the same four fields back in the same order, so the two must change together. A
 * missing file loads as a default StatsData: zero times and a null owner.
 */
using System;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.IO;

namespace Pushy3D
{
    internal class StatsSaver
    {
        /// <summary>
        /// FileMode.Create truncates any existing file, so each save replaces the previous record;
        /// FileShare.None keeps other opens out while writing.
        /// </summary>
        public void SaveStats(string saveName, int Minutes, int Seconds, int Milliseconds, string fastestTimeOwner, StorageContainer container)
        {
            StatsData s = new StatsData();
            s.fastestTimeMinutes = Minutes;
            s.fastestTimeSeconds = Seconds;
            s.fastestTimeMiliseconds = Milliseconds;
            s.fastestTimeOwner = fastestTimeOwner;

            string filename = Path.Combine(container.Path, String.Format("{0}.stats", saveName));
            using FileStream fileStream = File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.None);
            BinaryWriter binaryWriter = new BinaryWriter(fileStream, System.Text.Encoding.UTF8);

            binaryWriter.Write(s.fastestTimeMinutes);
            binaryWriter.Write(s.fastestTimeSeconds);
            binaryWriter.Write(s.fastestTimeMiliseconds);
            // Write(string) stores a 7-bit encoded length before the UTF-8 bytes, which ReadString
            // expects; a null owner throws ArgumentNullException here.
            binaryWriter.Write(fastestTimeOwner);

            binaryWriter.Close();
            fileStream.Close();
        }



        public StatsData LoadStats(string saveName, StorageContainer container)
        {
            string filename = Path.Combine(container.Path, String.Format("{0}.stats", saveName));
            if (!File.Exists(filename))
            {
                return new StatsData();
            }


            using FileStream fileStream = File.Open(filename, FileMode.OpenOrCreate, FileAccess.Read);
            StatsData s = new StatsData();
            BinaryReader binaryReader = new BinaryReader(fileStream, System.Text.Encoding.UTF8);


            // Field order must match SaveStats; a file shorter than the written layout throws
            // EndOfStreamException.
            s.fastestTimeMinutes = binaryReader.ReadInt32();
            s.fastestTimeSeconds = binaryReader.ReadInt32();
            s.fastestTimeMiliseconds = binaryReader.ReadInt32();
            s.fastestTimeOwner = binaryReader.ReadString();

            binaryReader.Close();
            fileStream.Close();

            return s;
        }

        public struct StatsData
        {
            public int fastestTimeMinutes;
            public int fastestTimeSeconds;
            public int fastestTimeMiliseconds;
            public string fastestTimeOwner;

        }

    }
}
