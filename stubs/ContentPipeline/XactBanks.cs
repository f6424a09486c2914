// Stand-in for XACT's Windows-only tool: builds the three XACT files (.xgs, .xwb, .xsb) that
// MonoGame's AudioEngine, WaveBank and SoundBank read, from a plain .cues list. Each cue plays one
// generated 16-bit mono PCM tone. The files are written next to the .xnb (whose content is just
// the cue names) and registered as extra outputs, so the build copies them with the content.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework.Content.Pipeline;

namespace Pushy3D.ContentPipeline
{
    /// <summary>
    /// One cue: a tone of one or more notes played one after another over Seconds.
    /// </summary>
    public class ToneCue
    {
        public string Name;
        public float Seconds;
        public bool Loop;
        public List<float> Frequencies = new List<float>();
    }

    /// <summary>
    /// Reads lines "name seconds [loop] frequency [frequency ...]"; '#' starts a comment.
    /// </summary>
    [ContentImporter(".cues", DisplayName = "Cue List Importer", DefaultProcessor = "XactBankProcessor")]
    public class CueListImporter : ContentImporter<List<ToneCue>>
    {
        public override List<ToneCue> Import(string filename, ContentImporterContext context)
        {
            List<ToneCue> cues = new List<ToneCue>();
            foreach (string line in File.ReadAllLines(filename))
            {
                string text = line.Split('#')[0].Trim();
                if (text.Length == 0)
                    continue;

                string[] parts = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                ToneCue cue = new ToneCue();
                cue.Name = parts[0];
                cue.Seconds = float.Parse(parts[1], CultureInfo.InvariantCulture);
                for (int i = 2; i < parts.Length; i++)
                {
                    if (parts[i] == "loop")
                        cue.Loop = true;
                    else
                        cue.Frequencies.Add(float.Parse(parts[i], CultureInfo.InvariantCulture));
                }
                if (cue.Frequencies.Count == 0 || cue.Seconds <= 0)
                    throw new InvalidContentException("Cue '" + cue.Name + "' needs a length and a frequency.");
                cues.Add(cue);
            }
            return cues;
        }
    }

    [ContentProcessor(DisplayName = "XACT Bank Processor")]
    public class XactBankProcessor : ContentProcessor<List<ToneCue>, string[]>
    {
        const int SampleRate = 22050;
        const int FadeSamples = SampleRate / 200; // 5 ms
        const byte Volume = 0xB4; // about 0 dB

        public override string[] Process(List<ToneCue> input, ContentProcessorContext context)
        {
            string bankName = Path.GetFileNameWithoutExtension(context.OutputFilename);
            string basePath = Path.ChangeExtension(context.OutputFilename, null);
            Directory.CreateDirectory(Path.GetDirectoryName(basePath));

            using (BinaryWriter w = new BinaryWriter(File.Create(basePath + ".xgs")))
                WriteGlobalSettings(w);
            using (BinaryWriter w = new BinaryWriter(File.Create(basePath + ".xwb")))
                WriteWaveBank(w, input, bankName);
            using (BinaryWriter w = new BinaryWriter(File.Create(basePath + ".xsb")))
                WriteSoundBank(w, input, bankName);
            context.AddOutputFile(basePath + ".xgs");
            context.AddOutputFile(basePath + ".xwb");
            context.AddOutputFile(basePath + ".xsb");

            string[] names = new string[input.Count];
            for (int i = 0; i < input.Count; i++)
                names[i] = input[i].Name;
            return names;
        }

        static void WriteFixedName(BinaryWriter w, string name)
        {
            byte[] bytes = new byte[64];
            Encoding.ASCII.GetBytes(name, 0, name.Length, bytes, 0);
            w.Write(bytes);
        }

