/*
 * Checks the PlayerProfile defaults and its save and reload through profile.rgp in the test saves
 * folder. It also checks that ParamFile keeps values of several types across a save and load.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Data_Helper;
using XNA_Car_Game;
using Xunit;

public class ProfileTests
{
    [Fact]
    public void ANewPlayerStartsWithMoneyAndTheFirstCarAndTheProfileReadsBackWhatWasSaved()
    {
        // With the file deleted, a new profile holds the defaults.
        File.Delete(Path.Combine(Play.Saves, "profile.rgp"));
        PlayerProfile p = new PlayerProfile();
        Assert.Equal(1000, p.Money);
        Assert.Equal(new[] { 0 }, p.Cars);
        Assert.Empty(p.Prizes);
        Assert.Equal(0, p.TotalPrizes());
        p.Save();
        // An empty prize list reads back empty.
        Assert.Empty(new PlayerProfile().Prizes);

        p.Money = 250;
        p.Cars.Add(4);
        p.Prizes.AddRange(new[] { 3, 0, 2 });
        p.DefaultSelectCar = 4;
        p.Save();

        PlayerProfile Loaded = new PlayerProfile();
        Assert.Equal(250, Loaded.Money);
        Assert.Equal(new[] { 0, 4 }, Loaded.Cars);
        Assert.Equal(new[] { 3, 0, 2 }, Loaded.Prizes);
        // The total is 3+0+2 = 5.
        Assert.Equal(5, Loaded.TotalPrizes());
        Assert.Equal(4, Loaded.DefaultSelectCar);
    }

    [Fact]
    public void AParamFileReadsBackStructsAndValuesWithEqualsSigns()
    {
        string Path_ = Path.Combine(Play.Saves, "params.rgo");
        ParamFile p = new ParamFile();
        p.AddParam("Text", "a=b");
        p.AddParam("Color", Color.Red);
        p.AddParam("Position", new Vector3(1, 2, 3));
        // Struct values read back by type even before any save.
        Assert.Equal(new Vector3(1, 2, 3), p.GetParam("Position", typeof(Vector3)));
        p.Save(Path_);

        ParamFile Loaded = new ParamFile(Path_);
        // The value keeps its own equals sign after the reload.
        Assert.Equal("a=b", Loaded.GetParamString("Text"));
        Assert.Equal(Color.Red, Loaded.GetParam("Color", typeof(Color)));
        Assert.Equal(new Vector3(1, 2, 3), Loaded.GetParam("Position", typeof(Vector3)));
    }
}
