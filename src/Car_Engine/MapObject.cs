/*
 * Unpacks a map object from one 32-bit word read at _Start: the lowest 8 bits become T, the next
 * 12 bits Y, and the top 12 bits X.
 */
using Microsoft.Xna.Framework.Content;
using System;

namespace Car_Engine
{
public class MapObject
{
    public MapObject() { }
    public MapObject(Byte[] _Data, int _Start)
    {
        UInt32 A = BitConverter.ToUInt32(_Data, _Start);

        T = (Byte)(A % 256);
        A /= 256;
        Y = (int)(A % 4096);
        A /= 4096;
        X = (int)(A % 4096);
    }

    public int X;
    public int Y;
    public Byte T;
};
};
