/*
 * Works out where GUI elements sit and how big they are in global pixels, caches the results, and
 * raises events when a cached value moves by more than a set tolerance. GUIPosition combines its
 * own offset X/Y, the anchors XCenter/YCenter (scaled by the element's own GUISize) and
 * XCenterParent/YCenterParent (scaled by the parent's size), then adds the parent's global pixel
 * position found by recursion. Changes spread down the tree through events: a changed input value
 * or a parent's PositionPixelsX/YUpdateEvent triggers a recalculation, and a real change raises
 * this object's own events, which its children listen to. GUISize turns Width and Height into a
 * cached pixel size in the same way. Until SetParent/SetParentX/SetParentY is called, the position
 * is not offset by any parent.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GUI{
/*Позиция элемента задается относительно родителя*/
public class GUIPosition {
    /// <summary>
    /// Only a real change triggers a recalculation. The sign multiplies the offset X in
    /// CalcGlobalPixelsPositionX, so -1 makes a positive X move the element left instead of right.
    /// </summary>
    public float XDir {
        get {
            return XDir_;
        }
        set {
            if (XDir_ != value) {
                XDir_ = value;
                RecalcPixelPositionX();
            }
        }
    }
    /// <summary>
    /// Same as XDir for the vertical axis: 1 grows downward and -1 grows upward.
    /// </summary>
    public float YDir {
        get {
            return YDir_;
        }
        set {
            if (YDir_ != value) {
                YDir_ = value;
                RecalcPixelPositionY();
            }
        }
    }

   

    /// <summary>
    /// These properties are write-only. Setting one applies a preset of direction and anchors
    /// through SetXType/SetYType, and afterwards only those three values hold the state, so the
    /// preset cannot be read back.
    /// </summary>
    public GUIValueTypes XType {
        set {
            SetXType(value);
        }
    }
    public GUIValueTypes YType {
        set {
            SetYType(value);
        }
    }

    /*Отностиелное положение x. 0 - левый край родителя. 1 - правый край родителя */
    public GUIValue2 X = new GUIValue2(0, GUIValueUnits.Percent);
    /*Отностиелное положение Y. 0 - верхний край родителя. 1 - нижний край родителя */
    public GUIValue2 Y = new GUIValue2(0, GUIValueUnits.Percent);

    /*направление роста Х. 1 - направо*/
    private float XDir_ = 1;//x = 0 - левый край, 1-правый край
    /*направление роста Y. 1 - вниз*/
    private float YDir_ = 1;//y = 0 - верхний край, 1-нижний край

    /*Нужно для того, чтобы, например, выровнять текст по левому или правому краю. По умолчанию значение по оси Х равно 0*/
    public GUIValue2 XCenter = new GUIValue2(0, GUIValueUnits.Percent);

    /*Нужно для того, чтобы, например, выровнять текст по верхнему или нижнему краю. По умолчанию значение по оси У равно 0*/
    public GUIValue2 YCenter = new GUIValue2(0, GUIValueUnits.Percent);

    /*переменные, нужные для того, чтобы выводить элемент внутри родительских элементов*/
    public GUIValue2 XCenterParent = new GUIValue2(0, GUIValueUnits.Percent);
    /*переменные, нужные для того, чтобы выводить элемент внутри родительских элементов*/
    public GUIValue2 YCenterParent = new GUIValue2(0, GUIValueUnits.Percent);

    /// <summary>
    /// Tolerance in pixels. A recomputed coordinate within this distance of the cached one is not
    /// stored and raises no events, so tiny float changes do not spread to children.
    /// </summary>
    public float PositionPixelsAccuracy = 0.1f;
    /// <summary>
    /// Cached global position, starting at (0,0), so a first result within 0.1 of zero stays zero
    /// and fires nothing.
    /// </summary>
    private Vector2 PositionPixels_;
    public Vector2 PositionPixels {
        get {
            return PositionPixels_;
        }
    }

    /// <summary>
    /// The X event fires from X recalculation, the Y event from Y recalculation, and the general
    /// event from either. SetParentX/SetParentY subscribe a child to its parent's X/Y events.
    /// </summary>
    public event EventHandler PositionPixelsXUpdateEvent;
    public event EventHandler PositionPixelsYUpdateEvent;
    public event EventHandler PositionPixelsUpdateEvent;

    /*Нужно для подсчетов между родствеными размерами, если поставается NULL, то пересборка будет делаться глобально */
    private GUISize Size;

