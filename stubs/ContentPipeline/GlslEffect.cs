// Stand-in for MonoGame's effect compiler (mgfxc needs Wine here): imports a .glfx file (GLSL vertex
// and pixel shader text with its technique, pass and parameter list) and packs it as an MGFX v10
// effect for OpenGL.
//
// A .glfx file: header lines "technique NAME", "pass NAME" and one parameter a line ("float A",
// "float3 Light1Direction", "float4 mask", "matrix World", "matrix Bones[16]", "texture ColorMap"),
// then a line "vertex" followed by the vertex shader, then a line "pixel" followed by the pixel
// shader. Without a vertex shader the pass keeps the one already set (SpriteBatch's, whose outputs
// are "varying vec4 vFrontColor, vTexCoord0"). Each stage gets a prelude: the uniform block with a #define per parameter (a matrix reads
// as mat4, an array as NAME(i)), "uniform sampler2D NAME" per texture (pixel stage, slots in
// order), and fixPosition() for the end of the vertex shader. Attributes are named after their
// usage, e.g. "attribute vec4 Position0;" or "attribute vec2 TextureCoordinate0;".
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using Microsoft.Xna.Framework.Graphics;

namespace Pushy3D.ContentPipeline
{
    [ContentImporter(".glfx", DisplayName = "GLSL Effect - Pushy3D", DefaultProcessor = "GlslEffectProcessor")]
    public class GlslEffectImporter : ContentImporter<EffectContent>
    {
        public override EffectContent Import(string filename, ContentImporterContext context)
        {
            return new EffectContent { EffectCode = File.ReadAllText(filename), Identity = new ContentIdentity(filename) };
        }
    }

    [ContentProcessor(DisplayName = "GLSL Effect - Pushy3D")]
    public class GlslEffectProcessor : ContentProcessor<EffectContent, CompiledEffectContent>
    {
        class Parameter
        {
            public string Type, Name;
            public int Elements, Register;
        }

