using System;
using System.Text;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace WebViewer
{
    public partial class MainPage : UserControl
    {
        const int ENTIREAREA_ACTION = 1;

        /// <summary>
        /// The page puts the viewer into a set-up mode. pageMode is a PageMode name; shape is what
        /// the mouse draws: Rect, Polygon (detection area), Line (virtual line), MaskPolygon, Entire
        /// (right-click for the whole-frame rule) or None. setmode ("VAMask", "Privacy_5190" or
        /// "-") and maskMode (the XML name infix: "VA", "Privacy", ...) are for the mask pages;
        /// maxCount is how many mask rectangles or polygons the camera takes (4 for motion areas).
        /// </summary>
        [ScriptableMember]
        public void SetPageMode(string pageMode, string shape, string setmode, string maskMode, int maxCount)
        {
            _pageMode = (PageMode)Enum.Parse(typeof(PageMode), pageMode, true);
            _setmode = setmode;
            _maskMode = maskMode;
            _maxMaskRect = maxCount;
            _maxMaskPolygon = maxCount;
            _isShape = (shape == "Rect");
            _isDrawingAreaZoom = false;
            _isDrawingPolygon = (shape == "Polygon");
            _isDrawingVLine = (shape == "Line");
            _isDrawingMaskPolygon = (shape == "MaskPolygon");
            EntireRuleRect.Visibility = (shape == "Entire" ? Visibility.Visible : Visibility.Collapsed);
            if (_isDrawingPolygon)
                DoDefArea();
            if (_isDrawingVLine)
                DoVLine();
            if (_isDrawingMaskPolygon)
            {
                // The next mask goes into the first slot that holds no kept mask.
                _maskPolygonCount = 0;
                for (int i = _maskPolygon.Length - 1; i >= 0; i--)
                {
                    if (_maskPolygon[i]._polylineCount < 4 || _maskPolygon[i]._isDeleted)
                        _currentMaskPolygon = i;
                    else
                        _maskPolygonCount++;
                }
                if (_maskPolygonCount < _maxMaskPolygon)
                    _maskPolygon[_currentMaskPolygon] = NewArea(_maskPolygon[_currentMaskPolygon]);
            }
        }

        /// <summary>
        /// The page has applied the mask XML it was given (ApplyMaskPolygon): masks can be drawn again.
        /// </summary>
        [ScriptableMember]
        public void SetCGIApplied()
        {
            _isCGIApplying = false;
        }

        #region Drawing helpers

        /// <summary>
        /// True when segments a1-a2 and b1-b2 cross; touching at an end point is not a crossing.
        /// </summary>
        private bool Intersection(Point a1, Point a2, Point b1, Point b2)
        {
            double d1 = Cross(b1, b2, a1);
            double d2 = Cross(b1, b2, a2);
            double d3 = Cross(a1, a2, b1);
            double d4 = Cross(a1, a2, b2);
            return ((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0));
        }

        static double Cross(Point o, Point a, Point b)
        {
            return (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);
        }

        /// <summary>
        /// True when p1-p2 crosses one of the edges already drawn between the first count points.
        /// </summary>
        private bool CrossesDrawnEdges(LineSegment[] polyline, int count, Point p1, Point p2)
        {
            for (int i = 0; i + 1 < count; i++)
            {
                if (Intersection(p1, p2, polyline[i].Point, polyline[i + 1].Point))
                    return true;
            }
            return false;
        }

        private bool CheckIntersectLine(Point p1, Point p2)
        {
            return CrossesDrawnEdges(_defArea[_currentArea]._polyline, _defArea[_currentArea]._polylineCount, p1, p2);
        }

        private bool CheckIntersectLine2(Point p1, Point p2)
        {
            return CrossesDrawnEdges(_vLine[_currentVLine]._polyline2, _vLine[_currentVLine]._polylineCount2, p1, p2);
        }

        private bool CheckMaskPolygonIntersectLine(Point p1, Point p2)
        {
            return CrossesDrawnEdges(_maskPolygon[_currentMaskPolygon]._polyline, _maskPolygon[_currentMaskPolygon]._polylineCount, p1, p2);
        }

        /// <summary>
        /// Keeps the area just drawn when its dialog gave it an event (without one it is dropped),
        /// then makes the first free slot an empty path on the canvas for the next clicks.
        /// </summary>
        private void DoDefArea()
        {
            DefArea area = _defArea[_currentArea];
            TransformCanvas.Children.Remove(area._tempLine);
            if (!area._isValid && area._polylineCount >= 4 && (area._defArea_entering || area._defArea_exiting || area._defArea_appearing))
            {
                area._isValid = true;
                _defAreaCount++;
                _areaCount++;
            }
            for (int i = 0; i < _defArea.Length; i++)
            {
                if (!_defArea[i]._isValid)
                {
                    _currentArea = i;
                    _defArea[i] = NewArea(_defArea[i]);
                    break;
                }
            }
        }

        /// <summary>
        /// The same for virtual lines: a line with a direction is kept; _areaCount counts areas and lines.
        /// </summary>
        private void DoVLine()
        {
            VLine line = _vLine[_currentVLine];
            TransformCanvas.Children.Remove(line._tempLine2);
            if (!line._isValid && line._polylineCount2 >= 2 && (line._vl_rt || line._vl_lt))
            {
                line._isValid = true;
                _vlineCount++;
                _areaCount++;
            }
            for (int i = 0; i < _vLine.Length; i++)
            {
                if (!_vLine[i]._isValid)
                {
                    _currentVLine = i;
                    TransformCanvas.Children.Remove(_vLine[i]._tempLine2);
                    TransformCanvas.Children.Remove(_vLine[i]._polygonPath2);
                    _vLine[i] = new VLine();
                    _vLine[i].id = i;
                    AddDrawingPath(_vLine[i]._polygonPath2, _vLine[i]._pg2, _vLine[i]._pf2);
                    break;
                }
            }
        }

        /// <summary>
        /// A new, empty area for old's slot; old's drawing leaves the canvas.
        /// </summary>
        private T NewArea<T>(T old) where T : DefArea, new()
        {
            TransformCanvas.Children.Remove(old._tempLine);
            TransformCanvas.Children.Remove(old._polygonPath);
            T area = new T();
            area.id = old.id;
            AddDrawingPath(area._polygonPath, area._pg, area._pf);
            return area;
        }

        private void AddDrawingPath(Path path, PathGeometry pg, PathFigure pf)
        {
            pg.Figures.Add(pf);
            path.Data = pg;
            path.Stroke = new SolidColorBrush(Colors.Yellow);
            path.StrokeThickness = 3.0;
            TransformCanvas.Children.Add(path);
        }

        /// <summary>
        /// A kept area whose dialog changed its events: with none left (Delete) it is removed.
        /// </summary>
        private void UpdateDeleteEvent(int id)
        {
            DefArea area = _defArea[id];
            if (!area._defArea_entering && !area._defArea_exiting && !area._defArea_appearing)
            {
                TransformCanvas.Children.Remove(area._polygonPath);
                area._isValid = false;
                _defAreaCount--;
                _areaCount--;
                DoDefArea();
            }
        }

        /// <summary>
        /// A kept virtual line whose dialog changed its direction: with none left (Delete) it is removed.
        /// </summary>
        private void UpdateDeleteEvent2(int id)
        {
            VLine line = _vLine[id];
            if (!line._vl_rt && !line._vl_lt)
            {
                TransformCanvas.Children.Remove(line._polygonPath2);
                line._isValid = false;
                _vlineCount--;
                _areaCount--;
                DoVLine();
            }
        }

        /// <summary>
        /// Puts the whole-frame rule in XMLData and asks the page to send it.
        /// </summary>
        private void SendXmlToServer(int action)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<EntireArea>");
            sb.Append("<Enable>" + (_isEntAreaEnabled ? 1 : 0) + "</Enable>");
            sb.Append("<AreaAppear>" + (_entArea_appearing ? 1 : 0) + "</AreaAppear>");
            sb.Append("<AreaDisappear>" + (_entArea_disappearing ? 1 : 0) + "</AreaDisappear>");
            sb.Append("<SceneChange>" + (_entArea_scenechange ? 1 : 0) + "</SceneChange>");
            sb.Append("</EntireArea>");
            _xmldata = sb.ToString();
            HtmlPage.Window.Invoke("SendXmlToServer", action);
        }

        /// <summary>
        /// Sends a Privacy7000 polygon mask (index, on or off, its corners in camera units) to the
        /// page to apply, like the other mask builders.
        /// </summary>
        private void SetPrivacyPolygonMask_ByCGI(int index, int enable)
        {
            MaskPolygon mask = _maskPolygon[index - 16];
            StringBuilder sb = new StringBuilder();
            sb.Append("<SetPrivacyPolygon><Index>" + index + "</Index><Enable>" + enable + "</Enable>");
            sb.Append("<NumPoint>" + mask._polylineCount + "</NumPoint>");
            for (int i = 0; i < mask._polylineCount; i++)
            {
                sb.Append("<Point><X>" + (int)(mask._polyline[i].Point.X * 4) + "</X><Y>" + (int)(mask._polyline[i].Point.Y * 4) + "</Y></Point>");
            }
            sb.Append("</SetPrivacyPolygon>");
            _isCGIApplying = true;
            _xmldata = sb.ToString();
            HtmlPage.Window.Invoke("ApplyMaskPolygon", _xmldata);
        }

        /// <summary>
        /// True for a mask index the camera has a channel for.
        /// </summary>
        private bool CheckChannel(int id)
        {
            return id >= 0 && id < _maxMaskRect;
        }

        /// <summary>
        /// Takes the yellow event border off the page.
        /// </summary>
        private void SetEventClear()
        {
            if (_eventrect != null)
                LayoutRoot.Children.Remove(_eventrect);
            _eventrect = null;
        }

        #endregion
    }
}