    /*Нужно для подсчетов между родствеными размерами, если поставается NULL, то пересборка будет делаться глобально */
    private GUIElement XParent = null;
    /*Нужно для подсчетов между родствеными размерами, если поставается NULL, то пересборка будет делаться глобально */
    private GUIElement YParent = null;
    /// <summary>
    /// Without a parent, XCenter/YCenter are scaled by the element's own width and height (0.5
    /// percent means half the element's own size). Every input value is subscribed, but the global
    /// position gets no parent offset until a parent is set.
    /// </summary>
    public GUIPosition(GUISize _Size) {
        Size = _Size;

        this.XCenter.SetParent(this.Size.Width);
        this.YCenter.SetParent(this.Size.Height);

        this.X.UpdateEvent += RecalcPixelPositionX;
        this.Size.Width.UpdateEvent += RecalcPixelPositionX;
        this.XCenter.UpdateEvent += RecalcPixelPositionX;
        this.XCenterParent.UpdateEvent += RecalcPixelPositionX;

        this.Y.UpdateEvent += RecalcPixelPositionY;
        this.Size.Height.UpdateEvent += RecalcPixelPositionY;
        this.YCenter.UpdateEvent += RecalcPixelPositionY;
        this.YCenterParent.UpdateEvent += RecalcPixelPositionY;

    }
    /// <summary>
    /// Same wiring as the other constructor, with the parent attached last, once all the
    /// subscriptions exist.
    /// </summary>
    public GUIPosition(GUISize _Size, GUIElement _Parent) {
        Size = _Size;

        this.XCenter.SetParent(this.Size.Width);
        this.YCenter.SetParent(this.Size.Height);

        this.X.UpdateEvent += RecalcPixelPositionX;
        this.Size.Width.UpdateEvent += RecalcPixelPositionX;
        this.XCenter.UpdateEvent += RecalcPixelPositionX;
        this.XCenterParent.UpdateEvent += RecalcPixelPositionX;

        this.Y.UpdateEvent += RecalcPixelPositionY;
        this.Size.Height.UpdateEvent += RecalcPixelPositionY;
        this.YCenter.UpdateEvent += RecalcPixelPositionY;
        this.YCenterParent.UpdateEvent += RecalcPixelPositionY;

        SetParent(_Parent);
    }
   