        public override CompiledEffectContent Process(EffectContent input, ContentProcessorContext context)
        {
            string technique = "Technique1", pass = "Pass1";
            List<Parameter> parameters = new List<Parameter>();
            StringBuilder vertex = null, pixel = null, current = null;
            int registers = 0;
            foreach (string line in input.EffectCode.Replace("\r", "").Split('\n'))
            {
                string[] words = line.Trim().Split(new[] { ' ', '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                if (line.Trim() == "vertex")
                    current = vertex = new StringBuilder();
                else if (line.Trim() == "pixel")
                    current = pixel = new StringBuilder();
                else if (current != null)
                    current.AppendLine(line);
                else if (words.Length == 0 || words[0].StartsWith("//"))
                    continue;
                else if (words[0] == "technique")
                    technique = words[1];
                else if (words[0] == "pass")
                    pass = words[1];
                else
                {
                    Parameter p = new Parameter { Type = words[0], Name = words[1], Elements = words.Length > 2 ? int.Parse(words[2]) : 0 };
                    if (p.Type != "texture")
                    {
                        p.Register = registers;
                        registers += (p.Type == "matrix" ? 4 : 1) * Math.Max(p.Elements, 1);
                    }
                    parameters.Add(p);
                }
            }
            if (pixel == null)
                throw new InvalidContentException("A .glfx file needs a 'pixel' section.", input.Identity);

            MemoryStream stream = new MemoryStream();
            BinaryWriter w = new BinaryWriter(stream);
            // Constant buffers: one per stage, each holding every non-texture parameter.
            w.Write(registers > 0 ? 2 : 0);
            if (registers > 0)
            {
                int uniforms = 0;
                foreach (Parameter p in parameters)
                    if (p.Type != "texture")
                        uniforms++;
                foreach (string name in new[] { "vs_uniforms_vec4", "ps_uniforms_vec4" })
                {
                    w.Write(name);
                    w.Write((short)(registers * 16));
                    w.Write(uniforms);
                    for (int i = 0; i < parameters.Count; i++)
                    {
                        if (parameters[i].Type == "texture")
                            continue;
                        w.Write(i);
                        w.Write((ushort)(parameters[i].Register * 16));
                    }
                }
            }

            // Shaders: the vertex shader, if any, then the pixel shader.
            w.Write(vertex != null ? 2 : 1);
            if (vertex != null)
                WriteShader(w, true, Prelude("vs_uniforms_vec4", registers, parameters, true) + vertex, parameters, registers);
            WriteShader(w, false, Prelude("ps_uniforms_vec4", registers, parameters, false) + pixel, parameters, registers);

            w.Write(parameters.Count);
            foreach (Parameter p in parameters)
                WriteParameter(w, p.Type, p.Name, p.Elements);

            w.Write(1);
            w.Write(technique);
            w.Write(0);
            w.Write(1);
            w.Write(pass);
            w.Write(0);
            w.Write(vertex != null ? 0 : -1);
            w.Write(vertex != null ? 1 : 0);
            w.Write(false);
            w.Write(false);
            w.Write(false);
            w.Write(Encoding.ASCII.GetBytes("MGFX"));
            byte[] body = stream.ToArray();

            // GraphicsDevice caches effects by this key, so it is a hash (FNV-1a) of the body.
            uint key = 2166136261;
            foreach (byte b in body)
                key = (key ^ b) * 16777619;
            MemoryStream result = new MemoryStream();
            BinaryWriter r = new BinaryWriter(result);
            r.Write(Encoding.ASCII.GetBytes("MGFX"));
            r.Write((byte)10);
            r.Write((byte)0);
            r.Write((int)key);
            r.Write(body);
            return new CompiledEffectContent(result.ToArray());
        }

        static string Prelude(string block, int registers, List<Parameter> parameters, bool isVertex)
        {
            StringBuilder s = new StringBuilder("#version 110\n");
            if (registers > 0)
                s.AppendLine("uniform vec4 " + block + "[" + registers + "];");
            foreach (Parameter p in parameters)
            {
                if (p.Type == "texture")
                {
                    if (!isVertex)
                        s.AppendLine("uniform sampler2D " + p.Name + ";");
                    continue;
                }
                string r = block + "[" + p.Register + (p.Elements > 0 ? " + " + (p.Type == "matrix" ? 4 : 1) + " * (i)" : "");
                string value = p.Type == "matrix" ? "mat4(" + r + "], " + r + " + 1], " + r + " + 2], " + r + " + 3])"
                    : r + "]" + (p.Type == "float" ? ".x" : p.Type == "float3" ? ".xyz" : "");
                s.AppendLine("#define " + p.Name + (p.Elements > 0 ? "(i) " : " ") + value);
            }
            if (isVertex)
                s.AppendLine("uniform vec4 posFixup;\nvoid fixPosition()\n{\n    gl_Position.y *= posFixup.y;\n" +
                    "    gl_Position.xy += posFixup.zw * gl_Position.ww;\n    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;\n}");
            return s.ToString();
        }

        static void WriteShader(BinaryWriter w, bool isVertex, string code, List<Parameter> parameters, int registers)
        {
            w.Write(isVertex);
            byte[] bytes = Encoding.ASCII.GetBytes(code);
            w.Write(bytes.Length);
            w.Write(bytes);
            List<int> textures = new List<int>();
            for (int i = 0; i < parameters.Count && !isVertex; i++)
                if (parameters[i].Type == "texture")
                    textures.Add(i);
            w.Write((byte)textures.Count);
            for (int slot = 0; slot < textures.Count; slot++)
            {
                w.Write((byte)0);
                w.Write((byte)slot);
                w.Write((byte)slot);
                w.Write(false);
                w.Write(parameters[textures[slot]].Name);
                w.Write((byte)textures[slot]);
            }
            w.Write((byte)(registers > 0 ? 1 : 0));
            if (registers > 0)
                w.Write((byte)(isVertex ? 0 : 1));
            MatchCollection attributes = isVertex ? Regex.Matches(code, @"attribute\s+\w+\s+([A-Za-z]+)(\d+)\s*;") : null;
            w.Write((byte)(isVertex ? attributes.Count : 0));
            for (int i = 0; isVertex && i < attributes.Count; i++)
            {
                w.Write(attributes[i].Groups[1].Value + attributes[i].Groups[2].Value);
                w.Write((byte)(VertexElementUsage)Enum.Parse(typeof(VertexElementUsage), attributes[i].Groups[1].Value));
                w.Write(byte.Parse(attributes[i].Groups[2].Value));
                w.Write((short)0);
            }
        }

        static void WriteParameter(BinaryWriter w, string type, string name, int elements)
        {
            bool texture = type == "texture";
            w.Write((byte)(texture ? 3 : type == "matrix" ? 2 : type == "float" ? 0 : 1));
            w.Write((byte)(texture ? 7 : 3));
            w.Write(name);
            w.Write("");
            w.Write(0);
            w.Write((byte)(texture ? 0 : type == "matrix" ? 4 : 1));
            int columns = texture ? 0 : type == "float" ? 1 : type == "float3" ? 3 : 4;
            w.Write((byte)columns);
            w.Write(elements);
            for (int i = 0; i < elements; i++)
                WriteParameter(w, type, "", 0);
            w.Write(0);
            if (!texture && elements == 0)
                for (int i = 0; i < (type == "matrix" ? 16 : columns); i++)
                    w.Write(0f);
        }
    }
}