        /// <summary>
        /// Global settings: one category "Default", no variables, RPCs or DSP presets.
        /// </summary>
        static void WriteGlobalSettings(BinaryWriter w)
        {
            const uint headerSize = 77, categorySize = 10;
            uint namesOffset = headerSize + categorySize;
            uint end = namesOffset + 8; // "Default\0"

            w.Write(Encoding.ASCII.GetBytes("XGSF"));
            w.Write((ushort)0);     // tool version
            w.Write((ushort)42);    // format
            w.Write((ushort)0);     // crc
            w.Write(0u); w.Write(0u); // time
            w.Write((byte)1);       // platform
            w.Write((ushort)1);     // categories
            w.Write((ushort)0);     // variables
            w.Write((ushort)0); w.Write((ushort)0);
            w.Write((ushort)0);     // RPCs
            w.Write((ushort)0);     // DSP presets
            w.Write((ushort)0);     // DSP parameters
            w.Write(headerSize);    // categories offset
            w.Write(end);           // variables offset
            w.Write(0u); w.Write(0u); w.Write(0u); w.Write(0u);
            w.Write(namesOffset);   // category names offset
            w.Write(end);           // variable names offset
            w.Write(end);           // RPC offset
            w.Write(0u);
            w.Write(end);           // DSP parameters offset

            w.Write((byte)0xFF);    // max instances (0 would stop every earlier sound)
            w.Write((ushort)0);     // fade in
            w.Write((ushort)0);     // fade out
            w.Write((byte)0);       // behaviour
            w.Write((ushort)0xFFFF); // no parent
            w.Write(Volume);
            w.Write((byte)2);       // visibility
            w.Write(Encoding.ASCII.GetBytes("Default\0"));
        }

        /// <summary>
        /// The tone of a cue: each note gets an equal share of the length, faded in and out.
        /// </summary>
        static short[] MakeTone(ToneCue cue)
        {
            int total = (int)(cue.Seconds * SampleRate);
            int noteLength = total / cue.Frequencies.Count;
            short[] samples = new short[noteLength * cue.Frequencies.Count];
            for (int n = 0; n < cue.Frequencies.Count; n++)
            {
                double step = 2 * Math.PI * cue.Frequencies[n] / SampleRate;
                for (int i = 0; i < noteLength; i++)
                {
                    double fade = Math.Min(1.0, Math.Min(i, noteLength - 1 - i) / (double)FadeSamples);
                    samples[n * noteLength + i] = (short)(Math.Sin(step * i) * fade * 12000);
                }
            }
            return samples;
        }

        /// <summary>
        /// Wave bank version 46: one PCM entry per cue, in cue order.
        /// </summary>
        static void WriteWaveBank(BinaryWriter w, List<ToneCue> cues, string bankName)
        {
            List<short[]> waves = cues.ConvertAll(MakeTone);
            int metaOffset = 148, dataOffset = metaOffset + 24 * cues.Count;
            int dataLength = 0;
            foreach (short[] wave in waves)
                dataLength += (wave.Length * 2 + 3) & ~3;

            w.Write(Encoding.ASCII.GetBytes("WBND"));
            w.Write(46);
            w.Write(44);
            w.Write(52); w.Write(96);                       // bank data
            w.Write(metaOffset); w.Write(24 * cues.Count);  // entry metadata
            w.Write(0); w.Write(0);                         // seek tables
            w.Write(0); w.Write(0);                         // names
            w.Write(dataOffset); w.Write(dataLength);       // wave data

            w.Write(0u);                // flags
            w.Write((uint)cues.Count);
            WriteFixedName(w, bankName);
            w.Write(24u);               // entry size
            w.Write(0u);                // name size
            w.Write(4u);                // alignment
            w.Write(0u);                // compact format
            w.Write(0L);                // time

            const int channels = 1;
            uint format = 0u | (channels << 2) | ((uint)SampleRate << 5) | ((uint)(channels * 2) << 23) | (1u << 31);
            int offset = 0;
            foreach (short[] wave in waves)
            {
                w.Write((uint)wave.Length << 4); // duration in samples, no flags
                w.Write(format);
                w.Write(offset);
                w.Write(wave.Length * 2);
                w.Write(0);             // loop start
                w.Write(wave.Length);   // loop length
                offset += (wave.Length * 2 + 3) & ~3;
            }

            foreach (short[] wave in waves)
            {
                foreach (short sample in wave)
                    w.Write(sample);
                if (wave.Length % 2 != 0)
                    w.Write((short)0);
            }
        }

