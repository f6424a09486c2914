/*
 * Keeps a list of score records in a binary ".stats" file inside an XNA storage container, one
 * file per save name. SaveStats reads the current file through LoadStats, inserts the new record
 * before the first entry with a strictly lower score, and rewrites the whole list. EraseStats
 * writes an empty list. All three methods share the instance field highscores: LoadStats clears
 * and refills that same list and returns it, so a list returned earlier changes on the next call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework.Storage;

namespace Pushy3D
{
    /// <summary>
    /// One saved score: points, owner name, and the moment it was recorded, split into separate
    /// integers. The file stores the date parts as year, month, day, which is not the order they
    /// are declared in here.
    /// </summary>
    public class HighscoreData
    {
        public int score;
        public string scoreOwner;

        public int day, month, year;
        public int hour, minutes, seconds, milliseconds;


        public HighscoreData() { }
    }

    class HighscoreSaver
    {
        /// <summary>
        /// Working list for every method. EraseStats and SaveStats replace it; LoadStats clears it
        /// in place.
        /// </summary>
        private List<HighscoreData> highscores = new List<HighscoreData>();

        public void EraseStats(string saveName, StorageContainer container)
        {
            highscores = new List<HighscoreData>();

            // The name is the save name plus ".stats" under the container path. SaveStats and
            // LoadStats build the same path, so a change here must be made in all three.
            string filePath = Path.Combine(container.Path, string.Format("{0}.stats", saveName));

            // Open the file, creating it if necessary.
            using FileStream stream = File.Open(filePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None);
            BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);

            // Write out the highscores.

            writer.Write(highscores.Count);
            // The list was just emptied, so the count written above is 0 and this loop does not
            // run; a later LoadStats reads zero records.
            for (int i = 0; i < highscores.Count; i++)
            {
                // Record layout shared with SaveStats and LoadStats: int score, a length-prefixed
                // UTF-8 owner string, then seven ints from year to milliseconds. Readers and
                // writers must keep this exact order.
                writer.Write(highscores[i].score);
                writer.Write(highscores[i].scoreOwner);
                
                writer.Write(highscores[i].year);
                writer.Write(highscores[i].month);
                writer.Write(highscores[i].day);
                writer.Write(highscores[i].hour);
                writer.Write(highscores[i].minutes);
                writer.Write(highscores[i].seconds);
                writer.Write(highscores[i].milliseconds);
            }

            writer.Close();
            stream.Close();
        }

        public void SaveStats(string saveName, HighscoreData data, StorageContainer container)
        {
            // LoadStats returns null when no file exists, so the first save starts from an empty
            // list.
            highscores = LoadStats(saveName, container);

            if(highscores == null)
                highscores = new List<HighscoreData>();

            // Index the new record will take; -1 means it goes at the end.
            int location = -1;

            if (highscores.Count > 0)
            {
                for (int i = 0; i < highscores.Count; i++)
                {
                    // The comparison is strict, so a score equal to a stored one lands after it
                    // and older entries win ties. With stored 90, 70, 50, a new 80 gives location
                    // 1, while a new 50 or 40 leaves -1.
                    if (data.score > highscores[i].score)
                    {
                        location = i;
                        break;
                    }
                }

            }

            if (location > -1)
            {
                // Grows the list by one blank record, then the loop copies fields one slot down
                // from the end back to location+1. For 90, 70, 50 with location 1, slot 3 takes 50
                // and slot 2 takes 70, giving 90, 70, 70, 50.
                highscores.Add(new HighscoreData());

                for (int i = highscores.Count - 1; i > location; i--)
                {
                    highscores[i].scoreOwner = highscores[i - 1].scoreOwner;
                    highscores[i].score = highscores[i - 1].score;

                    highscores[i].year = highscores[i - 1].year;
                    highscores[i].month = highscores[i - 1].month;
                    highscores[i].day = highscores[i - 1].day;
                    highscores[i].hour = highscores[i - 1].hour;
                    highscores[i].minutes = highscores[i - 1].minutes;
                    highscores[i].seconds = highscores[i - 1].seconds;
                    highscores[i].milliseconds = highscores[i - 1].milliseconds;
                }

                // Stores the caller's own object at location, giving 90, 80, 70, 50 in the
                // example.
                highscores[location] = data;
            }
            else
            {
                // The score is not above any stored score, or the list is empty. The list has no
                // size limit.
                highscores.Add(data);
            }

            string filePath = Path.Combine(container.Path, string.Format("{0}.stats", saveName));

            // Open the file, creating it if necessary.
            using FileStream stream = File.Open(filePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None);
            BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);

            // Write out the highscores.

            writer.Write(highscores.Count);
            for (int i = 0; i < highscores.Count; i++)
            {
                writer.Write(highscores[i].score);
                writer.Write(highscores[i].scoreOwner);

                writer.Write(highscores[i].year);
                writer.Write(highscores[i].month);
                writer.Write(highscores[i].day);
                writer.Write(highscores[i].hour);
                writer.Write(highscores[i].minutes);
                writer.Write(highscores[i].seconds);
                writer.Write(highscores[i].milliseconds);
            }

            writer.Close();
            stream.Close();
        }

        public List<HighscoreData> LoadStats(string saveName, StorageContainer container)
        {
            highscores.Clear();

            string filePath = Path.Combine(container.Path, string.Format("{0}.stats", saveName));

            // Returns null rather than an empty list when nothing was saved, but the shared list
            // has already been cleared above.
            if (!File.Exists(filePath))
                return null;

            using FileStream stream = File.Open(filePath, FileMode.Open, FileAccess.Read);
            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);

            // Read the highscores.

            int Count = reader.ReadInt32();
            // Count is the file's leading int. Each pass reads the nine fields in the order the
            // writers use.
            for (int i = 0; i < Count; i++)
            {
                HighscoreData newData = new HighscoreData();
                newData.score = reader.ReadInt32();
                newData.scoreOwner = reader.ReadString();
                newData.year = reader.ReadInt32();
                newData.month = reader.ReadInt32();
                newData.day = reader.ReadInt32();
                newData.hour = reader.ReadInt32();
                newData.minutes = reader.ReadInt32();
                newData.seconds = reader.ReadInt32();
                newData.milliseconds = reader.ReadInt32();

                highscores.Add(newData);
            }

            reader.Close();
            stream.Close();

            // Returns the shared field itself, not a copy.
            return highscores;
        }
    }
}
