/*
 * Ends a left-button press on the drawing overlay and turns the rectangle dragged out so far, held
 * in _rect, into whatever the current page mode needs. In area zoom it either recentres the camera
 * on a click or zooms to a drawn box. It sends pan, tilt and zoom through SetAreaZoom or
 * SetAreaZoom2 and records them with AddAreazoomHistory. In the mask, image area, ROI and motion
 * detection modes it checks the box, then copies it into a persistent Rectangle on
 * TransformCanvas, mostly into the _privacyRect array at index _rectcount. The fields read and
 * changed here, such as _rect, _rectcount, _privacyRect, _IVandMDRectValid and the recorded
 * mouse-down position, carry state between mouse events, so their values on entry decide the
 * outcome.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
namespace WebViewer
{
    public partial class MainPage : UserControl
    {
        ///////////////////////////////////////////////
        private void DrawOverlay_MouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            /* [180] release mouse down / end draw region
              v2.4.6
                - mouse capture 객체에서 내 (maskcanvas)객체가 가지고 있도록 수정. e.GetPosition(null)에서 e.GetPosition(sender as UIElement)로 수정
                변경 후 Maximize size에서도 좌표 보정이 정확하게 됨
            */
            Point currentpoint = e.GetPosition(sender as UIElement);
            // Slot for the motion detection rectangle. It stays 0 unless the free-slot search
            // below picks another, and it is only read in motion detection rule mode.
            int mdSlot = 0;
            #region Context Menu
            // A release while the context menu is open only closes the menu, so the click that
            // dismisses it never ends a drawing or starts a zoom.
            if (ContextMenu.Visibility == Visibility.Visible)
            {
                ContextMenu.Visibility = Visibility.Collapsed;
                return;
            }
            #endregion
            // When the model init parameter contains "3371" and the page is in motion detection
            // rule mode, only one rectangle may exist: once _rectcount reaches 1 the release is
            // ignored, and later code keeps that single rectangle in slot 0.
            if (Application.Current.Host.InitParams["model"].Contains("3371") && _pageMode == PageMode.IVandMDRule)
            {
                System.Diagnostics.Debug.WriteLine("[SNx-3371] : Restrict MD Area Draw DrawOverlay_MouseLeftButtonUp");
                if (_rectcount >= 1)
                    return;
            }
            // Everything below runs only while shape drawing is on; otherwise the release does
            // nothing beyond the checks above.
            if (_isShape)
            {
                // While an area zoom view is being moved, the release belongs to that move rather
                // than to a new box, so no zoom command is sent and capture is left as it is.
                if ((_isDrawingAreaZoom) && (_isAZMoving)) //area zoom moving
                {
                    return;
                }

                /* MouseleftbuttonUp 이벤트에서 _Rect가 MouseDrag 이벤트에서 malloc이 되지 않은 상태
                 * || MouseMoving 이벤트를 받지 않아 MouseUp 이벤트에서 _rect가 할당되지 않았을 때
                 * _rect객체가 NULL이 되어서 exception을 jump
                 * _rect null check를 추가하여 예외처리
                 * */

                _isMouseDown = false;

                // The mouse state is cleared and capture released before the null and busy checks,
                // so an early return below cannot leave the canvas holding the mouse.
                TransformCanvas.ReleaseMouseCapture();

                if (_rect == null)
                    return;

                // While a CGI request is being applied the release produces no command and no
                // stored rectangle.
                if (_isCGIApplying) return;


                // During area zoom, a box with either side of 8 pixels or less counts as a click
                // rather than a drawn box. For example, a 40×6 drag is handled as a click at the
                // release point, not at the box centre.
                if (_azStart && (_rect.Width <= 8 || _rect.Height <= 8))
                {
                    System.Diagnostics.Debug.WriteLine("Areazoom : moving w/o zooming ::" + currentpoint.X + " , " + currentpoint.Y);
                    // Mode 1 sends the click point as both corners of a zero-size box, together
                    // with the control's size and _width/_height, and leaves the mapping to
                    // SetAreaZoom2. The int casts truncate, so 120.9 becomes 120.
                    if (_AZMode == 1)
                    {
                        SetAreaZoom2((int)currentpoint.X, (int)currentpoint.Y, (int)currentpoint.X, (int)currentpoint.Y, (int)Width, (int)Height, _width, _height);
                    }
                    else
                    {

                        double pan_move;
                        double tilt_move;
                        // Pan and tilt offsets are computed from the release point at the current
                        // zoom; the third argument is 0 in both calls.
                        pan_move = CalculateAreaZoomX(currentpoint.X, currentpoint.Y, 0, _curZoom);
                        tilt_move = CalculateAreaZoomY(currentpoint.X, currentpoint.Y, 0, _curZoom);
                        System.Diagnostics.Debug.WriteLine("pan, tilt " + pan_move + " , " + tilt_move);
                        /*CalibrationPTDiff*/
                        double factor = 0;
                        // The offsets are scaled down more as _curZoom_diff grows, from 0.97 for
                        // any nonzero value below 256 (negatives included) to 0.6 at 1152 and
                        // above; a value of exactly 0 keeps them unscaled. For example, 700 falls
                        // in the 640 band, so a pan offset of 10 becomes 7.4.
                        if (_curZoom_diff != 0)
                        {
                            if (_curZoom_diff >= 1152)
                                factor = 0.6;
                            else if (_curZoom_diff >= 1024)
                                factor = 0.63;
                            else if (_curZoom_diff >= 896)
                                factor = 0.66;
                            else if (_curZoom_diff >= 768)
                                factor = 0.69;
                            else if (_curZoom_diff >= 640)
                                factor = 0.74;
                            else if (_curZoom_diff >= 512)
                                factor = 0.8;
                            else if (_curZoom_diff >= 384)
                                factor = 0.86;
                            else if (_curZoom_diff >= 256)
                                factor = 0.93;
                            else
                                factor = 0.97;
                        }
                        else
                            factor = 1;

                        pan_move *= factor;
                        tilt_move *= factor;
                        double PAN;
                        double TILT;
                        // The new position is the current one plus the offset. When both the
                        // current and the new tilt are above 90, the tilt offset is subtracted
                        // instead: a current tilt of 100 with an offset of 5 gives 95, not 105.
                        PAN = _curPan + pan_move;
                        TILT = _curTilt + tilt_move;
                        if (TILT > 90 && _curTilt > 90)
                            TILT = _curTilt - tilt_move;
                        // Pan wraps into the range 0 up to but not including 360: 350 plus 15
                        // gives 5, and 5 minus 10 gives 355.
                        if (PAN >= 360)
                            PAN -= 360;
                        else if (PAN < 0)
                            PAN = 360 + PAN;

                        // Tilt is clamped to -5 through 185 after the reversal above, so 190
                        // becomes 185 and -8 becomes -5.
                        if (TILT > 185)
                            TILT = 185;
                        else if (TILT < -5)
                            TILT = -5;

                        // A click keeps the zoom at _curZoom_org and only moves the view; the same
                        // pan, tilt and zoom are stored in the area zoom history.
                        SetAreaZoom(PAN, TILT, _curZoom_org);
                        AddAreazoomHistory(PAN, TILT, _curZoom_org);
                    }
                }
                else
                {

                    /* 임시값에 할당하는 이유 
                     *  _rect 값에 PTZ Area를 draw하고 있는 중 MouseUp event가 발생했을 때
                     *  PTZ 제어가 진행되면서, _rect 값이 NULL이 되는 경우가 발생하여
                     *  _rect값을 임시값에 저장
                     * */

                    double tempX;
                    double tempY;

                    // Left and top come from the Canvas attached properties, because a Rectangle
                    // on a Canvas keeps its position there and not in its own Width or Height.
                    tempX = (double)_rect.GetValue(Canvas.LeftProperty);
                    tempY = (double)_rect.GetValue(Canvas.TopProperty);

                    //[issue]--------------------------------------------------------
                    //clicking point later than mouse dragging...
                    //_rect have not been updated, so privacyrect referring _rect has no change
                    //---------------------------------------------------------------
                    // + Invalid Privacy Mode Situation
                    //---------------------------------------------------------------

                    if(_rect.Width <= 0 || _rect.Height <= 0)
                        return;

                    // A real drag in area zoom mode becomes a zoom to the drawn box, handled by
                    // one of two sub-modes chosen by _AZMode.
                    if (_isDrawingAreaZoom)
                    {
                        if (_AZMode == 1)
                        {
                            // Mode 1 passes the box's corners, each rounded by Convert.ToInt32
                            // (halves go to the even number), with the control size and
                            // _width/_height, so SetAreaZoom2 does the mapping.
                            SetAreaZoom2(Convert.ToInt32(_rect.GetValue(Canvas.LeftProperty)), Convert.ToInt32(_rect.GetValue(Canvas.TopProperty)), Convert.ToInt32((double)_rect.GetValue(Canvas.LeftProperty) + _rect.Width), Convert.ToInt32((double)_rect.GetValue(Canvas.TopProperty) + _rect.Height), (int)Width, (int)Height, _width, _height);
                        }
                        else
                        {
                            System.Diagnostics.Debug.WriteLine("CaLLLLLL" + (tempX + _rect.Width / 2) + " , " + (tempY + _rect.Height / 2));
                            double pan_move;
                            double tilt_move;
                            double ratio;
                            // The target is the box centre. A box at left 100, top 50, sized 80×40
                            // gives the point (140, 70), which feeds both offset calculations at
                            // the current zoom.
                            pan_move = CalculateAreaZoomX(tempX + _rect.Width / 2, tempY + _rect.Height / 2, 0, _curZoom);
                            System.Diagnostics.Debug.WriteLine("PaNNNNN" + pan_move);
                            tilt_move = CalculateAreaZoomY(tempX + _rect.Width / 2, tempY + _rect.Height / 2, 0, _curZoom);
                            System.Diagnostics.Debug.WriteLine("pan, tilt " + pan_move + " , " + tilt_move);


                            // The ratio is taken from the box size truncated to whole pixels.
                            // Unlike the click path, no _curZoom_diff factor scales the offsets
                            // here.
                            ratio = CalculateAreaZoomZ((int)_rect.Width, (int)_rect.Height);
                            double PAN;
                            double TILT;
                            int ZOOM;
                            // Pan wrap, tilt reversal and tilt clamp follow the same rules as the
                            // click path, so both paths end in the same ranges.
                            PAN = _curPan + pan_move;
                            TILT = _curTilt + tilt_move;
                            if (TILT > 90 && _curTilt > 90)
                                TILT = _curTilt - tilt_move;

                            if (PAN >= 360)
                                PAN -= 360;
                            else if (PAN < 0)
                                PAN = 360 + PAN;

                            if (TILT > 185)
                                TILT = 185;
                            else if (TILT < -5)
                                TILT = -5;

                            // The ratio is mapped to a fixed zoom position per step. 2 maps to
                            // 34010 and 12 or more maps to 35952, with 32772 below 2.
                            if (ratio >= 12)
                                ZOOM = 35952;
                            else if (ratio >= 11)
                                ZOOM = 35900;
                            else if (ratio >= 10)
                                ZOOM = 35818;
                            else if (ratio >= 9)
                                ZOOM = 35720;
                            else if (ratio >= 8)
                                ZOOM = 35608;
                            else if (ratio >= 7)
                                ZOOM = 35476;
                            else if (ratio >= 6)
                                ZOOM = 35322;
                            else if (ratio >= 5)
                                ZOOM = 35134;
                            else if (ratio >= 4)
                                ZOOM = 34894;
                            else if (ratio >= 3)
                                ZOOM = 34558;
                            else if (ratio >= 2)
                                ZOOM = 34010;
                            else
                                ZOOM = 32772;

                            // The zoom from the table replaces _curZoom_org, and the same triple
                            // is recorded in the history.
                            SetAreaZoom(PAN, TILT, ZOOM);
                            AddAreazoomHistory(PAN, TILT, ZOOM);
                        }
                        // The rubber-band box is removed here for both area zoom sub-modes, once
                        // the command has been sent.
                        TransformCanvas.Children.Remove(_rect);
                    }
                    else
                    {
                        // Mask, backlight compensation and Privacy7000 pages first validate the
                        // box, then prepare _tempVARect and open the mask dialog. Control then
                        // continues into the shared steps below, which also store the box in
                        // _privacyRect and increment _rectcount.
                        if (_pageMode == PageMode.VAMaskRect || _pageMode == PageMode.BackLightCompensation || _pageMode == PageMode.Privacy7000)
                        {
                            System.Diagnostics.Debug.WriteLine("[Privacy]page mode : "+_setmode);
                            // For these two set modes a release counts only after a recorded
                            // press; negative coordinates mean there was none, so the box is
                            // removed. Both coordinates are reset to -1 after use, so a second
                            // release without a new press is rejected.
                            if (_setmode == "Privacy_5190" || _setmode == "VAMask")
                            {
                                if (((_mouseLeftButtonDownX < 0) || (_mouseLeftButtonDownY < 0)))
                                {
                                    TransformCanvas.Children.Remove(_rect);
                                    return;
                                }

                                _mouseLeftButtonDownX = -1;
                                _mouseLeftButtonDownY = -1;
                            }
                            // In the other set modes of these pages, Privacy7000 aside, a release
                            // whose x is below 2 is discarded along with its box.
                            if (!(_setmode == "Privacy_5190" || _setmode == "VAMask") && _pageMode!=PageMode.Privacy7000 && _pageMode != PageMode.ROIArea)
                            {
                                if (currentpoint.X < 2)
                                {
                                    System.Diagnostics.Debug.WriteLine("[Privacy] x < 2");
                                    TransformCanvas.Children.Remove(_rect);
                                    return;
                                }
                            }
                            System.Diagnostics.Debug.WriteLine("[Privacy]Width : " + _rect.Width + " Height : " + _rect.Height);
                            // Outside Privacy7000 a box must cover at least 500 square pixels and
                            // measure at least 7 on each side. A 20×20 box is 400 and is removed;
                            // a 100×6 box is 600 but fails the side test.
                            if (((_rect.Width * _rect.Height) < 500)&&_pageMode!=PageMode.Privacy7000)
                            {
                                TransformCanvas.Children.Remove(_rect);
                                return;
                            }
                            else if ((_rect.Width < 7 || _rect.Height < 7)&&_pageMode!=PageMode.Privacy7000)
                            {
                                TransformCanvas.Children.Remove(_rect);
                                return;
                            }
                            //--------------[_tempPrivacyRect]--------------------------
                            _tempVARect = new Rectangle();
                            // _tempVARect copies the box's position and size as a gray box at 0.4
                            // opacity, tagged with the index the new mask will take. It is not
                            // added to the canvas here.
                            _tempVARect.SetValue(Canvas.LeftProperty, tempX);
                            _tempVARect.SetValue(Canvas.TopProperty, tempY);
                            _tempVARect.Width = _rect.Width;
                            _tempVARect.Height = _rect.Height;
                            _tempVARect.StrokeThickness = 0;
                            _tempVARect.Fill = new SolidColorBrush(Colors.Gray);
                            _tempVARect.Opacity = 0.4;
                            _tempVARect.Stroke = new SolidColorBrush(Colors.Gray);
                            _tempVARect.Tag = _rectcount;
                            // The dialog gets index _rectcount, which is the same slot the shared
                            // code below fills before incrementing the count.
                            VAMask_popUp(_rectcount, false);

                        }
                        else if (_pageMode == PageMode.ImageArea)
                        {
                                // In image area mode each index of _imageAreaRect holds one box,
                                // so a new drawing for _currentImageArea first takes the old one
                                // off the canvas and clears its entry.
                                if ((_imageAreaRect[_currentImageArea] != null)
                                    || TransformCanvas.Children.Contains(_imageAreaRect[_currentImageArea]))
                                {
                                    TransformCanvas.Children.Remove(_imageAreaRect[_currentImageArea]);
                                    _imageAreaRect[_currentImageArea] = null;
                                }
                            // The replacement is cyan with a one-pixel blue border at 0.4 opacity
                            // and takes the rubber-band box's place on the canvas. Returning here
                            // leaves _rectcount and _privacyRect untouched.
                            _imageAreaRect[_currentImageArea] = new Rectangle();
                            _imageAreaRect[_currentImageArea].SetValue(Canvas.LeftProperty, tempX);
                            _imageAreaRect[_currentImageArea].SetValue(Canvas.TopProperty, tempY);
                            _imageAreaRect[_currentImageArea].Width = _rect.Width;
                            _imageAreaRect[_currentImageArea].Height = _rect.Height;
                            _imageAreaRect[_currentImageArea].Fill = new SolidColorBrush(Colors.Cyan);
                            _imageAreaRect[_currentImageArea].Stroke = new SolidColorBrush(Colors.Blue);
                            _imageAreaRect[_currentImageArea].StrokeThickness = 1;
                            _imageAreaRect[_currentImageArea].Opacity = 0.4;
                            TransformCanvas.Children.Add(_imageAreaRect[_currentImageArea]);
                            TransformCanvas.Children.Remove(_rect);
                            return;
                        }
                        else if (_pageMode == PageMode.ROIArea)
                        {
                            // A new ROI box is rejected if it overlaps any of the _rectcount boxes
                            // already in _privacyRect; with none stored, every box passes. Each
                            // pass first tests whether a corner of the new box lies inside the
                            // stored one.
                            for (int i = 0; i < _rectcount; i++)
                            {
                                // The stored box is rebuilt on each pass from its canvas position
                                // and size.
                                Rect privacyRect = new Rect((double)_privacyRect[i].GetValue(Canvas.LeftProperty), (double)_privacyRect[i].GetValue(Canvas.TopProperty), _privacyRect[i].Width, _privacyRect[i].Height);
                                // private left top
                                if (privacyRect.Contains(new Point((double)_rect.GetValue(Canvas.LeftProperty), (double)_rect.GetValue(Canvas.TopProperty))))
                                {
                                    TransformCanvas.Children.Remove(_rect);
                                    return;
                                }// private right top
                                if (privacyRect.Contains(new Point((double)_rect.GetValue(Canvas.LeftProperty) + _rect.Width, (double)_rect.GetValue(Canvas.TopProperty))))
                                {
                                    TransformCanvas.Children.Remove(_rect);
                                    return;
                                }// private left bottom
                                if (privacyRect.Contains(new Point((double)_rect.GetValue(Canvas.LeftProperty), (double)_rect.GetValue(Canvas.TopProperty) + _rect.Height)))
                                {
                                    TransformCanvas.Children.Remove(_rect);
                                    return;
                                }// private right bottom
                                if (privacyRect.Contains(new Point((double)_rect.GetValue(Canvas.LeftProperty) + _rect.Width, (double)_rect.GetValue(Canvas.TopProperty) + _rect.Height)))
                                {
                                    TransformCanvas.Children.Remove(_rect);
                                    return;
                                }
                                // roiRect is the new box. These four tests catch a stored box
                                // lying inside it, which the corner tests above cannot see when
                                // the new box is the larger one.
                                Rect roiRect = new Rect((double)_rect.GetValue(Canvas.LeftProperty), (double)_rect.GetValue(Canvas.TopProperty), _rect.Width, _rect.Height);
                                //img left top
                                if (roiRect.Contains(new Point((double)_privacyRect[i].GetValue(Canvas.LeftProperty), (double)_privacyRect[i].GetValue(Canvas.TopProperty))))
                                {
                                    TransformCanvas.Children.Remove(_rect);
                                    return;
                                }// img right top
                                if (roiRect.Contains(new Point((double)_privacyRect[i].GetValue(Canvas.LeftProperty) + _privacyRect[i].Width, (double)_privacyRect[i].GetValue(Canvas.TopProperty))))
                                {
                                    TransformCanvas.Children.Remove(_rect);
                                    return;
                                }// img left bottom
                                if (roiRect.Contains(new Point((double)_privacyRect[i].GetValue(Canvas.LeftProperty), (double)_privacyRect[i].GetValue(Canvas.TopProperty) + _privacyRect[i].Height)))
                                {
                                    TransformCanvas.Children.Remove(_rect);
                                    return;
                                }// img right bottom
                                if (roiRect.Contains(new Point((double)_privacyRect[i].GetValue(Canvas.LeftProperty) + _privacyRect[i].Width, (double)_privacyRect[i].GetValue(Canvas.TopProperty) + _privacyRect[i].Height)))
                                {
                                    TransformCanvas.Children.Remove(_rect);
                                    return;
                                }

                                /*1*/
                                // img LT-ROI LT LINE  Intersection
                                bool roi_img1 = Intersection(new Point((double)_rect.GetValue(Canvas.LeftProperty), (double)_rect.GetValue(Canvas.TopProperty)),
                                                            new Point((double)_rect.GetValue(Canvas.LeftProperty) + _rect.Width, (double)_rect.GetValue(Canvas.TopProperty)),
                                                            new Point((double)_privacyRect[i].GetValue(Canvas.LeftProperty), (double)_privacyRect[i].GetValue(Canvas.TopProperty)),
                                                            new Point((double)_privacyRect[i].GetValue(Canvas.LeftProperty), (double)_privacyRect[i].GetValue(Canvas.TopProperty) + _privacyRect[i].Height));
                                // img LT-ROI LT TO LB  Intersection
                                bool roi_img2 = Intersection(new Point((double)_rect.GetValue(Canvas.LeftProperty), (double)_rect.GetValue(Canvas.TopProperty)),
                                                            new Point((double)_rect.GetValue(Canvas.LeftProperty) + _rect.Width, (double)_rect.GetValue(Canvas.TopProperty)),
                                                            new Point((double)_privacyRect[i].GetValue(Canvas.LeftProperty) + _privacyRect[i].Width, (double)_privacyRect[i].GetValue(Canvas.TopProperty)),
                                                            new Point((double)_privacyRect[i].GetValue(Canvas.LeftProperty) + _privacyRect[i].Width, (double)_privacyRect[i].GetValue(Canvas.TopProperty) + _privacyRect[i].Height));
                                // img LT-ROI LT LINE  Intersection
                                bool roi_img3 = Intersection(new Point((double)_rect.GetValue(Canvas.LeftProperty), (double)_rect.GetValue(Canvas.TopProperty) + _rect.Height),
                                                            new Point((double)_rect.GetValue(Canvas.LeftProperty) + _rect.Width, (double)_rect.GetValue(Canvas.TopProperty) + _rect.Height),
                                                            new Point((double)_privacyRect[i].GetValue(Canvas.LeftProperty), (double)_privacyRect[i].GetValue(Canvas.TopProperty)),
                                                            new Point((double)_privacyRect[i].GetValue(Canvas.LeftProperty), (double)_privacyRect[i].GetValue(Canvas.TopProperty) + _privacyRect[i].Height));
                                // img LT-ROI LT TO LB  Intersection
                                bool roi_img4 = Intersection(new Point((double)_rect.GetValue(Canvas.LeftProperty), (double)_rect.GetValue(Canvas.TopProperty) + _rect.Height),
                                                            new Point((double)_rect.GetValue(Canvas.LeftProperty) + _rect.Width, (double)_rect.GetValue(Canvas.TopProperty) + _rect.Height),
                                                            new Point((double)_privacyRect[i].GetValue(Canvas.LeftProperty) + _privacyRect[i].Width, (double)_privacyRect[i].GetValue(Canvas.TopProperty)),
                                                            new Point((double)_privacyRect[i].GetValue(Canvas.LeftProperty) + _privacyRect[i].Width, (double)_privacyRect[i].GetValue(Canvas.TopProperty) + _privacyRect[i].Height));
                                // img LT-ROI LT LINE  Intersection
                                bool roi_img5 = Intersection(new Point((double)_rect.GetValue(Canvas.LeftProperty), (double)_rect.GetValue(Canvas.TopProperty)),
                                                            new Point((double)_rect.GetValue(Canvas.LeftProperty), (double)_rect.GetValue(Canvas.TopProperty) + _rect.Height),
                                                            new Point((double)_privacyRect[i].GetValue(Canvas.LeftProperty), (double)_privacyRect[i].GetValue(Canvas.TopProperty)),
                                                            new Point((double)_privacyRect[i].GetValue(Canvas.LeftProperty) + _privacyRect[i].Width, (double)_privacyRect[i].GetValue(Canvas.TopProperty)));
                                // img LT-ROI LT TO LB  Intersection
                                bool roi_img6 = Intersection(new Point((double)_rect.GetValue(Canvas.LeftProperty), (double)_rect.GetValue(Canvas.TopProperty)),
                                                            new Point((double)_rect.GetValue(Canvas.LeftProperty), (double)_rect.GetValue(Canvas.TopProperty) + _rect.Height),
                                                            new Point((double)_privacyRect[i].GetValue(Canvas.LeftProperty), (double)_privacyRect[i].GetValue(Canvas.TopProperty) + _privacyRect[i].Height),
                                                            new Point((double)_privacyRect[i].GetValue(Canvas.LeftProperty) + _privacyRect[i].Width, (double)_privacyRect[i].GetValue(Canvas.TopProperty) + _privacyRect[i].Height));
                                // img LT-ROI LT LINE  Intersection
                                bool roi_img7 = Intersection(new Point((double)_rect.GetValue(Canvas.LeftProperty) + _rect.Width, (double)_rect.GetValue(Canvas.TopProperty)),
                                                            new Point((double)_rect.GetValue(Canvas.LeftProperty) + _rect.Width, (double)_rect.GetValue(Canvas.TopProperty) + _rect.Height),
                                                            new Point((double)_privacyRect[i].GetValue(Canvas.LeftProperty), (double)_privacyRect[i].GetValue(Canvas.TopProperty)),
                                                            new Point((double)_privacyRect[i].GetValue(Canvas.LeftProperty) + _privacyRect[i].Width, (double)_privacyRect[i].GetValue(Canvas.TopProperty)));
                                // img LT-ROI LT TO LB  Intersection
                                bool roi_img8 = Intersection(new Point((double)_rect.GetValue(Canvas.LeftProperty) + _rect.Width, (double)_rect.GetValue(Canvas.TopProperty)),
                                                            new Point((double)_rect.GetValue(Canvas.LeftProperty) + _rect.Width, (double)_rect.GetValue(Canvas.TopProperty) + _rect.Height),
                                                            new Point((double)_privacyRect[i].GetValue(Canvas.LeftProperty), (double)_privacyRect[i].GetValue(Canvas.TopProperty) + _privacyRect[i].Height),
                                                            new Point((double)_privacyRect[i].GetValue(Canvas.LeftProperty) + _privacyRect[i].Width, (double)_privacyRect[i].GetValue(Canvas.TopProperty) + _privacyRect[i].Height));

                                // Corner tests alone miss a cross-shaped overlap, such as a wide
                                // short box over a tall narrow one, where no corner of either box
                                // lies inside the other. The eight Intersection calls pair each
                                // horizontal edge of one box with each vertical edge of the other,
                                // and any true result rejects the new box.
                                if(roi_img1 || roi_img2 || roi_img3 || roi_img4 || roi_img5 || roi_img6 || roi_img7 || roi_img8)
                                {
                                    TransformCanvas.Children.Remove(_rect);
                                    return;
                                }
                            }//end rect loop
                        }// end roi area
                        else if (_pageMode == PageMode.IVandMDRule)
                        {
                            // In motion detection rule mode the box is trimmed vertically to lie
                            // between 8 and 248. A top of 3 with height 50 becomes top 8 with
                            // height 45; the horizontal position is left as drawn.
                            if (tempY < 8)
                            {
                                _rect.Height -= 8 - tempY;
                                tempY = 8;

                            }

                            // A bottom past 248 is cut back: top 200 with height 60 ends at 260,
                            // so the height becomes 48.
                            if (tempY + _rect.Height > 248)
                            {
                                _rect.Height -= tempY + _rect.Height - 248;
                            }
                        }
                        // Motion detection rectangles go into slots tracked by the
                        // _IVandMDRectValid flags, not at _rectcount.
                        if (_pageMode == PageMode.IVandMDRule)
                        {
                            if (Application.Current.Host.InitParams["model"].Contains("3371"))
                            {
                                // The single rectangle allowed for this model always goes into
                                // slot 0, which is marked in use.
                                _IVandMDRectValid[0] = true;
                                System.Diagnostics.Debug.WriteLine("temprectcnt : " + 0);
                                _privacyRect[0] = new Rectangle();
                                _privacyRect[0].SetValue(Canvas.LeftProperty, tempX);
                                _privacyRect[0].SetValue(Canvas.TopProperty, tempY);
                                _privacyRect[0].Width = _rect.Width;
                                _privacyRect[0].Height = _rect.Height;
                            }
                            else
                            {
                                // Other models use the first free slot of four. If none is free,
                                // mdSlot stays 0 and slot 0 is overwritten.
                                for (int i = 0; i < 4; i++)
                                {
                                    // The first slot whose flag is false is claimed; for example,
                                    // flags true, false, true, false give slot 1.
                                    if (_IVandMDRectValid[i] == false)
                                    {
                                        mdSlot = i;
                                        _IVandMDRectValid[i] = true;
                                        break;
                                    }
                                }
                                System.Diagnostics.Debug.WriteLine("temprectcnt : " + mdSlot);
                                _privacyRect[mdSlot] = new Rectangle();
                                _privacyRect[mdSlot].SetValue(Canvas.LeftProperty, tempX);
                                _privacyRect[mdSlot].SetValue(Canvas.TopProperty, tempY);
                                _privacyRect[mdSlot].Width = _rect.Width;
                                _privacyRect[mdSlot].Height = _rect.Height;
                            }
                        }
                        else
                        {
                        // All other modes store the box at _rectcount, which the increment at the
                        // end advances after each stored box.
                        _privacyRect[_rectcount] = new Rectangle();
                        _privacyRect[_rectcount].SetValue(Canvas.LeftProperty, tempX);
                        _privacyRect[_rectcount].SetValue(Canvas.TopProperty, tempY);
                        _privacyRect[_rectcount].Width = _rect.Width;
                        _privacyRect[_rectcount].Height = _rect.Height;
                        }
                        // Motion detection boxes are cyan, borderless and at 0.3 opacity, and are
                        // added at the slot chosen above.
                        if(_pageMode == PageMode.IVandMDRule){
                        _privacyRect[mdSlot].Fill = new SolidColorBrush(Colors.Cyan);
                        _privacyRect[mdSlot].Stroke = new SolidColorBrush(Colors.Cyan);
                        _privacyRect[mdSlot].Opacity = 0.3;
                        _privacyRect[mdSlot].StrokeThickness = 0;

                        //Copy _rect into a new_privaryRect, this is OverlayRect that will persist adter MouseLeftButtonUp!
                        TransformCanvas.Children.Add(_privacyRect[mdSlot]);
                            TransformCanvas.Children.Remove(_rect);
                        }
                        else if(_pageMode == PageMode.ROIArea){
                        // ROI boxes share that look. A box whose bottom reaches the control's
                        // Height is shortened by one pixel so that it ends inside the control.
                        _privacyRect[_rectcount].Fill = new SolidColorBrush(Colors.Cyan);
                        _privacyRect[_rectcount].Stroke = new SolidColorBrush(Colors.Cyan);
                        _privacyRect[_rectcount].Opacity = 0.3;
                        _privacyRect[_rectcount].StrokeThickness = 0;

                        //Copy _rect into a new_privaryRect, this is OverlayRect that will persist after MouseLeftButtonUp!
                            if ((double)_privacyRect[_rectcount].GetValue(Canvas.TopProperty) + _privacyRect[_rectcount].Height >= Height)
                                _privacyRect[_rectcount].Height -= 1;
                        // The ROI box is added after that trim, and it replaces the rubber-band
                        // box at index _rectcount.
                        TransformCanvas.Children.Add(_privacyRect[_rectcount]);
                        TransformCanvas.Children.Remove(_rect);
                        }
                        else
                        {
                        // Mask and the remaining boxes use _currentPrivacyColor for fill and
                        // stroke, with no visible border.
                        _privacyRect[_rectcount].Fill = new SolidColorBrush(_currentPrivacyColor);
                        _privacyRect[_rectcount].Stroke = new SolidColorBrush(_currentPrivacyColor);
                        _privacyRect[_rectcount].StrokeThickness = 0;
                        // A right-click on the mask opens its dialog again (VAMask_popUp).
                        _privacyRect[_rectcount].Tag = _rectcount;
                        _privacyRect[_rectcount].MouseRightButtonUp += new MouseButtonEventHandler(this.VAMask_MouseRightButtonUp);

                        //Copy _rect into a new_privaryRect, this is OverlayRect that will persist after MouseLeftButtonUp!
                        TransformCanvas.Children.Add(_privacyRect[_rectcount]);
                        TransformCanvas.Children.Remove(_rect);
                        }
                        // The count rises for every box stored here, motion detection included,
                        // and it is this count that the single-rectangle guard near the top tests.
                        _rectcount++;
                        System.Diagnostics.Debug.WriteLine("Rect cnt : " + _rectcount);
                        }
                }
            }
        }
    }
}
