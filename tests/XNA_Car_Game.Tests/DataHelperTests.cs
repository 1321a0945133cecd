/*
 * Checks the byte helpers: LongToByteArray matches BitConverter's byte order, Floor rounds
 * negative values down, and Crypt decrypts what it encrypted with the same key.
 */
using System;
using Data_Helper;
using Xunit;

/// <summary>The byte helpers the saved files and replays are built on</summary>
public class DataHelperTests
{
    [Fact]
    public void TheByteHelpersKeepEveryByteAndFloorRoundsDown()
    {
        byte[] B = new byte[8];
        DataHalper.LongToByteArray(B, 0x0102030405060708L, 0);
        Assert.Equal(BitConverter.GetBytes(0x0102030405060708L), B);

        Assert.Equal(-1, DataHalper.Floor(-512, 512));
        // Plain integer division would give -1 here, because it truncates toward zero.
        Assert.Equal(-2, DataHalper.Floor(-513, 512));

        byte[] Data = { 0, 200, 255, 13, 10, 128, 0 };
        Assert.Equal(Data, Crypt.Decrypt(Crypt.Encrypt(Data, "key"), "key"));
    }
}
