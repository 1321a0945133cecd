using System.IO;
using XNA_Car_Game;
using Xunit;

public class ProfileTests
{
    [Fact]
    public void ANewPlayerStartsWithMoneyAndTheFirstCarAndTheProfileReadsBackWhatWasSaved()
    {
        File.Delete(Path.Combine(Play.Saves, "profile.rgp"));
        PlayerProfile p = new PlayerProfile();
        Assert.Equal(1000, p.Money);
        Assert.Equal(new[] { 0 }, p.Cars);
        Assert.Empty(p.Prizes);
        Assert.Equal(0, p.TotalPrizes());
        p.Save();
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
        Assert.Equal(5, Loaded.TotalPrizes());
        Assert.Equal(4, Loaded.DefaultSelectCar);
    }
}
