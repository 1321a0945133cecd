/*
 * Tests the GUI library on bare element trees. A pixel-sized root stands for the screen, and
 * children are placed by value type, unit and sibling sticking. Mouse states are fed one update at
 * a time through Mouse, which lays the tree out again before each update.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using GUI;
using Xunit;

/// <summary>The layout, click and scroll rules every screen is built on</summary>
public class GuiTests
{
    static GUIElement Screen(int _Width, int _Height)
    {
        GUIElement Root = new GUIElement();
        Root.Rectangle.Rectangle = new Rectangle(0, 0, _Width, _Height);
        return Root;
    }

    /// <summary>
    /// Passes the root's own rectangle as both UpdateRectangle arguments to lay the tree out again,
    /// then runs one 0.01 s update with the cursor at (_X, _Y) and the left button in _Left.
    /// </summary>
    static void Mouse(GUIElement _Root, int _X, int _Y, ButtonState _Left)
    {
        Rectangle r = _Root.Rec;
        _Root.UpdateRectangle(ref r, ref r);
        _Root.Update(0.01f, Play.Mouse(new Point(_X, _Y), _Left), false, true, true);
    }

    [Fact]
    public void EachValueTypeAndUnitPlacesTheElementInPixels()
    {
        GUIElement Root = Screen(1000, 500);
        GUIElement E = new GUIElement();
        E.Rectangle.Position = new Vector2(0.1f, 0.1f);
        E.Rectangle.Size = new Vector2(0.2f, 0.1f);
        Root.Add(E);
        // The default units are fractions of the parent: 0.1 of 1000 by 500 gives X 100 and Y 50,
        // and a size of 0.2 by 0.1 gives 200 by 50.
        Assert.Equal(new Rectangle(100, 50, 200, 50), E.Rec);

        // Each X follows from offset 100, width 200 and parent width 1000: BeforeStart is
        // 0-100-200, BeforeCenter 500-100-200, Center puts the middle at 500+100 so X is 600-100,
        // AfterCenter 500+100, BeforeEnd 1000-100-200 and AfterEnd 1000+100.
        var Expected = new (GUIValueTypes Type, int X)[] {
            (GUIValueTypes.BeforeStart, -300), (GUIValueTypes.AfterStart, 100), (GUIValueTypes.BeforeCenter, 200),
            (GUIValueTypes.Center, 500), (GUIValueTypes.AfterCenter, 600), (GUIValueTypes.BeforeEnd, 700), (GUIValueTypes.AfterEnd, 1100) };
        foreach (var t in Expected)
        {
            E.Rectangle.X.Type = t.Type;
            Assert.Equal(t.X, E.Rec.X);
        }
        E.Rectangle.Y.Type = GUIValueTypes.BeforeEnd;
        // The same rule holds vertically: 500-50-50 = 400.
        Assert.Equal(400, E.Rec.Y);

        E.Rectangle.X.Type = GUIValueTypes.AfterStart;
        E.Rectangle.X.Units = GUIValueUnits.Pixel;
        E.Rectangle.Width.Units = GUIValueUnits.Pixel;
        E.Rectangle.Position = new Vector2(30, 0.1f);
        E.Rectangle.Size = new Vector2(40, 0.1f);
        // Pixel units take the numbers as they are, while Y and height stay fractional and keep
        // 400 and 50.
        Assert.Equal(new Rectangle(30, 400, 40, 50), E.Rec);
    }

    [Fact]
    public void AParentsResizeAndASiblingsMoveReachTheElementsPlacedAgainstThem()
    {
        GUIElement Root = Screen(1000, 500);
        GUIElement A = new GUIElement();
        A.Rectangle.Size = new Vector2(0.5f, 0.1f);
        A.Rectangle.X.Type = GUIValueTypes.Center;
        Root.Add(A);
        GUIElement B = new GUIElement();
        B.Rectangle.Size = new Vector2(0.5f, 0.1f);
        B.Rectangle.Position = new Vector2(0, 5);
        B.Rectangle.Y.Type = GUIValueTypes.AfterEnd;
        B.Rectangle.Y.Units = GUIValueUnits.Pixel;
        B.Rectangle.StickVertical = A;
        Root.Add(B);
        // A is centred with offset 0, so its X is (1000-500)/2 = 250; B sits 5 pixels after A's
        // bottom of 50.
        Assert.Equal(new Rectangle(250, 0, 500, 50), A.Rec);
        Assert.Equal(55, B.Rec.Y);

        Root.Rectangle.Rectangle = new Rectangle(0, 0, 2000, 1000);
        A.Rectangle.Position = new Vector2(0, 0.1f);
        Assert.Equal(new Rectangle(500, 100, 1000, 100), A.Rec);
        // After the root doubles, A is 1000 by 100 at Y 100, and B follows at 100+100+5 = 205,
        // keeping X 0 from its default start.
        Assert.Equal(new Rectangle(0, 205, 1000, 100), B.Rec);

        B.Rectangle.StickVertical = null;
        A.Rectangle.Position = new Vector2(0, 0.2f);
        // Once unstuck, B stays at 205 although A now ends at 300.
        Assert.Equal(205, B.Rec.Y);
    }

    class KeyListener : GUIElement
    {
        public string Heard = "";
        public override void KaysPrassed(string _Kays) { Heard += _Kays; }
    }

    [Fact]
    public void ElementsAddedAtRuntimeAreFoundByTheirIDAndHearKeysOnlyWhileAttached()
    {
        GUI.GUI gui = Play.Start().Gui();
        GUIElement A = new GUIElement();
        KeyListener B = new KeyListener();
        gui.MainElement.Add(A);
        A.Add(new GUIElement());
        A.Add(B);
        // Lookup by full ID finds elements nested two levels below the main element.
        Assert.Same(A, gui.FindElement(A.IDFull));
        Assert.Same(B, gui.FindElement(B.IDFull));

        A.Remove(B);
        gui.SimulateKayPress("a");
        A.Add(B);
        gui.SimulateKayPress("b");
        // Only "b" arrived, because the press made while B was removed did not reach it.
        Assert.Equal("b", B.Heard);
    }

    [Fact]
    public void ACheckBoxsPageTakesItsImagesFromTheFileServer()
    {
        GUIElement Root = Screen(1000, 500);
        CheckBox C = new CheckBox();
        Root.Add(C);
        string Html = string.Concat(C.GenHTML("http://files.example/"));
        // GenHTML yields the page in pieces; joined, they must point the image at the given base
        // address.
        Assert.Contains("src=\"http://files.example/html_img/checkbox/c1.png\"", Html);
    }

    [Fact]
    public void AClickNeedsThePressAndTheReleaseOverTheElement()
    {
        GUIElement Root = Screen(1000, 500);
        GUIElement B = new GUIElement();
        B.PhysicalThis = true;
        B.Rectangle.Size = new Vector2(0.2f, 0.2f);
        Root.Add(B);
        int Clicks = 0;
        B.ClickLeftEvent += (GUIElement _E) => Clicks++;

        // Each path gives the X for idle, press and release at Y 50, against B's 200 by 100 box.
        // All three inside makes a click. Releasing outside at 500 does not, and pressing outside
        // then releasing inside does not, so there is one click in total.
        foreach (var Path in new[] { new[] { 50, 50, 50 }, new[] { 50, 50, 500 }, new[] { 500, 500, 50 } })
        {
            Mouse(Root, Path[0], 50, ButtonState.Released);
            Mouse(Root, Path[1], 50, ButtonState.Pressed);
            Mouse(Root, Path[2], 50, ButtonState.Released);
        }
        Assert.Equal(1, Clicks);
    }

    [Fact]
    public void DraggingTheScrollBarSetsItsValueAlongItsLength()
    {
        GUIElement Root = Screen(1000, 500);
        ScrollBar S = new ScrollBar();
        S.Rectangle.Position = new Vector2(0.9f, 0.2f);
        // The bar covers pixels 900 to 1000 across and 100 to 500 down, so it is 400 long.
        S.Rectangle.Size = new Vector2(0.1f, 0.8f);
        Root.Add(S);
        float Reported = -1;
        S.ValueChangeEvent += (ScrollBar _S, float _V) => Reported = _V;

        Mouse(Root, 950, 200, ButtonState.Released);
        Mouse(Root, 950, 200, ButtonState.Pressed);
        // Pressing at Y 200 gives (200-100)/400 = 0.25.
        Assert.Equal(0.25f, S.Value, 3);
        Mouse(Root, 950, 499, ButtonState.Pressed);
        // Dragging to 499 gives 399/400, which is about 1.
        Assert.Equal(1f, S.Value, 2);
        Assert.Equal(S.Value, Reported);

        Mouse(Root, 950, 400, ButtonState.Released);
        Mouse(Root, 950, 100, ButtonState.Released);
        // Moves with the button up change nothing.
        Assert.Equal(1f, S.Value, 2);

        S.Horizontal = true;
        Mouse(Root, 925, 300, ButtonState.Released);
        Mouse(Root, 925, 300, ButtonState.Pressed);
        // A horizontal bar uses X over the width: (925-900)/100 = 0.25.
        Assert.Equal(0.25f, S.Value, 3);
    }
}
