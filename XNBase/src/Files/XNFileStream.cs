using System.IO;

namespace XNBase.Files
{
    /// <summary>
    /// XNStream over a file, opened at the path as given. Read opens an existing file, Write
    /// creates or truncates one, ReadWrite opens or creates one.
    /// </summary>
    public class XNFileStream : XNStream
    {
        public XNFileStream(string path, XNFileAccessMode accessMode)
        {
            FileMode mode = FileMode.Open;
            FileAccess access = FileAccess.Read;

            if (accessMode == XNFileAccessMode.Write)
            {
                mode = FileMode.Create;
                access = FileAccess.Write;
            }
            else if (accessMode == XNFileAccessMode.ReadWrite)
            {
                mode = FileMode.OpenOrCreate;
                access = FileAccess.ReadWrite;
            }

            // Readers that never close their stream must not lock the file for later writers.
            mStream = new FileStream(path, mode, access, FileShare.ReadWrite);
        }
    }
}