    /*установить положение элемента */
    private void SetXType(GUIValueTypes _Type) {

        // Example with parent width 200, own width 50 and an X worth 10 pixels. Center gives 10 +
        // parentX + 100 - 25, so a zero offset centers the element. BeforeEnd gives -10 + parentX
        // + 200 - 50, which puts the right edge 10 px inside the parent's right edge. A value not
        // listed changes nothing.
        switch (_Type) {
            case GUIValueTypes.BeforeStart://левым по левой границе родителя
                this.XDir = -1;
                this.XCenterParent.SetValue(0, GUIValueUnits.Percent);
                this.XCenter.SetValue(1, GUIValueUnits.Percent);

                break;
            case GUIValueTypes.AfterStart: //правым по левой границе родителя
                this.XDir = 1;
                this.XCenterParent.SetValue(0, GUIValueUnits.Percent);
                this.XCenter.SetValue(0, GUIValueUnits.Percent);
                break;
            case GUIValueTypes.BeforeCenter: // левым по центру родителя         
                this.XDir = -1;
                this.XCenterParent.SetValue(0.5f, GUIValueUnits.Percent);
                this.XCenter.SetValue(1, GUIValueUnits.Percent);
                break;
            case GUIValueTypes.Center: // центр по центру родителя
                this.XDir = 1;
                this.XCenterParent.SetValue(0.5f, GUIValueUnits.Percent);
                this.XCenter.SetValue(0.5f, GUIValueUnits.Percent);
                break;
            case GUIValueTypes.AfterCenter: // правым по центру родителя
                this.XDir = 1;
                this.XCenterParent.SetValue(0.5f, GUIValueUnits.Percent);
                this.XCenter.SetValue(0f, GUIValueUnits.Percent);
                break;
            case GUIValueTypes.BeforeEnd: // левым по правой границе родителя
                this.XDir = -1;
                this.XCenterParent.SetValue(1, GUIValueUnits.Percent);
                this.XCenter.SetValue(1, GUIValueUnits.Percent);
                break;
            case GUIValueTypes.AfterEnd: // правым по правой границе родителя
                this.XDir = 1;
                this.XCenterParent.SetValue(1, GUIValueUnits.Percent);
                this.XCenter.SetValue(0, GUIValueUnits.Percent);
                break;
        }
    }
    /// <summary>
    /// Mirrors SetXType for the vertical axis, where Start is the parent's top edge and End is its
    /// bottom edge.
    /// </summary>
    private void SetYType(GUIValueTypes _Type) {

        switch (_Type) {
            case GUIValueTypes.BeforeStart://левым по левой границе родителя
                this.YDir = -1;
                this.YCenterParent.SetValue(0, GUIValueUnits.Percent);
                this.YCenter.SetValue(1, GUIValueUnits.Percent);
                break;
            case GUIValueTypes.AfterStart: //правым по левой границе родителя
                this.YDir = 1;
                this.YCenterParent.SetValue(0, GUIValueUnits.Percent);
                this.YCenter.SetValue(0, GUIValueUnits.Percent);
                break;
            case GUIValueTypes.BeforeCenter: // левым по центру родителя         
                this.YDir = -1;
                this.YCenterParent.SetValue(0.5f, GUIValueUnits.Percent);
                this.YCenter.SetValue(1, GUIValueUnits.Percent);
                break;
            case GUIValueTypes.Center: // центр по центру родителя
                this.YDir = 1;
                this.YCenterParent.SetValue(0.5f, GUIValueUnits.Percent);
                this.YCenter.SetValue(0.5f, GUIValueUnits.Percent);
                break;
            case GUIValueTypes.AfterCenter: // правым по центру родителя
                this.YDir = 1;
                this.YCenterParent.SetValue(0.5f, GUIValueUnits.Percent);
                this.YCenter.SetValue(0f, GUIValueUnits.Percent);
                break;
            case GUIValueTypes.BeforeEnd: // левым по правой границе родителя
                this.YDir = -1;
                this.YCenterParent.SetValue(1, GUIValueUnits.Percent);
                this.YCenter.SetValue(1, GUIValueUnits.Percent);
                break;
            case GUIValueTypes.AfterEnd: // правым по правой границе родителя
                this.YDir = 1;
                this.YCenterParent.SetValue(1, GUIValueUnits.Percent);
                this.YCenter.SetValue(0, GUIValueUnits.Percent);
                break;
        }
    }
    //установить родителя, если родитель NULL
    public void SetParentIfNull(GUIElement _Parent) {
        // Only an axis with no parent is attached, so an axis already bound to another element
        // keeps that element.
        if (XParent == null) {
            SetParentX(_Parent);
        }
        if (YParent == null) {
            SetParentY(_Parent);
        }
    }
    //установить родителя
    public void SetParent(GUIElement _Parent) {
        SetParentX(_Parent);
        SetParentY(_Parent);
    }
    /*установить родителя для х позиции*/
    public void SetParentX(GUIElement _Parent) {
        // Returning early keeps the handler from being added twice to the same parent's event.
        if (XParent == _Parent) {
            return;
        }

        // The old parent is unsubscribed so its moves no longer recalculate this element.
        if (XParent != null) {
            XParent.Rectangle.GPos.PositionPixelsXUpdateEvent -= RecalcPixelPositionX;
        }
        XParent = _Parent;
        // Passing null detaches the axis. X and XCenterParent are not rebound here, and the global
        // position stops adding a parent offset.
        if (XParent == null) {
            return;
        }
        // The parent's X moves now recalculate this element and, through this element's events,
        // its children too.
        XParent.Rectangle.GPos.PositionPixelsXUpdateEvent += RecalcPixelPositionX;

        // Percent values of X and XCenterParent become fractions of the parent's width, while
        // XCenter stays tied to the element's own width.
        X.SetParent(_Parent.Rectangle.GSize.Width);
        XCenterParent.SetParent(_Parent.Rectangle.GSize.Width);
    }
    /*установить родителя для у позиции*/
    public void SetParentY(GUIElement _Parent) {
        // Mirrors SetParentX, using the parent's height and its Y event.
        if (YParent == _Parent) {
            return;
        }
        if (YParent != null) {
            YParent.Rectangle.GPos.PositionPixelsYUpdateEvent -= RecalcPixelPositionY;
        }

        YParent = _Parent;
        if (YParent == null) {
            return;
        }
        YParent.Rectangle.GPos.PositionPixelsYUpdateEvent += RecalcPixelPositionY;

        Y.SetParent(_Parent.Rectangle.GSize.Height);
        YCenterParent.SetParent(_Parent.Rectangle.GSize.Height);

    }

