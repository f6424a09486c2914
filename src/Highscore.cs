/*
 * Holds one high-score entry and converts it to and from two forms: a semicolon-separated string
 * through Encode and Decode, and a packet stream through Write and Read. On failure, each
 * conversion traces the exception and returns false instead of throwing. CompareTo orders entries
 * best first. Neither form carries IsLocal.
 */
using System;
using Microsoft.Xna.Framework.Net;

namespace Pushy3D
{
    public class Highscore : IComparable<Highscore>
    {
        public DateTime When;
        public string Gamer;
        public long Score;
        public string Message;
        public bool IsLocal;

        #region Common
        public string Encode()
        {
            return string.Format("{0};{1};{2};{3}", this.When.Ticks, this.Gamer, this.Score, this.Message);
        }

        public bool Decode(string str)
        {
            try
            {
                if (str == null)
                    return false;
                // Exactly four fields are required, so a gamer name or message containing a
                // semicolon splits into more parts and is rejected. Fields are assigned one at a
                // time, so a bad score leaves When and Gamer already overwritten.
                string[] parts = str.Split(';');
                if (parts.Length != 4)
                    return false;
                this.When = new DateTime(long.Parse(parts[0]));
                this.Gamer = parts[1];
                this.Score = long.Parse(parts[2]);
                this.Message = parts[3];
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("{0}: {1}", HighscoreComponent.HostType, ex.Message));
                return false;
            }
        }
        #endregion

        #region Network serializers
        public bool Write(PacketWriter wr)
        {
            try
            {
                // Truncation to 32 characters changes this object itself, not only the data that
                // is sent. A null Gamer or Message throws here and ends in the catch.
                if (Gamer.Length > 32)
                    Gamer = Gamer.Substring(0, 32);
                if (Message.Length > 32)
                    Message = Message.Substring(0, 32);

                // The order and types must match Read exactly: ticks as Int64, the gamer string,
                // the score as Int64, then the message string.
                wr.Write(this.When.Ticks);
                wr.Write(this.Gamer);
                wr.Write(this.Score);
                wr.Write(this.Message);
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("{0}: {1}", HighscoreComponent.HostType, ex.Message));
                return false;
            }
        }

        public bool Read(PacketReader rd)
        {
            try
            {
                this.When = new DateTime(rd.ReadInt64());
                this.Gamer = rd.ReadString();
                this.Score = rd.ReadInt64();
                this.Message = rd.ReadString();
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("{0}: {1}", HighscoreComponent.HostType, ex.Message));
                return false;
            }
        }
        #endregion

        #region Compare for Highscore List
        public int CompareTo(Highscore other)
        {
            // Higher scores sort first: with this at 300 and other at 500 the result is 1, which
            // places this after. Ties put the later When first and then compare gamer names in
            // reverse. A null other sorts after this.
            if (other == null)
                return -1;
            else if (other.Score > this.Score)
                return 1;
            else if (other.Score < this.Score)
                return -1;
            else if (other.When > this.When)
                return 1;
            else if (other.When < this.When)
                return -1;
            else
                return other.Gamer.CompareTo(this.Gamer);
        }
        #endregion
    }
}
