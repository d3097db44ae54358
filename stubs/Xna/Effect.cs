// Stand-in for XNA Game Studio 3.1, written for this project: effects as the effect framework
// presents them, read from the HLSL source of an .fx file. No shader runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// A global that the effect file declares; it keeps the value last set.
    /// </summary>
    public class EffectParameter
    {
        private readonly string mName;
        private object mValue;

        internal EffectParameter(string name, object value)
        {
            mName = name;
            mValue = value;
        }

        internal string Name
        {
            get { return mName; }
        }

        internal object Value
        {
            get { return mValue; }
        }

        public void SetValue(float value) { mValue = value; }
        public void SetValue(Vector2 value) { mValue = value; }
        public void SetValue(Vector4 value) { mValue = value; }
        public void SetValue(Matrix value) { mValue = value; }
        public void SetValue(Texture value) { mValue = value; }

        /// <summary>
        /// Every parameter starts as null here and the file's initial value is never read, so this
        /// and the other value-type getters throw before any SetValue, while XNA returns the value
        /// the effect file declares, or zero.
        /// </summary>
        public float GetValueSingle() { return (float)mValue; }
        public Vector2 GetValueVector2() { return (Vector2)mValue; }
        public Vector4 GetValueVector4() { return (Vector4)mValue; }
        public Matrix GetValueMatrix() { return (Matrix)mValue; }
        public Texture2D GetValueTexture2D() { return (Texture2D)mValue; }
    }

    public class EffectParameterCollection
    {
        private readonly Dictionary<string, EffectParameter> mParameters = new Dictionary<string, EffectParameter>();

        internal void Add(EffectParameter parameter)
        {
            mParameters[parameter.Name] = parameter;
        }

        internal IEnumerable<EffectParameter> All
        {
            get { return mParameters.Values; }
        }

        /// <summary>
        /// Null for a name that the effect does not declare.
        /// </summary>
        public EffectParameter this[string name]
        {
            get
            {
                EffectParameter parameter;
                return mParameters.TryGetValue(name, out parameter) ? parameter : null;
            }
        }
    }

    public class EffectPass
    {
        internal EffectPass()
        {
        }

        /// <summary>
        /// Applies nothing, so the device's render state stays as it was, while in XNA Begin sets
        /// the shaders and states that the pass declares.
        /// </summary>
        public void Begin()
        {
        }

        public void End()
        {
        }
    }

    public class EffectPassCollection
    {
        private readonly List<EffectPass> mPasses = new List<EffectPass>();

        internal void Add(EffectPass pass)
        {
            mPasses.Add(pass);
        }

        public int Count
        {
            get { return mPasses.Count; }
        }

        public EffectPass this[int index]
        {
            get { return mPasses[index]; }
        }
    }

    public class EffectTechnique
    {
        private readonly EffectPassCollection mPasses = new EffectPassCollection();

        internal EffectTechnique()
        {
        }

        public EffectPassCollection Passes
        {
            get { return mPasses; }
        }
    }

    /// <summary>
    /// Parameters are the globals declared at file scope (after #include lines are resolved),
    /// except static ones; the current technique is the file's first technique, with the passes
    /// it declares.
    /// </summary>
    public class Effect
    {
        private readonly EffectParameterCollection mParameters = new EffectParameterCollection();
        private EffectTechnique mCurrentTechnique;

        internal Effect(string fileName)
        {
            string source = Regex.Replace(ReadSource(fileName), @"//[^\n]*|/\*.*?\*/", " ", RegexOptions.Singleline);
            StringBuilder statement = new StringBuilder();
            int depth = 0;
            int blockStart = 0;
            string blockHead = "";

            for (int i = 0; i < source.Length; i++)
            {
                char c = source[i];
                if (c == '{')
                {
                    if (depth++ == 0)
                    {
                        blockHead = statement.ToString().Trim();
                        statement.Clear();
                        blockStart = i + 1;
                    }
                }
                else if (c == '}')
                {
                    if (--depth == 0)
                        ReadBlock(blockHead, source.Substring(blockStart, i - blockStart));
                }
                else if (depth == 0 && c == ';')
                {
                    Declare(statement.ToString());
                    statement.Clear();
                }
                else if (depth == 0)
                {
                    statement.Append(c);
                }
            }
        }

        protected Effect(GraphicsDevice graphicsDevice, Effect cloneSource)
        {
            foreach (EffectParameter parameter in cloneSource.mParameters.All)
                mParameters.Add(new EffectParameter(parameter.Name, parameter.Value));
            // Techniques and passes hold no state, so the clone shares them.
            mCurrentTechnique = cloneSource.mCurrentTechnique;
        }

        public EffectParameterCollection Parameters
        {
            get { return mParameters; }
        }

        public EffectTechnique CurrentTechnique
        {
            get { return mCurrentTechnique; }
        }

        public void Begin()
        {
        }

        public void End()
        {
        }

        private static string ReadSource(string fileName)
        {
            string directory = Path.GetDirectoryName(fileName);
            return Regex.Replace(File.ReadAllText(fileName), "^[ \t]*#include[ \t]*\"([^\"]+)\"",
                include => ReadSource(Path.Combine(directory, include.Groups[1].Value)), RegexOptions.Multiline);
        }

        /// <summary>
        /// A technique names its passes; a block with '=' in its head is a sampler_state
        /// initialiser of a global; functions and structs declare nothing.
        /// </summary>
        private void ReadBlock(string head, string body)
        {
            if (head.StartsWith("technique"))
            {
                if (mCurrentTechnique != null)
                    return;
                mCurrentTechnique = new EffectTechnique();
                foreach (Match pass in Regex.Matches(body, @"\bpass\s+\w+\s*\{"))
                    mCurrentTechnique.Passes.Add(new EffectPass());
            }
            else if (head.Contains("="))
            {
                Declare(head);
            }
        }

        private void Declare(string declaration)
        {
            string[] words = declaration.Split('=', ':', '[')[0].Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length < 2 || Array.IndexOf(words, "static") >= 0 || words[0] == "struct" || words[0] == "typedef")
                return;
            mParameters.Add(new EffectParameter(words[words.Length - 1], null));
        }
    }
}