    /// <summary>
    /// Reads and writes X/Y in their MainUnits, not in pixels. Writes go through SetValue, so the
    /// UpdateEvent subscribers recalculate the pixel position.
    /// </summary>
    public Vector2 Position {
        get {
            return new Vector2(X.GetValue(X.MainUnits), Y.GetValue(Y.MainUnits));
        }
        set {
            X.SetValue(value.X,X.MainUnits);
            Y.SetValue(value.Y,Y.MainUnits);
        }
    }
    /// <summary>
    /// These adapters match the EventHandler signature so the recalculation methods can be attached
    /// to UpdateEvent and to the parents' events.
    /// </summary>
    private void RecalcPixelPositionX(Object _O, EventArgs _E) {
        RecalcPixelPositionX();
    }
    private void RecalcPixelPositionY(Object _O, EventArgs _E) {
        RecalcPixelPositionY();
    }
    private void RecalcPixelPosition(Object _O, EventArgs _E) {
        RecalcPixelPosition();
    }
   

    /// <summary>
    /// The whole parent chain up to the root is recomputed on each call, because
    /// CalcGlobalPixelsPositionX recurses, and the result is then compared with the cache.
    /// </summary>
    private void RecalcPixelPositionX() {
        float NewPos = CalcGlobalPixelsPositionX();


        // Example: with accuracy 0.1 and a cached value of 100, a new value of 100.05 is dropped;
        // 100.2 is stored and both events fire.
        if (Math.Abs(PositionPixels_.X - NewPos) > PositionPixelsAccuracy) {
            this.PositionPixels_.X = NewPos;
            if (PositionPixelsXUpdateEvent != null) {
                PositionPixelsXUpdateEvent(this, null);
            }
            if (PositionPixelsUpdateEvent != null) {
                PositionPixelsUpdateEvent(this, null);
            }
        }

    }
    private void RecalcPixelPositionY() {
        float NewPos = CalcGlobalPixelsPositionY();


        if (Math.Abs(PositionPixels_.Y - NewPos) > PositionPixelsAccuracy) {
            this.PositionPixels_.Y = NewPos;
            if (PositionPixelsYUpdateEvent != null) {
                PositionPixelsYUpdateEvent(this, null);
            }
            if (PositionPixelsUpdateEvent != null) {
                PositionPixelsUpdateEvent(this, null);
            }
        }
    }
    /// <summary>
    /// Both axes are handled at once. If either axis moves past the tolerance, both values are
    /// stored and all three events fire, including the event for the axis that did not change.
    /// </summary>
    private void RecalcPixelPosition() {
        Vector2 NewPos = CalcGlobalPixelsPosition();

        if (Math.Abs(PositionPixels_.X - NewPos.X) > PositionPixelsAccuracy || Math.Abs(PositionPixels_.Y - NewPos.Y) > PositionPixelsAccuracy) {
            PositionPixels_ = NewPos;
            if(PositionPixelsXUpdateEvent != null){
                PositionPixelsXUpdateEvent(this,null);
            }
            if(PositionPixelsYUpdateEvent != null){
                PositionPixelsYUpdateEvent(this,null);
            }
            if (PositionPixelsUpdateEvent != null) {
                PositionPixelsUpdateEvent(this, null);
            }
        }
    }
    /*расчет глобального положения по Х после обновлениия  */
    public float CalcGlobalPixelsPositionX() {
        // Global X = offset * XDir + parent global X + anchor on the parent - anchor on the
        // element itself, all in pixels.
        float GPosX = X.GetValue(GUIValueUnits.Pixel);

        // With no parent the origin is 0; otherwise the parent's global X is computed afresh
        // through recursion rather than read from its cache.
        float PositionX = XParent == null?0: XParent.Rectangle.GPos.CalcGlobalPixelsPositionX();

        float CenterParentX = XCenterParent.GetValue(GUIValueUnits.Pixel);
        float CenterX = XCenter.GetValue(GUIValueUnits.Pixel);
        GPosX = GPosX * XDir + PositionX + CenterParentX - CenterX;
        return GPosX;
    }
    /*расчет глобального положения по Y после обновления */
    public float CalcGlobalPixelsPositionY() {
        float GPosY = Y.GetValue(GUIValueUnits.Pixel);

        float PositionY = YParent == null?0: YParent.Rectangle.GPos.CalcGlobalPixelsPositionY();

        float CenterParentY = YCenterParent.GetValue(GUIValueUnits.Pixel);

        float CenterY = YCenter.GetValue(GUIValueUnits.Pixel);
        GPosY = GPosY * YDir + PositionY + CenterParentY - CenterY;
        return GPosY;
    }

    public Vector2 CalcGlobalPixelsPosition() {
        return new Vector2(CalcGlobalPixelsPositionX(), CalcGlobalPixelsPositionY());
    }
}
/// <summary>
/// Converts Width/Height to pixels and caches them, raising events on changes larger than
/// SizePixelsAccuracy.
/// </summary>
public class GUISize {
    public Vector2 SizePixels {
        get {
            return SizePixels_;
        }
    }
    /// <summary>
    /// Both dimensions start with the value 1 in GUIValue2's default units.
    /// </summary>
    public GUIValue2 Width = new GUIValue2(1);
    public GUIValue2 Height = new GUIValue2(1);