        /// <summary>
        /// Sound bank format 43: every cue is simple; its sound plays the wave of the same index.
        /// A looping cue's sound is complex, with one clip whose PlayWave event loops forever.
        /// </summary>
        static void WriteSoundBank(BinaryWriter w, List<ToneCue> cues, string bankName)
        {
            const int headerSize = 74;
            int waveBankNamesOffset = headerSize + 64;
            int cueNamesOffset = waveBankNamesOffset + 64;
            int cueNamesLength = 0;
            foreach (ToneCue cue in cues)
                cueNamesLength += cue.Name.Length + 1;
            int simpleCuesOffset = cueNamesOffset + cueNamesLength;
            int soundsOffset = simpleCuesOffset + 5 * cues.Count;

            // Sound offsets: simple sounds are 12 bytes; a complex one is 9 + 1 + 9 for its clip
            // followed by its event list of 1 + 16 bytes.
            int[] soundOffsets = new int[cues.Count];
            int position = soundsOffset;
            for (int i = 0; i < cues.Count; i++)
            {
                soundOffsets[i] = position;
                position += cues[i].Loop ? 36 : 12;
            }

            w.Write(Encoding.ASCII.GetBytes("SDBK"));
            w.Write((ushort)0);             // tool version
            w.Write((ushort)43);            // format
            w.Write((ushort)0);             // crc
            w.Write(0u); w.Write(0u);       // time
            w.Write((byte)1);               // platform
            w.Write((ushort)cues.Count);    // simple cues
            w.Write((ushort)0);             // complex cues
            w.Write((ushort)0);
            w.Write((ushort)cues.Count);    // total cues
            w.Write((byte)1);               // wave banks
            w.Write((ushort)cues.Count);    // sounds
            w.Write((ushort)cueNamesLength);
            w.Write((ushort)0);
            w.Write(simpleCuesOffset);
            w.Write(-1);                    // complex cues offset
            w.Write(cueNamesOffset);
            w.Write(-1); w.Write(-1); w.Write(-1);
            w.Write(waveBankNamesOffset);
            w.Write(-1); w.Write(-1); w.Write(-1);

            WriteFixedName(w, bankName);
            WriteFixedName(w, bankName);    // the wave bank
            foreach (ToneCue cue in cues)
                w.Write(Encoding.ASCII.GetBytes(cue.Name + "\0"));

            for (int i = 0; i < cues.Count; i++)
            {
                w.Write((byte)0);           // flags
                w.Write(soundOffsets[i]);
            }

            for (int i = 0; i < cues.Count; i++)
            {
                bool loop = cues[i].Loop;
                w.Write((byte)(loop ? 1 : 0)); // complex flag
                w.Write((ushort)0);         // category: Default
                w.Write(Volume);
                w.Write((short)0);          // pitch
                w.Write((byte)0);           // priority
                w.Write((ushort)(loop ? 36 : 12)); // entry length
                if (!loop)
                {
                    w.Write((ushort)i);     // track
                    w.Write((byte)0);       // wave bank
                    continue;
                }

                w.Write((byte)1);           // clips
                w.Write(Volume);
                w.Write(soundOffsets[i] + 19); // event list
                w.Write((ushort)0);         // filter
                w.Write((ushort)0);         // filter frequency

                w.Write((byte)1);           // events
                w.Write(1u);                // PlayWave at 0 ms
                w.Write((ushort)0);
                w.Write((byte)0);
                w.Write((byte)0);
                w.Write((ushort)i);         // track
                w.Write((byte)0);           // wave bank
                w.Write((byte)255);         // loop forever
                w.Write((ushort)0);         // pan angle
                w.Write((ushort)0);         // pan arc
            }
        }
    }
}
