/*
 * Splits a text file into sections. Each line beginning with "Section" gives a type and an
 * optional name, and an XNDataFileSection is built from the stream right after that line. Sections
 * are kept in file order and can be looked up by name or collected by type.
 */
using System;
using System.Collections.Generic;

namespace XNBase.Files
{
    public class XNDataFile
    {
        private List<XNDataFileSection> mSections = new List<XNDataFileSection>();

        public XNDataFile(string path)
        {
            XNFileStream stream = new XNFileStream(path, XNFileAccessMode.Read);
            string line = "";
            stream.readLine(out line);
            line = line.Trim();

            // Each pass reads the next line from wherever the section constructor left the stream.
            while (stream.Position <= stream.Size - 1)
            {
                if (line.StartsWith("Section"))
                {
                    XNDataFileSection section = new XNDataFileSection(stream);
                    char[] splitCodes = { ' ' };
                    // Extra spaces are dropped by RemoveEmptyEntries. Example: "Section Sprite
                    // player" gives type "Sprite" and name "player"; a line of just "Section" has
                    // no second word, so indexing it throws.
                    string[] sectionDecl = line.Split(splitCodes, StringSplitOptions.RemoveEmptyEntries);
                    section.Type = sectionDecl[1].Trim();

                    if (sectionDecl.Length > 2)
                        section.Name = sectionDecl[2].Trim();
                    mSections.Add(section);
                }

                stream.readLine(out line);
                line = line.Trim();
            }
        }

        /// <summary>
        /// Returns the first section with that name, or null.
        /// </summary>
        public XNDataFileSection GetSectionByName(string sectionName)
        {
            foreach (XNDataFileSection section in mSections)
                if (section.Name == sectionName)
                    return section;

            return null;
        }

        /// <summary>
        /// Returns a new list in file order, which is empty if no section has that type.
        /// </summary>
        public List<XNDataFileSection> GetSectionsByType(string sectionType)
        {
            List<XNDataFileSection> result = new List<XNDataFileSection>();

            foreach (XNDataFileSection section in mSections)
                if (section.Type == sectionType)
                    result.Add(section);

            return result;
        }

        public List<XNDataFileSection> Sections
        {
            get
            {
                return mSections;
            }
        }
    }
}
