/*
 * Handles events from the OSD, PTZ, focus, IR and motorized-lens controls of MainPage. Most
 * handlers enable or disable dependent controls from a combo box index, keep a value label in step
 * with its slider, and then call script.InvokeSelf(). The auto-white start command and the lens
 * motor commands are built as XML strings in the shared _xmldata field, and then a host page
 * JavaScript function is invoked by name. Motor commands are serialized by _isSettingMotoPTZ: a
 * press is ignored while it is set, a release during that time leaves a force-stop flag, and
 * SetTrueMotoPTZ, exposed to page script, clears the busy flag and sends any pending stop.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text;
using System.Windows.Browser;
using DirectOSDPanel.Resources;
using System.Diagnostics;
using System.Resources;

namespace DirectOSDPanel
{
    public partial class MainPage : UserControl
    {
        private void OSDCombo_TimeDisplay_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 turns the time display off, so the date notation and both time position rows
            // are greyed out. Any other index enables all seven controls again.
            if (OSDCombo_TimeDisplay.SelectedIndex == 0)
            {
                OSDCombo_DateNotation.IsEnabled = false;
                OSDTimePosXSliderDecrease.IsEnabled = false;
                OSDTimePosXSlider.IsEnabled = false;
                OSDTimePosXSliderIncrease.IsEnabled = false;
                OSDTimePosYSliderDecrease.IsEnabled = false;
                OSDTimePosYSlider.IsEnabled = false;
                OSDTimePosYSliderIncrease.IsEnabled = false;
            }
            else
            {
                OSDCombo_DateNotation.IsEnabled = true;
                OSDTimePosXSliderDecrease.IsEnabled = true;
                OSDTimePosXSlider.IsEnabled = true;
                OSDTimePosXSliderIncrease.IsEnabled = true;
                OSDTimePosYSliderDecrease.IsEnabled = true;
                OSDTimePosYSlider.IsEnabled = true;
                OSDTimePosYSliderIncrease.IsEnabled = true;
            }
            // script.InvokeSelf() runs after the enable state is updated, whichever branch was
            // taken.
            script.InvokeSelf();
        }

        private void OSDCombo_DateNotation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {            
            script.InvokeSelf();
        }

        private void OSDCombo_PTZPosDisplay_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same pattern as the time display: index 0 disables the six PTZ position controls,
            // and any other index enables them.
            if (OSDCombo_PTZPosDisplay.SelectedIndex == 0)
            {
                PTZPossliderXDecrease.IsEnabled = false;
                PTZPossliderX.IsEnabled = false;
                PTZPossliderXIncrease.IsEnabled = false;
                PTZPossliderYDecrease.IsEnabled = false;
                PTZPossliderY.IsEnabled = false;
                PTZPossliderYIncrease.IsEnabled = false;
            }
            else
            {
                PTZPossliderXDecrease.IsEnabled = true;
                PTZPossliderX.IsEnabled = true;
                PTZPossliderXIncrease.IsEnabled = true;
                PTZPossliderYDecrease.IsEnabled = true;
                PTZPossliderY.IsEnabled = true;
                PTZPossliderYIncrease.IsEnabled = true;
            }
            script.InvokeSelf();
        }

        private void OSDTimePosXSliderDecrease_Click(object sender, RoutedEventArgs e)
        {
            // Each step button moves the slider by exactly 1, and the slider keeps the value
            // within its Minimum and Maximum. Unlike a drag, the step button calls
            // script.InvokeSelf() on every click.
            this.OSDTimePosXSlider.Value--;
            script.InvokeSelf();
        }

        private void OSDTimePosXSliderIncrease_Click(object sender, RoutedEventArgs e)
        {
            this.OSDTimePosXSlider.Value++;
            script.InvokeSelf();
        }

        private void OSDTimePosYSliderDecrease_Click(object sender, RoutedEventArgs e)
        {
            this.OSDTimePosYSlider.Value--;
            script.InvokeSelf();
        }

        private void OSDTimePosYSliderIncrease_Click(object sender, RoutedEventArgs e)
        {
            this.OSDTimePosYSlider.Value++;
            script.InvokeSelf();
        }

        private void OSDTimePosXSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Convert.ToInt32 rounds half to even, so a slider value of 12.5 shows "12" and 13.5
            // shows "14". This handler only updates the label; the script call comes from the
            // button and mouse-up handlers.
            TimePosXLabel.Content = Convert.ToInt32(OSDTimePosXSlider.Value).ToString();
        }

        private void OSDTimePosYSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            TimePosYLabel.Content = Convert.ToInt32(OSDTimePosYSlider.Value).ToString();
        }

        private void OSDTimePosXSlider_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Dragging fires ValueChanged many times, but script.InvokeSelf() runs only once, when
            // the mouse button is released.
            script.InvokeSelf();
        }

        private void OSDTimePosYSlider_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            script.InvokeSelf();
        }

        private void Focus_Mode_Combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            script.InvokeSelf();
        }

        private void Focus_Zoom_Track_Combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            script.InvokeSelf();
        }

        private void Focus_Zoom_Speed_Combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            script.InvokeSelf();
        }

        private void Focus_Digital_Zoom_Limit_Combo_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            script.InvokeSelf();
        }

        private void Focus_Zoom_Man_Zoom_Init_Combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            script.InvokeSelf();
        }

        private void Focus_Lens_Init_Combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            script.InvokeSelf();
        }

        private void OSDcamIDSlider_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            script.InvokeSelf();
        }

        private void specialinput_title_KeyDown(object sender, KeyEventArgs e)
        {
            // Runs on every key press in the title box, before the key has reached the text.
            script.InvokeSelf();
        }

        private void AWC_SET_Click(object sender, RoutedEventArgs e)
        {
            // The InitParams indexer throws if the host page did not pass a "model" parameter.
            // TestApply is skipped only when the model equals one of these six exact strings; any
            // other value, including a different case, runs it.
            if ((!Application.Current.Host.InitParams["model"].Equals("SNZ-5190")) &&
                (!Application.Current.Host.InitParams["model"].Equals("SNP-5190H")) &&
                (!Application.Current.Host.InitParams["model"].Equals("SNP-5190")) &&
                (!Application.Current.Host.InitParams["model"].Equals("SNZ-5200")) &&
                (!Application.Current.Host.InitParams["model"].Equals("SNP-5200H")) &&
                (!Application.Current.Host.InitParams["model"].Equals("SNP-5200")) )
            {
                TestApply();
            }

            // Builds a fixed command with video source 0 and AWC set to 1. No other control values
            // are read.
            StringBuilder xmlbuf = new StringBuilder();

            xmlbuf.Append("<StartImageSetting>\r\n");
            xmlbuf.Append("<VideoSourceIndex>" + 0 + "</VideoSourceIndex>\r\n");
            xmlbuf.Append("<AWC>" + 1 + "</AWC>\r\n");
            xmlbuf.Append("</StartImageSetting>\r\n");

            // _xmldata is assigned before the page function is invoked, so its value is current
            // when SetDirectOSDCommand runs.
            _xmldata = xmlbuf.ToString();

            HtmlPage.Window.Invoke("SetDirectOSDCommand");

            Debug.WriteLine("AWC START : " + _xmldata);
        }

        private void specialcamtitleYSlider_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            script.InvokeSelf();
        }

        private void specialcamtitleXSlider_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            script.InvokeSelf();
        }

        private void PTZCoorSlider_PANPOS_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Unlike the step buttons, this mouse-up handler calls script.InvokeSelf() before it
            // sets the pan flag and _TestApplyInitinPresetEdit.
            script.InvokeSelf();
            _isPanChanged = true;
            _TestApplyInitinPresetEdit = 1;
        }

        private void PTZCoorSlider_PANPOS_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The label gets the rounded int as its content, without the ToString call used by the
            // time labels.
            PTZCoorLabel_PANPOS.Content = Convert.ToInt32(PTZCoorSlider_PANPOS.Value);
        }

        private void PTZCoorSlider_TILTPOS_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            script.InvokeSelf();
            _isTiltChanged = true;
            _TestApplyInitinPresetEdit = 1;
        }

        private void PTZCoorSlider_TILTPOS_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            PTZCoorLabel_TILTPOS.Content = Convert.ToInt32(PTZCoorSlider_TILTPOS.Value);
        }

        private void exposureTxt_brightness_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            script.InvokeSelf();
        }

        private void PTZCoorSlider_ZOOMPOS_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            script.InvokeSelf();
            _isZoomChanged = true;
            _TestApplyInitinPresetEdit = 1;
        }

        private void PTZCoorSlider_ZOOMPOS_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The zoom label keeps one decimal place, and Math.Round also rounds half to even:
            // 3.46 shows "3.5" and 3.25 shows "3.2".
            Debug.WriteLine("ZOOM POS Round" + Math.Round(PTZCoorSlider_ZOOMPOS.Value,1));
            PTZCoorLabel_ZOOMPOS.Content = Math.Round(PTZCoorSlider_ZOOMPOS.Value,1).ToString();

            // Digital zoom can only be chosen when the optical zoom slider sits exactly at its
            // Maximum. Any lower value resets it to index 0 and disables it.
            if (PTZCoorSlider_ZOOMPOS.Value == PTZCoorSlider_ZOOMPOS.Maximum)
            {
                PTZCoorSelect_DZoom.IsEnabled = true;
                // At maximum zoom, if SpecialCombo_DIS is at index 1, digital zoom is forced back
                // to index 0, because the two settings cannot both be active.
                if (this.SpecialCombo_DIS.SelectedIndex == 1)
                {
                    PTZCoorSelect_DZoom.SelectedIndex = 0;
                }
            }
            else
            {
                // Setting SelectedIndex by code raises PTZCoorSelect_DZoom_SelectionChanged when
                // the index actually changes. That handler re-enables SpecialCombo_DIS and calls
                // script.InvokeSelf() again.
                PTZCoorSelect_DZoom.SelectedIndex = 0;
                PTZCoorSelect_DZoom.IsEnabled = false;
            }
        }

        private void PTZCoorSlider_PANPOS_Decrease_Click(object sender, RoutedEventArgs e)
        {
            // The step buttons set the same change flags as a drag release, but here the flags are
            // set before script.InvokeSelf() runs.
            this.PTZCoorSlider_PANPOS.Value--;
            _isPanChanged = true;
            _TestApplyInitinPresetEdit = 1;
            script.InvokeSelf();
        }

        private void PTZCoorSlider_PANPOS_Increase_Click(object sender, RoutedEventArgs e)
        {
            this.PTZCoorSlider_PANPOS.Value++;
            _isPanChanged = true;
            _TestApplyInitinPresetEdit = 1;
            script.InvokeSelf();
        }

        private void PTZCoorSlider_TILTPOS_Decrease_Click(object sender, RoutedEventArgs e)
        {
            this.PTZCoorSlider_TILTPOS.Value--;
            _isTiltChanged = true;
            _TestApplyInitinPresetEdit = 1;
            script.InvokeSelf();
        }

        private void PTZCoorSlider_TILTPOS_Increase_Click(object sender, RoutedEventArgs e)
        {
            this.PTZCoorSlider_TILTPOS.Value++;
            _isTiltChanged = true;
            _TestApplyInitinPresetEdit = 1;
            script.InvokeSelf();
        }

        private void PTZCoorSlider_ZOOMPOS_Decrease_Click(object sender, RoutedEventArgs e)
        {
            // A zoom step of 1 moves the slider by a whole unit, even though the label shows one
            // decimal place. Reaching Maximum this way also unlocks digital zoom through the
            // ValueChanged handler.
            this.PTZCoorSlider_ZOOMPOS.Value--;
            _isZoomChanged = true;            
            _TestApplyInitinPresetEdit = 1;
            script.InvokeSelf();
        }

        private void PTZCoorSlider_ZOOMPOS_Increase_Click(object sender, RoutedEventArgs e)
        {
            this.PTZCoorSlider_ZOOMPOS.Value++;
            _isZoomChanged = true;            
            _TestApplyInitinPresetEdit = 1;
            script.InvokeSelf();
        }

        private void exposureTxt_IrisLevel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            script.InvokeSelf();
        }

        private void btn_ok_nor_MouseEnter(object sender, MouseEventArgs e)
        {
            // The OK button is three stacked images, and only the one for the current state
            // (normal, hover or pressed) has opacity 1.
            btn_ok_cli.Opacity = 0;
            btn_ok_nor.Opacity = 0;
            btn_ok_over.Opacity = 1;
        }

        private void btn_ok_nor_MouseLeave(object sender, MouseEventArgs e)
        {
            btn_ok_cli.Opacity = 0;
            btn_ok_nor.Opacity = 1;
            btn_ok_over.Opacity = 0;
        }

        private void btn_ok_over_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            btn_ok_cli.Opacity = 1;
            btn_ok_nor.Opacity = 0;
            btn_ok_over.Opacity = 0;
        }

        private void btn_ok_over_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            btn_ok_cli.Opacity = 0;
            btn_ok_nor.Opacity = 1;
            btn_ok_over.Opacity = 0;           

            // Apply runs on mouse-up over the hover image, after the normal image has been
            // restored.
            Apply();
        }

        private void btn_TestCamtitle_over_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            btn_TestCamtitle_cli.Opacity = 0;
            btn_TestCamtitle.Opacity = 1;
            btn_TestCamtitle_over.Opacity = 0;
   
            // The test only acts when specialCombo_CamTitle is at index 1. At any other index, the
            // release just restores the normal image.
            if (this.specialCombo_CamTitle.SelectedIndex == 1)
            {
                Debug.WriteLine("YYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYYY");
                _isCAMTITLECHANGE = true;
                script.InvokeSelf();
            }
        }

        private void btn_TestCamtitle_over_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
   
            btn_TestCamtitle_cli.Opacity = 1;
            btn_TestCamtitle.Opacity = 0;
            btn_TestCamtitle_over.Opacity = 0; 
        }

        private void btn_TestCamtitle_over_MouseLeave(object sender, MouseEventArgs e)
        {
            btn_TestCamtitle_cli.Opacity = 0;
            btn_TestCamtitle.Opacity = 1;
            btn_TestCamtitle_over.Opacity = 0;
        }

        private void btn_TestCamtitle_over_MouseEnter(object sender, MouseEventArgs e)
        {
            btn_TestCamtitle_cli.Opacity = 0;
            btn_TestCamtitle.Opacity = 0;
            btn_TestCamtitle_over.Opacity = 1; 
        }

        private void specialCombo_CamTitle_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {           
            script.InvokeSelf();
        }

        private void IRSelect_Mode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The manual level controls are enabled only for IR mode index 2.
            if (this.IRSelect_Mode.SelectedIndex == 2)
            {
                this.IRSilder_Level.IsEnabled = true;
                this.IRSilder_Level_Decrease.IsEnabled = true;
                this.IRSilder_Level_Increase.IsEnabled = true;
            }
            else
            {
                this.IRSilder_Level.IsEnabled = false;
                this.IRSilder_Level_Decrease.IsEnabled = false;
                this.IRSilder_Level_Increase.IsEnabled = false;
            }
            // Only for models whose name contains this substring: when IR mode is not 0 and
            // specialCombo_dn is at index 1, the BLC backlight option is disabled and shown as
            // "---". A blmode selection of 1 is first reset to 0, so that a disabled option does
            // not stay selected.
            if (Application.Current.Host.InitParams["model"].Contains("5080R"))
            {            
                if (this.IRSelect_Mode.SelectedIndex != 0)
                {
                    if (this.specialCombo_dn.SelectedIndex == 1)
                    {
                        if (this.blCombo_blmode.SelectedIndex == 1)
                        {
                            this.blCombo_blmode.SelectedIndex = 0;
                        }
                        this.BLCombo_BLC.IsEnabled = false;
                        this.BLCombo_BLC.Content = "---";
                    }
                    else
                    {
                        this.BLCombo_BLC.IsEnabled = true;
                        // In every other case, the BLC item is enabled again and its text comes
                        // back from the localized resources.
                        this.BLCombo_BLC.Content = DirectOSDPanel.Resources.Strings.BL_BLC;
                    }
                }
                else
                {
                    this.BLCombo_BLC.IsEnabled = true;
                    this.BLCombo_BLC.Content = DirectOSDPanel.Resources.Strings.BL_BLC;
                }
            }
            script.InvokeSelf();
        }

        private void PTZCoorSelect_DZoom_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Turning digital zoom on (index 1) enables its limit and forces SpecialCombo_DIS to 0
            // and locks it. Turning it off unlocks DIS but leaves DIS at the value it has now.
            if (this.PTZCoorSelect_DZoom.SelectedIndex == 1)
            {
                this.PTZCoorSelect_DZoomLimit.IsEnabled = true;                
                this.SpecialCombo_DIS.SelectedIndex = 0;
                this.SpecialCombo_DIS.IsEnabled = false;
            }
            else
            {                
                this.PTZCoorSelect_DZoomLimit.IsEnabled = false;
                this.SpecialCombo_DIS.IsEnabled = true;
            }

            script.InvokeSelf();
        }

        private void PTZCoorSelect_DZoomLimit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            script.InvokeSelf();
        }

        private void IRSilder_Level_Decrease_Click(object sender, RoutedEventArgs e)
        {
            this.IRSilder_Level.Value--;
            script.InvokeSelf();
        }

        private void IRSilder_Level_Increase_Click(object sender, RoutedEventArgs e)
        {
            this.IRSilder_Level.Value++;
            script.InvokeSelf();
        }

        private void IRSilder_Level_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            script.InvokeSelf();
        }

        private void IRSilder_Level_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            this.IRLabel_Level.Content = Convert.ToInt32(this.IRSilder_Level.Value);
        }

        private void motoPTZ_af_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Auto-focus is a single command sent on release, with no stop command to follow.
            if (_isSettingMotoPTZ) return;
            
            _isSettingMotoPTZ = true;
            
            // Code 5 makes DoMotoPTZ send Mode 2 with AF 1 and no PTZ element.
            _motoPTZval = 5;

            DoMotoPTZ();            
        }

        private void motoPTZ_zoomout_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_isSettingMotoPTZ) return;
            
            _isSettingMotoPTZ = true;
            
            // Code 1 sends ZoomReal -1. The motor runs until the matching release sends code 6.
            _motoPTZval = 1;
            
            DoMotoPTZ();
        }

        private void motoPTZ_zoomout_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // If the start command has not been handled yet, the stop cannot be sent now. It is
            // left as _isMotoZoomForceStop for SetTrueMotoPTZ to send. Otherwise the stop (code 6,
            // ZoomReal 0) is sent right away.
            if (_isSettingMotoPTZ)
            {
                _isMotoZoomForceStop = true;
            }
            else
            {
                _isSettingMotoPTZ = true;
                
                _motoPTZval = 6;
                
                DoMotoPTZ();
            }            
        }

        private void motoPTZ_zoomin_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
           if (_isSettingMotoPTZ) return;
           
           _isSettingMotoPTZ = true;
           
           // Code 2 sends ZoomReal 1, the opposite direction to code 1.
           _motoPTZval = 2;
           
           DoMotoPTZ();
        }

        private void motoPTZ_zoomin_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isSettingMotoPTZ)
            {
                _isMotoZoomForceStop = true;
            }
            else
            {
                _isSettingMotoPTZ = true;
                
                _motoPTZval = 6;
                
                DoMotoPTZ();
            }            
        }

        private void motoPTZ_focusnear_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_isSettingMotoPTZ) return;
            _isSettingMotoPTZ = true;
            // Code 3 sends FocusReal -1 under Mode 1. Its release ends with code 7.
            _motoPTZval = 3;
            DoMotoPTZ();
        }

        private void motoPTZ_focusnear_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Same deferred-stop rule as zoom, but with _isMotoFocusForceStop and the focus stop
            // code 7.
            if (_isSettingMotoPTZ)
            {
                _isMotoFocusForceStop = true;
            }
            else
            {
                _isSettingMotoPTZ = true;
                _motoPTZval = 7;
                DoMotoPTZ();
            }
        }

        private void motoPTZ_focusfar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_isSettingMotoPTZ) return;
            _isSettingMotoPTZ = true;
            // Code 4 sends FocusReal 1, the opposite direction to code 3.
            _motoPTZval = 4;
            DoMotoPTZ();
        }

        private void motoPTZ_focusfar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isSettingMotoPTZ)
            {
                _isMotoFocusForceStop = true;
            }
            else
            {
                _isSettingMotoPTZ = true;
                _motoPTZval = 7;
                DoMotoPTZ();
            }
        }
        
        /// <summary>
        /// Builds the motor command XML from _motoPTZval, stores it in _xmldata and invokes the
        /// page function DoMotoPTZ. Callers set _isSettingMotoPTZ first, so no other press can
        /// start a command until SetTrueMotoPTZ clears it.
        /// </summary>
        private void DoMotoPTZ()
        {
            StringBuilder xmlbuf = new StringBuilder();

            xmlbuf.Append("<StartMotorizedLensSetup>");

            // Codes 1, 2 and 6 form the zoom group (Mode 0) and codes 3, 4 and 7 the focus group
            // (Mode 1), each with a value of -1, 1 or 0. For example, code 2 gives
            // "<StartMotorizedLensSetup><Mode>0</Mode><PTZ><ZoomReal>1</ZoomReal></PTZ><AF>0</AF></StartMotorizedLensSetup>".
            // Any other code leaves only the empty outer element.
            switch (_motoPTZval)
            {
                case 1:
                case 2:
                case 6:
                    xmlbuf.Append("<Mode>0</Mode>");
                    xmlbuf.Append("<PTZ>");
                    if (_motoPTZval == 1)
                    {
                        xmlbuf.Append("<ZoomReal>-1</ZoomReal>");
                    }
                    else if (_motoPTZval == 2)
                    {
                        xmlbuf.Append("<ZoomReal>1</ZoomReal>");
                    }
                    else if (_motoPTZval == 6)
                    {
                        xmlbuf.Append("<ZoomReal>0</ZoomReal>");
                    }
                    xmlbuf.Append("</PTZ>");
                    // Every zoom and focus command carries AF 0; only code 5 sends AF 1.
                    xmlbuf.Append("<AF>0</AF>");
                    break;
                case 3:
                case 4:
                case 7:
                    xmlbuf.Append("<Mode>1</Mode>");
                    xmlbuf.Append("<PTZ>");
                    if (_motoPTZval == 3)
                    {
                        xmlbuf.Append("<FocusReal>-1</FocusReal>");
                    }
                    else if (_motoPTZval == 4)
                    {
                        xmlbuf.Append("<FocusReal>1</FocusReal>");
                    }
                    else if (_motoPTZval == 7)
                    {
                        xmlbuf.Append("<FocusReal>0</FocusReal>");
                    }
                    xmlbuf.Append("</PTZ>");
                    xmlbuf.Append("<AF>0</AF>");
                    break;
                case 5:
                    xmlbuf.Append("<Mode>2</Mode>");
                    xmlbuf.Append("<AF>1</AF>");
                    break;
            }

            xmlbuf.Append("</StartMotorizedLensSetup>");

            _xmldata = "";
            // The XML must be in _xmldata before the Invoke below, because that field is the only
            // place this method puts it.
            _xmldata = xmlbuf.ToString();

            Debug.WriteLine("[TESTSET] : [LENGTH] : " + _xmldata.Length + "  " + _xmldata);

            // Invoke is synchronous, but the busy flag stays set until page script calls
            // SetTrueMotoPTZ.
            HtmlPage.Window.Invoke("DoMotoPTZ");

            Debug.WriteLine("FIREEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEE : ");
            // Forces a full garbage collection after every motor command.
            GC.Collect();
        }

        /// <summary>
        /// Marked ScriptableMember so that JavaScript on the host page can call it once a motor
        /// command has been handled.
        /// </summary>
        [ScriptableMember]
        public void SetTrueMotoPTZ()
        {
            // Cleared first so that the next button press is not blocked by the busy check; a
            // pending stop sent below sets it again until the page handles that stop too.
            this._isSettingMotoPTZ = false;

            // A zoom stop takes priority. If a focus stop is also pending, it stays set and is
            // sent on the next callback.
            if (this._isMotoZoomForceStop)
            {
                this._isMotoZoomForceStop = false;
                
                this._isSettingMotoPTZ = true;
                // Code 6 makes DoMotoPTZ send ZoomReal 0.
                this._motoPTZval = 6;
                
                DoMotoPTZ();
            }

            // Both stops can be pending at once; the focus stop then waits for the page to handle
            // the zoom stop, so one command is in flight at a time.
            else if (this._isMotoFocusForceStop)
            {
                this._isMotoFocusForceStop = false;
                
                this._isSettingMotoPTZ = true;
                // Code 7 makes DoMotoPTZ send FocusReal 0.
                this._motoPTZval = 7;
                
                DoMotoPTZ();
            }
        }
    }
}
