/*
 * Converts areas between on-screen canvas coordinates and camera coordinates, and passes them as
 * XML to and from the hosting page. SetCGIAddVAMask scales a drawn Rectangle, reorders and
 * reflects its corners for flip and mirror, and passes an Add…Area string to the page's
 * ApplyMaskPolygon script function. The two remove methods send a Remove…Area string that carries
 * an index. GetCGIDefinedArea parses the IVAreaObject XML held in _xmldata, rebuilds the
 * grey-filled green polygons on TransformCanvas and fills _defArea. SetCGIDefinedArea writes
 * _defArea and _vLine back into _xmldata as numbered AreaObject entries. Every method here except
 * the two flip setters writes or reads the shared _xmldata field, so GetCGIDefinedArea must run
 * while _xmldata still holds area XML, and the flags set by SetFlipMirror and SetFlipMirror3120
 * only take effect on the next SetCGIAddVAMask call.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Text;
using System.Xml;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Shapes;

namespace WebViewer
{
    public partial class MainPage : UserControl
    {
        #region 區域設定
        /// <summary>
        /// 呼叫 AP 的 ApplyMaskPolygon()，設定 Masking 區域
        /// </summary>
        /// <param name="area">Rectangle 區域</param>
        [ScriptableMember]
        public void SetCGIAddVAMask(Rectangle area, string name)
        {
            // 畫面顯示與實際Resoultion的比例
            int scaleIndex = 2;
            // scaleIndex multiplies X, and Y in the flipped or mirrored cases, on the
            // non-megapixel path. confZoom scales this.Width and this.Height to give the axis that
            // flip and mirror reflect about on that path.
            int confZoom = 1;

            // 畫面顯示與實際Resoultion的比例(MegaPixel)
            double px = 4.0;
            // px and py are the per-axis factors for megapixel modes. py also scales Y in the
            // plain case of the non-megapixel path, where y_offset is added.
            double py = 4.0;

            // Y = 0平移修正 (8138)
            double y_offset = 0.0;

            // 轉換過的座標與最終座標
            double[] aX = new double[4];
            // Corners are held in the order top-left, top-right, bottom-right, bottom-left of the
            // camera frame. The flip and mirror cases fill them crosswise, so that order still
            // holds after reflection.
            double[] aY = new double[4];

            // 拼湊組合新的區域
            StringBuilder sb = new StringBuilder();
            // _maskMode is spliced into both the opening and the closing tag name, so both tags
            // always carry the same mode.
            sb.Append("<Add" + _maskMode + "Area>");
            // SecurityElement.Escape replaces XML special characters in the name, so a name cannot
            // break the element structure.
            sb.Append("<Name>" + System.Security.SecurityElement.Escape(name) + "</Name>");
            // Megapixel modes 2 and 3 send only two points, the top-left and bottom-right corners.
            // Every other mode sends all four.
            if (_megaMode == 2 || _megaMode == 3)
            {
                sb.Append("<NumPoint>"+2+"</NumPoint>");
            }
            else
            {
                sb.Append("<NumPoint>4</NumPoint>");
            }
            sb.Append("<Point>");

            // 取得畫面顯示與實際Resoultion的比例
            if (App.Current.Host.InitParams["model"].Contains("3120") ||
                App.Current.Host.InitParams["model"].Contains("3430") ||
                App.Current.Host.InitParams["model"].Contains("1000") ||
                App.Current.Host.InitParams["model"].Contains("1010"))
            {
                // The models matched here use factor 2 on both axes instead of the default 4.
                px = 2.0;
                py = 2.0;
            }
            // These models double scaleIndex and confZoom. In wide mode, Y in the plain case is
            // scaled by 2.8125 and shifted by 152, so canvas Top 0 lands at camera Y 152.
            if (App.Current.Host.InitParams["model"].Contains("5190") ||
                App.Current.Host.InitParams["model"].Contains("5200"))
            {
                scaleIndex = 4;
                confZoom = 2;
                if (_iswide)
                {
                    py = 2.8125d;
                    y_offset = 152d;
                }
            }

            // In megapixel modes px and py replace the model-based factors. width_ and height_ are
            // half the frame, for example 960 x 540 out of 1920 x 1080 for mode 2, and flip and
            // mirror reflect about them. Canvas Top 10 in mode 2 gives 10 * 4.21875 = 42.1875.
            if (_megaMode == 2 || _megaMode == 3)
            {
                int width_ = 0;
                int height_ = 0;
                if (_megaMode == 2)
                {
                    px = 6.0;
                    py = 4.21875;
                    width_ = 960;
                    height_ = 540;
                }
                else if (_megaMode == 3)
                {
                    px = 6.4;
                    py = 6.0;
                    width_ = 1024;
                    height_ = 768;
                }

                // Flip alone: the bottom edge fills indices 0 and 1, so after the vertical
                // reflection index 0 is again top-left.
                if (_isflip && !_ismirror)
                {
                    aX[3] = (double)area.GetValue(Canvas.LeftProperty) * px;
                    aY[3] = (double)area.GetValue(Canvas.TopProperty) * py;
                    aX[2] = ((double)area.GetValue(Canvas.LeftProperty) + area.Width) * px;
                    aY[2] = (double)area.GetValue(Canvas.TopProperty) * py;
                    aX[1] = ((double)area.GetValue(Canvas.LeftProperty) + area.Width) * px;
                    aY[1] = ((double)area.GetValue(Canvas.TopProperty) + area.Height) * py;
                    aX[0] = (double)area.GetValue(Canvas.LeftProperty) * px;
                    aY[0] = ((double)area.GetValue(Canvas.TopProperty) + area.Height) * py;
                    for (int i = 0; i < 4; i++)
                    {
                        // Both branches reduce to 2 * height_ - y, a reflection about height_. In
                        // mode 2 a Y of 42.1875 becomes 1080 - 42.1875 = 1037.8125.
                        if (aY[i] >= height_)
                            aY[i] = height_ - (aY[i] - height_);
                        else
                            aY[i] = height_ + (height_ - aY[i]);
                    }
                }
                else if (!_isflip && _ismirror)
                {
                    // Mirror alone: left and right are swapped before the horizontal reflection
                    // about width_.
                    aX[1] = (double)area.GetValue(Canvas.LeftProperty) * px;
                    aY[1] = (double)area.GetValue(Canvas.TopProperty) * py;
                    aX[0] = ((double)area.GetValue(Canvas.LeftProperty) + area.Width) * px;
                    aY[0] = (double)area.GetValue(Canvas.TopProperty) * py;
                    aX[3] = ((double)area.GetValue(Canvas.LeftProperty) + area.Width) * px;
                    aY[3] = ((double)area.GetValue(Canvas.TopProperty) + area.Height) * py;
                    aX[2] = (double)area.GetValue(Canvas.LeftProperty) * px;
                    aY[2] = ((double)area.GetValue(Canvas.TopProperty) + area.Height) * py;
                    for (int i = 0; i < 4; i++)
                    {
                        // Both branches reduce to 2 * width_ - x. In mode 3 an X of 64 becomes
                        // 2048 - 64 = 1984.
                        if (aX[i] >= width_)
                            aX[i] = width_ - (aX[i] - width_);
                        else
                            aX[i] = width_ + (width_ - aX[i]);
                    }
                }
                else if (_isflip && _ismirror)
                {
                    // Flip plus mirror: each corner takes the diagonally opposite slot, and then
                    // both reflections run. The order of the two loops does not matter, because
                    // each loop touches only one axis.
                    aX[2] = (double)area.GetValue(Canvas.LeftProperty) * px;
                    aY[2] = (double)area.GetValue(Canvas.TopProperty) * py;
                    aX[3] = ((double)area.GetValue(Canvas.LeftProperty) + area.Width) * px;
                    aY[3] = (double)area.GetValue(Canvas.TopProperty) * py;
                    aX[0] = ((double)area.GetValue(Canvas.LeftProperty) + area.Width) * px;
                    aY[0] = ((double)area.GetValue(Canvas.TopProperty) + area.Height) * py;
                    aX[1] = (double)area.GetValue(Canvas.LeftProperty) * px;
                    aY[1] = ((double)area.GetValue(Canvas.TopProperty) + area.Height) * py;
                    for (int i = 0; i < 4; i++)
                    {
                        if (aY[i] >= height_)
                            aY[i] = height_ - (aY[i] - height_);
                        else
                            aY[i] = height_ + (height_ - aY[i]);
                    }
                    for (int i = 0; i < 4; i++)
                    {
                        if (aX[i] >= width_)
                            aX[i] = width_ - (aX[i] - width_);
                        else
                            aX[i] = width_ + (width_ - aX[i]);
                    }
                }
                else
                {
                    // No flip or mirror: the corners map straight across, scaled by px and py.
                    aX[0] = (double)area.GetValue(Canvas.LeftProperty) * px;
                    aY[0] = (double)area.GetValue(Canvas.TopProperty) * py;
                    aX[1] = ((double)area.GetValue(Canvas.LeftProperty) + area.Width) * px;
                    aY[1] = (double)area.GetValue(Canvas.TopProperty) * py;
                    aX[2] = ((double)area.GetValue(Canvas.LeftProperty) + area.Width) * px;
                    aY[2] = ((double)area.GetValue(Canvas.TopProperty) + area.Height) * py;
                    aX[3] = (double)area.GetValue(Canvas.LeftProperty) * px;
                    aY[3] = ((double)area.GetValue(Canvas.TopProperty) + area.Height) * py;
                }
            }
            else
            {
                // The non-megapixel path reads _3120flip and _3120mirror from SetFlipMirror3120,
                // not _isflip and _ismirror.
                if (_3120flip && !_3120mirror)
                {
                    aX[3] = (double)area.GetValue(Canvas.LeftProperty) * scaleIndex;
                    aY[3] = (double)area.GetValue(Canvas.TopProperty) * scaleIndex;
                    aX[2] = ((double)area.GetValue(Canvas.LeftProperty) + area.Width) * scaleIndex;
                    aY[2] = (double)area.GetValue(Canvas.TopProperty) * scaleIndex;
                    aX[1] = ((double)area.GetValue(Canvas.LeftProperty) + area.Width) * scaleIndex;
                    aY[1] = ((double)area.GetValue(Canvas.TopProperty) + area.Height) * scaleIndex;
                    aX[0] = (double)area.GetValue(Canvas.LeftProperty) * scaleIndex;
                    aY[0] = ((double)area.GetValue(Canvas.TopProperty) + area.Height) * scaleIndex;
                    for (int i = 0; i < 4; i++)
                    {
                        // Reflects Y about this.Height * confZoom, which gives 2 * Height *
                        // confZoom - y.
                        if (aY[i] >= this.Height * confZoom)
                            aY[i] = this.Height * confZoom - (aY[i] - this.Height * confZoom);
                        else
                            aY[i] = this.Height * confZoom + (this.Height * confZoom - aY[i]);
                    }
                }
                else if (!_3120flip && _3120mirror)
                {
                    aX[1] = (double)area.GetValue(Canvas.LeftProperty) * scaleIndex;
                    aY[1] = (double)area.GetValue(Canvas.TopProperty) * scaleIndex;
                    aX[0] = ((double)area.GetValue(Canvas.LeftProperty) + area.Width) * scaleIndex;
                    aY[0] = (double)area.GetValue(Canvas.TopProperty) * scaleIndex;
                    aX[3] = ((double)area.GetValue(Canvas.LeftProperty) + area.Width) * scaleIndex;
                    aY[3] = ((double)area.GetValue(Canvas.TopProperty) + area.Height) * scaleIndex;
                    aX[2] = (double)area.GetValue(Canvas.LeftProperty) * scaleIndex;
                    aY[2] = ((double)area.GetValue(Canvas.TopProperty) + area.Height) * scaleIndex;
                    for (int i = 0; i < 4; i++)
                    {
                        // Reflects X about this.Width * confZoom, which gives 2 * Width * confZoom
                        // - x.
                        if (aX[i] >= this.Width * confZoom)
                            aX[i] = this.Width * confZoom - (aX[i] - this.Width * confZoom);
                        else
                            aX[i] = this.Width * confZoom + (this.Width * confZoom - aX[i]);
                    }
                }
                else if (_3120flip && _3120mirror)
                {
                    // Both axes are reflected here, using the same confZoom-scaled control size as
                    // the single cases above.
                    aX[2] = (double)area.GetValue(Canvas.LeftProperty) * scaleIndex;
                    aY[2] = (double)area.GetValue(Canvas.TopProperty) * scaleIndex;
                    aX[3] = ((double)area.GetValue(Canvas.LeftProperty) + area.Width) * scaleIndex;
                    aY[3] = (double)area.GetValue(Canvas.TopProperty) * scaleIndex;
                    aX[0] = ((double)area.GetValue(Canvas.LeftProperty) + area.Width) * scaleIndex;
                    aY[0] = ((double)area.GetValue(Canvas.TopProperty) + area.Height) * scaleIndex;
                    aX[1] = (double)area.GetValue(Canvas.LeftProperty) * scaleIndex;
                    aY[1] = ((double)area.GetValue(Canvas.TopProperty) + area.Height) * scaleIndex;
                    for (int i = 0; i < 4; i++)
                    {
                        if (aX[i] >= this.Width * confZoom)
                            aX[i] = this.Width * confZoom - (aX[i] - this.Width * confZoom);
                        else
                            aX[i] = this.Width * confZoom + (this.Width * confZoom - aX[i]);
                    }
                    for (int i = 0; i < 4; i++)
                    {
                        if (aY[i] >= this.Height * confZoom)
                            aY[i] = this.Height * confZoom - (aY[i] - this.Height * confZoom);
                        else
                            aY[i] = this.Height * confZoom + (this.Height * confZoom - aY[i]);
                    }
                }
                else
                {
                    // In this plain case X is scaled by scaleIndex but Y by py plus y_offset, so
                    // the wide-mode shift of 152 applies only here.
                    aX[0] = (double)area.GetValue(Canvas.LeftProperty) * scaleIndex;
                    aY[0] = (double)area.GetValue(Canvas.TopProperty) * py + y_offset;
                    aX[1] = ((double)area.GetValue(Canvas.LeftProperty) + area.Width) * scaleIndex;
                    aY[1] = (double)area.GetValue(Canvas.TopProperty) * py + y_offset;
                    aX[2] = ((double)area.GetValue(Canvas.LeftProperty) + area.Width) * scaleIndex;
                    aY[2] = ((double)area.GetValue(Canvas.TopProperty) + area.Height) * py + y_offset;
                    aX[3] = (double)area.GetValue(Canvas.LeftProperty) * scaleIndex;
                    aY[3] = ((double)area.GetValue(Canvas.TopProperty) + area.Height) * py + y_offset;
                }
            }

            // Only corners 0 and 2 are written for megapixel modes, matching NumPoint 2.
            if (_megaMode == 2 || _megaMode == 3)
            {
                sb.Append("<X>" + aX[0].ToString(CultureInfo.InvariantCulture) + "</X>");
                sb.Append("<Y>" + aY[0].ToString(CultureInfo.InvariantCulture) + "</Y>");
                sb.Append("</Point>");

                //右下
                sb.Append("<Point>");
                sb.Append("<X>" + aX[2].ToString(CultureInfo.InvariantCulture) + "</X>");
                sb.Append("<Y>" + aY[2].ToString(CultureInfo.InvariantCulture) + "</Y>");

                sb.Append("</Point>");

                sb.Append("</Add" + _maskMode + "Area>");

                // The debug output is written before the edge replacement below, so it can still
                // show an unreplaced edge value.
                Debug.WriteLine(sb.ToString());

                // Any coordinate equal to the full frame edge is pulled back by one, so it names
                // the last pixel rather than one past it. Only whole X and Y values are replaced.
                sb.Replace("<X>" + (this.Width * px) + "</X>", "<X>" + (this.Width * px - 1) + "</X>");
                sb.Replace("<Y>" + (this.Height * py) + "</Y>", "<Y>" + (this.Height * py - 1) + "</Y>");
            }
            else
            {
                // All four corners are written in order top-left, top-right, bottom-right,
                // bottom-left, matching NumPoint 4.
                sb.Append("<X>" + aX[0].ToString(CultureInfo.InvariantCulture) + "</X>");
                sb.Append("<Y>" + aY[0].ToString(CultureInfo.InvariantCulture) + "</Y>");
                sb.Append("</Point>");

                //右上
                sb.Append("<Point>");
                sb.Append("<X>" + aX[1].ToString(CultureInfo.InvariantCulture) + "</X>");
                sb.Append("<Y>" + aY[1].ToString(CultureInfo.InvariantCulture) + "</Y>");

                sb.Append("</Point>");

                //右下
                sb.Append("<Point>");
                sb.Append("<X>" + aX[2].ToString(CultureInfo.InvariantCulture) + "</X>");
                sb.Append("<Y>" + aY[2].ToString(CultureInfo.InvariantCulture) + "</Y>");

                sb.Append("</Point>");

                //左下
                sb.Append("<Point>");
                sb.Append("<X>" + aX[3].ToString(CultureInfo.InvariantCulture) + "</X>");
                sb.Append("<Y>" + aY[3].ToString(CultureInfo.InvariantCulture) + "</Y>");

                sb.Append("</Point>");

                sb.Append("</Add" + _maskMode + "Area>");

                Debug.WriteLine(sb.ToString());

                // Same edge pull-back, with scaleIndex as the factor. With a Width of 640 and
                // scaleIndex 2, <X>1280</X> would become <X>1279</X>.
                sb.Replace("<X>" + (this.Width * scaleIndex) + "</X>", "<X>" + (this.Width * scaleIndex - 1) + "</X>");
                sb.Replace("<Y>" + (this.Height * scaleIndex) + "</Y>", "<Y>" + (this.Height * scaleIndex - 1) + "</Y>");
            }

            // _xmldata keeps the last XML built here. GetCGIDefinedArea parses this field and
            // SetCGIDefinedArea overwrites it.
            _xmldata = sb.ToString();

            // _isCGIApplying is raised before the page call, and this method never clears it.
            _isCGIApplying = true;
            // HtmlPage.Window.Invoke calls the global script function ApplyMaskPolygon on the
            // hosting page, with the XML string as its only argument.
            HtmlPage.Window.Invoke("ApplyMaskPolygon", sb.ToString());
        }

        /// <summary>
        /// 呼叫 AP 的 ApplyMaskPolygon()，移除 Masking 區域
        /// </summary>
        /// <param name="areaTag">Polygon 區域標籤</param>
        [ScriptableMember]
        public void SetCGIRemoveMaskPolygon(int areaTag)
        {          
            // 拼湊組合新的區域
            StringBuilder sb = new StringBuilder();
            // The index is the caller's area tag, written as given with no range check.
            sb.Append("<Remove" + _maskMode + "Area>");
            // 在 TAG 中將每一個區域的編號記下來
            sb.Append("<Index>" + areaTag + "</Index>");
            sb.Append("</Remove" + _maskMode + "Area>");

            Debug.WriteLine(sb.ToString());

            // _xmldata and _isCGIApplying are set as in SetCGIAddVAMask, before the same page
            // call.
            _xmldata = sb.ToString();

            _isCGIApplying = true;
            HtmlPage.Window.Invoke("ApplyMaskPolygon", sb.ToString());
        }

        /// <summary>
        /// 移除 VA Masking 區域
        /// </summary>
        /// <param name="areaTag"></param>
        [ScriptableMember]
        public void SetCGIRemoveVAMask(int areaTag)
        {
            // 拼湊組合新的區域
            StringBuilder sb = new StringBuilder();
            // Builds exactly the same Remove…Area string as SetCGIRemoveMaskPolygon, for the
            // current _maskMode.
            sb.Append("<Remove" + _maskMode + "Area>");
            // 在 TAG 中將每一個區域的編號記下來
            sb.Append("<Index>" + areaTag + "</Index>");
            sb.Append("</Remove" + _maskMode + "Area>");

            Debug.WriteLine(sb.ToString());

            _xmldata = sb.ToString();

            // The same flag and page function are used for removing a mask as for adding one.
            _isCGIApplying = true;
            HtmlPage.Window.Invoke("ApplyMaskPolygon", sb.ToString());
        }

        [ScriptableMember]
        public void SetFlipMirror3120(bool flip, bool mirror)
        {
            // Only the non-megapixel branch of SetCGIAddVAMask reads these flags. Nothing is
            // redrawn here.
            _3120flip = flip;
            _3120mirror = mirror;
        }

        [ScriptableMember]
        public void SetFlipMirror(bool flip, bool mirror)
        {
            // The megapixel branch of SetCGIAddVAMask reads these flags. SetCGIDefinedArea takes
            // its own flip and mirror arguments instead.
            _isflip = flip;
            _ismirror = mirror;
        }

        //解析目前的區域資料並重畫
        [ScriptableMember]
        public void GetCGIDefinedArea()
        {
            // xScale and yScale divide camera coordinates down to canvas units. They stay 4.0
            // outside Live mode unless a rule below replaces them.
            double xScale = 4.0;
            double yScale = 4.0;
            if (_pageMode == PageMode.Live)
            {
                // In Live mode each factor is the camera frame size over the control size. For
                // mode 2 with a Width of 480, xScale is 1920 / 480 = 4.
                if (_megaMode == 2)
                {
                    xScale = 1920.0 / this.Width;
                    yScale = 1080.0 / this.Height;
                }
                else if (_megaMode == 3)
                {
                    xScale = 2048.0 / this.Width;
                    yScale = 1536.0 / this.Height;
                }
                else
                {
                    xScale = 1280.0 / this.Width;
                    yScale = 1024.0 / this.Height;
                    // This Y factor of 1 is replaced by 720 / Height in the wide Live case further
                    // down.
                    if (_iswide && _pageMode == PageMode.Live)
                        yScale = 1.0;
                }
            }
            double Y_offset = 0;
            // IV rule pages in megapixel modes use the same factors that SetCGIAddVAMask and
            // SetCGIDefinedArea multiply by, so a point read here and written back keeps its
            // camera value.
            if (_megaMode == 2 && (_pageMode == PageMode.IVRule || _pageMode == PageMode.IVandMDRule))
            {
                xScale = 6.0;
                yScale = 4.21875;
            }
            else if (_megaMode == 3 && (_pageMode == PageMode.IVRule || _pageMode == PageMode.IVandMDRule))
            {
                xScale = 6.4;
                yScale = 6.0;
            }

            // Runs after the megapixel rules and overrides their Y factor. Camera Y 296 becomes
            // (296 - 152) / 2.8125 = 51.2 on the canvas.
            if (_iswide && (_pageMode == PageMode.IVRule || _pageMode == PageMode.IVandMDRule))
            {
                yScale = 2.8125d;
                Y_offset = 152;
            }
            // Wide Live pages treat the picture as 720 rows that start at camera row 152.
            if (_iswide && _pageMode == PageMode.Live)
            {
                yScale = 720.0 / this.Height;
                Y_offset = 152;
            }
            //先刪除已存在Drawing Area
            foreach (DefArea da in _defArea)
            {
                // Slots may be null. Each old shape is taken off TransformCanvas and emptied
                // before the new XML is drawn, so no previous polygon stays visible.
                if (da != null)
                {
                    TransformCanvas.Children.Remove(da._tempLine);
                    da._polyline.Initialize();
                    da._pf.Segments.Clear();
                    da._pg.Figures.Clear();
                    TransformCanvas.Children.Remove(da._polygonPath);
                    da._polylineCount = 0;
                    da._isValid = false;
                }
            }
            // _areaCount starts at the virtual line count, so lines and areas share one slot
            // count.
            _defAreaCount = 0;
            _areaCount = _vlineCount;
            // The XML is parsed forward only. Each ReadToFollowing skips ahead, so the elements
            // must appear in the order they are read here. ReadToFollowing starts past the node the
            // reader is on, and ReadElementContentAs... stops on the next element when nothing lies
            // between them, so a space is put between elements first.
            XmlReader reader = XmlReader.Create(new StringReader(_xmldata.Replace("><", "> <")));
            //指標指向XmlData中的IVAreaObject節點，找節點屬性count並尋回總數
            //並產生對應DI
            try
            {
                int count = 0;
                int points = 0;
                int defIdnum = 0;
                int defPts = 0;


                // Convert.ToInt32 turns a missing count attribute (null) into 0.
                reader.ReadToFollowing("IVAreaObject");
                count = Convert.ToInt32(reader.GetAttribute("count"));
                // Returning here still disposes the reader in finally, but it leaves the old areas
                // cleared and skips _isDrawingPolygon and ReDoDefArea.
                if (count == 0)
                    return;

                #region 做format to several point
                //先得到ivareaobject的次數，確定有幾個LineObject
                //一個lineobject檢查第一個point tag
                reader.ReadToFollowing("LineObject");
                // The loop runs once per LineObject element found. The count attribute is only
                // tested for zero and does not bound the loop.
                do
                {
                    // The index attribute picks the _defArea slot directly. A repeated index
                    // overwrites the slot filled earlier.
                    defIdnum = Convert.ToInt32(reader.GetAttribute("index"));

                    // PointCount has to come before the flags and the points, because the reader
                    // only moves forward.
                    reader.ReadToFollowing("PointCount");

                    //為該IV區放置線段個數
                    points = reader.ReadElementContentAsInt() - 1;

                    // A fresh DefArea replaces whatever was in the slot. Its figure stays open and
                    // unfilled until all points are added.
                    _defArea[defIdnum] = new DefArea();
                    _defArea[defIdnum].id = defIdnum;
                    _defArea[defIdnum]._pf.IsFilled = false;
                    _defArea[defIdnum]._pf.IsClosed = false;

                    //記下形狀線段的個數
                    _defArea[defIdnum]._polylineCount = points + 1;

                    // The figure goes into the geometry, and the geometry becomes the path's Data,
                    // so segments added to _pf later show up in the drawn path.
                    _defArea[defIdnum]._pg.Figures.Add(_defArea[defIdnum]._pf);

                    _defArea[defIdnum]._polygonPath.Data = _defArea[defIdnum]._pg;

                    // Defined areas are drawn with a green stroke of width 3.
                    _defArea[defIdnum]._polygonPath.Stroke = new SolidColorBrush(Colors.Green);
                    _defArea[defIdnum]._polygonPath.StrokeThickness = 3;

                    //將新的Polygon加到Canvas上
                    //先加到Canvas上是為了取得Canvas的位置(左上角)
                    TransformCanvas.Children.Add(_defArea[defIdnum]._polygonPath);

                    // The four flags must appear in this order. ReadElementContentAsBoolean
                    // accepts 1 and 0 as well as true and false.
                    reader.ReadToFollowing("AreaEnter");
                    _defArea[defIdnum]._defArea_entering = reader.ReadElementContentAsBoolean();

                    reader.ReadToFollowing("AreaExit");
                    _defArea[defIdnum]._defArea_exiting = reader.ReadElementContentAsBoolean();

                    reader.ReadToFollowing("AreaAppear");
                    _defArea[defIdnum]._defArea_appearing = reader.ReadElementContentAsBoolean();

                    reader.ReadToFollowing("AreaDisappear");
                    _defArea[defIdnum]._defArea_disappearing = reader.ReadElementContentAsBoolean();

                    // Runs PointCount times and reads one Point element on each pass.
                    for (int i = 0; i <= points; i++)
                    {
                        Point startPoint = new Point();
                        Point point = new Point();

                        reader.ReadToFollowing("Point");
                        // The Point index attribute selects the array slot, but segments are still
                        // added to the figure in reading order.
                        defPts = Convert.ToInt32(reader.GetAttribute("index"));

                        // Point 0 becomes the figure's StartPoint and also gets a segment to
                        // itself, so the segment list holds PointCount entries.
                        if (defPts == 0)
                        {

                            _defArea[defIdnum]._polyline[defPts] = new LineSegment();

                            reader.ReadToFollowing("X");
                            // Converts camera units to canvas units, for example X 400 with xScale
                            // 4 gives 100.
                            startPoint.X = reader.ReadElementContentAsDouble() / xScale;

                            reader.ReadToFollowing("Y");
                            startPoint.Y = (reader.ReadElementContentAsDouble() - Y_offset) / yScale;

                            _defArea[defIdnum]._pf.StartPoint = startPoint;

                            //將PolyLink設為起始點
                            _defArea[defIdnum]._polyline[defPts].Point = startPoint;

                            _defArea[defIdnum]._pf.Segments.Add(_defArea[defIdnum]._polyline[defPts]);
                        }
                        else
                        {
                            _defArea[defIdnum]._polyline[defPts] = new LineSegment();

                            reader.ReadToFollowing("X");
                            point.X = reader.ReadElementContentAsDouble() / xScale;

                            reader.ReadToFollowing("Y");
                            point.Y = (reader.ReadElementContentAsDouble() - Y_offset) / yScale;

                            _defArea[defIdnum]._polyline[defPts].Point = point;
                            _defArea[defIdnum]._pf.Segments.Add(_defArea[defIdnum]._polyline[defPts]);
                        }
                    }

                    // Once all points are in, the figure is closed and filled in translucent grey
                    // (alpha 100 of 255).
                    _defArea[defIdnum]._pf.IsClosed = true;
                    _defArea[defIdnum]._pf.IsFilled = true;

                    _defArea[defIdnum]._polygonPath.Fill = new SolidColorBrush(Color.FromArgb(100, 200, 200, 200));
                    // _isValid marks the slot for SetCGIDefinedArea, which writes only valid
                    // slots.
                    _defArea[defIdnum]._isValid = true;

                    //需記下PolyFigure的TAG，以供之後要刪除用
                    _defArea[defIdnum]._polygonPath.Tag = _defArea[defIdnum].id;
                    //設Polygon的右鍵事件
                    _defArea[defIdnum]._polygonPath.MouseRightButtonUp += new MouseButtonEventHandler(_polygonPath_MouseRightButtonUp);

                    // _defAreaCount counts the areas drawn in this call only.
                    _defAreaCount++;
                    // SetCGIDefinedArea uses _areaCount to decide how many empty AreaObject entries
                    // to pad with.
                    ++_areaCount;

                } while (reader.ReadToFollowing("LineObject"));
                #endregion
            }
            finally
            {
                // The reader is disposed on every exit, including the early return for count 0 and
                // any parse exception.
                if (reader != null)
                    reader.Dispose();
            }//end try finally

            //定義區域設定完成
            _isDrawingPolygon = false;

            // Reached only when count is nonzero and parsing did not throw.
            ReDoDefArea(false, false, false);
        }

        //定義區域
        [ScriptableMember]
        public void SetCGIDefinedArea(bool flip, bool mirror)
        {
            // The scale factors and half-frame sizes match the megapixel values in
            // SetCGIAddVAMask. For other modes, 640 x 512 is half of the 1280 x 1024 that
            // AppendPoints clamps to.
            StringBuilder sb = new StringBuilder();
            int counter = 0;
            // areaCurrentID numbers the written AreaObject entries from 0 with no gaps, even when
            // slots in between are null or invalid.
            int areaCurrentID = -1;
            double xScale = 4.0;
            double yScale = 4.0;
            double Y_offset = 0;
            int width_ = 640;
            int height_ = 512;
            if (_megaMode == 2)
            {
                xScale = 6.0;
                yScale = 4.21875;
                width_ = 960;
                height_ = 540;
            }
            else if (_megaMode == 3)
            {
                xScale = 6.4;
                yScale = 6.0;
                width_ = 1024;
                height_ = 768;
            }

            // Wide IV pages apply the 2.8125 factor and 152 shift, the inverse of the conversion
            // in GetCGIDefinedArea.
            if (_iswide && (_pageMode == PageMode.IVRule || _pageMode == PageMode.IVandMDRule))
            {
                yScale = 2.8125d;
                Y_offset = 152;
            }

            //重新塑造<AreaObject>節點資訊，向Camera要更新
            //並更新IV設定,IV設定只會存取有VALID為1的Point
            int i;
            // Only the first three _defArea slots are examined.
            for (i = 0; i < 3; i++)
            {
                if (_defArea[i] != null)
                {
                    if (_defArea[i]._isValid)
                    {
                        areaCurrentID = areaCurrentID + 1;
                        counter = counter + 1;
                    }
                    else
                        continue;
                }
                else
                    continue;

                //設Cgi XML中的節點名稱和類別
                sb.Append("<AreaObject" + areaCurrentID + ">");
                // Type 2 marks a polygon area. Virtual lines below use 1 and padding uses 0.
                sb.Append("<Type>" + "2" + "</Type>");
                //設定為幾個點形成Polygon
                sb.Append("<PointCount>");
                sb.Append(_defArea[i]._polylineCount);
                sb.Append("</PointCount>");
                //設定入侵事件觸發項目
                sb.Append("<AreaEnter>");
                // Each flag is written as the integer 0 or 1.
                sb.Append(Convert.ToInt32(_defArea[i]._defArea_entering));
                sb.Append("</AreaEnter>");

                sb.Append("<AreaExit>");
                sb.Append(Convert.ToInt32(_defArea[i]._defArea_exiting));
                sb.Append("</AreaExit>");

                sb.Append("<AreaAppear>");
                sb.Append(Convert.ToInt32(_defArea[i]._defArea_appearing));
                sb.Append("</AreaAppear>");

                sb.Append("<AreaDisappear>");
                sb.Append(Convert.ToInt32(_defArea[i]._defArea_disappearing));
                sb.Append("</AreaDisappear>");

                // AppendPoints appends to the same sb, so it must run between the flags and the
                // closing tag.
                AppendPoints(_defArea[i]._polyline, _defArea[i]._polylineCount);
                //設Cgi XML中的節點名稱
                sb.Append("</AreaObject" + areaCurrentID + ">");

            }//end for

            // The kept virtual lines follow the areas in the same layout: Type 1, two points, the
            // area flags 0 and the direction chosen in their dialog (Right, Left or both).
            foreach (VLine line in _vLine)
            {
                // Invalid lines are skipped and take no number.
                if (!line._isValid)
                    continue;
                areaCurrentID = areaCurrentID + 1;
                sb.Append("<AreaObject" + areaCurrentID + ">");
                sb.Append("<Type>1</Type><PointCount>2</PointCount>");
                sb.Append("<AreaEnter>0</AreaEnter><AreaExit>0</AreaExit><AreaAppear>0</AreaAppear><AreaDisappear>0</AreaDisappear>");
                // LineRight and LineLeft follow the area flags and come before the points.
                sb.Append("<LineRight>" + Convert.ToInt32(line._vl_rt) + "</LineRight>");
                sb.Append("<LineLeft>" + Convert.ToInt32(line._vl_lt) + "</LineLeft>");
                // Lines pass their own segment array and count.
                AppendPoints(line._polyline2, line._polylineCount2);
                sb.Append("</AreaObject" + areaCurrentID + ">");
            }

            //補完剩下的AreaObject資訊，均以0補之
            int padCount = 3 - _areaCount;
            // padCount is 3 minus _areaCount, so at 3 or more the loop does nothing. Padding
            // numbers continue from _areaCount, so they follow the entries written above only when
            // _areaCount equals how many were written. With one valid area, no lines and
            // _areaCount 1, the output is entries 0, 1 and 2.
            for (i = 0; i < padCount; i++)
            {
                sb.Append("<AreaObject" + (i + _areaCount) + ">");
                sb.Append("<Type>0</Type>");
                //設定為幾個點形成Polygon
                sb.Append("<PointCount>");
                sb.Append("0");
                sb.Append("</PointCount>");
                //設定入侵事件觸發項目
                sb.Append("<AreaEnter>");
                sb.Append("0");
                sb.Append("</AreaEnter>");
                sb.Append("<AreaExit>");
                sb.Append("0");
                sb.Append("</AreaExit>");
                sb.Append("<AreaAppear>");
                sb.Append("0");
                sb.Append("</AreaAppear>");
                sb.Append("<AreaDisappear>");
                sb.Append("0");
                sb.Append("</AreaDisappear>");


                // Padding points carry Valid 0 and zero coordinates, the same as unused points in
                // AppendPoints.
                for (int j = 0; j < 4; j++)//共4點可以設定，設定4個，包含無值
                {
                    //設每個點是否有效
                    sb.Append("<Point" + j + ">");
                    sb.Append("<Valid>");
                    sb.Append(0);
                    sb.Append("</Valid>");
                    sb.Append("<PosX>");
                    sb.Append(0);
                    sb.Append("</PosX>");
                    sb.Append("<PosY>");
                    sb.Append(0);
                    sb.Append("</PosY>");
                    //設Point tag
                    sb.Append("</Point" + j + ">");
                }
                sb.Append("</AreaObject" + (i + _areaCount) + ">");
            }//end for
            

            // The result is only stored in _xmldata. This method sends nothing to the page.
            _xmldata = sb.ToString();

            // Writes the four points of an area or line (count of them real) in camera units.
            void AppendPoints(LineSegment[] polyline, int count)
            {
                // The local function uses sb, the scale factors, Y_offset, width_, height_ and the
                // flip and mirror arguments of the enclosing method.
                double x, y;
                // Every area or line always writes exactly four points. Points beyond count are
                // written with Valid 0 and coordinates 0.
                for (int j = 0; j < 4; j++)//共4點可以設定，設定4個，包含無值
                {
                    x = 0;
                    y = 0;

                    //當定義區域點數大於0
                    if (j < count)
                    {
                        // Converts canvas units to camera units, for example canvas (100, 50) with
                        // factors 4 and no offset gives (400, 200).
                        x = polyline[j].Point.X * xScale;
                        y = polyline[j].Point.Y * yScale + Y_offset;

                        // Mirror reflects about width_, giving 2 * width_ - x. In the default mode
                        // 400 becomes 1280 - 400 = 880.
                        if (mirror)
                        {
                            if (x >= width_)
                                x = width_ - (x - width_);
                            else
                                x = width_ + (width_ - x);
                        }
                        // Flip reflects about height_, giving 2 * height_ - y. In the default mode
                        // 200 becomes 1024 - 200 = 824.
                        if (flip)
                        {
                            if (y >= height_)
                                y = height_ - (y - height_);
                            else
                                y = height_ + (height_ - y);
                        }
                    }
                    //當座標值超出範圍，轉存到最大邊界值
                    if (_megaMode != 2 && _megaMode != 3)
                    {
                        // Outside modes 2 and 3, X is capped at 1279 and Y is kept between 32 and
                        // 992, so a Y of 1000 becomes 992. The clamp also runs for unused points,
                        // but their written values stay 0.
                        if (x >= 1280)
                            x = 1279;
                        if (y >= 1024 - 31)
                            y = 1024 - 32;
                        if (y < 32)
                            y = 32;
                    }
                    //設每個點是否有效
                    sb.Append("<Point" + j + ">");
                    // Valid is 1 only for the first count points.
                    sb.Append("<Valid>");
                    //如果點數大於0才寫入SID、X、Y資訊
                    if (j < count)
                        sb.Append(1);
                    else
                        sb.Append(0);
                    sb.Append("</Valid>");
                    sb.Append("<PosX>");
                    // Coordinates are formatted with the invariant culture, so the decimal
                    // separator is always a dot.
                    if (j < count)
                        sb.Append(x.ToString(CultureInfo.InvariantCulture));
                    else
                        sb.Append(0);
                    sb.Append("</PosX>");
                    sb.Append("<PosY>");
                    if (j < count)
                        sb.Append(y.ToString(CultureInfo.InvariantCulture));
                    else
                        sb.Append(0);
                    sb.Append("</PosY>");
                    //設Point tag
                    sb.Append("</Point" + j + ">");
                }
            }
        }
        #endregion
    }
}
