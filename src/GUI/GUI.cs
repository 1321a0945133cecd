using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace GUI{
/*Класс для создания графического интерфейса. Отрисовка происходит в один буфер - создание наложений невозможно.

Поскольку у элементов интерфейса конечное число параметров, то можно реализовать все, что нужно без дополнительных потоков*/
public class GUI {
    public object DrawLocker = new object(); //объект для блокировки буфера рисования

    public GraphicsDevice GraphicsDevice; //устройство для рисования
    public int Width; //ширина графического интерфейса. используется для рассчета размера в пикселях и отрисовки корневого элемента
    public int Height; //высота графического интерфейса. используется для рассчета размера в пикселях и отрисовки корневого элемента

    public bool UpdateResolutionFromGD = true; //обновлять ли разрешение графичейского интерфейса при обновлении

    public SpriteBatch SpriteBatch; //буфер рисования
    public GUIElement MainElement; //корневой элемент

    public RenderTarget2D GuiScreen; //буфер рисования, может использоваться. не обязательно

    public Style Style; //используемый стиль графического интерфейса по умолчанию

    public delegate void KayEvent(string _Kays); //делегат для событий ввода символов с клавиатуры
    public event ElementEvent SelectEvent; //событие выделения элемента
    public event KayEvent KaysPrassed; //событие нажатия клавиш

    public GUIElement SelectElement; //текущий выделенный элемент

    public Point Resolution; //разрешение, устанавливать не обязательно

    private Vector2 LastTouchPosition = Vector2.Zero; //последняя позиция прикосновения. может вызывать баги при нескольких прикосновениях

    public GUI(GraphicsDevice _GraphicsDevice, SpriteBatch _SpriteBatch) {
        this.GraphicsDevice = _GraphicsDevice;
        this.SpriteBatch = _SpriteBatch;

        this.MainElement = new GUIElement();
        this.Style = new Style();

        this.MainElement.SetElement(0, 0, new GUI_ID(), null, this);
        this.MainElement.Rectangle.Size = Vector2.One;
        this.MainElement.Rectangle.Rectangle = new Rectangle(0, 0, this.GraphicsDevice.Viewport.Width, this.GraphicsDevice.Viewport.Height);
        this.MainElement.Rectangle.Width.Units = GUIValueUnits.Pixel;
        this.MainElement.Rectangle.Height.Units = GUIValueUnits.Pixel;

        Width = this.GraphicsDevice.Viewport.Width;
        Height = this.GraphicsDevice.Viewport.Height;
    }
    //сбросить графический интерфейс в состояние по умолчанию без элементов
    public void Reset() {
        // Style, events and the selected element are kept. Only the element tree is replaced.
        this.MainElement = new GUIElement();

        this.MainElement.SetElement(0, 0, new GUI_ID(), null, this);
        this.MainElement.Rectangle.Size = new Vector2(this.GraphicsDevice.Viewport.Width, this.GraphicsDevice.Viewport.Height);
        this.MainElement.Rectangle.Width.Units = GUIValueUnits.Pixel;
        this.MainElement.Rectangle.Height.Units = GUIValueUnits.Pixel;

        MainElement.PhysicalThis = true;
    }

    /*отрисовка графического интерфейса */
    public void Draw() {
        lock (DrawLocker) {
            SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.AnisotropicClamp, DepthStencilState.None, new RasterizerState() { ScissorTestEnable = true }); //не забудьте _=Begin и End=_

            // The root rectangle is passed as the clip area, which the scissor test enabled in
            // Begin uses.
            MainElement.Draw(this.SpriteBatch, true, MainElement.Rec);//да, это к ScissorTestEnable

            SpriteBatch.End();
        }
    }
    /*отрисовка графического интерфейса в переданный спрайт-баффер */
    public void Draw(SpriteBatch _SpriteBatch) {
        lock (DrawLocker) {
            // The caller must already have called Begin on this sprite batch and must call End
            // afterwards. Only DrawLocker is taken here.
            MainElement.Draw(_SpriteBatch, true, MainElement.Rec);
        }
    }

    /*обновление */
    public void Update(float _Dt, TouchCollection _TouchCollection) {
        MouseState mState = Mouse.GetState();

        if (_TouchCollection.Count > 0) {
            // Only the first touch is used, as the left button. A new, lifted or invalid touch
            // counts as released and a moving one as pressed, so a press shows up from the frame
            // after the touch begins.
            if (_TouchCollection[0].State == TouchLocationState.Pressed || 
                _TouchCollection[0].State == TouchLocationState.Released || 
                _TouchCollection[0].State == TouchLocationState.Invalid) {

                mState = new MouseState((int)_TouchCollection[0].Position.X, (int)_TouchCollection[0].Position.Y, mState.ScrollWheelValue, ButtonState.Released, mState.MiddleButton, mState.RightButton, mState.XButton1, mState.XButton2);
            }
            else {
                mState = new MouseState((int)_TouchCollection[0].Position.X, (int)_TouchCollection[0].Position.Y, mState.ScrollWheelValue, ButtonState.Pressed, mState.MiddleButton, mState.RightButton, mState.XButton1, mState.XButton2);

            }
            LastTouchPosition = _TouchCollection[0].Position;
        }
        else {
            // After the touches end, one more released state is sent at the last position so
            // elements see the release. A zero position means no touch, so a touch that ends
            // exactly at (0,0) gets no such release.
            if (LastTouchPosition != Vector2.Zero) {
                mState = new MouseState((int)LastTouchPosition.X, (int)LastTouchPosition.Y, mState.ScrollWheelValue, ButtonState.Released, mState.MiddleButton, mState.RightButton, mState.XButton1, mState.XButton2);
            }
            LastTouchPosition = Vector2.Zero;
        }


        if (UpdateResolutionFromGD) {
            this.Width = this.GraphicsDevice.Viewport.Width;
            this.Height = this.GraphicsDevice.Viewport.Height;
        }

        MainElement.Rectangle.Size = new Vector2(Width, Height);
        this.MainElement.Update(_Dt, mState, false, true, true);

        // The layout is clipped to the smaller of the viewport and the interface size.
        Rectangle NewRec = new Rectangle(0, 0, Math.Min(GraphicsDevice.Viewport.Width, Width), Math.Min(GraphicsDevice.Viewport.Height, Height));
        MainElement.UpdateRectangle(ref NewRec,ref NewRec);



    }
    /*обновление */
    public void Update(float _Dt, MouseState _MouseState) {

        MouseState _M = _MouseState;

        if (UpdateResolutionFromGD) {
            this.Width = this.GraphicsDevice.Viewport.Width;
            this.Height = this.GraphicsDevice.Viewport.Height;
        }
        // A mouse outside the interface becomes a default state with all buttons released, so
        // nothing stays pressed or hovered.
        if(_MouseState.X < 0 || _MouseState.Y < 0 || _MouseState.X > Width ||  _MouseState.Y > Height){
            _M = new MouseState();           
        }

        MainElement.Rectangle.Size = new Vector2(Width, Height);
        // The root size is forced to pixels here, so it equals the interface size exactly.
        MainElement.Rectangle.GSize.Width.MainUnits = GUIValueUnits.Pixel;
        MainElement.Rectangle.GSize.Height.MainUnits = GUIValueUnits.Pixel;
        MainElement.Rectangle.GSize.Size = new Vector2(Width,Height);
        this.MainElement.Update(_Dt, _M, false, true,true);

        Rectangle NewRec = new Rectangle(0, 0, Math.Min(GraphicsDevice.Viewport.Width, Width), Math.Min(GraphicsDevice.Viewport.Height, Height));
        MainElement.UpdateRectangle(ref NewRec, ref NewRec);
    }

    //найти элемент по gui_id
    public GUIElement FindElement(GUI_ID _ID) {
        return MainElement.FindElement(_ID);
    }
    /*создать список с элементами*/
    public List<GUIElement> CreateElementsList() {
        if (MainElement == null) {
            return null;
        }
        return MainElement.CreateChildrensList();
    }

    /*выделить элемент*/
    public void ElementSelect(GUIElement _Element) {
        SelectElement = _Element;
        // The event fires even when the same element is selected again.
        if (SelectEvent != null) {
            SelectEvent(_Element);
        }
    }

    /*когда мышь двигают, это можно использовать для реализации ввода перемещением */
    public void ElementMouseMove(MouseState _Last, MouseState _Curr, GUIElement _Element) { }

    /*сохранить в данные*/
    public byte[] Save() {
        // Returns null when there is no root, as CreateElementsList does.
        if (MainElement == null) {
            return null;
        }
        return Data_Helper.DataHalper.ArrayFromListArray(MainElement.Save());
    }
    /* загрузить из данных*/
    public void Load(byte[] _Data) {
        List<byte[]> _ListData = Data_Helper.DataHalper.ListArrayFromArray(_Data);

        int pos = 0;
        // GUIElement.Load rebuilds the whole tree from the list, starting at position 0. The new
        // root is then attached to this interface.
        MainElement = GUIElement.Load(_ListData, ref pos);
        MainElement.SetElement(-1, 0, new GUI_ID(), null, this);
    }

    /*эмулировать нажатие клавиш */
    public void SimulateKayPress(string _Kays) {
        if (KaysPrassed != null) {
            KaysPrassed(_Kays);
        }
    }
}
public class GUIElementContainer {
    public GUIElement Element;
    public GUI_ID ID;
}
}
