/*
 * Resolves file names against a media folder, stores named paths in a string map, and converts
 * between absolute and relative Windows-style paths that are split on backslashes.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace XNBase.Files
{
    public class XNPath
    {
        public string MediaPath
        {
            get { return mMediaPath; }
            set { mMediaPath = value; }
        }

        /// <summary>
        /// Reading a key that was never set throws KeyNotFoundException, while setting a key adds
        /// or replaces it.
        /// </summary>
        public string this[string key]
        {
            get { return mPathes[key]; }
            set { mPathes[key] = value; }
        }

        /// <summary>
        /// Tries the name as given, then MediaPath plus the name by plain concatenation, so
        /// MediaPath needs its own trailing separator. Returns "" when neither file exists.
        /// </summary>
        public string GetFilePath(string file)
        {
            if (File.Exists(file))
            {
                return file;
            }
            else if (File.Exists(mMediaPath + file))
            {
                return mMediaPath + file;
            }
            return "";
        }

        /// <summary>
        /// homePath names a file, so the result climbs one ".." for each folder after the common
        /// prefix. For example, absolute C:\a\b\c.png with home C:\a\d\s.xml share C:\a and give
        /// ..\b\c.png.
        /// </summary>
        public static string MakeRelative(string absolute, string homePath)
        {
            string homeP = Path.GetFullPath(homePath);
            string absP = Path.GetFullPath(absolute);
           
            string[] homePathNodes = homeP.Split('\\');
            string[] absolutePathNodes = absP.Split('\\');

            int i = 0;
            // The compare is case-sensitive. The last home node is the file the result is relative
            // to, so only the folders above it are compared.
            while(i < homePathNodes.Length - 1 && i < absolutePathNodes.Length && homePathNodes[i] == absolutePathNodes[i])
                ++i;

            string outputPath = "";

            for(int j = i + 1; j < homePathNodes.Length; ++j)
                outputPath += "..\\";

            for (int j = i; j < absolutePathNodes.Length; ++j)
                outputPath += absolutePathNodes[j] + "\\";

            // Drops the trailing backslash that the loop adds.
            outputPath = outputPath.Remove(outputPath.Length - 1, 1);
            return outputPath;
        }

        public static string Normalize(string path)
        {
            return path.Replace('/','\\');
        }


        private string mMediaPath = "";
        private Dictionary<string, string> mPathes = new Dictionary<string, string>();
    }
}
