/*
 * Enumerations configuring a stream: the file format (Binary is the only value), the access mode
 * (read, write or both), and the byte order for multi-byte values.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace XNBase.Files
{
    public enum XNFileMode
    {
        Binary
    }

    public enum XNFileAccessMode
    {
        Read,
        Write,
        ReadWrite
    }

    public enum ByteOrdering
    {
        BigEndian,
        LittleEndian
    }
}
