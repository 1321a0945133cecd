/*
 * Exercises the engine through a started game. It covers packaged file reads, loading every track
 * and car, a full race, a backward run without laps, camera and sound edge cases, a replay round
 * trip and the on-screen touch controls. Race sets up the shared scenario: track 1, a single car
 * with ID 3, and a new RaceManager. The race tests then finish that race with DriveToFinish before
 * they check the recorded state.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using AndroidFileIO;
using Car_Engine;
using XNA_Car_Game;
using Xunit;

/// <summary>The engine: its packaged data, its tracks and cars, a race and its replay, the on-screen controls</summary>
public class EngineTests
{
    const string Replay = "Replays\\MainMenu\\Map=1 (W,H)=2,300 Car 3 Time=132,14060.rep";

    [Fact]
    public void PackagedFilesReadWithEitherSeparator()
    {
        // The packaged path uses backslashes, and the same bytes must come back with forward
        // slashes, because DataHalperAndroid normalizes the separator.
        byte[] Back = DataHalperAndroid.ReadFile(Replay);
        Assert.NotEmpty(Back);
        Assert.Equal(Back, DataHalperAndroid.ReadFile(Replay.Replace('\\', '/')));
        Assert.True(new File().Exists("Content\\Maps\\1\\Checkpoints"));
        // Missing files must report false instead of throwing, with either separator.
        Assert.False(DataHalperAndroid.FileExist("Replays\\Challenges\\0\\1.rep"));
        Assert.False(DataHalperAndroid.FileExist("Content/Maps/9/Checkpoints"));
    }

    [Fact]
    public void EveryTrackAndCarLoads()
    {
        EngineMain e = Play.Start().Engine();
        for (int t = 0; t < e.Tracks.Count; t++)
        {
            e.LoadTrack(t, 1, 1);
            // Every track must have 10 checkpoints, each lying on a road material.
            Assert.Equal(10, e.Track.Checkpoints.Count);
            foreach (Checkpoint c in e.Track.Checkpoints)
                Assert.True(TrackMaterialHelper.IsRoad((TrackMaterials)e.Track.GetMaterial(c.Pos)));
        }
        // the right edge of the map lies flat as the bottom edge does, not on the next row's heights
        VertexPositionNormalTexture[,][] V = e.TrackContent.TrackVertex.Vertexs;
        // The two sides swap both the block indices and the two terms of x + 65 * y, so each
        // vertex is compared with its mirror across the diagonal.
        Assert.Equal(V[3, 7][10 + 65 * 64].Position.Z, V[7, 3][64 + 65 * 10].Position.Z);
        Assert.Equal(V[3, 7][10 + 65 * 64].Normal, V[7, 3][64 + 65 * 10].Normal);

        for (int c = 0; c < e.Cars.Count; c++)
        {
            Car Car = e.Cars.GetCar(c);
            Assert.Equal(c, Car.CarID);
            Assert.Equal(4, Car.Physics.Wheels.Count);
            Assert.Equal(2, Car.Physics.SteeringWheels.Count);
            Assert.True(Car.Physics.M > 0 && Car.Physics.EnginePower > 0);
        }

        Car Saved = e.Cars.GetCar(3);
        // A value is set just before saving, so the assertion shows that Load takes it from the
        // saved data.
        Saved.Physics.AirResistance = 0.3f;
        // Both constructor arguments are null, so Load must work without them.
        Car Loaded = new Car(null, null);
        Loaded.Load(Saved.Save());
        Assert.Equal(0.3f, Loaded.Physics.AirResistance);
        Assert.Equal(4, Loaded.Physics.WheelsCount);
        Assert.Equal(2, Loaded.Physics.SteeringWheels.Count);
    }

    [Fact]
    public void ATrackFolderWithoutItsMaterialMapIsReportedMissing()
    {
        EngineMain e = Play.Start().Engine();
        string Maps = System.IO.Path.Combine(AppContext.BaseDirectory, "Content", "Maps");
        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Maps, "NoMaterial"));
        foreach (string f in new[] { "Checkpoints", "HeightMap512" })
            System.IO.File.Copy(System.IO.Path.Combine(Maps, "1", f), System.IO.Path.Combine(Maps, "NoMaterial", f), true);

        // Only Checkpoints and HeightMap512 are copied, so the Track constructor must report the
        // missing material map as FileNotFoundException.
        Assert.Throws<System.IO.FileNotFoundException>(() => new Track("Content/Maps/NoMaterial", e.GraphicsDevice, new SpriteBatch(e.GraphicsDevice), e.Options, e.Content, e.TrackContent));
    }

    static Car Race(EngineMain e)
    {
        e.LoadTrack(1, 2, 2);
        e.RemoveAllCars();
        e.LookAtCar = e.LoadCar(3);
        e.RaceManager = new RaceManager(e.LookAtCar, 1, true, e);
        return e.LookAtCar;
    }

    [Fact]
    public void ACarDrivenThroughTheCheckpointsEndsTheRace()
    {
        Game1 g = Play.Start();
        EngineMain e = g.Engine();
        Car Car = Race(e);
        int Ends = 0;
        e.RaceManager.RaceEnd += () => Ends++;
        g.DriveToFinish(true);

        Assert.Equal(1, Ends);
        Assert.Equal(2, Car.State.Lap);
        Assert.Equal(11, Car.State.CheckpointsTimes.Count);
        // The checkpoint times must also be in ascending order.
        Assert.Equal(Car.State.CheckpointsTimes.OrderBy(t => t), Car.State.CheckpointsTimes);
    }

    [Fact]
    public void ARaceWithoutLapsDrivenBackwardsGoesOnPastTheFirstCheckpoint()
    {
        EngineMain e = Play.Start().Engine();
        Car Car = Race(e);
        CarRaceState State = new CarRaceState() { NoLaps = true, TrackForward = false };
        Checkpoint First = e.Track.Checkpoints[0];
        Vector3 Before = new Vector3(First.Pos + First.Direction, 0), After = new Vector3(First.Pos - First.Direction, 0);

        // The first update moves from Pos + Direction to Pos - Direction, crossing the first
        // checkpoint against its direction. The second update stays in place and must not record
        // another time.
        State.Update(Car, Before, After, e.Track, 0.01f);
        State.Update(Car, After, After, e.Track, 0.01f);
        // Going backward from checkpoint 0 wraps to the last index, 9 on a 10-checkpoint track.
        Assert.Equal(e.Track.Checkpoints.Count - 1, State.Checkpoint);
        Assert.Single(State.CheckpointsTimes);
    }

    [Fact]
    public void AStandingOrReversingCarKeepsTheHoodCameraAndTheEngineSoundInRange()
    {
        EngineMain e = Play.Start().Engine();
        Car Car = Race(e);
        e.Camera.Mod = CameraMod.Race;
        e.Camera.RaceMod = RaceCameraMod.Hood;
        // With zero acceleration the hood camera must still produce a position that is not NaN.
        Car.Physics.Acc = Vector3.Zero;
        e.Camera.Update();
        Assert.False(float.IsNaN(e.Camera.CameraPos.X));

        e.CarSound.Enable = true;
        // A negative egas must still leave the engine volume within 0..1.
        Car.Physics.egas = -1;
        e.CarSound.Update(Car);
        Assert.InRange(e.CarSound.CarEngineSound.Volume, 0f, 1f);
    }

    [Fact]
    public void ASavedRaceLoadsBackAsAReplayCar()
    {
        Game1 g = Play.Start();
        EngineMain e = g.Engine();
        Car Car = Race(e);
        g.DriveToFinish(true);
        byte[] Saved = Car.State.SaveRace();

        // The priority is set to Normal first, so the next assertion shows that LoadCarFromReplay
        // leaves it there.
        Thread.CurrentThread.Priority = ThreadPriority.Normal;
        Car Replay = e.LoadCarFromReplay(Saved);
        Assert.Equal(ThreadPriority.Normal, Thread.CurrentThread.Priority);
        Assert.Equal(3, Replay.CarID);
        Assert.True(Replay.FromReplay);
        Assert.Equal(Car.State.PlayerName, Replay.State.PlayerName);
        Assert.Equal(Car.State.RaceTime, Replay.State.RaceTime);
        Assert.Equal(Car.State.ReplayStateCount, Replay.State.ReplayStateCount);
        // The last recorded car state must match, compared by position.
        Assert.Equal(Car.State.CarStates[Car.State.ReplayStateCount - 1].Position, Replay.State.CarStates[Replay.State.ReplayStateCount - 1].Position);

        // After one byte of the saved data is overwritten, LoadCarFromReplay must return null
        // instead of a car.
        Saved[4 + 2 * 2] = (byte)'1';
        Assert.Null(e.LoadCarFromReplay(Saved));
    }

    [Fact]
    public void OnScreenControlsGiveGasAndSteer()
    {
        Game1 g = Play.Start();
        Car Car = Race(g.Engine());
        // The control rectangles are read by field name through Play.Get.
        Rectangle Gas = Play.Get<Rectangle>(g.Controls, "GasRec");
        Rectangle Left = Play.Get<Rectangle>(g.Controls, "TornLeftRec");
        Rectangle Brake = Play.Get<Rectangle>(g.Controls, "BrakeRec");
        g.Controls.Update(Car, new TouchCollection(new[] { new TouchLocation(1, TouchLocationState.Moved, Brake.Center.ToVector2()) }));
        Assert.True(Car.Physics.Brake > 0);
        g.Controls.Update(Car, new TouchCollection(new[] {
            new TouchLocation(1, TouchLocationState.Moved, new Vector2(Gas.Center.X, Gas.Y + 1)),
            new TouchLocation(2, TouchLocationState.Moved, Left.Center.ToVector2()) }));

        Assert.True(Car.Physics.Gas > 0);
        // A touch on the left control must push wa above 127, and once the brake touch is gone,
        // Brake and HandBrake must both be 0.
        Assert.True(Car.Physics.wa > 127);
        Assert.Equal(0, Car.Physics.HandBrake);
        Assert.Equal(0, Car.Physics.Brake);
    }
}
