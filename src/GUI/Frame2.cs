/*
 * Lays out a nine-cell grid, Mass[column, row]: corners, four edges and a middle cell.
 * ConnectMassElements chains each cell's position after its neighbor and ties corner sizes to the
 * adjacent edges. The two UpdateCenterElements methods set the middle row's heights and the middle
 * column's widths in pixels from the frame's size. They rerun whenever the frame or an edge cell
 * changes pixel size, and after SetElement. BoundingFrame switches the first column and first row
 * to BeforeStart placement and lets the middle span the frame's full size.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GUI
{
    public class Frame2 : GUIElement
    {
        private bool BoundingFrame_ = false;

        public bool BoundingFrame
        {
            get { return BoundingFrame_; }
            set { SetBoundingFrame(value); }
        }

        /// <summary>
        /// The first index is the column and the second the row; cell [1,1] is the middle.
        /// </summary>
        public GUIElement[,] Mass;

        /// <summary>
        /// A supplied array is used as is, not copied, and its null cells are filled in place. It
        /// must be at least 3x3, or the loops throw IndexOutOfRangeException.
        /// </summary>
        public Frame2(GUIElement[,] _Mass = null) : base()
        {
            if (_Mass == null)
            {
                Mass = new GUIElement[3, 3];
            }
            else
            {
                Mass = _Mass;
            }

            for (int _x = 0; _x < 3; _x++)
                for (int _y = 0; _y < 3; _y++)
                {
                    // Each empty cell gets a plain GUIElement that is disabled, hidden and
                    // non-physical, so every cell exists for the chaining below.
                    if (Mass[_x, _y] == null)
                    {
                        Mass[_x, _y] = new GUIElement();
                        Mass[_x, _y].EnableThis = false;
                        Mass[_x, _y].VisibleThis = false;
                        Mass[_x, _y].PhysicalThis = false;
                    }

                    // Children are added column by column: [0,0], [0,1], [0,2], [1,0] and so on.
                    Elements.Add(Mass[_x, _y]);
                }

            ConnectMassElements();
            SetFrameBoundindDirection();

            // Any change to the frame's pixel size, to the top or bottom edge heights, or to the
            // left or right edge widths recomputes the middle row or column.
            Rectangle.GSize.SizePixelsHeightUpdateEvent += (object _P, EventArgs _E) => { UpdateCenterElementsHeight(); };
            Rectangle.GSize.SizePixelsWidthUpdateEvent += (object _P, EventArgs _E) => { UpdateCenterElementsWidth(); };

            Mass[1, 0].Rectangle.GSize.SizePixelsHeightUpdateEvent += (object _P, EventArgs _E) => { UpdateCenterElementsHeight(); };
            Mass[1, 2].Rectangle.GSize.SizePixelsHeightUpdateEvent += (object _P, EventArgs _E) => { UpdateCenterElementsHeight(); };

            Mass[0, 1].Rectangle.GSize.SizePixelsWidthUpdateEvent += (object _P, EventArgs _E) => { UpdateCenterElementsWidth(); };
            Mass[2, 1].Rectangle.GSize.SizePixelsWidthUpdateEvent += (object _P, EventArgs _E) => { UpdateCenterElementsWidth(); };
        }

        public override void SetElement(int _Level, int _IDLocal, GUI_ID _ID, GUIElement _Parent, GUI _GUI)
        {
            base.SetElement(_Level, _IDLocal, _ID, _Parent, _GUI);

            // Recomputes the middle sizes from the pixel sizes in effect after base.SetElement.
            UpdateCenterElementsWidth();
            UpdateCenterElementsHeight();
        }

        private void ConnectMassElements()
        {
            // Each row is chained across: a cell's X starts after the end of the previous column's
            // cell.
            Mass[1, 0].Rectangle.GPos.SetParentX(Mass[0, 0]);
            Mass[1, 0].Rectangle.X.Type = GUIValueTypes.AfterEnd;
            Mass[2, 0].Rectangle.GPos.SetParentX(Mass[1, 0]);
            Mass[2, 0].Rectangle.X.Type = GUIValueTypes.AfterEnd;

            Mass[1, 1].Rectangle.GPos.SetParentX(Mass[0, 1]);
            Mass[1, 1].Rectangle.X.Type = GUIValueTypes.AfterEnd;
            Mass[2, 1].Rectangle.GPos.SetParentX(Mass[1, 1]);
            Mass[2, 1].Rectangle.X.Type = GUIValueTypes.AfterEnd;

            Mass[1, 2].Rectangle.GPos.SetParentX(Mass[0, 2]);
            Mass[1, 2].Rectangle.X.Type = GUIValueTypes.AfterEnd;
            Mass[2, 2].Rectangle.GPos.SetParentX(Mass[1, 2]);
            Mass[2, 2].Rectangle.X.Type = GUIValueTypes.AfterEnd;

            // Each column is chained the same way on Y, row after row.
            Mass[0, 1].Rectangle.GPos.SetParentY(Mass[0, 0]);
            Mass[0, 1].Rectangle.Y.Type = GUIValueTypes.AfterEnd;
            Mass[0, 2].Rectangle.GPos.SetParentY(Mass[0, 1]);
            Mass[0, 2].Rectangle.Y.Type = GUIValueTypes.AfterEnd;

            Mass[1, 1].Rectangle.GPos.SetParentY(Mass[1, 0]);
            Mass[1, 1].Rectangle.Y.Type = GUIValueTypes.AfterEnd;
            Mass[1, 2].Rectangle.GPos.SetParentY(Mass[1, 1]);
            Mass[1, 2].Rectangle.Y.Type = GUIValueTypes.AfterEnd;

            Mass[2, 1].Rectangle.GPos.SetParentY(Mass[2, 0]);
            Mass[2, 1].Rectangle.Y.Type = GUIValueTypes.AfterEnd;
            Mass[2, 2].Rectangle.GPos.SetParentY(Mass[2, 1]);
            Mass[2, 2].Rectangle.Y.Type = GUIValueTypes.AfterEnd;

            // Each corner takes its height from the edge cell in its row and its width from the
            // edge cell in its column, so only the four edges carry sizes.
            Mass[0, 0].Rectangle.GSize.Height.SetParent(Mass[1, 0].Rectangle.GSize.Height);
            Mass[0, 0].Rectangle.GSize.Width.SetParent(Mass[0, 1].Rectangle.GSize.Width);

            Mass[2, 0].Rectangle.GSize.Height.SetParent(Mass[1, 0].Rectangle.GSize.Height);
            Mass[2, 0].Rectangle.GSize.Width.SetParent(Mass[2, 1].Rectangle.GSize.Width);

            Mass[0, 2].Rectangle.GSize.Height.SetParent(Mass[1, 2].Rectangle.GSize.Height);
            Mass[0, 2].Rectangle.GSize.Width.SetParent(Mass[0, 1].Rectangle.GSize.Width);

            Mass[2, 2].Rectangle.GSize.Height.SetParent(Mass[1, 2].Rectangle.GSize.Height);
            Mass[2, 2].Rectangle.GSize.Width.SetParent(Mass[2, 1].Rectangle.GSize.Width);
        }

        private void SetBoundingFrame(bool _Value)
        {
            // Equal values return early. Otherwise every cell's IgnoreParentRT follows the flag
            // and the outer placement rules are reset.
            if (BoundingFrame_ == _Value) return;
            BoundingFrame_ = _Value;

            for (int _i = 0; _i < 3; _i++)
                for (int _j = 0; _j < 3; _j++)
                {
                    Mass[_i, _j].IgnoreParentRT = BoundingFrame;
                }

            SetFrameBoundindDirection();
        }
        private void SetFrameBoundindDirection()
        {
            // Only the first column's X and the first row's Y are set here. ConnectMassElements
            // handles the other axes, so the two never overwrite each other.
            if (BoundingFrame_ == true)
            {
                Mass[0, 0].Rectangle.X.Type = GUIValueTypes.BeforeStart;
                Mass[0, 0].Rectangle.Y.Type = GUIValueTypes.BeforeStart;

                Mass[0, 1].Rectangle.X.Type = GUIValueTypes.BeforeStart;
                Mass[1, 0].Rectangle.Y.Type = GUIValueTypes.BeforeStart;

                Mass[0, 2].Rectangle.X.Type = GUIValueTypes.BeforeStart;
                Mass[2, 0].Rectangle.Y.Type = GUIValueTypes.BeforeStart;
            }
            else
            {
                Mass[0, 0].Rectangle.X.Type = GUIValueTypes.AfterStart;
                Mass[0, 0].Rectangle.Y.Type = GUIValueTypes.AfterStart;

                Mass[0, 1].Rectangle.X.Type = GUIValueTypes.AfterStart;
                Mass[1, 0].Rectangle.Y.Type = GUIValueTypes.AfterStart;

                Mass[0, 2].Rectangle.X.Type = GUIValueTypes.AfterStart;
                Mass[2, 0].Rectangle.Y.Type = GUIValueTypes.AfterStart;
            }
        }

        private void UpdateCenterElementsHeight()
        {
            // Example: a 100-px-tall frame with 10-px top and bottom edges gives an 80-px middle
            // row. With BoundingFrame set, the middle row takes the full 100.
            float _Height = 0;
            if (BoundingFrame == true)
            {
                _Height = Rectangle.GSize.SizePixels.Y;
            }
            else
            {
                _Height = Rectangle.GSize.SizePixels.Y - Mass[1, 0].Rectangle.GSize.SizePixels.Y - Mass[1, 2].Rectangle.GSize.SizePixels.Y;
            }
            Mass[0, 1].Rectangle.GSize.Height.SetValue(_Height, GUIValueUnits.Pixel);
            Mass[1, 1].Rectangle.GSize.Height.SetValue(_Height, GUIValueUnits.Pixel);
            Mass[2, 1].Rectangle.GSize.Height.SetValue(_Height, GUIValueUnits.Pixel);
        }
        private void UpdateCenterElementsWidth()
        {
            // Same rule for width: the frame width minus the left and right edge widths, or the
            // full width when BoundingFrame is set.
            float _Width = 0;
            if (BoundingFrame == true)
            {
                _Width = Rectangle.GSize.SizePixels.X;
            }
            else
            {
                _Width = Rectangle.GSize.SizePixels.X - Mass[0, 1].Rectangle.GSize.SizePixels.X - Mass[2, 1].Rectangle.GSize.SizePixels.X;
            }
            Mass[1, 0].Rectangle.GSize.Width.SetValue(_Width, GUIValueUnits.Pixel);
            Mass[1, 1].Rectangle.GSize.Width.SetValue(_Width, GUIValueUnits.Pixel);
            Mass[1, 2].Rectangle.GSize.Width.SetValue(_Width, GUIValueUnits.Pixel);
        }

        /// <summary>
        /// Sets the size parent of the four edge cells; the corners follow through the links made
        /// in ConnectMassElements.
        /// </summary>
        public void SetBorderParent(GUIValue2 _Value)
        {
            SetLeftRightWidthBorderParent(_Value);
            SetTopBottomHeightBorderParent(_Value);
        }
        public void SetLeftRightWidthBorderParent(GUIValue2 _Value)
        {
            Mass[0, 1].Rectangle.GSize.Width.SetParent(_Value);
            Mass[2, 1].Rectangle.GSize.Width.SetParent(_Value);
        }
        public void SetTopBottomHeightBorderParent(GUIValue2 _Value)
        {
            Mass[1, 0].Rectangle.GSize.Height.SetParent(_Value);
            Mass[1, 2].Rectangle.GSize.Height.SetParent(_Value);
        }

        /// <summary>
        /// Sets only the four edge cells; each corner follows its linked edge.
        /// </summary>
        public void SetBorderSize(float _Value, GUIValueUnits _Units)
        {
            SetLeftRightWidthBorderSize(_Value, _Units);
            SetTopBottomHeightBorderSize(_Value, _Units);
        }
        public void SetLeftRightWidthBorderSize(float _Value, GUIValueUnits _Units)
        {
            Mass[0, 1].Rectangle.GSize.Width.SetValue(_Value, _Units);
            Mass[2, 1].Rectangle.GSize.Width.SetValue(_Value, _Units);
        }
        public void SetTopBottomHeightBorderSize(float _Value, GUIValueUnits _Units)
        {
            Mass[1, 0].Rectangle.GSize.Height.SetValue(_Value, _Units);
            Mass[1, 2].Rectangle.GSize.Height.SetValue(_Value, _Units);
        }
    }
}
