/*
 * Turns left-button presses on an overlay canvas into shapes, and handles the dialogs that edit
 * those shapes once they are drawn. A single press handler runs up to four stages in order, each
 * gated by mode flags. The stages are a dragged rectangle, a four-click detection area held in
 * _defArea, a two-click line held in _vLine, and a four-click mask polygon held in _maskPolygon.
 * Each stage works on the slot picked by its current index. Closing a shape tags its Path with the
 * slot id, subscribes a right-click handler and opens that shape's popup. Right-clicking the shape
 * later reopens the popup with isModifying set to true. The host page's DisableIVSelect script is
 * called with "1" while a shape or dialog is in progress and with "0" when a dialog closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Net.Sockets;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.IO;
using System.Windows.Browser;

namespace WebViewer
{
    public partial class MainPage : UserControl
    {
        #region MDRule, Privacy, ROI, Cloaking_5190

        private void DrawOverlay_MouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            Point pt1 = e.GetPosition(sender as UIElement);
            // The press position is stored for these two set modes before the context-menu check,
            // so it is recorded even when the press is then ignored.
            if (_setmode == "Privacy_5190" || _setmode == "VAMask")
            {
                _mouseLeftButtonDownX = Convert.ToInt32(pt1.X);
                _mouseLeftButtonDownY = Convert.ToInt32(pt1.Y);
                System.Diagnostics.Debug.WriteLine("[Privacy] Mouse Left Button Down : X - " + _mouseLeftButtonDownX + ", Y -" + _mouseLeftButtonDownY);
            }
            
            // While the context menu is shown, the press only records that position and draws
            // nothing.
            if (ContextMenu.Visibility == Visibility.Visible) return;
            // When the model init parameter contains "3371" in rule mode, only one rectangle may
            // exist. Returning here also skips the polygon, line and mask stages for this press.
            if (Application.Current.Host.InitParams["model"].Contains("3371") && _pageMode == PageMode.IVandMDRule)
            {
                System.Diagnostics.Debug.WriteLine("[SNx-3371] : Restrict MD Area Draw DrawOverlay_MouseLeftButtonDown");
                if (_rectcount >= 1) return;
            }

            if (_isShape)
            {
                // When the rectangle limit is reached outside area-zoom drawing, rectangle drawing
                // is switched off and the whole handler returns. No later stage runs on this
                // click.
                if (_rectcount >= _maxMaskRect && !this._isDrawingAreaZoom)
                {
                    _isShape = false;
                    return;
                }
                else if (this._isDrawingAreaZoom && !_isAZMoving)
                {
                    // The previous area-zoom rectangle is taken off the canvas so that only one
                    // zoom box is visible at a time.
                    TransformCanvas.Children.Remove(_blcRect);
                }
                
                // A press during an area-zoom move starts no new rectangle and ends the handler.
                if (this._isDrawingAreaZoom && _isAZMoving) return;

                if (_pageMode == PageMode.VAMaskRect || _pageMode == PageMode.BackLightCompensation || _pageMode == PageMode.Privacy7000)
                {
                    // No rectangle is started while a CGI request is being applied.
                    if (this._isCGIApplying) return;
                    // After this loop, _currentRect is the highest index whose _privacyRect slot
                    // is non-null, and it keeps its old value if every slot is null. For example,
                    // with slots 0 and 2 filled it becomes 2.
                    for (int i = 0; i < _maxMaskRect; i++)
                    {
                        if (_privacyRect[i] != null) _currentRect = i;
                    }                        
                }

                _beginPt = e.GetPosition(sender as UIElement);
                System.Diagnostics.Debug.WriteLine("[SNP-5200] _beginPt : " + _beginPt);
                _isMouseDown = true;
                // Capturing the mouse keeps move and release events on TransformCanvas even if the
                // pointer leaves it during the drag.
                TransformCanvas.CaptureMouse();
                // Whatever rectangle _rect still refers to is removed before a new one replaces
                // it, so each press leaves at most one in-progress rectangle on the canvas.
                TransformCanvas.Children.Remove(this._rect);
                Rectangle rect = new Rectangle();
                TransformCanvas.Children.Add(rect);
                // The new rectangle is anchored at the press point with zero size. Its extent
                // comes from later pointer positions relative to _beginPt.
                rect.SetValue(Canvas.LeftProperty, _beginPt.X);
                rect.SetValue(Canvas.TopProperty, _beginPt.Y);
                rect.Width = 0.0;
                rect.Height = 0.0;
                // Area zoom gets a yellow outline with a clear fill. Rule and ROI modes get
                // translucent cyan. Every other mode fills with _currentPrivacyColor and no
                // visible stroke.
                if (this._isDrawingAreaZoom)
                {
                    rect.Stroke = new SolidColorBrush(Colors.Yellow);
                    rect.Fill = new SolidColorBrush(Colors.Transparent);
                }
                else
                {
                    if (_pageMode == PageMode.IVandMDRule || _pageMode == PageMode.ROIArea)
                    {
                        rect.Stroke = new SolidColorBrush(Colors.Cyan);
                        rect.Fill = new SolidColorBrush(Colors.Cyan);
                        rect.Opacity = 0.3;
                    }
                    else
                    {
                        rect.Stroke = new SolidColorBrush(Colors.Transparent);
                        rect.Fill = new SolidColorBrush(_currentPrivacyColor);
                    }
                }
                rect.StrokeThickness = 1.0;
                this._rect = rect;
            }

            // The area and line stages each allow three shapes, or one when the model contains
            // "3371". Both the stage's own count and _areaCount must be below that limit.
            int maxShapes = 3;
            bool canDraw = false;

            if (Application.Current.Host.InitParams["model"].Contains("3371"))
            {
                System.Diagnostics.Debug.WriteLine("[SNx-3371] : _isDrawingPolygon : " + _isDrawingPolygon);
                System.Diagnostics.Debug.WriteLine("[SNx-3371] : _defAreaCount : " + _defAreaCount);
                System.Diagnostics.Debug.WriteLine("[SNx-3371] : _areaCount : " + _areaCount);

                maxShapes = 1;
                if (_isDrawingPolygon && _defAreaCount < maxShapes && _areaCount < maxShapes)
                {
                    canDraw = true;
                }
            }
            else
            {
                
                if (_isDrawingPolygon && _defAreaCount < 3 && _areaCount < 3)
                {
                    canDraw = true;
                }
            }

            if (canDraw)
            {
                // Clicks with Y above 248 or below 8 are ignored. Because this returns, the line
                // and mask stages are skipped as well.
                if (pt1.Y > 248 || pt1.Y < 8) return;
                HtmlPage.Window.Invoke("DisableIVSelect", "1");
                _isDrawingProgress = true;
                // A fresh segment is put into the slot at _polylineCount before any check runs. If
                // the click is then rejected, the slot keeps an unused segment that the next click
                // replaces.
                _defArea[_currentArea]._polyline[_defArea[_currentArea]._polylineCount] = new LineSegment();
                // The first click becomes the figure's StartPoint and collapses the rubber-band
                // line onto it. Later clicks start the band from _tempPt.
                if (_defArea[_currentArea]._polylineCount == 0)
                {
                    _defArea[_currentArea]._pf.StartPoint = pt1;
                    _defArea[_currentArea]._tempLine.X1 = _defArea[_currentArea]._pf.StartPoint.X;
                    _defArea[_currentArea]._tempLine.Y1 = _defArea[_currentArea]._pf.StartPoint.Y;
                    _defArea[_currentArea]._tempLine.X2 = _defArea[_currentArea]._pf.StartPoint.X;
                    _defArea[_currentArea]._tempLine.Y2 = _defArea[_currentArea]._pf.StartPoint.Y;
                }
                else
                {
                    _defArea[_currentArea]._tempLine.X1 = _defArea[_currentArea]._tempPt.X;
                    _defArea[_currentArea]._tempLine.Y1 = _defArea[_currentArea]._tempPt.Y;
                    _defArea[_currentArea]._tempLine.X2 = _defArea[_currentArea]._tempPt.X;
                    _defArea[_currentArea]._tempLine.Y2 = _defArea[_currentArea]._tempPt.Y;
                }
                _defArea[_currentArea]._tempLine.Stroke = new SolidColorBrush(Colors.Yellow);
                _defArea[_currentArea]._tempLine.StrokeThickness = 3.0;
                // The rubber-band line is added to the canvas only once, because adding an element
                // that is already a child would fail.
                if (!TransformCanvas.Children.Contains(_defArea[_currentArea]._tempLine)) TransformCanvas.Children.Add(_defArea[_currentArea]._tempLine);

                // From the fourth click on, the edge from the last vertex to the click goes
                // through CheckIntersectLine. If that returns true, the click is dropped and the
                // band is re-anchored at the last vertex.
                if (_defArea[_currentArea]._polylineCount > 2)
                {
                    if (this.CheckIntersectLine(pt1, _defArea[_currentArea]._polyline[_defArea[_currentArea]._polylineCount - 1].Point))
                    {
                        _defArea[_currentArea]._tempLine.X1 = _defArea[_currentArea]._polyline[_defArea[_currentArea]._polylineCount - 1].Point.X;
                        _defArea[_currentArea]._tempLine.Y1 = _defArea[_currentArea]._polyline[_defArea[_currentArea]._polylineCount - 1].Point.Y;
                        return;
                    }
                }

                // The first vertex is also stored as segment 0, a segment to the start point
                // itself. As a result, _polylineCount counts every accepted click.
                _defArea[_currentArea]._polyline[_defArea[_currentArea]._polylineCount].Point = pt1;
                _defArea[_currentArea]._pf.Segments.Add(_defArea[_currentArea]._polyline[_defArea[_currentArea]._polylineCount]);
                _defArea[_currentArea]._polylineCount++;
                // The count rises by one per accepted click, and this block either closes the
                // figure or steps the count back to 3. A finished area therefore always has
                // exactly four vertices.
                if (_defArea[_currentArea]._polylineCount >= 4)
                {
                    // The closing edge from the start point to the newest vertex is checked. If it
                    // fails, that vertex is removed and the band returns to the previous vertex,
                    // so the user must pick a different fourth point.
                    if (this.CheckIntersectLine(_defArea[_currentArea]._pf.StartPoint, _defArea[_currentArea]._polyline[_defArea[_currentArea]._polylineCount - 1].Point))
                    {
                        _defArea[_currentArea]._tempLine.X1 = _defArea[_currentArea]._polyline[_defArea[_currentArea]._polylineCount - 2].Point.X;
                        _defArea[_currentArea]._tempLine.Y1 = _defArea[_currentArea]._polyline[_defArea[_currentArea]._polylineCount - 2].Point.Y;
                        _defArea[_currentArea]._pf.Segments.Remove(_defArea[_currentArea]._polyline[_defArea[_currentArea]._polylineCount - 1]);
                        _defArea[_currentArea]._polylineCount--;
                        return;
                    }
                    // The figure is closed and filled with translucent gray, and the area is
                    // marked as no longer being drawn.
                    _defArea[_currentArea]._pf.IsClosed = true;
                    _defArea[_currentArea]._pf.IsFilled = true;
                    _defArea[_currentArea]._polygonPath.Fill = new SolidColorBrush(Color.FromArgb(0x64, 200, 200, 200));
                    _isDrawingPolygon = false;
                    // The Tag holds the slot id, and _polygonPath_MouseRightButtonUp casts it back
                    // to int to find the slot.
                    _defArea[_currentArea]._polygonPath.Tag = _defArea[_currentArea].id;
                    // The right-click handler is attached each time a polygon closes; a slot is
                    // drawn again on a new DefArea (DoDefArea), so it has one subscription.
                    _defArea[_currentArea]._polygonPath.MouseRightButtonUp += new MouseButtonEventHandler(this._polygonPath_MouseRightButtonUp);

                    _isDrawingProgress = false;
                    // The new area opens its settings popup with isModifying set to false.
                    _polygonPath_popUp(_defArea[_currentArea].id, false);
                }
            }            

            canDraw = false;
            if (Application.Current.Host.InitParams["model"].Contains("3371"))
            {
                maxShapes = 1;
                System.Diagnostics.Debug.WriteLine("[SNx-3371] : _isDrawingVLine : " + _isDrawingVLine);
                System.Diagnostics.Debug.WriteLine("[SNx-3371] : _vlineCount : " + _vlineCount);
                System.Diagnostics.Debug.WriteLine("[SNx-3371] : _areaCount : " + _areaCount);

                if (_isDrawingVLine && _vlineCount < maxShapes && _areaCount < maxShapes)
                {
                    canDraw = true;
                }
            }
            else
            {
                if (_isDrawingVLine && _vlineCount < 3 && _areaCount < 3)
                {
                    canDraw = true;
                }
            }

            if (canDraw)
            {
                // The line stage uses the same Y range of 8 to 248, and its returns also skip the
                // mask stage.
                if (pt1.Y > 248 || pt1.Y < 8) return;
                HtmlPage.Window.Invoke("DisableIVSelect", "1");
                _isDrawingProgress = true;
                _vLine[_currentVLine]._polyline2[_vLine[_currentVLine]._polylineCount2] = new LineSegment();
                if (_vLine[_currentVLine]._polylineCount2 == 0)
                {
                    _vLine[_currentVLine]._pf2.StartPoint = pt1;
                    _vLine[_currentVLine]._tempLine2.X1 = _vLine[_currentVLine]._pf2.StartPoint.X;
                    _vLine[_currentVLine]._tempLine2.Y1 = _vLine[_currentVLine]._pf2.StartPoint.Y;
                    _vLine[_currentVLine]._tempLine2.X2 = _vLine[_currentVLine]._pf2.StartPoint.X;
                    _vLine[_currentVLine]._tempLine2.Y2 = _vLine[_currentVLine]._pf2.StartPoint.Y;
                }
                else
                {
                    _vLine[_currentVLine]._tempLine2.X1 = _vLine[_currentVLine]._tempPt2.X;
                    _vLine[_currentVLine]._tempLine2.Y1 = _vLine[_currentVLine]._tempPt2.Y;
                    _vLine[_currentVLine]._tempLine2.X2 = _vLine[_currentVLine]._tempPt2.X;
                    _vLine[_currentVLine]._tempLine2.Y2 = _vLine[_currentVLine]._tempPt2.Y;
                }
                _vLine[_currentVLine]._tempLine2.Stroke = new SolidColorBrush(Colors.Yellow);
                _vLine[_currentVLine]._tempLine2.StrokeThickness = 3.0;
                if (!TransformCanvas.Children.Contains(_vLine[_currentVLine]._tempLine2)) TransformCanvas.Children.Add(_vLine[_currentVLine]._tempLine2);

                if (_vLine[_currentVLine]._polylineCount2 > 2)
                {
                    if (this.CheckIntersectLine2(pt1, _vLine[_currentVLine]._polyline2[_vLine[_currentVLine]._polylineCount2 - 1].Point))
                    {
                        _vLine[_currentVLine]._tempLine2.X1 = _vLine[_currentVLine]._polyline2[_vLine[_currentVLine]._polylineCount2 - 1].Point.X;
                        _vLine[_currentVLine]._tempLine2.Y1 = _vLine[_currentVLine]._polyline2[_vLine[_currentVLine]._polylineCount2 - 1].Point.Y;
                        return;
                    }
                }

                // The line closes on its second point, so this check only runs for the second
                // click. That click is rejected when it lies within 32 of the first point. For
                // example, (10,10) to (30,30) gives sqrt(400+400), about 28.3, so it is rejected.
                if (_vLine[_currentVLine]._polylineCount2 >= 1)
                {
                    double distance = Math.Sqrt(Math.Abs(Math.Pow(pt1.X - _vLine[_currentVLine]._polyline2[0].Point.X, 2)) + Math.Abs(Math.Pow(pt1.Y - _vLine[_currentVLine]._polyline2[0].Point.Y, 2)));
                    if (distance <= 32)
                    {                        
                        _vLine[_currentVLine]._tempLine2.X1 = _vLine[_currentVLine]._polyline2[_vLine[_currentVLine]._polylineCount2 - 1].Point.X;
                        _vLine[_currentVLine]._tempLine2.Y1 = _vLine[_currentVLine]._polyline2[_vLine[_currentVLine]._polylineCount2 - 1].Point.Y;
                        return;                        
                    }                    
                }

                _vLine[_currentVLine]._polyline2[_vLine[_currentVLine]._polylineCount2].Point = pt1;
                _vLine[_currentVLine]._pf2.Segments.Add(_vLine[_currentVLine]._polyline2[_vLine[_currentVLine]._polylineCount2]);
                _vLine[_currentVLine]._polylineCount2++;

                // After two accepted points the figure stays open and unfilled, so it is drawn as
                // a single segment. It is then tagged and wired the same way as an area.
                if (_vLine[_currentVLine]._polylineCount2 >= 2)
                {                    
                    _vLine[_currentVLine]._pf2.IsClosed = false;
                    _vLine[_currentVLine]._pf2.IsFilled = false;
                    _isDrawingVLine = false;
                    _vLine[_currentVLine]._polygonPath2.Fill = new SolidColorBrush(Color.FromArgb(0x64, 200, 200, 200));
                    _vLine[_currentVLine]._polygonPath2.Tag = _vLine[_currentVLine].id;
                    _vLine[_currentVLine]._polygonPath2.MouseRightButtonUp += new MouseButtonEventHandler(this._polygonPath2_MouseRightButtonUp);
                    _isDrawingProgress = false;

                    _polygonPath2_popUp(_vLine[_currentVLine].id, false);
                }
            }

            // Mask polygons are limited to _maxMaskPolygon and are not started while a CGI request
            // is being applied. This stage has no Y-range check.
            if (_isDrawingMaskPolygon && _maskPolygonCount < _maxMaskPolygon && !_isCGIApplying)
            {
                if (_pageMode == PageMode.Privacy7000)
                {
                    HtmlPage.Window.Invoke("DisableShapeSelect", "1");
                }

                _isDrawingProgress = true;
				
                // Vertex handling follows the area stage, with its own intersection test,
                // CheckMaskPolygonIntersectLine.
                _maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount] = new LineSegment();
                if (_maskPolygon[_currentMaskPolygon]._polylineCount == 0)
                {
                    _maskPolygon[_currentMaskPolygon]._pf.StartPoint = pt1;
                    _maskPolygon[_currentMaskPolygon]._tempLine.X1 = _maskPolygon[_currentMaskPolygon]._pf.StartPoint.X;
                    _maskPolygon[_currentMaskPolygon]._tempLine.Y1 = _maskPolygon[_currentMaskPolygon]._pf.StartPoint.Y;
                    _maskPolygon[_currentMaskPolygon]._tempLine.X2 = _maskPolygon[_currentMaskPolygon]._pf.StartPoint.X;
                    _maskPolygon[_currentMaskPolygon]._tempLine.Y2 = _maskPolygon[_currentMaskPolygon]._pf.StartPoint.Y;
                }
                else
                {
                    _maskPolygon[_currentMaskPolygon]._tempLine.X1 = _maskPolygon[_currentMaskPolygon]._tempPt.X;
                    _maskPolygon[_currentMaskPolygon]._tempLine.Y1 = _maskPolygon[_currentMaskPolygon]._tempPt.Y;
                    _maskPolygon[_currentMaskPolygon]._tempLine.X2 = _maskPolygon[_currentMaskPolygon]._tempPt.X;
                    _maskPolygon[_currentMaskPolygon]._tempLine.Y2 = _maskPolygon[_currentMaskPolygon]._tempPt.Y;
                }
                _maskPolygon[_currentMaskPolygon]._tempLine.Stroke = new SolidColorBrush(Colors.Yellow);
                _maskPolygon[_currentMaskPolygon]._tempLine.StrokeThickness = 3.0;
                if (!TransformCanvas.Children.Contains(_maskPolygon[_currentMaskPolygon]._tempLine)) TransformCanvas.Children.Add(_maskPolygon[_currentMaskPolygon]._tempLine);

                if (_maskPolygon[_currentMaskPolygon]._polylineCount > 2)
                {
                    if (this.CheckMaskPolygonIntersectLine(pt1, _maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount - 1].Point))
                    {
                        _maskPolygon[_currentMaskPolygon]._tempLine.X1 = _maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount - 1].Point.X;
                        _maskPolygon[_currentMaskPolygon]._tempLine.Y1 = _maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount - 1].Point.Y;
                        return;
                    }
                }
                
                // Outside Privacy7000, a click within 32 of the previous vertex is rejected, which
                // prevents very short edges.
                if (_maskPolygon[_currentMaskPolygon]._polylineCount >= 1)
                {
                    double distance = Math.Sqrt(Math.Abs(Math.Pow(pt1.X - _maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount-1].Point.X, 2)) + Math.Abs(Math.Pow(pt1.Y - _maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount - 1].Point.Y, 2)));
                    if (distance <= 32 && (_pageMode != PageMode.Privacy7000))
                    {
                        _maskPolygon[_currentMaskPolygon]._tempLine.X1 = _maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount - 1].Point.X;
                        _maskPolygon[_currentMaskPolygon]._tempLine.Y1 = _maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount - 1].Point.Y;
                        return;
                    }
                }
                
                _maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount].Point = pt1;
                _maskPolygon[_currentMaskPolygon]._pf.Segments.Add(_maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount]);
                _maskPolygon[_currentMaskPolygon]._polylineCount++;

                // As with areas, the polygon closes on its fourth vertex. The distance here is
                // measured from vertex 0 to the newest vertex and serves as the second rejection
                // test.
                if (_maskPolygon[_currentMaskPolygon]._polylineCount >= 4)
                {
                    double distance = Math.Sqrt(Math.Abs(Math.Pow(_maskPolygon[_currentMaskPolygon]._polyline[0].Point.X - _maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount - 1].Point.X, 2)) + Math.Abs(Math.Pow(_maskPolygon[_currentMaskPolygon]._polyline[0].Point.Y - _maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount - 1].Point.Y, 2)));
                    if (this.CheckMaskPolygonIntersectLine(_maskPolygon[_currentMaskPolygon]._pf.StartPoint, _maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount - 1].Point))
                    {
                        _maskPolygon[_currentMaskPolygon]._tempLine.X1 = _maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount - 2].Point.X;
                        _maskPolygon[_currentMaskPolygon]._tempLine.Y1 = _maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount - 2].Point.Y;
                        _maskPolygon[_currentMaskPolygon]._pf.Segments.Remove(_maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount - 1]);
                        _maskPolygon[_currentMaskPolygon]._polylineCount--;
                        return;
                    }
                    else if (distance <= 32 && (_pageMode != PageMode.Privacy7000))
                    {
                        _maskPolygon[_currentMaskPolygon]._tempLine.X1 = _maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount - 2].Point.X;
                        _maskPolygon[_currentMaskPolygon]._tempLine.Y1 = _maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount - 2].Point.Y;
                        _maskPolygon[_currentMaskPolygon]._pf.Segments.Remove(_maskPolygon[_currentMaskPolygon]._polyline[_maskPolygon[_currentMaskPolygon]._polylineCount - 1]);
                        _maskPolygon[_currentMaskPolygon]._polylineCount--;
                        return;
                    }
                    // The closed mask is filled solid gray and tagged with its id for the
                    // right-click handler.
                    _maskPolygon[_currentMaskPolygon]._pf.IsClosed = true;
                    _maskPolygon[_currentMaskPolygon]._pf.IsFilled = true;

                    _maskPolygon[_currentMaskPolygon]._polygonPath.MouseRightButtonUp += new MouseButtonEventHandler(this.MaskPolygon_MouseRightButtonUp);
                    _maskPolygon[_currentMaskPolygon]._polygonPath.Fill = new SolidColorBrush(Colors.Gray);
                    _isDrawingMaskPolygon = false;
                    _maskPolygon[_currentMaskPolygon]._polygonPath.Tag = _maskPolygon[_currentMaskPolygon].id;
                    _isDrawingProgress = false;
                    this.MaskPolygon_popUp(_maskPolygon[_currentMaskPolygon].id, false);
                }
            }
        }

        /// <summary>
        /// This is the shoelace formula over the _polylineCount vertices, wrapping from the last
        /// vertex back to the first through the modulo. For the square (0,0),(10,0),(10,10),(0,10),
        /// the sum is 0+100+100+0=200, which halves to 100. With no vertices the loop does not run
        /// and the result is 0.
        /// </summary>
        private double GetAreaSize(DefArea target)
        {
            double size = 0;
            int pointCnt = target._polylineCount;
            for(int i=0; i<pointCnt; i++)
            {
                int j = (i + 1) % (pointCnt);
                Point pi = target._polyline[i].Point;
                Point pj = target._polyline[j].Point;
                double xi = pi.X;
                double xj = pj.X;
                double yi = pi.Y;
                double yj = pj.Y;

                size += xi * yj;
                size -= yi * xj;
            }

            size /= 2;
            // Taking the absolute value gives the same size for clockwise and counter-clockwise
            // vertex order.
            size = Math.Abs(size);
            return size;
        }

        /// <summary>
        /// Right-clicks are ignored in Live mode. Otherwise the Tag set when the area closed gives
        /// the slot id, and the popup reopens in modify mode.
        /// </summary>
        private void _polygonPath_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_pageMode == PageMode.Live) return;
            int id = (int)((sender as System.Windows.Shapes.Path).Tag);
            this._polygonPath_popUp(id, true);
        }

        private void _polygonPath2_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_pageMode == PageMode.Live) return;
            int id = (int)((sender as System.Windows.Shapes.Path).Tag);
            this._polygonPath2_popUp(id, true);
        }

        private void MaskPolygon_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_pageMode == PageMode.Live) return;
            int id = (int)((sender as System.Windows.Shapes.Path).Tag);
            this.MaskPolygon_popUp(id, true);
        }

        /// <summary>
        /// VAMask rectangles carry their id in the Rectangle's Tag rather than in a Path.
        /// </summary>
        private void VAMask_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_pageMode == PageMode.Live) return;
            int id = (int)((sender as Rectangle).Tag);
            this.VAMask_popUp(id, true);
        }

        private void EntireRuleRect_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.SetEntireRule();
        }

        /// <summary>
        /// The dialog starts from the current whole-area flags. On OK, the flags are copied back
        /// and sent with ENTIREAREA_ACTION only when at least one of the four differs. Cancel
        /// leaves the stored flags as they were.
        /// </summary>
        private void SetEntireRule()
        {
            HtmlPage.Window.Invoke("DisableIVSelect", "1");
            EntireAreaWindow eaWin = new EntireAreaWindow(_entArea_appearing, _entArea_disappearing, _entArea_scenechange, _isEntAreaEnabled);
            eaWin.Show();
            eaWin.Closed += delegate(object eaWin_s, EventArgs eaWin_e)
            {
                HtmlPage.Window.Invoke("DisableIVSelect", "0");

                if (eaWin.DialogResult == true)
                {
                    if (_entArea_appearing != eaWin._appearing || _entArea_disappearing != eaWin._disappearing || _entArea_scenechange != eaWin._scenechange || _isEntAreaEnabled != eaWin._isEnabled)
                    {
                        _entArea_appearing = eaWin._appearing;
                        _entArea_disappearing = eaWin._disappearing;
                        _entArea_scenechange = eaWin._scenechange;
                        _isEntAreaEnabled = eaWin._isEnabled;

                        SendXmlToServer(ENTIREAREA_ACTION);
                    }
                }
            };
        }

        public void _polygonPath_popUp(int id, bool isModifying)
        {
            int i = id;

            HtmlPage.Window.Invoke("DisableIVSelect", "1");
            DefAreaWindow defAreaWin = new DefAreaWindow(_defArea[i]._defArea_entering, _defArea[i]._defArea_exiting, _defArea[i]._defArea_appearing);
            // An area of 2000 or less is discarded without the dialog ever being shown. Its band
            // and path leave the canvas, its segments and count are cleared, and it is marked
            // invalid. ReDoDefArea then receives the flags of the dialog that was never opened.
            double resultAreaSize = this.GetAreaSize(_defArea[i]);

            if (resultAreaSize <= 2000)
            {
                TransformCanvas.Children.Remove(_defArea[i]._tempLine);
                _defArea[i]._polyline.Initialize();
                _defArea[i]._pf.Segments.Clear();
                _defArea[i]._pg.Figures.Clear();
                TransformCanvas.Children.Remove(_defArea[i]._polygonPath);
                _defArea[i]._polylineCount = 0;
                _defArea[i]._isValid = false;

                this.ReDoDefArea(defAreaWin._entering, defAreaWin._exiting, defAreaWin._appearing);

                HtmlPage.Window.Invoke("DisableIVSelect", "0");

            }
            else
            {
                defAreaWin.Show();
                defAreaWin.Closed += delegate(object defAreaWin_s, EventArgs defAreaWin_e)
                {
                    HtmlPage.Window.Invoke("DisableIVSelect", "0");
                    
                    if (defAreaWin.DialogResult == true)
                    {
                        // For an area not yet valid, ReDoDefArea runs only when at most one of the
                        // three flags is set. Any choice with two or more flags set leaves the
                        // area as it is.
                        if (!this._defArea[i]._isValid)
                        {
                            if (defAreaWin._entering == true && defAreaWin._exiting == false && defAreaWin._appearing == false)
                                this.ReDoDefArea(defAreaWin._entering, defAreaWin._exiting, defAreaWin._appearing);
                            else if (defAreaWin._entering == false && defAreaWin._exiting == true && defAreaWin._appearing == false)
                                this.ReDoDefArea(defAreaWin._entering, defAreaWin._exiting, defAreaWin._appearing);
                            else if (defAreaWin._entering == false && defAreaWin._exiting == false && defAreaWin._appearing == true)
                                this.ReDoDefArea(defAreaWin._entering, defAreaWin._exiting, defAreaWin._appearing);
                            else if (defAreaWin._entering == false && defAreaWin._exiting == false && defAreaWin._appearing == false)
                                this.ReDoDefArea(defAreaWin._entering, defAreaWin._exiting, defAreaWin._appearing);
                        }
                        else if (((this._defArea[i]._defArea_entering != defAreaWin._entering || this._defArea[i]._defArea_exiting != defAreaWin._exiting) || this._defArea[i]._defArea_appearing != defAreaWin._appearing))
                        {
                            // For an existing area, the new flags are stored and UpdateDeleteEvent
                            // is called only when at least one flag changed.
                            this._defArea[i]._defArea_entering = defAreaWin._entering;
                            this._defArea[i]._defArea_exiting = defAreaWin._exiting;
                            this._defArea[i]._defArea_appearing = defAreaWin._appearing;
                            this.UpdateDeleteEvent(i);
                        }
                    }
                };
            }
        }

        public void _polygonPath2_popUp(int id, bool isModifying)
        {
            int i = id;
            HtmlPage.Window.Invoke("DisableIVSelect", "1");
            VirtualLineWindow vlWin = new VirtualLineWindow(_vLine[i]._vl_rt, _vLine[i]._vl_lt);
            vlWin.Show();

            vlWin.Closed += delegate(object vlWin_s, EventArgs vlWin_e)
            {
                HtmlPage.Window.Invoke("DisableIVSelect", "0");
                if (vlWin.DialogResult == true)
                {
                    // The same scheme as the detection area: a new line is redone for each
                    // direction choice or none. An existing line is updated only when a direction
                    // flag changed.
                    if (!this._vLine[i]._isValid)
                    {                        
                        if (vlWin._rt == true && vlWin._lt == false)
                            this.ReDoVLine(vlWin._rt, vlWin._lt);
                        else if (vlWin._rt == false && vlWin._lt == true)
                            this.ReDoVLine(vlWin._rt, vlWin._lt);                        
                        else if (vlWin._rt == false && vlWin._lt == false)                        
                            this.ReDoVLine(vlWin._rt, vlWin._lt);                        
                        else if (vlWin._rt == true && vlWin._lt == true)
                            this.ReDoVLine(vlWin._rt, vlWin._lt);
                    }
                    else
                    {
                        // An existing line is updated through UpdateDeleteEvent2 only when one of
                        // its two direction flags differs from the dialog.
                        if (this._vLine[i]._vl_lt != vlWin._lt || this._vLine[i]._vl_rt != vlWin._rt)
                        {
                            this._vLine[i]._vl_rt = vlWin._rt;
                            this._vLine[i]._vl_lt = vlWin._lt;
                            this.UpdateDeleteEvent2(i);
                        }
                    }
                }
            };
        }
        
        public void MaskPolygon_popUp(int id, bool isModifying)
        {
            int i = id;
            MaskPolygonWindow privacyPolygonWin;
            // In Privacy7000 the number shown in the dialog and the number sent by CGI are the
            // slot index plus 16. Slot 0 becomes 16 there.
            if (_pageMode == PageMode.Privacy7000)
                privacyPolygonWin = new MaskPolygonWindow(isModifying, id + 16);
            else
                privacyPolygonWin = new MaskPolygonWindow(isModifying, id);
            privacyPolygonWin.Show();
            privacyPolygonWin.Closed += delegate(object privacyPolygonWin_s, EventArgs privacyPolygonWin_e)
            {
                // OK keeps the mask and Cancel removes its path and marks it deleted. If
                // DialogResult is null, _isDeleted stays as it was. In every case the slot's
                // _isValid is cleared.
                if (privacyPolygonWin.DialogResult == true)
                {
                    _maskPolygon[i]._isDeleted = false;
                }
                else if (privacyPolygonWin.DialogResult == false)
                {
                    this.TransformCanvas.Children.Remove(_maskPolygon[i]._polygonPath);
                    _maskPolygon[i]._isDeleted = true;
                }
                _maskPolygon[i]._isValid = false;

                if (_pageMode == PageMode.Privacy7000)
                {
                    // In Privacy7000 the result goes straight to the device as the offset id, with
                    // 1 to keep the mask and 0 to delete it.
                    SetPrivacyPolygonMask_ByCGI(i + 16, (_maskPolygon[i]._isDeleted == true ? 0 : 1));
                }
                    
            };
        }
        #endregion
    }
}
