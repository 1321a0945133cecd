/*
 * Keeps a tree of GUI elements and walks it recursively for layout clipping, drawing, mouse input,
 * saving and loading, debug mode and HTML export. Add links a child to its parent's level, ID and
 * GUI, and SetElement passes those down to every descendant and moves the element's event
 * subscriptions to the new GUI. Each frame, UpdateRectangle should run before Draw and Update,
 * because both the scissor test and the mouse hit test read RectangleFinal. Update visits children
 * last-to-first, and each element handles its own mouse state only after its children, so an
 * element deeper in the tree or added later takes the mouse before the ones under it. Changes to
 * the rectangle set NeedToDraw, and CreateUpdatedList collects the highest elements that need a
 * redraw.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GUI
{
    public class GUIElement
    {
        #region [--FIELDS--]
        /// <summary>
        /// Child order matters: the index in this list becomes the child's IDLocal, and it sets the
        /// order of drawing, of mouse handling and of saving.
        /// </summary>
        public List<GUIElement> Elements = new List<GUIElement>();

        public string Name;

        /// <summary>
        /// Depth in the tree. Set to the parent's Level plus one in SetElement, and used by
        /// FindElement as an index into the ID path.
        /// </summary>
        public int Level;
        public int IDLocal;
        public GUI_ID IDFull;
        public GUI GUI;

        public GUIRectangle Rectangle;
        public Rectangle Rec
        {
            get { return Rectangle.Rectangle; }
            private set { }
        }
        /// <summary>
        /// Rec clipped by the parent's final rectangle, or by the graphics device rectangle. Draw,
        /// UpdateMouse and GenHTML rely on it, and it stays stale until UpdateRectangle runs.
        /// </summary>
        public Rectangle RectangleFinal;

        public GUIElement ParentElement;

        public GUIElement StickHorizontalElement;
        public Byte StickHorizontalType;
        public float StickHorizontalShift;

        public GUIElement StickVerticalElement;
        public Byte StickVerticalType;
        public float StickVerticalShift;

        public bool NeedToDraw = false;

        public bool Select = false; //Был ли элемнт нажат
        public event ElementEvent SelectEvent;

        public bool EnableThis = true; //Включён ли этот элемент
        public bool EnableChildren = true; //Включены ли вложеные элементы
        public bool Enable
        {
            set { EnableThis = value; EnableChildren = value; }
        }
        public bool VisibleThis = true; //Виден ли этот элемент
        public bool VisibleChildren = true; //Видны ли вложеные элементы
        public bool Visible
        {
            set { VisibleThis = value; VisibleChildren = value; }
        }
        /// <summary>
        /// Off by default, so a plain element ignores the mouse until this is turned on. Children
        /// still get mouse handling unless PhysicalChildren is false.
        /// </summary>
        public bool PhysicalThis = false; //Обрабатывать ли позицию мыши
        public bool PhysicalChildren = true; //Обрабатывать ли позиции мыши
        public bool Physical
        {
            set { PhysicalThis = value; PhysicalChildren = value; }
        }

        
        /// <summary>
        /// Setting this writes all six This/Children flags at once.
        /// </summary>
        public bool VisiblePhysicalEnable
        {
            set { Visible = value; Physical = value; Enable = value; }
        }

        public bool DebugMod = false; //Находимся ли ми в режиме редактирования
        /// <summary>
        /// When true, the element is clipped only to the graphics device rectangle, so it can reach
        /// outside its parent's area.
        /// </summary>
        public bool IgnoreParentRT = false; //Игнорировать ли размеры родительского элемента

        //Перемещатель
        public Mover Mover;
        //Масштаботор
        public Resizer Resizer;

        public event ElementEvent PressedLeftEvent; //Вызывается когда нажимают ЛКМ по этому элементу
        public event ElementEvent ReleasedLeftEvent; //Вызывается когда отжимают Левую кнопку мыши не зависимо где при этом мышь была нажата
        public event ElementEvent PressedRightEvent; //Вызывается когда нажимают ПКМ по этому элементу
        public event ElementEvent ReleasedRightEvent; //Вызывается когда отжимают ПКМ не зависимо где при этом мышь была нажата

        public event ElementEvent ClickLeftEvent; //Вызывается при клике ЛКМ по этому элементу

        public bool MouseHover;
        public event ElementEvent MouseOnEvent;
        public event ElementEvent MouseOffEvent;

        public bool PressedLeft;
        public bool PressedRight;
        
        public event ElementMouseMoveEvent MouseMoveEvent;
        /// <summary>
        /// Mouse state this element saw on its last full pass through UpdateMouse. It is used to
        /// find button edges and the previous cursor position, so it is per element and is not
        /// updated while the element is disabled.
        /// </summary>
        public MouseState LastMouseState;

        public event ElementEvent DrawEvent;
        public event EventHandler BeforeUpdateEvent;
        public event ElementEvent UpdatedEvent;

        public event ElementEvent AfterAddElementEvent;

        public event ElementEvent UnSelectEvent;
        #endregion

        /// <summary>
        /// Mover, Resizer and GUIRectangle all receive this element. Subscribing Updated to the
        /// rectangle's UpdateEvent is what marks the element for redraw when its geometry changes.
        /// </summary>
        public GUIElement()
        {
            Mover = new Mover(this);
            Resizer = new Resizer(this);
            Rectangle = new GUIRectangle(this);
            Rectangle.UpdateEvent += Updated;
        }

        #region [--Додавання/видалення потомків--]
        /// <summary>
        /// The child is appended before SetElement, so Count - 1 is its own index and becomes its
        /// IDLocal. SetElement also runs before AfterAdd and AfterAddElementEvent, so both see a
        /// child that already has its level, ID and GUI.
        /// </summary>
        public void Add(GUIElement _Element)
        {
            Elements.Add(_Element);
            _Element.SetElement(Level, Elements.Count - 1, IDFull, this, GUI);
            AfterAdd(_Element);

            if (AfterAddElementEvent != null) AfterAddElementEvent(_Element);
        }

        /// <summary>
        /// UnSetElement detaches the child and its whole subtree from the GUI's select, mouse-move
        /// and key events.
        /// </summary>
        public void Remove(GUIElement _Element)
        {
            Elements.Remove(_Element);
            _Element.UnSetElement();
        }
        #endregion


        public virtual void UnSetElement()
        {
            if (GUI != null)
            {
                SelectEvent -= GUI.ElementSelect;
                MouseMoveEvent -= GUI.ElementMouseMove;
                GUI.KaysPrassed -= KaysPrassed;
            }

            for (int i = 0; i < Elements.Count; i++)
            {
                Elements[i].UnSetElement();
            }
        }

        protected virtual void AfterAdd(GUIElement _Element)
        {
           
        }

        /// <summary>
        /// Before subscribing to the new GUI, it unsubscribes from the old one, so calling this
        /// again (for example when a subtree is re-added) does not double the handlers. It then
        /// passes its own Level and IDFull down, and each child's list index becomes that child's
        /// IDLocal.
        /// </summary>
        public virtual void SetElement(int _Level, int _IDLocal, GUI_ID _ID, GUIElement _Parent, GUI _GUI)
        {
            Level = _Level+1;
            IDLocal = _IDLocal;
            IDFull = new GUI_ID(_ID, _IDLocal); //устанавливаем ID элемента

            ParentElement = _Parent; //Родитель
            
            //Удаляем и новим метод когда выбирем элемент
            if (this.GUI != null)
            {
                SelectEvent -= GUI.ElementSelect;
                MouseMoveEvent -= GUI.ElementMouseMove;
                this.GUI.KaysPrassed -= KaysPrassed;
            }

            this.GUI = _GUI; //Добавляем ГУИ в элемент

            if (this.GUI != null)
            {
                SelectEvent += GUI.ElementSelect;
                MouseMoveEvent += GUI.ElementMouseMove;
                this.GUI.KaysPrassed += KaysPrassed;
            }

            Rectangle.Set(this);

            for (int i = 0; i < Elements.Count; i++)
            {
                Elements[i].SetElement(Level, i, IDFull, this, this.GUI);
            }
        }


        /// <summary>
        /// Drawing stops early only when both this element and its children are hidden. A hidden
        /// element with visible children still draws the children. The scissor rectangle is
        /// replaced only when RectangleFinal fits fully inside the viewport and is not empty. DrawV
        /// is skipped for an empty RectangleFinal, for example when the element lies entirely
        /// outside its parent.
        /// </summary>
        public virtual void Draw(SpriteBatch _SpriteBatch, bool _VisibleParent, Rectangle _ParentRec)
        {
            if (GUI == null) return;
            if (VisibleThis == false && !VisibleChildren) return;

            if (VisibleThis)
            {
                if (GUI != null && GUI.GraphicsDevice != null)
                {
                    if (new Rectangle(0, 0, GUI.GraphicsDevice.Viewport.Width, GUI.GraphicsDevice.Viewport.Height).Contains(RectangleFinal))
                        if (RectangleFinal.Width != 0 && RectangleFinal.Height != 0)
                            GUI.GraphicsDevice.ScissorRectangle = RectangleFinal;
                }

                if (RectangleFinal.Width != 0 && RectangleFinal.Height != 0)
                {
                    DrawV(_SpriteBatch);
                }
            }

            if (VisibleChildren)
            {
                for (int i = 0; i < Elements.Count; i++)
                {
                    // Children receive the intersection of this element's Rec and the incoming
                    // parent rectangle.
                    Elements[i].Draw(_SpriteBatch, VisibleChildren,  Microsoft.Xna.Framework.Rectangle.Intersect(this.Rec, _ParentRec));
                }
            }
            if (DrawEvent != null) DrawEvent(this);

            // The element counts as drawn after its whole subtree is done, so CreateUpdatedList
            // will leave it out until Updated runs again.
            NeedToDraw = false;
        }

        protected virtual void DrawV(SpriteBatch _SpriteBatch) { }


        #region [--IDSystem--]
        /// <summary>
        /// Each level uses the entry of _ID.IDs at its own Level as the index of the child to
        /// descend into. Once Level reaches the number of entries, the current element is the
        /// target. For example, with a path of 2 entries, an element at Level 2 returns itself.
        /// </summary>
        public GUIElement FindElement(GUI_ID _ID)
        {
            if (Level >= _ID.IDs.Count)
                return this;
            else
                return Elements[_ID.IDs[Level]].FindElement(_ID);
        }
        #endregion


        /// <summary>
        /// All direct children come first, then each child's descendants in turn. For children A
        /// and B, the order is A, B, then A's descendants, then B's. This is not a depth-first
        /// order.
        /// </summary>
        public List<GUIElement> CreateChildrensList()
        {
            List<GUIElement> L = new List<GUIElement>(Elements);
            for (int i = 0; i < Elements.Count; i++) L.AddRange(Elements[i].CreateChildrensList());
            return L;
        }

        /// <summary>
        /// An element that needs a redraw is returned alone and its subtree is not searched, since
        /// redrawing it also redraws its children.
        /// </summary>
        public List<GUIElement> CreateUpdatedList()
        {
            List<GUIElement> L = new List<GUIElement>();

            if (NeedToDraw)
                L.Add(this);
            else
                for (int i = 0; i < Elements.Count; i++) L.AddRange(Elements[i].CreateUpdatedList());

            return L;
        }

        public void ResetDraw()
        {
            NeedToDraw = false;
            for (int i = 0; i < Elements.Count; i++) Elements[i].ResetDraw();
        }
        

        protected virtual void UpdateV(float _Dt) { }

        /// <summary>
        /// Takes a single element argument, the shape used when ElementEvent handlers are raised,
        /// so another element's event can trigger this element's redraw flag.
        /// </summary>
        protected void UpdatedThis(GUIElement _Element)
        {
            Updated();
        }

        public void Updated()
        {
            NeedToDraw = true;

            if (UpdatedEvent != null) UpdatedEvent(this);
        }

        /// <summary>
        /// The return value tells whether the mouse has been taken by this element or anything
        /// below it. UpdateV and BeforeUpdateEvent run only when both this element and every
        /// ancestor are enabled. Child updates and mouse handling still run when they are off.
        /// </summary>
        public bool Update(float _Dt, MouseState _MouseState, bool _Closed, bool _EnableParent, bool _PhysicalParent)
        {
            if (EnableThis)
            {
                if (_EnableParent)
                {
                    // _Dt is passed as the sender argument of the EventHandler, boxed as a float,
                    // and the event args are null.
                    if (BeforeUpdateEvent != null) BeforeUpdateEvent(_Dt, null);
                    
                    UpdateV(_Dt);
                }
            }

            // Runs in reverse, so the last-added child, which is drawn on top, gets the mouse
            // first. Once any child returns true, _Closed stays true for the siblings after it, so
            // they no longer see the cursor as inside them.
            for (int i = Elements.Count - 1; i >= 0; i--)
            {
                // A false EnableChildren or PhysicalChildren is passed to the child as a false
                // parent flag, which switches off that whole subtree.
                bool C = Elements[i].Update(_Dt, _MouseState, _Closed, !EnableChildren?false: _EnableParent, !PhysicalChildren?false : _PhysicalParent);
                _Closed = _Closed ? true : C;
            }


            bool Closed = false;
            if (PhysicalThis)
            {
                if (_PhysicalParent)
                {
                    Closed = UpdateMouse(_MouseState, _Closed);
                }
            }

            if (Closed == false) return _Closed;
            return true;
        }

        /// <summary>
        /// Example: Rec (50,50,100,100) inside a parent final of (0,0,120,120) gives (50,50,70,70).
        /// Children are then clipped to that result, not to their own parent's Rec.
        /// </summary>
        public void UpdateRectangle(ref Rectangle _ParentRec,ref Rectangle _GDRec)
        {
            this.RectangleFinal = this.Rec;

            if (IgnoreParentRT == true)
                Microsoft.Xna.Framework.Rectangle.Intersect(ref this.RectangleFinal, ref _GDRec, out this.RectangleFinal);
            else
                Microsoft.Xna.Framework.Rectangle.Intersect(ref _ParentRec, ref this.RectangleFinal, out this.RectangleFinal);

            for (int i = 0; i < Elements.Count; i++)
                Elements[i].UpdateRectangle(ref this.RectangleFinal,ref _GDRec);
        }

        private bool UpdateMouse(MouseState _MouseState, bool _Closed)
        {//return if get mouseposition
            // An element with no area, no hover and no held left button skips all mouse work,
            // including Mover and Resizer.
            if (MouseHover == false && PressedLeft == false && RectangleFinal.Width == 0 && RectangleFinal.Height == 0) return _Closed;

            //Mover
            Resizer.UpdateMouse(LastMouseState,_MouseState);
            // Resizer and Mover get the raw states before any hit test, so they keep tracking a
            // drag even when the cursor has left the element.
            Mover.UpdateMouse(LastMouseState,_MouseState);

            //Get MousePosition
            bool StartLocate;
            bool NowLocate;

            StartLocate = RectangleFinal.Contains(new Point(LastMouseState.X, LastMouseState.Y));
            // The cursor counts as inside only if no element handled earlier has already taken the
            // mouse.
            NowLocate = (RectangleFinal.Contains(new Point(_MouseState.X, _MouseState.Y)) && !_Closed);

            // A disabled element still takes the mouse when the cursor is over it, which blocks
            // elements under it, but it raises no events and does not store LastMouseState.
            if (EnableThis == false)
            {
                if (NowLocate) return true;
                return _Closed;
            }

            bool NotHover = MouseHover;
            MouseHover = NowLocate;

            if (MouseHover && !NotHover && MouseOnEvent != null) MouseOnEvent(this);
            if (!MouseHover && NotHover && MouseOffEvent != null) MouseOffEvent(this);

            // The release is reported wherever the cursor is. A click also needs the press to have
            // started on this element (PressedLeft), the cursor to be inside now, and the cursor
            // to have been inside on the previous frame.
            if (_MouseState.LeftButton == ButtonState.Released && PressedLeft == true)
            {
                PressedLeft = false;

                if (ReleasedLeftEvent != null)
                    ReleasedLeftEvent(this);

                if (StartLocate)                
                    if (NowLocate && ClickLeftEvent != null)
                        ClickLeftEvent(this);
            }

            if (_MouseState.RightButton == ButtonState.Released && PressedRight == true)
            {
                PressedRight = false;

                if (ReleasedRightEvent != null)
                    ReleasedRightEvent(this);
            }

            //Зажатие мишы
            if (LastMouseState.LeftButton == ButtonState.Released && _MouseState.LeftButton == ButtonState.Pressed)
            {
                if (NowLocate == true)
                {
                    PressedLeft = true;

                    if (PressedLeftEvent != null)
                        PressedLeftEvent(this);

                    // SelectEvent fires once per selection. A left press elsewhere clears Select,
                    // while a right press elsewhere does not.
                    if (Select == false)
                    {
                        Select = true;

                        if (SelectEvent != null)
                            SelectEvent(this);
                    }
                }
            }

            //Зажатие мишы
            if (LastMouseState.RightButton == ButtonState.Released && _MouseState.RightButton == ButtonState.Pressed)
            {
                if (NowLocate == true)
                {
                    PressedRight = true;

                    if (PressedRightEvent != null)
                        PressedRightEvent(this);

                    if (Select == false)
                    {
                        Select = true;
                        if (SelectEvent != null)
                            SelectEvent(this);
                    }
                }
            }

            if (LastMouseState.LeftButton == ButtonState.Released && _MouseState.LeftButton == ButtonState.Pressed && NowLocate == false)
            {
                if (Select == true)
                {
                    Select = false;
                    
                    if (UnSelectEvent != null)
                        UnSelectEvent(this);
                }
            }

            // Movement is reported only when both the previous and the current cursor positions
            // are inside the element.
            if (StartLocate)
                if (NowLocate && MouseMoveEvent != null)
                    MouseMoveEvent(LastMouseState, _MouseState, this);

            LastMouseState = _MouseState;

            if (NowLocate == false) return _Closed;
            return true;
        }
        


        private void UpdatedParent(GUIElement _Parent)
        {

        }

        /// <summary>
        /// Subscribed to the GUI's key event in SetElement, so overrides receive key input while
        /// the element is attached.
        /// </summary>
        public virtual void KaysPrassed(string _Kays)
        {

        }

        #region [--String--]

        public override string ToString()
        {
            string S = "";
            S += Name;
            S += "    ";

            S += "Level: "+ (Level);
            S += "    ";

            S += "ID: "+ (IDLocal);

            S = S + " " + Rec.ToString();
            return S;
        }
        #endregion

        #region [--Save--]
        /// <summary>
        /// Each entry is one field. The order is type ID 0, name (an empty array for null), the
        /// rectangle's entries, the horizontal stick ID (an empty array when there is none)
        /// followed by its type byte and shift float, the same three for vertical, the child count,
        /// and then each child's own entries. Load reads in exactly this order.
        /// </summary>
        public virtual List<byte[]> Save()
        {
            List<byte[]> _Datas = new List<byte[]>();
            _Datas.Add(BitConverter.GetBytes(0)); //TypeID
            if (Name == null) _Datas.Add(new byte[0]);
            else _Datas.Add(Data_Helper.DataHalper.StringToBytes(Name));
            _Datas.AddRange(Rectangle.Save());

            if (StickHorizontalElement == null) _Datas.Add(new byte[0]);
            else _Datas.Add(StickHorizontalElement.IDFull.Save());           
                _Datas.Add(new byte[] { StickHorizontalType }); 
                _Datas.Add(BitConverter.GetBytes(StickHorizontalShift));

            if (StickVerticalElement == null) _Datas.Add(new byte[0]);
            else _Datas.Add(StickVerticalElement.IDFull.Save());            
            _Datas.Add(new byte[] { StickVerticalType }); 
            _Datas.Add(BitConverter.GetBytes(StickVerticalShift));

            _Datas.Add(BitConverter.GetBytes(Elements.Count));
            for (int i = 0; i < Elements.Count; i++)
                _Datas.AddRange(Elements[i].Save());
            return _Datas;
        }

        /// <summary>
        /// _Start points at the type ID entry. The returned index is the first entry after this
        /// element and its whole subtree.
        /// </summary>
        public virtual int Load(List<byte[]> _Data, int _Start)
        {
            int I = _Start;
            I++; //TypeID
            if (_Data[I].Length == 0) Name = null;
            else Name = Data_Helper.DataHalper.BytesToString(_Data[I]);
            I++;
            Rectangle.Load(_Data, ref I);

            //StickHorizontal
            if (_Data[I].Length == 0) I += 3;
            else I += 3;

            //StickVertical
            if (_Data[I].Length == 0) I += 3;
            else I += 3;

            // Children are appended straight to Elements without Add, so their Level, IDs and GUI
            // are only set by a later SetElement on this element.
            int ElementsCount = BitConverter.ToInt32(_Data[I], 0); I++;
            for (int i = 0; i < ElementsCount; i++)
                Elements.Add(Load(_Data, ref I));
            return I;
        }


        /// <summary>
        /// Chooses the concrete class from the type ID at _Start and lets its Load read the rest.
        /// _Start is then advanced past the element. For an unknown ID, null is returned and _Start
        /// does not move.
        /// </summary>
        public static GUIElement Load(List<byte[]> _Data, ref int _Start)
        {
            GUIElement Element = null;

            int ID = BitConverter.ToInt32(_Data[_Start], 0);

            switch (ID)
            {
                case 0: Element = new GUIElement(); break;
                case 1: Element = new Button(); break;
                case 2: Element = new Form(); break;
                case 3: Element = new Frame(); break;
            }

            if (Element != null) _Start = Element.Load(_Data, _Start);
            return Element;
        }

        #region [--Enter/Exit DebugMod--]
        /// <summary>
        /// Sets the flag on the whole subtree, so an override must call the base version to keep
        /// its children in step.
        /// </summary>
        public virtual void EnterDebugMod()
        {
            DebugMod = true;
            for (int i = 0; i < Elements.Count; i++)
            {
                Elements[i].EnterDebugMod();
            }
        }

        public virtual void ExitDebugMod()
        {
            DebugMod = false;
            for (int i = 0; i < Elements.Count; i++)
            {
                Elements[i].ExitDebugMod();
            }
        }
        #endregion
        #endregion


        /// <summary>
        /// Uses RectangleFinal, which holds screen coordinates after UpdateRectangle, together with
        /// position: fixed, so every div is placed absolutely no matter how it is nested. Width and
        /// height are written one pixel smaller. Children are generated without extra attributes,
        /// inside this div and after the body content.
        /// </summary>
        public List<String> GenHTML(String _Params, String _FileServer)
        {
            List<String> _Strings = new List<String>();

            _Strings.Add("  <div id=\"element" + IDFull.ToString() + "\" ");
            if (_Params != null)
                _Strings.Add(_Params);
            _Strings.Add("style=\"");
            {
                _Strings.Add("position: fixed;");
                _Strings.Add("top: " + RectangleFinal.Y + "px;");
                _Strings.Add("left: " + RectangleFinal.X + "px;");
                _Strings.Add("width: " + (RectangleFinal.Width - 1) + "px;");
                _Strings.Add("height: " + (RectangleFinal.Height - 1) + "px;");

                _Strings.Add("overflow:hidden;");
            }
            _Strings.Add("\" ");
            _Strings.Add(">\r\n");

            _Strings.AddRange(GenHTMLBody(_FileServer));

            for (int i = 0; i < Elements.Count; i++)
            {
                _Strings.AddRange(Elements[i].GenHTML(_FileServer));
            }

            _Strings.Add("</div>\r\n");

            return _Strings;
        }
        public List<String> GenHTML(String _FileServer)
        {
            return GenHTML(null, _FileServer);
        }
        protected virtual String GenHTMLStyle()
        {
            return "";
        }
        /// <summary>
        /// Hook for subclasses to add content inside the div before the child divs. The base
        /// version adds nothing.
        /// </summary>
        protected virtual List<String> GenHTMLBody(String _FileServer)
        {
            return new List<String>();
        }
    }
}