    /// <summary>
    /// This tolerance is looser than GUIPosition's 0.1: size changes of 0.3 px or less are ignored.
    /// </summary>
    public float SizePixelsAccuracy = 0.3f;
    private Vector2 SizePixels_;

    public event EventHandler SizePixelsWidthUpdateEvent;
    public event EventHandler SizePixelsHeightUpdateEvent;
    public event EventHandler SizePixelsUpdateEvent;
    public GUISize() {
        Width.UpdateEvent += RecalcPixelSizeX;
        Height.UpdateEvent += RecalcPixelSizeY;
    }

    /// <summary>
    /// Uses the parameterless GetValue/SetValue rather than pixels. GUI.Update sets the root
    /// element's Size to its Width/Height here on every frame.
    /// </summary>
    public Vector2 Size {
        get {
            return new Vector2(Width.GetValue(), Height.GetValue());
        }
        set {
            Width.SetValue(value.X);
            Height.SetValue(value.Y);
        }
    }
    //установить родителя, если родитель NULL
    public void SetParentIfNull(GUIElement _E) {
        // Only a dimension with no parent value is bound. A null _E throws a
        // NullReferenceException on the member access.
        if (Width.ParentValue == null) {
            Width.SetParent(_E.Rectangle.GSize.Width);
        }
        if (Height.ParentValue == null) {
            Height.SetParent(_E.Rectangle.GSize.Height);
        }

    }
    //установить родителя
    public void SetParent(GUIElement _E) {
        // Rebinds both dimensions unconditionally to the matching dimensions of _E's size.
        Width.SetParent(_E.Rectangle.GSize.Width);
        Height.SetParent(_E.Rectangle.GSize.Height);


    }

    private void RecalcPixelSizeX(Object _O, EventArgs _E) {
        RecalcPixelSizeX();
    }
    private void RecalcPixelSizeY(Object _O, EventArgs _E) {
        RecalcPixelSizeY();
    }
    private void RecalcPixelSize(Object _O, EventArgs _E) {
        RecalcPixelSize();
    }
    /// <summary>
    /// Triggered by Width.UpdateEvent. Note that GUIPosition listens to Width.UpdateEvent directly,
    /// not to these SizePixels events.
    /// </summary>
    private void RecalcPixelSizeX() {
        float Width_ = Width.GetValue(GUIValueUnits.Pixel);

        if (Math.Abs(SizePixels_.X - Width_) > SizePixelsAccuracy) {
            SizePixels_.X = Width_;
            if (SizePixelsWidthUpdateEvent != null) {
                SizePixelsWidthUpdateEvent(this, null);
            }
            if (SizePixelsUpdateEvent != null) {
                SizePixelsUpdateEvent(this, null);
            }
        }
    }
    private void RecalcPixelSizeY() {
        float Height_ = Height.GetValue(GUIValueUnits.Pixel);

        if (Math.Abs(SizePixels_.Y - Height_) > SizePixelsAccuracy) {
            SizePixels_.Y = Height_;
            if (SizePixelsHeightUpdateEvent != null) {
                SizePixelsHeightUpdateEvent(this, null);
            }
            if (SizePixelsUpdateEvent != null) {
                SizePixelsUpdateEvent(this, null);
            }
        }
    }
    /// <summary>
    /// Checks both axes at once: if either moves past the tolerance, both are stored and all three
    /// events fire.
    /// </summary>
    private void RecalcPixelSize() {
        Vector2 Size_ = CalcPixelsSize();


        if (Math.Abs(SizePixels_.X - Size_.X) > SizePixelsAccuracy || Math.Abs(SizePixels_.Y - Size_.Y) > SizePixelsAccuracy) {
            SizePixels_ = Size_;
            if (SizePixelsWidthUpdateEvent != null) {
                SizePixelsWidthUpdateEvent(this, null);
            }
            if (SizePixelsHeightUpdateEvent != null) {
                SizePixelsHeightUpdateEvent(this, null);
            }
            if (SizePixelsUpdateEvent != null) {
                SizePixelsUpdateEvent(this, null);
            }
        }
    }

    /// <summary>
    /// Computes the size directly, without touching the cache and without raising any events.
    /// </summary>
    public Vector2 CalcPixelsSize() {
        return new Vector2(Width.GetValue(GUIValueUnits.Pixel), Height.GetValue(GUIValueUnits.Pixel));
    }
}
}
