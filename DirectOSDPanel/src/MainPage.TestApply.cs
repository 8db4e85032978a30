/*
 * Builds an image-setting command as XML text from the current state of the panel's controls, then
 * calls page JavaScript to run a test apply; a second handler switches the white-balance controls
 * on and off when the white-balance mode changes. TestApply first runs CalPanTiltPulse. It then
 * picks one of two documents: a preset-edit document (SetPTZPresetAttr with a Position block and a
 * nested ImageSetting) or a plain SetImageSetting document. It appends the image blocks both
 * share, and adds blocks by model according to the _2MegaMode, _3MegaMode, _IRMode,
 * _zoomModelOnOff and _PTZModelOnOff flags. State kept between calls (pulse values, change flags,
 * the call counter, the cached camera title and INITPRESETEDIT) decides what later calls send. The
 * finished text is stored in _xmldata before TestDirectOSDCommand is invoked.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Browser;
using System.Text;

namespace DirectOSDPanel
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Lets page JavaScript call TestApply once this control has been registered as a
        /// scriptable object.
        /// </summary>
        [ScriptableMember]
        
        public void TestApply()
        {


            // Runs before any XML is built, so any pulse state it updates is already in place when
            // the Norm values below are read.
            CalPanTiltPulse();

            var sbuilder = new StringBuilder();



            // _testApplyCount stops at 3, so the value 1 is seen only on the first call. The CamTitle
            // branch below uses that to send the live textbox text once.
            if (_testApplyCount < 3)
                _testApplyCount++;

                    // The same _PresetEdit flag picks the opening root element here and the
                    // closing one at the end. It is not changed in between, so the two always
                    // match.
                    if (_PresetEdit)
                    {
                        // On this path every Norm value comes from the stored pulse init values.
                        // The change flags are neither read nor cleared, so they are still set on
                        // the next call.
                        if (_TestApplyInitinPresetEdit == 0)
                        {

                            sbuilder.Append("<SetPTZPresetAttr>\r\n");
                            sbuilder.Append("<Index>" + PRESETINDEX + "</Index>\r\n");
                            sbuilder.Append("<Position>\r\n");
                            // Real is the slider value rounded to a whole number and multiplied by
                            // 100. For example, a pan slider at 12.6 becomes 13 and then PanReal
                            // 1300.
                            sbuilder.Append("<PanReal>" + Convert.ToInt32(PTZCoorSlider_PANPOS.Value) * 100 + "</PanReal>\r\n");
                            sbuilder.Append("<PanNorm>" + _PanPulseInit + "</PanNorm>\r\n");
                            sbuilder.Append("<TiltReal>" + Convert.ToInt32(PTZCoorSlider_TILTPOS.Value) * 100 + "</TiltReal>\r\n");
                            sbuilder.Append("<TiltNorm>" + _TiltPulseInit + "</TiltNorm>\r\n");
                            // Zoom is rounded to one decimal before the multiply: 2.34 becomes 2.3
                            // and then 230, so ZoomReal moves in steps of 10.
                            sbuilder.Append("<ZoomReal>" + Convert.ToInt32(Math.Round(PTZCoorSlider_ZOOMPOS.Value, 1) * 100) + "</ZoomReal>\r\n");
                            sbuilder.Append("<ZoomNorm>" + _ZoomPulseInit + "</ZoomNorm>\r\n");
                            // Focus is always sent as the fixed pair 100 and 0; no control feeds
                            // it.
                            sbuilder.Append("<FocusReal>" + 100 + "</FocusReal>\r\n");
                            sbuilder.Append("<FocusNorm>" + 0 + "</FocusNorm>\r\n");
                            sbuilder.Append("</Position>\r\n");
                            sbuilder.Append("<ImageSetting>\r\n");



                        }
                        else
                        {
                            sbuilder.Append("<SetPTZPresetAttr>\r\n");
                            sbuilder.Append("<Index>" + PRESETINDEX + "</Index>\r\n");
                            sbuilder.Append("<Position>\r\n");

                            // A changed pan sends Norm as the rounded slider value times 50, half
                            // of Real: 12.6 gives PanReal 1300 and PanNorm 650. Storing 650 and
                            // clearing the flag makes later calls repeat 650 until pan changes
                            // again.
                            if (_isPanChanged)
                            {

                                sbuilder.Append("<PanReal>" + Convert.ToInt32(PTZCoorSlider_PANPOS.Value) * 100 + "</PanReal>\r\n");
                                sbuilder.Append("<PanNorm>" + (Convert.ToInt32(PTZCoorSlider_PANPOS.Value) * 50) + "</PanNorm>\r\n");
                                _PanPulseInit = Convert.ToInt32(PTZCoorSlider_PANPOS.Value) * 50;
                                _isPanChanged = false;
                            }
                            else
                            {
                                sbuilder.Append("<PanReal>" + Convert.ToInt32(PTZCoorSlider_PANPOS.Value) * 100 + "</PanReal>\r\n");
                                sbuilder.Append("<PanNorm>" + _PanPulseInit + "</PanNorm>\r\n");
                            }

                            // Tilt follows the same rule as pan: Norm is the rounded value times
                            // 50, it is stored in _TiltPulseInit and the flag is cleared.
                            if (_isTiltChanged)
                            {

                                sbuilder.Append("<TiltReal>" + Convert.ToInt32(PTZCoorSlider_TILTPOS.Value) * 100 + "</TiltReal>\r\n");
                                sbuilder.Append("<TiltNorm>" + (Convert.ToInt32(PTZCoorSlider_TILTPOS.Value) * 50) + "</TiltNorm>\r\n");
                                _TiltPulseInit = Convert.ToInt32(PTZCoorSlider_TILTPOS.Value) * 50;
                                _isTiltChanged = false;
                            }
                            else
                            {
                                sbuilder.Append("<TiltReal>" + Convert.ToInt32(PTZCoorSlider_TILTPOS.Value) * 100 + "</TiltReal>\r\n");
                                sbuilder.Append("<TiltNorm>" + _TiltPulseInit + "</TiltNorm>\r\n");
                            }

                            // Zoom Norm is not a fixed multiple. It comes from ZoomPulseCal on the
                            // rounded zoom text, and the same result is stored in
                            // _ZoomPulseInit.
                            if (_isZoomChanged)
                            {

                                sbuilder.Append("<ZoomReal>" + Convert.ToInt32((Math.Round(PTZCoorSlider_ZOOMPOS.Value, 1)) * 100) + "</ZoomReal>\r\n");
                                // ZoomPulseCal gets the rounded value as text formatted with the
                                // current culture. It is called twice with the same text, once for
                                // the XML and once for the stored value.
                                sbuilder.Append("<ZoomNorm>" + ZoomPulseCal((Math.Round(PTZCoorSlider_ZOOMPOS.Value, 1)).ToString()) + "</ZoomNorm>\r\n");
                                _ZoomPulseInit = ZoomPulseCal((Math.Round(PTZCoorSlider_ZOOMPOS.Value, 1)).ToString());
                                _isZoomChanged = false;
                            }
                            else
                            {
                                sbuilder.Append("<ZoomReal>" + Convert.ToInt32(Math.Round(PTZCoorSlider_ZOOMPOS.Value, 1) * 100) + "</ZoomReal>\r\n");
                                sbuilder.Append("<ZoomNorm>" + _ZoomPulseInit + "</ZoomNorm>\r\n");
                            }

                            sbuilder.Append("<FocusReal>" + 100 + "</FocusReal>\r\n");
                            sbuilder.Append("<FocusNorm>" + 0 + "</FocusNorm>\r\n");
                            sbuilder.Append("</Position>\r\n");
                            sbuilder.Append("<ImageSetting>\r\n");
                        }
                    }
                    else
                    {
                        // The plain image-setting document has no Position block and always names
                        // video source 0.
                        sbuilder.Append("<SetImageSetting>\r\n");
                        sbuilder.Append("<VideoSourceIndex>" + 0 + "</VideoSourceIndex>\r\n");
                    }


                    sbuilder.Append("<ImageSSDR>\r\n");
                    // SelectedIndex is -1 when a combo has no selection, and Math.Abs turns that
                    // into 1, so these fields are never negative.
                    sbuilder.Append("<Enabled>" + Math.Abs(ssdrCombo_OnOff.SelectedIndex) + "</Enabled>\r\n");
                    sbuilder.Append("<Level>" + Math.Abs(ssdrCombo_level.SelectedIndex) + "</Level>\r\n");
                    sbuilder.Append("<DynamicRange>" + Math.Abs(ssdrCombo_Drange.SelectedIndex) + "</DynamicRange>\r\n");
                    sbuilder.Append("</ImageSSDR>\r\n");
                    sbuilder.Append("<ImageWhiteBalance>\r\n");
                    sbuilder.Append("<Mode>" + Math.Abs(wbCombo_wbmode.SelectedIndex) + "</Mode>\r\n");
                    // The red and blue gains are sent even when the white-balance handler below
                    // has disabled their sliders.
                    sbuilder.Append("<Red>" + Convert.ToInt32(RedGainSilder.Value) + "</Red>\r\n");
                    sbuilder.Append("<Blue>" + Convert.ToInt32(BlueGainSilder.Value) + "</Blue>\r\n");
                    sbuilder.Append("</ImageWhiteBalance>\r\n");
                    sbuilder.Append("<ImageBackLight>\r\n");
                    sbuilder.Append("<Mode>" + Math.Abs(blCombo_blmode.SelectedIndex) + "</Mode>\r\n");
                    sbuilder.Append("<BLCLevel>" + Math.Abs(blTbl_BLClevel_Mode.SelectedIndex) + "</BLCLevel>\r\n");
                    sbuilder.Append("<BLCTop>" + Convert.ToInt32(blTxt_BLCtop.Value) + "</BLCTop>\r\n");
                    sbuilder.Append("<BLCBottom>" + Convert.ToInt32(blTxt_BLCbottom.Value) + "</BLCBottom>\r\n");
                    sbuilder.Append("<BLCLeft>" + Convert.ToInt32(blTxt_BLCleft.Value) + "</BLCLeft>\r\n");
                    sbuilder.Append("<BLCRight>" + Convert.ToInt32(blTxt_BLCright.Value) + "</BLCRight>\r\n");
                    sbuilder.Append("<HLCLevel>" + Math.Abs(HLCComboLevel.SelectedIndex) + "</HLCLevel>\r\n");
                    sbuilder.Append("<HLCMasktone>" + Math.Abs(HLCCombo_MaskTone.SelectedIndex) + "</HLCMasktone>\r\n");
                    // WDRLimit is written only for the 2- and 3-megapixel modes; other models omit
                    // the element.
                    if (_2MegaMode || _3MegaMode)
                        sbuilder.Append("<WDRLimit>" + Math.Abs(blTbl_WDRlevel_Mode.SelectedIndex) + "</WDRLimit>\r\n");
                    sbuilder.Append("</ImageBackLight>\r\n");
                    sbuilder.Append("<ImageExposure>\r\n");
                    sbuilder.Append("<Brightness>" + Convert.ToInt32(exposureTxt_brightness.Value) + "</Brightness>\r\n");
                    sbuilder.Append("<IrisMode>" + Math.Abs(exposureCombo_iris.SelectedIndex) + "</IrisMode>\r\n");
                    // IrisLevel is the only index here without Math.Abs, so an empty selection is
                    // sent as -1.
                    sbuilder.Append("<IrisLevel>" + exposureTxt_IrisLevel.SelectedIndex + "</IrisLevel>\r\n");
                    sbuilder.Append("<ShutterMode>" + Math.Abs(exposureComboshutter_Mode.SelectedIndex) + "</ShutterMode>\r\n");
                    // In the 2-megapixel mode the speed comes from whichever shutter combo is
                    // visible. If neither is visible, no ShutterSpeed element is written. If both
                    // mode flags are set, this branch wins.
                    if (_2MegaMode)
                    {
                        if (exposureCombo_shutter.Visibility == Visibility.Visible)
                            sbuilder.Append("<ShutterSpeed>" + Math.Abs(exposureCombo_shutter.SelectedIndex) + "</ShutterSpeed>\r\n");
                        else if (exposureCombo_shutter_indoor.Visibility == Visibility.Visible)
                            sbuilder.Append("<ShutterSpeed>" + Math.Abs(exposureCombo_shutter_indoor.SelectedIndex) + "</ShutterSpeed>\r\n");
                    }
                    else if (_3MegaMode)
                    {
                        // The 3-megapixel mode uses its own pair of combos under the same
                        // visibility rule.
                        if (exposureCombo_shutter_3MMode.Visibility == Visibility.Visible)
                            sbuilder.Append("<ShutterSpeed>" + Math.Abs(exposureCombo_shutter_3MMode.SelectedIndex) + "</ShutterSpeed>\r\n");
                        else if (exposureCombo_shutter_3MMode_indoor.Visibility == Visibility.Visible)
                            sbuilder.Append("<ShutterSpeed>" + Math.Abs(exposureCombo_shutter_3MMode_indoor.SelectedIndex) + "</ShutterSpeed>\r\n");
                    }
                    else
                    {
                        // Other models always read exposureCombo_shutter, whatever its visibility.
                        sbuilder.Append("<ShutterSpeed>" + Math.Abs(exposureCombo_shutter.SelectedIndex) + "</ShutterSpeed>\r\n");
                    }
                    sbuilder.Append("<AGCMode>" + Math.Abs(exposureComboAGC_Mode.SelectedIndex) + "</AGCMode>\r\n");
                    sbuilder.Append("<AGCLevel>" + Math.Abs(exposureCombo_agcval.SelectedIndex) + "</AGCLevel>\r\n");
                    sbuilder.Append("<SSNRMode>" + Math.Abs(exposureComboSSNR3_Mode.SelectedIndex) + "</SSNRMode>\r\n");
                    sbuilder.Append("<SSNRLevel>" + Math.Abs(exposureSSNR3_Level.SelectedIndex) + "</SSNRLevel>\r\n");
                    sbuilder.Append("<SensUpMode>" + Math.Abs(exposureCombo_sensuponoff.SelectedIndex) + "</SensUpMode>\r\n");
                    sbuilder.Append("<SensUpCondition>" + Math.Abs(exposureCombo_sensuplimit.SelectedIndex) + "</SensUpCondition>\r\n");
                    if (_2MegaMode || _3MegaMode)
                    {
                        // This extra Mode element inside ImageExposure appears only for the 2- and
                        // 3-megapixel modes.
                        sbuilder.Append("<Mode>" + Math.Abs(exposureCombo_indoor.SelectedIndex) + "</Mode>\r\n");
                    }
                    sbuilder.Append("</ImageExposure>\r\n");
                    sbuilder.Append("<ImageSpecial>\r\n");

                    sbuilder.Append("<CamTitleMode>" + Math.Abs(specialCombo_CamTitle.SelectedIndex) + "</CamTitleMode>\r\n");
                    // The first call sends the live textbox text but does not store it in
                    // _latestCamTitle. Later calls without the change flag send whatever
                    // _latestCamTitle already holds.
                    if (_testApplyCount == 1)
                    {
                        sbuilder.Append("<CamTitle>" + EscapeXmlText(specialinput_title.Text) + "</CamTitle>\r\n");
                    }
                    else
                    {
                        // A title change is cached and sent, then the flag is cleared, so the
                        // following calls resend the cached text until the next change.
                        if (_isCAMTITLECHANGE)
                        { 
                            _latestCamTitle = specialinput_title.Text;
                            sbuilder.Append("<CamTitle>" + EscapeXmlText(specialinput_title.Text) + "</CamTitle>\r\n");
                            _isCAMTITLECHANGE = false;
                        }

                        else
                          sbuilder.Append("<CamTitle>" + EscapeXmlText(_latestCamTitle) + "</CamTitle>\r\n");
                    }
                    sbuilder.Append("<CamTitlePosX>" + Convert.ToInt32(specialcamtitleXSlider.Value) + "</CamTitlePosX>\r\n");
                    sbuilder.Append("<CamTitlePosY>" + Convert.ToInt32(specialcamtitleYSlider.Value) + "</CamTitlePosY>\r\n");
                    sbuilder.Append("<DayNightMode>" + Math.Abs(specialCombo_dn.SelectedIndex) + "</DayNightMode>\r\n");
                    sbuilder.Append("<DayNightDwellTime>" + Math.Abs(specialCombo_dwell.SelectedIndex) + "</DayNightDwellTime>\r\n");
                    sbuilder.Append("<DayNightDuration>" + Math.Abs(specialCombo_duration.SelectedIndex) + "</DayNightDuration>\r\n");
                    sbuilder.Append("<SharpnessMode>" + Math.Abs(SpecialCombo_SharpnessMode.SelectedIndex) + "</SharpnessMode>\r\n");
                    sbuilder.Append("<SharpnessLevel>" + Math.Abs(specialCombo_Sharpness_Level.SelectedIndex) + "</SharpnessLevel>\r\n");
                    sbuilder.Append("<Gamma>" + Math.Abs(specialCombo_Sharpness_Gamma.SelectedIndex) + "</Gamma>\r\n");
                    sbuilder.Append("<ColorLevel>" + Convert.ToInt32(special_Color_Level.Value) + "</ColorLevel>\r\n");
                    // Zoom and PTZ models get three extra ImageSpecial fields.
                    if (_zoomModelOnOff || _PTZModelOnOff)
                    {
                        sbuilder.Append("<ZoomMag>" + Math.Abs(OSDCombo_PTZPosDisplay.SelectedIndex) + "</ZoomMag>\r\n");
                        // The host page must supply a culture init parameter, because the
                        // InitParams indexer throws when the key is absent.
                        sbuilder.Append("<DispLang>" + ConvertLanguage(Application.Current.Host.InitParams["culture"]) + "</DispLang>\r\n");                    
                        sbuilder.Append("<DIS>" + Math.Abs(SpecialCombo_DIS.SelectedIndex) + "</DIS>\r\n");
                    }

                    sbuilder.Append("</ImageSpecial>\r\n");

                    // The IR block is added only when the IR mode flag is set.
                    if (_IRMode)
                    {
                        sbuilder.Append("<ImageIR>\r\n");
                        sbuilder.Append("<Mode>" + Math.Abs(IRSelect_Mode.SelectedIndex) + "</Mode>\r\n");
                        sbuilder.Append("<Level>" + Convert.ToInt32(IRSilder_Level.Value) + "</Level>\r\n");
                        sbuilder.Append("</ImageIR>\r\n");
                    }

                    // Focus and OSD blocks are written only for zoom or PTZ models.
                    if (_zoomModelOnOff || _PTZModelOnOff)
                    {
                        sbuilder.Append("<ImageFocus>\r\n");
                        sbuilder.Append("<Mode>" + Math.Abs(Focus_Mode_Combo.SelectedIndex) + "</Mode>\r\n");
                        sbuilder.Append("<ZoomTrack>" + Math.Abs(Focus_Zoom_Track_Combo.SelectedIndex) + "</ZoomTrack>\r\n");
                        sbuilder.Append("<ZoomSpeed>" + Math.Abs(Focus_Zoom_Speed_Combo.SelectedIndex) + "</ZoomSpeed>\r\n");
                        // In preset edit the digital-zoom values come from the PTZ coordinate
                        // combos. Otherwise they come from the focus tab combos.
                        if (_PresetEdit) { sbuilder.Append("<DZoom>" + Math.Abs(PTZCoorSelect_DZoom.SelectedIndex) + "</DZoom>\r\n"); }
                        else { sbuilder.Append("<DZoom>" + Math.Abs(Focus_Digital_Zoom_Combo.SelectedIndex) + "</DZoom>\r\n"); }
                        if (_PresetEdit) { sbuilder.Append("<DZoomLimit>" + Math.Abs(PTZCoorSelect_DZoomLimit.SelectedIndex) + "</DZoomLimit>\r\n"); }
                        else { sbuilder.Append("<DZoomLimit>" + Math.Abs(Focus_Digital_Zoom_Limit_Combo.SelectedIndex) + "</DZoomLimit>\r\n"); }
                        sbuilder.Append("<InitZoomPos>" + Math.Abs(Focus_Zoom_POS_Init_Combo.SelectedIndex) + "</InitZoomPos>\r\n");
                        sbuilder.Append("<ManZoomPos>" + Math.Abs(Focus_Zoom_Man_Zoom_Init_Combo.SelectedIndex) + "</ManZoomPos>\r\n");
                        sbuilder.Append("<InitLens>" + Math.Abs(Focus_Init_Lens_Combo.SelectedIndex) + "</InitLens>\r\n");
                        sbuilder.Append("<InitLensDur>" + Math.Abs(Focus_Lens_Init_Combo.SelectedIndex) + "</InitLensDur>\r\n");
                        sbuilder.Append("</ImageFocus>\r\n");
                        sbuilder.Append("<ImageOSD>\r\n");
                        sbuilder.Append("<DispDate>" + Math.Abs(OSDCombo_TimeDisplay.SelectedIndex) + "</DispDate>\r\n");
                        sbuilder.Append("<DateFormat>" + Math.Abs(OSDCombo_DateNotation.SelectedIndex) + "</DateFormat>\r\n");
                        sbuilder.Append("<DatePosX>" + Convert.ToInt32(OSDTimePosXSlider.Value) + "</DatePosX>\r\n");
                        sbuilder.Append("<DatePosY>" + Convert.ToInt32(OSDTimePosYSlider.Value) + "</DatePosY>\r\n");
                        // The time display fields are fixed values: DispTime 0, TimeFormat 1 and
                        // position 0,0.
                        sbuilder.Append("<DispTime>" + 0 + "</DispTime>\r\n"); sbuilder.Append("<TimeFormat>" + 1 + "</TimeFormat>\r\n");
                        sbuilder.Append("<TimePosX>" + 0 + "</TimePosX>\r\n");
                        sbuilder.Append("<TimePosY>" + 0 + "</TimePosY>\r\n");
                        sbuilder.Append("<OSDColor>" + Math.Abs(OSDCombo_CamTitle_Color.SelectedIndex) + "</OSDColor>\r\n");
                        sbuilder.Append("<CamIDMode>" + Math.Abs(OSDCombo_CameraID.SelectedIndex) + "</CamIDMode>\r\n");
                        sbuilder.Append("<CamIDValue>" + Convert.ToInt32(OSDcamIDSlider.Value) + "</CamIDValue>\r\n");
                        sbuilder.Append("<PTZPosX>" + Convert.ToInt32(PTZPossliderX.Value) + "</PTZPosX>\r\n");
                        sbuilder.Append("<PTZPosY>" + Convert.ToInt32(PTZPossliderY.Value) + "</PTZPosY>\r\n");
                        sbuilder.Append("</ImageOSD> \r\n");
                    }

                    // Closes the ImageSetting element that both preset-edit branches opened after
                    // Position.
                    if (_PresetEdit)
                    {
                        sbuilder.Append("</ImageSetting>\r\n");
                    }
                    if (_PresetEdit)
                    {
                        // The first preset-edit call sends TestCmd 0 and sets INITPRESETEDIT to 1,
                        // so every later preset-edit call sends 1. The plain document always sends
                        // 1.
                        if(INITPRESETEDIT > 0)
                            sbuilder.Append("<TestCmd>1</TestCmd>\r\n");
                        else
                        {
                            sbuilder.Append("<TestCmd>0</TestCmd>\r\n");
                            INITPRESETEDIT = 1;
                            
                        }
                    }
                    else
                        sbuilder.Append("<TestCmd>1</TestCmd>\r\n");

                    if (_PresetEdit)
                    {
                        sbuilder.Append("</SetPTZPresetAttr>\r\n");
                    }
                    else
                    {
                        sbuilder.Append("</SetImageSetting>\r\n");
                    }
                    _xmldata = "";
                    // The XML is neither returned nor passed on. It stays in _xmldata, and the
                    // JavaScript call below takes no arguments.
                    _xmldata = sbuilder.ToString();
                Debug.WriteLine("[TESTSET] : [LENGTH] : " + _xmldata.Length  +"  " + _xmldata);

            HtmlPage.Window.Invoke("TestDirectOSDCommand"); /*Javascript*/

            Debug.WriteLine(@"FIREEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEE : ");
            // Forces a full garbage collection after every test apply, blocking the calling thread
            // while it runs.
            GC.Collect();

        }

        /// <summary>
        /// Replaces &amp; first so the &amp; in the entities added afterwards is not escaped again:
        /// "A&amp;B&lt;1&gt;" becomes "A&amp;amp;B&amp;lt;1&amp;gt;". Null or empty text is
        /// returned unchanged, and a null value adds nothing when concatenated. Quotes are left as
        /// they are, since the result goes into element text only.
        /// </summary>
        private static string EscapeXmlText(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }

        private void wbCombo_wbmode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only index 1 enables the manual red and blue gain controls and makes wb_manual
            // respond to the mouse. Any other index, including -1, disables them.
            if (wbCombo_wbmode.SelectedIndex == 1)
            {
                wb_manual.IsHitTestVisible = true;
                RedGainDecrease.IsEnabled = true;
                RedGainIncrease.IsEnabled = true;
                RedGainSilder.IsEnabled = true;
                BlueGainDecrease.IsEnabled = true;
                BlueGainIncrease.IsEnabled = true;
                BlueGainSilder.IsEnabled = true;
            }

            else
            {

                wb_manual.IsHitTestVisible = false;
                RedGainDecrease.IsEnabled = false;
                RedGainIncrease.IsEnabled = false;
                RedGainSilder.IsEnabled = false;
                BlueGainDecrease.IsEnabled = false;
                BlueGainIncrease.IsEnabled = false;
                BlueGainSilder.IsEnabled = false;
            }

            // AWC_SET is enabled only at index 2, independently of the manual-gain block above.
            if (wbCombo_wbmode.SelectedIndex == 2)
                AWC_SET.IsEnabled = true;
            else
                AWC_SET.IsEnabled = false;


            // Runs after the enable states are set, for every selection change.
            script.InvokeSelf();


        }

    }
}
