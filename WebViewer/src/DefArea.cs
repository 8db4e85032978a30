/*
 * Plain data holders for shapes drawn over the video. DefArea and its MaskPolygon subclass keep a
 * polygon path with room for four line segments. VLine keeps a path with room for two segments
 * plus two arrow paths. None of the classes has behaviour, so callers fill and read the public
 * fields directly.
 */
using System.Windows.Media;
using System.Windows.Shapes;

namespace WebViewer
{
    public class DefArea
    {
        public int id = 0;
        public Path _polygonPath;
        public PathGeometry _pg;
        public PathFigure _pf;
        public LineSegment[] _polyline;
        public Line _tempLine;
        public int _polylineCount;
        public bool _isValid = false;
        public System.Windows.Point _tempPt;

        public int token = 0;

        public bool _defArea_entering = false;
        public bool _defArea_exiting = false;
        public bool _defArea_appearing = false;
        public bool _defArea_disappearing = false;

        public DefArea()
        {
            // The path, geometry and figure are each created empty here and are not linked to one
            // another, so a caller must attach the figure to the geometry and the geometry to the
            // path.
            _polygonPath = new Path();
            _pg = new PathGeometry();
            _pf = new PathFigure();
            // The array is fixed at four slots, all null at first, and _polylineCount starts at 0;
            // nothing in this class grows the array or checks the count against its length.
            _polyline = new LineSegment[4];
            _tempLine = new Line();
            _polylineCount = 0;
            _tempPt = new System.Windows.Point();
            token = 0;
        }
    }

    public class VLine
    {
        public int id = 0;
        public Path _polygonPath2;
        public PathGeometry _pg2;
        public PathFigure _pf2;
        public LineSegment[] _polyline2;
        public Line _tempLine2;
        public int _polylineCount2;
        public bool _isValid = false;
        public System.Windows.Point _tempPt2;
        public Path[] _ObjectArrow;
        public int _ArrowCount = 0;

        public bool _vl_lt = false;
        public bool _vl_rt = false;

        public VLine()
        {
            _polygonPath2 = new Path();
            _pg2 = new PathGeometry();
            _pf2 = new PathFigure();
            // This array has two slots and _ObjectArrow holds two arrow paths; every slot stays
            // null until a caller fills it, and _polylineCount2 starts at 0.
            _polyline2 = new LineSegment[2];
            _tempLine2 = new Line();
            _polylineCount2 = 0;
            _tempPt2 = new System.Windows.Point();
            _ObjectArrow = new Path[2];
            _ArrowCount = 0;
        }
    }

    /// <summary>
    /// One mask polygon: a DefArea that also records whether its dialog deleted it.
    /// </summary>
    public class MaskPolygon : DefArea
    {
        public bool _isDeleted = false;
    }
}
