/*
 * Opens files packaged with the game through MonoGame's TitleContainer, after turning backslashes
 * into forward slashes so either separator works. ReadFile copies the opened stream into memory
 * and returns its bytes. FileExist tests a path by opening and closing its stream, and it returns
 * false for a missing file or folder. File exposes both calls as instance methods.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace AndroidFileIO
{
    /// <summary>
    /// Чтение файлов, поставляемых с игрой (на Android - из assets). Пути относительно папки программы, с любым разделителем
    /// </summary>
    public static class DataHalperAndroid
    {
        public static AndroidGameActivity Activity;

        static string Normalize(string _Path)
        {
            // Only '\\' is rewritten, so "Content\\Maps\\1" becomes "Content/Maps/1"; forward
            // slashes pass through unchanged.
            return _Path.Replace('\\', '/');
        }

        public static Stream ReadFileToStream(string _Path)
        {
            return TitleContainer.OpenStream(Normalize(_Path));
        }

        public static byte[] ReadFile(string _Path)
        {
            using (Stream _Stream = ReadFileToStream(_Path))
            using (MemoryStream _Memory = new MemoryStream())
            {
                _Stream.CopyTo(_Memory);
                return _Memory.ToArray();
            }
        }

        public static bool FileExist(string _Path)
        {
            try
            {
                using (ReadFileToStream(_Path))
                {
                    return true;
                }
            }
            catch (FileNotFoundException)
            {
                // Other exceptions thrown while opening are not caught and reach the caller.
                return false;
            }
            catch (DirectoryNotFoundException)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Файлы, поставляемые с игрой
    /// </summary>
    public class File
    {
        public bool Exists(string _Path)
        {
            return DataHalperAndroid.FileExist(_Path);
        }

        public byte[] ReadAllBytes(string _Path)
        {
            return DataHalperAndroid.ReadFile(_Path);
        }
    }
}
