/*
 * Handles the mask-area setup dialog, the redo callbacks that store flags for detection areas and
 * virtual lines, and mouse-move tracking for drawing on the overlay. VAMask_popUp opens the mask
 * window. If it closes with OK, it sends a semicolon-joined setting string over _maskSetupLink
 * and, for a new area, hands the area to the page. The two ReDo methods write flags into the
 * current slot only while that slot is not yet valid, then pass control to DoDefArea or DoVLine.
 * DrawOverlay_MouseMove follows the cursor to stretch the rubber-band lines for area, line and
 * mask drawing, and resizes the drag rectangle from _beginPt.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Browser;

namespace WebViewer
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Open Mask Polygon Region setting window
        /// </summary>
        public void VAMask_popUp(int id, bool isModifying)
        {
            MaskPolygonWindow vaMaskWin = new MaskPolygonWindow(isModifying, id);
            vaMaskWin.Show();
            // The result is read in the Closed handler, so nothing is sent until the window
            // closes; cancelling, or a failing CheckChannel(id), sends nothing and leaves
            // isMaskAreaDraw unchanged.
            vaMaskWin.Closed += new EventHandler(delegate(object sender, EventArgs args)
                {
                    if (vaMaskWin.DialogResult == true && CheckChannel(id))
                    {
                        // Fields are joined with semicolons in the order 3, name, colour index,
                        // id; for example, name Door, colour index 2 and id 1 give 3;Door;2;1.
                        string param = "3;" + vaMaskWin.NameTextBox.Text
                        + ";" + vaMaskWin.ColorCB.SelectedIndex.ToString()
                        + ";" + id.ToString();
                        _maskSetupLink.Send(param);
                        isMaskAreaDraw = false;
                        // A new area's corners go to the page's ApplyMaskPolygon as CGI XML.
                        if (!isModifying)
                            SetCGIAddVAMask(_privacyRect[id], vaMaskWin.NameTextBox.Text);
                    }
                });
        }

        #region Redo callback - Send settings to streamer

        /// <summary>
        /// The flags chosen for the area being drawn are stored in it (an area already kept keeps
        /// its own); DoDefArea then keeps or drops it and readies the next slot.
        /// </summary>
        private void ReDoDefArea(bool entering, bool exiting, bool appearing)
        {
            if (!_defArea[_currentArea]._isValid)
            {
                _defArea[_currentArea]._defArea_entering = entering;
                _defArea[_currentArea]._defArea_exiting = exiting;
                _defArea[_currentArea]._defArea_appearing = appearing;
            }
            DoDefArea();
        }

        /// <summary>
        /// Works like ReDoDefArea for virtual lines: the two direction flags are stored only while
        /// the current line is not yet valid, then DoVLine takes over.
        /// </summary>
        private void ReDoVLine(bool rt, bool lt)
        {
            if (!_vLine[_currentVLine]._isValid)
            {
                _vLine[_currentVLine]._vl_rt = rt;
                _vLine[_currentVLine]._vl_lt = lt;
            }
            DoVLine();
        }

        #endregion

        #region For Draw

        private void DrawOverlay_MouseMove(object sender, MouseEventArgs e)
        {
            System.Windows.Point currentPoint = e.GetPosition(sender as UIElement);
            // Each drawing mode is checked on its own, so every active mode moves the loose end of
            // its temporary line to the cursor and keeps that point in its _tempPt.
            if (_isDrawingPolygon)
            {
                _defArea[_currentArea]._tempLine.X2 = currentPoint.X;
                _defArea[_currentArea]._tempLine.Y2 = currentPoint.Y;
                _defArea[_currentArea]._tempPt = new Point(_defArea[_currentArea]._tempLine.X2, _defArea[_currentArea]._tempLine.Y2);
            }

            if (_isDrawingVLine)
            {
                _vLine[_currentVLine]._tempLine2.X2 = currentPoint.X;
                _vLine[_currentVLine]._tempLine2.Y2 = currentPoint.Y;
                _vLine[_currentVLine]._tempPt2 = new Point(_vLine[_currentVLine]._tempLine2.X2, _vLine[_currentVLine]._tempLine2.Y2);
            }

            if (_isDrawingMaskPolygon)
            {
                _maskPolygon[_currentMaskPolygon]._tempLine.X2 = currentPoint.X;
                _maskPolygon[_currentMaskPolygon]._tempLine.Y2 = currentPoint.Y;
                _maskPolygon[_currentMaskPolygon]._tempPt = new Point(_maskPolygon[_currentMaskPolygon]._tempLine.X2, _maskPolygon[_currentMaskPolygon]._tempLine.Y2);
            }

            if (_isShape)
            {
                // Without a pressed button there is no drag, so the method returns here and the
                // rectangle is left unchanged.
                if (!_isMouseDown)
                    return;
                
                // The point is clamped to this control's size so the rectangle cannot extend past
                // its edges.
                if (currentPoint.X > this.Width)
                    currentPoint.X = this.Width;
                if (currentPoint.Y > this.Height)
                    currentPoint.Y = this.Height;
                if (currentPoint.X < 0)
                    currentPoint.X = 0;
                if (currentPoint.Y < 0)
                    currentPoint.Y = 0;
            }

            if (_isShape)
            {
                // The rectangle is anchored at whichever corner keeps Width and Height
                // non-negative; for example, begin (100,50) and cursor (40,80) give Left 40, Width
                // 60, Top 50, Height 30.
                bool isLeftward = (_beginPt.X > currentPoint.X);
                bool isUpward = (_beginPt.Y > currentPoint.Y);

                if (isLeftward || isUpward)
                {
                    if (isLeftward)
                    {
                        _rect.SetValue(Canvas.LeftProperty, currentPoint.X);
                        _rect.Width = _beginPt.X - currentPoint.X;
                        if (!isUpward)
                        {
                            _rect.SetValue(Canvas.TopProperty, _beginPt.Y);
                            _rect.Height = currentPoint.Y - _beginPt.Y;
                        }
                    }
                    // When the drag goes both left and up, the block above has already set Left
                    // and Width, and this one sets Top and Height.
                    if (isUpward)
                    {
                        _rect.SetValue(Canvas.TopProperty, currentPoint.Y);
                        _rect.Height = _beginPt.Y - currentPoint.Y;
                        if (!isLeftward)
                        {
                            _rect.SetValue(Canvas.LeftProperty, _beginPt.X);
                            _rect.Width = currentPoint.X - _beginPt.X;
                        }
                    }
                }
                else
                {
                    _rect.SetValue(Canvas.LeftProperty, _beginPt.X);
                    _rect.SetValue(Canvas.TopProperty, _beginPt.Y);
                    _rect.Width = currentPoint.X - _beginPt.X;
                    _rect.Height = currentPoint.Y - _beginPt.Y;
                }
            }
        }

        #endregion

    }
}
