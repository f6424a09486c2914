using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using System.Linq;

/// <summary>
/// Contains tools to allow playing in background music and 
/// sound SFX Sounds
/// </summary>
public class SoundLIB
{
    public AudioEngine audioEngine; //Holds a reference to the engine thats running all the sounds
    public WaveBank waveBank; //Holds the Actual wave-banks
    public SoundBank soundBank; //Holds the queues.

    private Cue _BackgroundMusic; //Holds the Reference to the background music.

    /// <summary>
    /// Volume acts only on the category named Default, so cues in other categories keep their own
    /// volume.
    /// </summary>
    private AudioCategory sfxCategory;
    private float volume = 1f;
    /// <summary>
    /// Set to the volume for the game between 0 and 1
    /// Default is 1
    /// </summary>
    public float Volume
    {
        get { return volume; }
        set
        {
            // Out-of-range values are clamped, e.g. 1.5 becomes 1 and -0.2 becomes 0.
            volume = MathHelper.Clamp(value, 0f, 1f);
            sfxCategory.SetVolume(volume);
        }
    }


    /// <summary>
    /// At most 200 pooled cues. When every slot holds a cue that has not stopped, PlaySound plays
    /// nothing and GetSound returns null.
    /// </summary>
    private Cue[] SoundCue = new Cue[200];

    /// <summary>
    /// Intialize the sound Subsystem
    /// </summary>
    /// <param name="AudioFile">The .Audio file you created</param>
    /// <param name="WaveBankFile">The .wb file exported from your audio file</param>
    /// <param name="SoundBankFile">The .sb file exported from your audio file</param>
    public SoundLIB(string AudioFile, string WaveBankFile, string SoundBankFile)
    {
        audioEngine = new AudioEngine(AudioFile);
        waveBank = new WaveBank(audioEngine, WaveBankFile);
        soundBank = new SoundBank(audioEngine, SoundBankFile);
        
        sfxCategory = audioEngine.GetCategory("Default");
    }

    /// <summary>
    /// Plays an SFX Sound.
    /// </summary>
    /// <param name="CueName">The name of the SFX as it exists in your sound bank (Does not include extension)</param>
    public void PlaySound(string CueName)
    {
        //Search for a empty Sound queue or a stopped queue.
        for (int i = 0; i < SoundCue.Length; i++)
        {
            // The first empty or stopped slot wins. Finished cues are disposed only when their
            // slot is reused.
            if (SoundCue[i] == null) //If the cue is empty create a new one.
            {
                SoundCue[i] = soundBank.GetCue(CueName);
                SoundCue[i].Play();
                break;
            }
            else
            {
                if (SoundCue[i].IsStopped) //If we find a stopped queue use that one.
                {
                    // Dispose the finished cue before replacing it, since dropping the reference
                    // alone leaves it undisposed.
                    SoundCue[i].Dispose();
                    SoundCue[i] = null;
                    SoundCue[i] = soundBank.GetCue(CueName);
                    SoundCue[i].Play();
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Plays an SFX and returns the Sound Cue handle to it.
    /// </summary>
    /// <param name="CueName">Name of the SFX as it exists in your audio bank. (Without the .xsb extension)</param>
    public Cue GetSound(string CueName)
    {
        // Stays null when no slot is free. The returned cue stays in the pool and is disposed once
        // it has stopped and its slot is reused, so callers must not touch it after it stops.
        Cue returnCue = null;

        //Search for a empty Sound queue or a stopped queue.
        for (int i = 0; i < SoundCue.Length; i++)
        {
            if (SoundCue[i] == null) //If the cue is empty create a new one.
            {
                SoundCue[i] = soundBank.GetCue(CueName);
                SoundCue[i].Play();
                returnCue = SoundCue[i];
                break;
            }
            else
            {
                if (SoundCue[i].IsStopped) //If we find a stopped queue use that one.
                {
                    SoundCue[i].Dispose();
                    SoundCue[i] = null;
                    SoundCue[i] = soundBank.GetCue(CueName);
                    SoundCue[i].Play();
                    returnCue = SoundCue[i];
                    break;
                }
            }
        }

        return returnCue;
    }

    /// <summary>
    /// Plays in background music.  Unlike an SFX sound this one is dedicated to a single cue and only one
    /// background music can play at a time.
    /// </summary>
    /// <param name="SoundName">The name of the Cue in the sound bank(not including the extension)</param>
    public void PlayMusic(string SoundName)
    {
        // While a music cue exists, SoundName is ignored: a paused cue resumes and a playing or
        // stopped one is left alone. Call ResetMusic before switching tracks.
        if (_BackgroundMusic == null)
        {
            _BackgroundMusic = soundBank.GetCue(SoundName);
            _BackgroundMusic.Play();
        }
        else
        {
            if (_BackgroundMusic.IsPaused)
            {
                _BackgroundMusic.Resume();
            }
        }
    }

    /// <summary>
    /// Pauses the background music
    /// </summary>
    public void PauseMusic()
    {
        if (_BackgroundMusic != null)
        {
            _BackgroundMusic.Pause();
        }
    }

    /// <summary>
    /// Resumes the background music
    /// </summary>
    public void ResumeMusic()
    {
        if (_BackgroundMusic != null)
        {
            if (_BackgroundMusic.IsPaused)
                _BackgroundMusic.Resume();
        }
    }

    /// <summary>
    /// Stops the background music
    /// </summary>
    public void ResetMusic()
    {
        if (_BackgroundMusic != null)
        {
            // Stop before Dispose, and clear the field so the next PlayMusic creates a fresh cue.
            if (_BackgroundMusic.IsPlaying)
                _BackgroundMusic.Stop(AudioStopOptions.Immediate);
            _BackgroundMusic.Dispose();
            _BackgroundMusic = null;
        }
    }

    /// <summary>
    /// Checks to see if the background music is playing
    /// </summary>
    /// <returns>True if playing</returns>
    public bool MusicIsPlaying()
    {
        if (_BackgroundMusic != null)
        {
            return _BackgroundMusic.IsPlaying;
        }
        return false;
    }

    /// <summary>
    /// Check to see if the background music is paused
    /// </summary>
    /// <returns>True if paused</returns>
    public bool MusicIsPaused()
    {
        if (_BackgroundMusic != null)
        {
            return _BackgroundMusic.IsPaused;
        }
        return false;
    }

    /// <summary>
    /// Gets a Cue Handle from the Sound Bank
    /// </summary>
    public Cue GetCue(string SoundName)
    {
        // This cue is not put in the pool, so StopCue never sees it and the caller must dispose
        // it.
        return soundBank.GetCue(SoundName);
    }

    /// <summary>
    /// Stops all pending cues that are queued to play a particular sound.
    /// </summary>
    /// <param name="SoundName">The name of the sound as it exists in your sound bank</param>
    public void StopCue(string SoundName)
    {
        for (int i = 0; i < SoundCue.Length; i++)
        {
            // Every pooled cue with a matching Name is stopped. Its slot becomes reusable once it
            // reports stopped.
            if (SoundCue[i] != null && SoundCue[i].Name == SoundName)
            {
                SoundCue[i].Stop(AudioStopOptions.Immediate);
            }
        }
    }
}
