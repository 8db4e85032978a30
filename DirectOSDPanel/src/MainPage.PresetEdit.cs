/*
 * Copies a camera preset reply, held as XML text in _xmldata, into the preset-edit controls of the
 * page. It also provides helpers that split position values and bound the backlight-compensation
 * area. The reader only moves forward, so elements are looked up in document order. When a lookup
 * fails, the reader is left at end of file, so that element and every one after it keep their
 * previous control values. The pan, tilt and zoom values are kept in fields as well as shown in
 * sliders, and CalPanTiltPulse works on the pan and tilt fields afterwards. ParseFirstValue keeps
 * the leading digits of a position, and CalPanTiltPulse keeps the last two digits as text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Browser;
using System.Xml;

namespace DirectOSDPanel {
    public partial class MainPage : UserControl {

        /// <summary>
        /// Callable from browser script through ScriptableMember. It takes no arguments and parses
        /// whatever reply is already stored in _xmldata. Each ReadToFollowing search goes forward
        /// from the current position and is not limited to the enclosing element. A tag such as
        /// Mode can therefore match in a later section when its own section lacks one.
        /// ReadElementContentAsInt throws on text that is not an integer, and that exception leaves
        /// the method with the controls set so far unchanged.
        /// </summary>
        [ScriptableMember]
        public void GetPresetEditConfiguration() {
             // Scratch value reused by several elements that need a check or scaling before they
             // reach a control.
             int readValue = 0;
            // StringReader throws ArgumentNullException when _xmldata is null, and the using block
            // disposes the reader even when parsing throws.
            using (XmlReader reader = XmlReader.Create(new StringReader(_xmldata)))
            {
                System.Diagnostics.Debug.WriteLine("Get Preset Edit OSD : " + _xmldata);
                // Without this root element nothing below runs and no control changes.
                if (reader.ReadToFollowing("GetPTZPresetAttrResponse"))
                {
                    if (reader.ReadToFollowing("Index"))
                    {
                    }
                    if (reader.ReadToFollowing("Position"))
                    {
                        if (reader.ReadToFollowing("PanReal"))
                        {
                            // The raw value stays in _PanReal for CalPanTiltPulse, and the slider
                            // gets it divided by 100.
                            _PanReal = reader.ReadElementContentAsInt();
                            PTZCoorSlider_PANPOS.Value = _PanReal / 100;
                        }
                        if (reader.ReadToFollowing("PanNorm"))
                        {
                            // The Norm values are only stored in the pulse-init fields and are not
                            // shown in any control here.
                            _PanPulseInit = reader.ReadElementContentAsInt();
                        }

                        if (reader.ReadToFollowing("TiltReal"))
                        {

                            // The minimum is lowered before Value is set because a slider coerces
                            // Value into its current range. A negative result from
                            // ParseFirstValue, such as -5 from -512, is only kept if the minimum
                            // already allows it.
                            PTZCoorSlider_TILTPOS.Minimum = -5;
                            _TiltReal = reader.ReadElementContentAsInt();
                            // ParseFirstValue drops the last two digits as text. For example, 4512
                            // gives 45, -512 gives -5 and -45 gives 0.
                            PTZCoorSlider_TILTPOS.Value = ParseFirstValue(_TiltReal);

                        }

                        if (reader.ReadToFollowing("TiltNorm"))
                        {
                            _TiltPulseInit = reader.ReadElementContentAsInt();
                        }

                        if (reader.ReadToFollowing("ZoomReal"))
                        {
                            // The minimum is set first for the same coercion reason as tilt.
                            PTZCoorSlider_ZOOMPOS.Minimum = 1;
                            readValue = reader.ReadElementContentAsInt();
                            // The division is done in double, so 325 gives 3.25. Any raw value
                            // below 100 gives less than 1, and the slider raises it to the
                            // minimum.
                            PTZCoorSlider_ZOOMPOS.Value = (Convert.ToDouble(readValue) / 100);
                        }
                        if (reader.ReadToFollowing("ZoomNorm"))
                        {
                            _ZoomPulseInit = reader.ReadElementContentAsInt();
                        }
                        if (reader.ReadToFollowing("FocusReal"))
                        {
                           
                        }
                        if (reader.ReadToFollowing("FocusNorm"))
                        {
                            
                        }

                    }

                    // The image sub-sections are read in this order: SSDR, white balance,
                    // backlight, exposure and special, then focus and OSD for some models. The
                    // order must match the reply because the reader cannot go back.
                    if (reader.ReadToFollowing("ImageSetting"))
                    {
                        //SSDR
                        if (reader.ReadToFollowing("ImageSSDR"))
                        {
                            
                            //Direct_Image_Setting.js
                            if (reader.ReadToFollowing("Enabled"))
                            {
                                // The integer is used directly as the list position, with no
                                // mapping.
                                ssdrCombo_OnOff.SelectedIndex = reader.ReadElementContentAsInt();

                                 
                            }

                            if (reader.ReadToFollowing("Level"))
                             {
                                readValue = reader.ReadElementContentAsInt();
                                // A level of 0 selects index 1, so 0 and 1 show the same entry,
                                // and any other level is used as the index directly.
                                if (readValue == 0)
                                    ssdrCombo_level.SelectedIndex = 1;
                                else
                                    ssdrCombo_level.SelectedIndex = readValue;
                            }

                            if (reader.ReadToFollowing("DynamicRange"))
                            {
                                ssdrCombo_Drange.SelectedIndex = reader.ReadElementContentAsInt();
                            }
                        }

                        //Direct_Image_Setting.js
                        if (reader.ReadToFollowing("ImageWhiteBalance"))
                        {
                            // This finds the first Mode after ImageWhiteBalance. The backlight and
                            // focus sections also use Mode and rely on the reader having moved
                            // past this one.
                            if (reader.ReadToFollowing("Mode"))
                            {
                                wbCombo_wbmode.SelectedIndex = reader.ReadElementContentAsInt();
                            }
                            if (reader.ReadToFollowing("Red"))
                            {
                                // The gains go into the sliders unscaled.
                                RedGainSilder.Value = reader.ReadElementContentAsInt();
                            }
                            if (reader.ReadToFollowing("Blue"))
                            {
                                BlueGainSilder.Value = reader.ReadElementContentAsInt();
                            }
                        }

                        //Direct_Image_Setting.js
                        if (reader.ReadToFollowing("ImageBackLight"))
                        {
                            if (reader.ReadToFollowing("Mode"))
                            {
                                blCombo_blmode.SelectedIndex = reader.ReadElementContentAsInt();
                            }
                            // A single statement with no braces, so only this assignment depends
                            // on the lookup.
                            if (reader.ReadToFollowing("BLCLevel"))
                                blTbl_BLClevel_Mode.SelectedIndex = reader.ReadElementContentAsInt();
                            if (reader.ReadToFollowing("BLCTop"))
                            {
                                // Each BLC edge is stored both in a field and in its box.
                                // CalMinMaxBLC reads the boxes, not the fields.
                                _BLCTOP = reader.ReadElementContentAsInt();
                                blTxt_BLCtop.Value = _BLCTOP ;
                            }
                            if (reader.ReadToFollowing("BLCBottom"))
                            {
                                _BLCBOTTOM = reader.ReadElementContentAsInt();
                                blTxt_BLCbottom.Value = _BLCBOTTOM ;
                            }
                            if (reader.ReadToFollowing("BLCLeft"))
                            {
                                _BLCLEFT = reader.ReadElementContentAsInt();
                                blTxt_BLCleft.Value = _BLCLEFT ;
                            }
                            if (reader.ReadToFollowing("BLCRight"))
                            {
                                _BLCRIGHT = reader.ReadElementContentAsInt();
                                blTxt_BLCright.Value = _BLCRIGHT ;
                            }

                            // The HLC settings are read in the same backlight pass, after the four
                            // BLC edges.
                            if (reader.ReadToFollowing("HLCLevel"))
                            {
                                HLCComboLevel.SelectedIndex  = reader.ReadElementContentAsInt();
                            }
                            if (reader.ReadToFollowing("HLCMasktone"))
                            {
                                HLCCombo_MaskTone.SelectedIndex = reader.ReadElementContentAsInt();
                            }

                        }

                        //Direct_Image_Setting.js
                        if (reader.ReadToFollowing("ImageExposure"))
                        {
                            if (reader.ReadToFollowing("Brightness"))
                            {
                                // Brightness goes into the box unscaled.
                                exposureTxt_brightness.Value = reader.ReadElementContentAsInt();
                            }
                            if (reader.ReadToFollowing("IrisMode"))
                            {
                                exposureCombo_iris.SelectedIndex = reader.ReadElementContentAsInt();
                            }
                            if (reader.ReadToFollowing("IrisLevel"))
                            {
                                exposureTxt_IrisLevel.SelectedIndex = reader.ReadElementContentAsInt();
                            }
                            if (reader.ReadToFollowing("ShutterMode"))
                            {
                                exposureComboshutter_Mode.SelectedIndex = reader.ReadElementContentAsInt();
                            }


                            if (reader.ReadToFollowing("ShutterSpeed"))
                            {
                                // _3MegaMode decides which of the two shutter lists receives the
                                // index. The other list keeps its previous selection.
                                if (_3MegaMode)
                                {
                                    exposureCombo_shutter_3MMode.SelectedIndex = reader.ReadElementContentAsInt();
                                }
                                else {
                                    exposureCombo_shutter.SelectedIndex = reader.ReadElementContentAsInt();
                                }
                            }

                            if (reader.ReadToFollowing("AGCMode"))
                            {
                               exposureComboAGC_Mode.SelectedIndex = reader.ReadElementContentAsInt();
                            }

                            if (reader.ReadToFollowing("AGCLevel"))
                            {
                                exposureCombo_agcval.SelectedIndex = reader.ReadElementContentAsInt();
                            }

                            if (reader.ReadToFollowing("SSNRMode"))
                            {
                               // The selection is reset to 0 first. Assigning the read value then
                               // counts as a selection change whenever it is nonzero, even if the
                               // box already showed that entry.
                               exposureComboSSNR3_Mode.SelectedIndex = 0;
                               exposureComboSSNR3_Mode.SelectedIndex = reader.ReadElementContentAsInt();
                            }

                            if (reader.ReadToFollowing("SSNRLevel"))
                            {
                               exposureSSNR3_Level.SelectedIndex = reader.ReadElementContentAsInt();
                            }


                            if (reader.ReadToFollowing("SensUpMode"))
                            {
                                exposureCombo_sensuponoff.SelectedIndex = reader.ReadElementContentAsInt();
                            }
                            if (reader.ReadToFollowing("SensUpCondition"))
                            {
                                exposureCombo_sensuplimit.SelectedIndex = reader.ReadElementContentAsInt();
                            }
                            
                        }

                        //Direct_Image_Sepecial.js
                        if (reader.ReadToFollowing("ImageSpecial"))
                        {

                            if (reader.ReadToFollowing("CamTitleMode"))
                            {
                                specialCombo_CamTitle.SelectedIndex = reader.ReadElementContentAsInt();
                            }
                            if (reader.ReadToFollowing("CamTitle"))
                            {
                                // The title text is also cached in _latestCamTitle, and the X
                                // range below is sized from this text.
                                specialinput_title.Text = reader.ReadElementContentAsString();
                                _latestCamTitle = specialinput_title.Text;
                            }
                            if (reader.ReadToFollowing("CamTitlePosX"))
                            {
                                specialcamtitleXSlider.Value = reader.ReadElementContentAsInt();

                                // The X maximum is 59 minus the title length plus 1 in 2M mode,
                                // with 41 and 47 in place of 59 for 3M mode and other models. For
                                // example, in 2M mode "CAM01" gives 59 - 5 + 1 = 55. An empty
                                // title would give 60, so it is held at 59, the same result as a
                                // one-character title. If CamTitle was absent, the text box's
                                // earlier content is used.
                                if (_2MegaMode)
                                {
                                    if ((59 - specialinput_title.Text.Length + 1) == 60)
                                    {
                                        specialcamtitleXSlider.Maximum = 59;

                                    }
                                    else
                                    {
                                        specialcamtitleXSlider.Maximum = (59 - specialinput_title.Text.Length + 1);
                                    }
                                }
                                else if (_3MegaMode)
                                {

                                    // Same rule with 41: an empty title would give 42 and is held
                                    // at 41.
                                    if ((41 - specialinput_title.Text.Length + 1) == 42)
                                    {
                                        specialcamtitleXSlider.Maximum = 41;

                                    }
                                    else
                                    {
                                        specialcamtitleXSlider.Maximum = (41 - specialinput_title.Text.Length + 1);
                                    }
                                     
                                }
                                else
                                {
                                    // Same rule with 47: an empty title would give 48 and is held
                                    // at 47.
                                    if ((47 - specialinput_title.Text.Length + 1)== 48 )
                                    {
                                        specialcamtitleXSlider.Maximum = 47;

                                    }
                                    else
                                    {
                                        specialcamtitleXSlider.Maximum = (47 - specialinput_title.Text.Length + 1);
                                    }
                                }
                                
                            }
                            if (reader.ReadToFollowing("CamTitlePosY"))
                            {
                                readValue = reader.ReadElementContentAsInt();
                                System.Diagnostics.Debug.WriteLine("CamTitlePosY   EEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEE :  " + readValue);
                                // The Y position gets no range adjustment of its own.
                                specialcamtitleYSlider.Value = readValue;
                            }

                            // 주간 우선 / 야간우선
                            if (reader.ReadToFollowing("DayNightMode"))
                            {
                                // The day/night mode is also kept in BEFORE_DN alongside the combo
                                // selection.
                                BEFORE_DN = reader.ReadElementContentAsInt();
                                System.Diagnostics.Debug.WriteLine("DayNightMode   EEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEE :  " + BEFORE_DN);
                                specialCombo_dn.SelectedIndex = BEFORE_DN;
                            }
                            if (reader.ReadToFollowing("DayNightDwellTime"))
                            {
                                specialCombo_dwell.SelectedIndex = reader.ReadElementContentAsInt();
                            }
                            if (reader.ReadToFollowing("DayNightDuration"))
                            {
                                specialCombo_duration.SelectedIndex = reader.ReadElementContentAsInt();
                            }
                            if (reader.ReadToFollowing("SharpnessMode"))
                            {
                                 // The sharpness, gamma and colour settings follow the day/night
                                 // entries within ImageSpecial.
                                 SpecialCombo_SharpnessMode.SelectedIndex = reader.ReadElementContentAsInt();
                            }
                             // 선명도관련 부분..
                            if (reader.ReadToFollowing("SharpnessLevel"))
                            {
                                specialCombo_Sharpness_Level.SelectedIndex = reader.ReadElementContentAsInt();
                            }
                            if (reader.ReadToFollowing("Gamma"))
                            {
                                specialCombo_Sharpness_Gamma.SelectedIndex = reader.ReadElementContentAsInt();
                            }
                            if (reader.ReadToFollowing("ColorLevel"))
                            {
                                // The colour level goes into a slider unscaled, while the entries
                                // around it select list positions.
                                special_Color_Level.Value = reader.ReadElementContentAsInt();
                            }

                            // ZoomMag, DispLang and DIS are read only for zoom or PTZ models.
                            // ZoomMag sets the PTZ position display combo.
                            if (_zoomModelOnOff || _PTZModelOnOff)
                            {

                                // OSD부분..
                                if (reader.ReadToFollowing("ZoomMag"))
                                {
                                    OSDCombo_PTZPosDisplay.SelectedIndex = reader.ReadElementContentAsInt();
                                }
                                if (reader.ReadToFollowing("DispLang"))
                                {
                                }
                                if (reader.ReadToFollowing("DIS"))
                                {
                                    SpecialCombo_DIS.SelectedIndex = reader.ReadElementContentAsInt();
                                }
                            }

                        }

                        // The focus and OSD sections depend on the same model flags. For any other
                        // model, reading stops after ImageSpecial.
                        if (_zoomModelOnOff || _PTZModelOnOff)
                        {
                            // 포커스 
                            if (reader.ReadToFollowing("ImageFocus"))
                            {
                                // This is the first Mode after ImageFocus, and it sets the focus
                                // mode list.
                                if (reader.ReadToFollowing("Mode"))
                                {
                                    Focus_Mode_Combo.SelectedIndex = reader.ReadElementContentAsInt();
                                }
                                if (reader.ReadToFollowing("ZoomTrack"))
                                {
                                    Focus_Zoom_Track_Combo.SelectedIndex = reader.ReadElementContentAsInt();
                                }
                                if (reader.ReadToFollowing("ZoomSpeed"))
                                {
                                    Focus_Zoom_Speed_Combo.SelectedIndex = reader.ReadElementContentAsInt();
                                }
                                // ReadToFollowing compares the whole element name, so this lookup
                                // does not stop at DZoomLimit.
                                if (reader.ReadToFollowing("DZoom"))
                                {
                                    PTZCoorSelect_DZoom.SelectedIndex = reader.ReadElementContentAsInt();
                                }
                                if (reader.ReadToFollowing("DZoomLimit"))
                                {
                                    PTZCoorSelect_DZoomLimit.SelectedIndex = reader.ReadElementContentAsInt();
                                }

                                if (reader.ReadToFollowing("InitZoomPos"))
                                {
                                     
                                    // readValue is cleared and then overwritten by the read, so
                                    // the logged value is always the one just parsed.
                                    readValue = 0;
                                    readValue = reader.ReadElementContentAsInt();
                                    System.Diagnostics.Debug.WriteLine("[InitZoomPos] : " + readValue);
                                    Focus_Zoom_POS_Init_Combo.SelectedIndex = readValue;
                                    
                                }
                                if (reader.ReadToFollowing("ManZoomPos"))
                                {
                                    Focus_Zoom_Man_Zoom_Init_Combo.SelectedIndex = reader.ReadElementContentAsInt();
                                }
                                if (reader.ReadToFollowing("InitLens"))
                                {
                                    Focus_Init_Lens_Combo.SelectedIndex = reader.ReadElementContentAsInt();
                                }
                                if (reader.ReadToFollowing("InitLensDur"))
                                {
                                    Focus_Lens_Init_Combo.SelectedIndex = reader.ReadElementContentAsInt();
                                }
                                 

                            }

                            // OSD부분..
                            if (reader.ReadToFollowing("ImageOSD"))
                            {

                                if (reader.ReadToFollowing("DispDate"))
                                {
                                   
                                    // DispDate drives the time-display combo, and DatePosX and
                                    // DatePosY drive the time position sliders.
                                    OSDCombo_TimeDisplay.SelectedIndex = reader.ReadElementContentAsInt();
                                }
                                if (reader.ReadToFollowing("DateFormat"))
                                {
                                    OSDCombo_DateNotation.SelectedIndex = reader.ReadElementContentAsInt();
                                }
                                if (reader.ReadToFollowing("DatePosX"))
                                {
                                    OSDTimePosXSlider.Value = reader.ReadElementContentAsInt();
                                }
                                if (reader.ReadToFollowing("DatePosY"))
                                {
                                    OSDTimePosYSlider.Value = reader.ReadElementContentAsInt();
                                }
                                if (reader.ReadToFollowing("DispTime"))
                                {
                                }
                                if (reader.ReadToFollowing("TimeFormat"))
                                {
                                }
                                if (reader.ReadToFollowing("TimePosX"))
                                {
                                }
                                if (reader.ReadToFollowing("TimePosY"))
                                {
                                }
                                if (reader.ReadToFollowing("OSDColor"))
                                {
                                    // OSDColor sets the camera-title colour combo.
                                    OSDCombo_CamTitle_Color.SelectedIndex = reader.ReadElementContentAsInt();
                                }
                                if (reader.ReadToFollowing("CamIDMode"))
                                {
                                    OSDCombo_CameraID.SelectedIndex = reader.ReadElementContentAsInt();
                                }
                                if (reader.ReadToFollowing("CamIDValue"))
                                {
                                    // The camera ID value goes into a slider unscaled.
                                    OSDcamIDSlider.Value = reader.ReadElementContentAsInt();
                                }
                                if (reader.ReadToFollowing("PTZPosX"))
                                {
                                    // The PTZ position coordinates are the last elements read from
                                    // the reply.
                                    PTZPossliderX.Value = reader.ReadElementContentAsInt();
                                }
                                if (reader.ReadToFollowing("PTZPosY"))
                                {
                                    PTZPossliderY.Value = reader.ReadElementContentAsInt();

                                }
                            }

                        }

                    }                
                }            
            }
        }

        /// <summary>
        /// Removes the last two decimal digits of param by cutting its text, then parses what
        /// remains. Positive values with 5, 4 or 3 digits keep 3, 2 or 1 leading characters, so
        /// 12345 gives 123, 4512 gives 45 and 123 gives 1. Values of 1 or 2 digits, or 6 or more
        /// digits, give 0. A negative value gives a result only in its four-character form, keeping
        /// the sign and one digit: -512 gives -5, while -45 and -1000 give 0. CalPanTiltPulse keeps
        /// the two digits cut off here.
        /// </summary>
        public int ParseFirstValue(int param)
        {

            string value = "";
            string result = "";

            value = param.ToString();


            if (param < 0)
            {

                // Four characters for a negative number means a minus sign plus three digits.
                switch (value.Length)
                {
                    case 4:
                        result = value.Substring(0, 2);
                        break;
                    default:
                        result = "0";
                        break;
                }

            }
            else
            {
                switch (value.Length)
                {
                    case 5:
                        result = value.Substring(0, 3);
                        break;
                    case 4:
                        result = value.Substring(0, 2);
                        break;
                    case 3:
                        result = value.Substring(0, 1);
                        break;

                    default:
                        result = "0";
                        break;

                }
            }

            // result always holds digit text, with a leading minus sign only in the negative
            // four-character case, so this conversion cannot fail.
            return Convert.ToInt32(result);

        }

        /// <summary>
        /// Returns a limit for one BLC edge from the opposite edge's value in its box. Edges are
        /// kept between 20 and 60 apart. With top 10 and bottom 50, the top maximum is 30 and the
        /// top minimum is -10, clamped to 0. The bottom maximum is 70 and the bottom minimum is 30.
        /// </summary>
        public int CalMinMaxBLC(string Direction, string MaxorMin)
        {
            int returnMaxMin = 0;
            int top = 0;
            int bottom = 0;
            int left = 0;
            int right = 0;

            top = Convert.ToInt32(blTxt_BLCtop.Value);
            bottom = Convert.ToInt32(blTxt_BLCbottom.Value);
            left = Convert.ToInt32(blTxt_BLCleft.Value);
            right = Convert.ToInt32(blTxt_BLCright.Value);

            // MaxorMin is uppercased before the negative check, so a null MaxorMin throws even
            // when a box is negative. Any text other than MAX is treated as a request for the
            // minimum.
            MaxorMin = MaxorMin.ToUpper();
            // A negative value in any of the four boxes is the only case that returns -1, because
            // every other result is clamped to 0 or more.
            if ((top < 0) || (bottom < 0) || (left < 0) || (right < 0))
            {
                returnMaxMin = -1;
            }
            else
            {

                // Direction is matched without regard to case, and a null Direction throws here.
                switch (Direction.ToUpper())
                {
                    case "TOP":
                        //TOP MAx
                        if (MaxorMin == "MAX")
                        {
                            // The top edge may come no closer than 20 to the bottom edge and no
                            // farther than 60 from it.
                            returnMaxMin = bottom - 20;
                            System.Diagnostics.Debug.WriteLine("1111 : " + bottom);
                        }
                        //TOP MIN
                        else
                        {
                            returnMaxMin = bottom - 60;
                            System.Diagnostics.Debug.WriteLine("2222 : " + bottom);
                        }
                        break;
                    case "BOTTOM":

                        //Bottom MAx
                        if (MaxorMin == "MAX")
                        {
                            // The bottom edge lies 20 to 60 above the top value.
                            returnMaxMin = top + 60;
                        }
                        //Bottom MIN
                        else
                        {
                            returnMaxMin = top + 20;
                        }
                        break;

                    case "LEFT":
                        //Left MAX
                        if (MaxorMin == "MAX")
                        {
                            // Left mirrors top, using the right edge: from right - 60 to right -
                            // 20.
                            returnMaxMin = right - 20;

                        }
                        //Left MIN
                        else
                        {
                            returnMaxMin = right - 60;
                        }
                        break;
                    case "RIGHT":
                        //RIGHT MAX
                        if (MaxorMin == "MAX")
                        {
                            // Right mirrors bottom, using the left edge: from left + 20 to left +
                            // 60.
                            returnMaxMin = 60 + left;
                        }
                        //RIGHT MIN
                        else
                        {
                            returnMaxMin = 20 + left;
                        }
                        break;

                    default:
                        // An unrecognised direction becomes -1 here, but the clamp below turns it
                        // into 0, so callers get 0 rather than -1.
                        returnMaxMin = -1;
                        break;

                }

                // A limit that would fall below zero, such as a top minimum when bottom is under
                // 60, is raised to 0.
                if (returnMaxMin < 0)
                    returnMaxMin = 0;

            }

            return returnMaxMin;



        }

        /// <summary>
        /// Stores the last two digits of _PanReal and _TiltReal as text in _PanPulseString and
        /// _TiltPulseString. These are the digits that ParseFirstValue drops. The method reads only
        /// the fields, so it reflects the last values GetPresetEditConfiguration or other code put
        /// there.
        /// </summary>
        public void CalPanTiltPulse()
        {

            string value = "";


            value = _PanReal.ToString();
            // Pan is cut by text length. 12345 gives "45", 4512 gives "12", 123 gives "23", 45
            // gives "45" and 7 gives "7", with no padding. Six or more characters give "0". A
            // negative pan is cut by the same lengths, so -12 gives "12" and -5 keeps its sign as
            // "-5".
            if (value != "0")
            {
                switch (value.Length)
                {
                    case 5:
                        _PanPulseString = value.Substring(3, 2);
                        break;
                    case 4:
                        _PanPulseString = value.Substring(2, 2);
                        break;
                    case 3:
                        _PanPulseString = value.Substring(1, 2);
                        break;
                    case 2:
                        _PanPulseString = value.Substring(0, 2);
                        break;
                    case 1:
                        _PanPulseString = value.Substring(0, 1);
                        break;
                    default:
                        _PanPulseString = "0";
                        break;
                }
            }
            else
            {

                // A zero pan gives "0", unlike tilt, which uses "00".
                _PanPulseString = "0";
            }


            value = _TiltReal.ToString();

            // For negative tilt the sign is always dropped. -512 gives "12", -45 gives "45" and -5
            // gives "5". Five or more characters give "00".
            if (_TiltReal < 0)
            {
                switch (value.Length)
                {

                    case 4:
                        _TiltPulseString = value.Substring(2, 2);
                        break;
                    case 3:
                        _TiltPulseString = value.Substring(1, 2);
                        break;
                    case 2:
                        _TiltPulseString = value.Substring(1, 1);
                        break;

                    default:
                        _TiltPulseString = "00";
                        break;
                }
            }
            else
            {

                // Positive tilt is cut like pan. A zero value, or six or more digits, gives "00"
                // instead of "0".
                if (value != "0")
                {
                    switch (value.Length)
                    {
                        case 5:
                            _TiltPulseString = value.Substring(3, 2);
                            break;
                        case 4:
                            _TiltPulseString = value.Substring(2, 2);
                            break;
                        case 3:
                            _TiltPulseString = value.Substring(1, 2);
                            break;
                        case 2:
                            _TiltPulseString = value.Substring(0, 2);
                            break;
                        case 1:
                            _TiltPulseString = value.Substring(0, 1);
                            break;
                        default:
                            _TiltPulseString = "00";
                            break;
                    }
                }
                else
                {

                    _TiltPulseString = "00";
                }
            }

        }        
        


        /// <summary>
        /// Looks up a zoom step in zoom_tbl from text such as "3.2" (or "3,2" in a culture that writes
        /// a decimal comma). The part before the separator is a one-based row, and the part after it
        /// is a zero-based column, so "3.2" reads zoom_tbl[2, 2].
        /// </summary>
        private int ZoomPulseCal(string param)
        {
            string[] sData = new string[2];
            int[] nData = new int[2];
            // Both separators are accepted whatever the current culture.
            char[] sep = { '.', ',' };

            int cnt = 0;

            // The text must contain exactly one separator. With none sData[1] stays null, and
            // Convert.ToInt32 then gives 0, i.e. column 0. Three or more parts overrun sData and
            // throw.
            string[] tempData = param.Split(sep);

            // The parts are copied in order, with cnt counting them into sData.
            for (int i = 0; i < tempData.Length; i++)
            {
                sData[cnt] = tempData[i];
                cnt++;

            }

            // The first part is shifted to zero-based, so a row of 0 or a row beyond the table
            // throws IndexOutOfRangeException. An empty part, as in ".5", or non-digit text makes
            // Convert.ToInt32 throw FormatException. For example, "1,0" reads zoom_tbl[0, 0].
            return zoom_tbl[Convert.ToInt32(sData[0]) - 1, Convert.ToInt32(sData[1])];


        }




    }
}
