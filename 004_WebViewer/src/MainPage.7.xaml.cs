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
        /// Keeps a finished detection area and makes the first free slot the one to draw next.
        /// </summary>
        private void DoDefArea()
        {
            DefArea area = _defArea[_currentArea];
            if (!area._isValid && area._polylineCount >= 4)
            {
                area._isValid = true;
                _defAreaCount++;
                _areaCount++;
            }
            _isDrawingPolygon = false;
            for (int i = 0; i < _defArea.Length; i++)
            {
                if (!_defArea[i]._isValid)
                {
                    _currentArea = i;
                    area = _defArea[i];
                    TransformCanvas.Children.Remove(area._tempLine);
                    area._pf.Segments.Clear();
                    area._pg.Figures.Clear();
                    area._pg.Figures.Add(area._pf);
                    area._polygonPath.Data = area._pg;
                    area._polygonPath.Stroke = new SolidColorBrush(Colors.Yellow);
                    area._polygonPath.StrokeThickness = 3.0;
                    area._polylineCount = 0;
                    if (!TransformCanvas.Children.Contains(area._polygonPath))
                        TransformCanvas.Children.Add(area._polygonPath);
                    _isDrawingPolygon = (_pageMode == PageMode.IVRule || _pageMode == PageMode.IVandMDRule);
                    break;
                }
            }
        }

        /// <summary>
        /// Keeps a finished virtual line and makes the first free slot the one to draw next.
        /// </summary>
        private void DoVLine()
        {
            VLine line = _vLine[_currentVLine];
            if (!line._isValid && line._polylineCount2 >= 2)
            {
                line._isValid = true;
                _vlineCount++;
                _areaCount++;
            }
            _isDrawingVLine = false;
            for (int i = 0; i < _vLine.Length; i++)
            {
                if (!_vLine[i]._isValid)
                {
                    _currentVLine = i;
                    line = _vLine[i];
                    TransformCanvas.Children.Remove(line._tempLine2);
                    line._pf2.Segments.Clear();
                    line._pg2.Figures.Clear();
                    line._pg2.Figures.Add(line._pf2);
                    line._polygonPath2.Data = line._pg2;
                    line._polygonPath2.Stroke = new SolidColorBrush(Colors.Yellow);
                    line._polygonPath2.StrokeThickness = 3.0;
                    line._polylineCount2 = 0;
                    if (!TransformCanvas.Children.Contains(line._polygonPath2))
                        TransformCanvas.Children.Add(line._polygonPath2);
                    _isDrawingVLine = (_pageMode == PageMode.IVRule || _pageMode == PageMode.IVandMDRule);
                    break;
                }
            }
        }

        /// <summary>
        /// A kept area whose dialog changed it: with no event left it is deleted, otherwise it keeps
        /// its new flags.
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
        /// A kept virtual line whose dialog changed it: with no direction left it is deleted.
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
