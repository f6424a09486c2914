using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace Pushy3D {
    /// <summary>
    /// Carries the raising component and its highest score.
    /// </summary>
    public delegate void HighscoresChanged(HighscoreComponent sender, Highscore highestScore);

    public enum StorageDeviceSelectorEventResponse {
        None,
        Prompt,
        Force
    }

    /// <summary>
    /// Keeps the global highscore table, best first, in the storage container and exchanges new
    /// entries as packets through the network session.
    /// </summary>
    public class HighscoreComponent : GameComponent
    {
        // Names this side in trace messages; the session is always hosted by this machine.
        public static string HostType = "Host";

        private const string FileName = "GlobalHighscores.txt";

        private List<Highscore> highscores = new List<Highscore>();
        private NetworkSession session = NetworkSession.Create();
        private PacketWriter writer = new PacketWriter();
        private PacketReader reader = new PacketReader();

        public event HighscoresChanged HighscoresChanged;

        public HighscoreComponent(Game game)
            : base(game)
        {
            Load();
        }

        /// <summary>
        /// The table, best first.
        /// </summary>
        public List<Highscore> Highscores
        {
            get { return highscores; }
        }

        /// <summary>
        /// Adds a local entry, saves the table and sends the entry to the session.
        /// </summary>
        public Highscore PostHighscore(string gamer, long score, string message)
        {
            Highscore entry = new Highscore();
            entry.When = DateTime.Now;
            entry.Gamer = gamer;
            entry.Score = score;
            entry.Message = message ?? "";
            entry.IsLocal = true;
            // Write trims Gamer and Message, so it goes first and the table keeps what is sent.
            if (!entry.Write(writer))
                return null;
            session.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder);
            if (Merge(entry))
                Save();
            return entry;
        }

        public override void Update(GameTime gameTime)
        {
            session.Update();
            bool changed = false;
            foreach (LocalNetworkGamer gamer in session.LocalGamers)
            {
                while (gamer.IsDataAvailable)
                {
                    NetworkGamer sender;
                    gamer.ReceiveData(reader, out sender);
                    while (reader.Position < reader.Length)
                    {
                        Highscore entry = new Highscore();
                        if (!entry.Read(reader))
                            break;
                        changed |= Merge(entry);
                    }
                }
            }
            if (changed)
                Save();
            base.Update(gameTime);
        }

        /// <summary>
        /// Inserts the entry in its sorted place unless the table holds one with the same When,
        /// Gamer and Score (CompareTo gives 0 for exactly those).
        /// </summary>
        private bool Merge(Highscore entry)
        {
            int index = highscores.BinarySearch(entry);
            if (index >= 0)
                return false;
            highscores.Insert(~index, entry);
            if (HighscoresChanged != null)
                HighscoresChanged(this, highscores[0]);
            return true;
        }

        private void Save()
        {
            using (StorageContainer container = new StorageDevice().OpenContainer("Pushy3D"))
            {
                List<string> lines = new List<string>();
                foreach (Highscore entry in highscores)
                    lines.Add(entry.Encode());
                File.WriteAllLines(Path.Combine(container.Path, FileName), lines);
            }
        }

        private void Load()
        {
            using (StorageContainer container = new StorageDevice().OpenContainer("Pushy3D"))
            {
                string filename = Path.Combine(container.Path, FileName);
                if (!File.Exists(filename))
                    return;
                foreach (string line in File.ReadAllLines(filename))
                {
                    Highscore entry = new Highscore();
                    if (entry.Decode(line))
                        Merge(entry);
                }
            }
        }
    }
}
