/*
 * Parses a brace-delimited text block into data items and nested sections, reading line by line
 * from an XNStream, and offers lookups over the result. Each nested section is parsed recursively
 * on the same stream, so the stream position carries the parse from parent to child and back.
 * Items and sections keep their file order.
 */
using System;
using System.Collections.Generic;

namespace XNBase.Files
{
    public class XNDataFileSection
    {
        private List<XNDataItem> mDataItems = new List<XNDataItem>();
        private List<XNDataFileSection> mSections = new List<XNDataFileSection>();

        private string mName = "";
        private string mType = "";

        public XNDataFileSection()
        {

        }

        /// <summary>
        /// Parsing runs at once, and the stream must be positioned just after this section's header
        /// line.
        /// </summary>
        public XNDataFileSection(XNStream data)
        {
            LoadFromFile(data);
        }

        /// <summary>
        /// Reads and trims lines until one equals "}", which ends the section. Lines that are "{"
        /// or blank are skipped.
        /// </summary>
        public void LoadFromFile(XNStream data)
        {
            string currentLine = "";
            data.readLine(out currentLine);
            currentLine = currentLine.Trim();
            while (currentLine != "}")
            {
                if (currentLine.StartsWith("Section"))
                {
                    // The child reads its own lines up to and including its closing brace, so the
                    // readLine below resumes after it. The header words are applied afterwards:
                    // "Section Char A" gives Type "Char" and Name "A", and with only two words
                    // Name stays "".
                    XNDataFileSection section = new XNDataFileSection(data);
                    char[] splitChars = {' '};
                    string[] nameWords = currentLine.Split(splitChars, StringSplitOptions.RemoveEmptyEntries);
                    section.Type = nameWords[1].Trim();
                    if (nameWords.Length > 2)
                    {
                        section.Name = nameWords[2].Trim();
                    }
                    mSections.Add(section);
                }
                else if (currentLine == "{" || currentLine == "")
                {
                    data.readLine(out currentLine);
                    currentLine = currentLine.Trim();
                    continue;
                }
                else
                {
                    // A line that LoadFromString cannot parse still adds a default item whose
                    // fields are null.
                    XNDataItem tempItem = XNDataItem.LoadFromString(currentLine);
                    mDataItems.Add(tempItem);
                }
                data.readLine(out currentLine);
                currentLine = currentLine.Trim();

            }
        }

        /// <summary>
        /// The first match wins, and null is returned when nothing matches. Unnamed sections keep
        /// Name "", so searching for "" finds them.
        /// </summary>
        public XNDataFileSection GetSectionByName(string sectionName)
        {
            foreach (XNDataFileSection section in mSections)
            {
                if (section.Name == sectionName)
                {
                    return section;
                }
            }
            return null;
        }

        public List<XNDataFileSection> GetSectionsByType(string sectionType)
        {
            List<XNDataFileSection> returnValue = new List<XNDataFileSection>();

            foreach (XNDataFileSection section in mSections)
            {
                if (section.Type == sectionType)
                {
                    returnValue.Add(section);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// When no item matches, this returns a default XNDataItem whose Data is null, so a
        /// caller's value-type cast of Data throws.
        /// </summary>
        public XNDataItem GetDataItemByName(string dataItem)
        {
            foreach (XNDataItem item in mDataItems)
            {
                if (item.Name == dataItem)
                {
                    return item;
                }
            }
            return new XNDataItem();
        }

        public string Type
        {
            get { return mType; }
            set { mType = value; }
        }

        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        public List<XNDataItem> DataItems
        {
            get { return mDataItems; }
        }

        public List<XNDataFileSection> Sections
        {
            get { return mSections; }
        }
    }
}
