using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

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
}
