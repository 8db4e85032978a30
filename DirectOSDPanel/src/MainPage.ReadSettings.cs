/*
 * Fills the camera image and OSD settings panel from an XML settings response held in `_xmldata`.
 * `GetDirectOSDConfiguration` can be called from page script. It walks that XML forward with one
 * reader through the SSDR, white balance, backlight, exposure, special, IR, focus and OSD
 * sections, and copies each integer into a combo box index or a slider value. The shared flags
 * `_2MegaMode`, `_3MegaMode`, `_IRMode`, `_zoomModelOnOff`, `_PTZModelOnOff` and `_PresetEdit`
 * decide which elements are searched for and which shutter controls are shown. After parsing it
 * runs `TestApply` unless a preset is being edited, then sets `_isTestCmdSendOK`.
 * `ChangeStringToProfer` is a separate text helper that uppercases the first letter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Browser;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace DirectOSDPanel
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Returns the word with its first character uppercased and the rest lowercased, so "hELLO"
        /// becomes "Hello". A one-character word such as "a" gives "A", because `Substring(1, 0)`
        /// is an empty string.
        /// </summary>
        String ChangeStringToProfer(String word)
        {
            // An empty word returns at once, because `Substring(0, 1)` below needs at least one
            // character.
            if( word == "") return "";

            String FirstLetter = word.Substring(0, 1);
            // Takes everything after the first character: the start index is 1 and the length is
            // `Length - 1`.
            String LastLetter = word.Substring(1, (word.Length - 1));

            // Debug trace of the two parts. It only goes to the debugger output and does not
            // affect the result.
            System.Diagnostics.Debug.WriteLine("[LETTER] First : " + FirstLetter + "   Last : " + LastLetter);

            // Casing uses the current culture's `ToUpper` and `ToLower`.
            return FirstLetter.ToUpper() + LastLetter.ToLower();

        }

        /// <summary>
        /// `ScriptableMember` exposes this method through the Silverlight HTML bridge, so page
        /// script can call it once `_xmldata` holds the response. It reads no arguments, so the XML
        /// field must be set before the call.
        /// </summary>
        [ScriptableMember]
        public void GetDirectOSDConfiguration()
        {


            // The reader is created before the `try`, so the `finally` below disposes only a
            // reader that was actually built. A null `_xmldata` would throw here, before any
            // control changes.
            XmlReader _xmlreader = XmlReader.Create(new StringReader(_xmldata));
            // `ReadToFollowing` only moves forward in document order and finds the next element
            // with that name anywhere after the current position, not just inside the current
            // section. If a name is not found, the reader ends up at end of file and every later
            // lookup fails, so the elements must arrive in exactly the order searched below.
            try
            {
                System.Diagnostics.Debug.WriteLine("Get Direct OSD : " + _xmldata);

                // If the response root element is absent, no control is touched, but the code
                // after the `finally` still runs.
                if (_xmlreader.ReadToFollowing("GetImageSettingResponse"))
                {
                    // SSDR values are used directly as combo indices, so each combo's item order
                    // must match the device's numeric codes.
                    if (_xmlreader.ReadToFollowing("ImageSSDR"))
                    {
                        if (_xmlreader.ReadToFollowing("Enabled"))
                        {
                            // `ReadElementContentAsInt` reads the text and moves past the end tag.
                            // Non-numeric content throws, which skips the rest of the parse and
                            // the apply step after the `finally`.
                            ssdrCombo_OnOff.SelectedIndex = _xmlreader.ReadElementContentAsInt();
                        }

                        if (_xmlreader.ReadToFollowing("Level"))
                        {
                            ssdrCombo_level.SelectedIndex = _xmlreader.ReadElementContentAsInt();
                        }

                        if (_xmlreader.ReadToFollowing("DynamicRange"))
                        {
                            ssdrCombo_Drange.SelectedIndex = _xmlreader.ReadElementContentAsInt();
                        }

                    }

                    // White balance must follow the SSDR section in the XML, because the reader
                    // cannot go back.
                    if (_xmlreader.ReadToFollowing("ImageWhiteBalance"))
                    {
                        // This "Mode" lookup takes the first Mode element after ImageWhiteBalance,
                        // so it relies on no other element named Mode coming before it.
                        if (_xmlreader.ReadToFollowing("Mode"))
                        {
                            wbCombo_wbmode.SelectedIndex = _xmlreader.ReadElementContentAsInt();
                        }

     
                        if (_xmlreader.ReadToFollowing("Red"))
                        {
                            // The red and blue gains are numeric slider positions rather than list
                            // indices, so the integer is converted to double.
                            RedGainSilder.Value = (double)_xmlreader.ReadElementContentAsInt();
                        }

                        if (_xmlreader.ReadToFollowing("Blue"))
                        {
                            BlueGainSilder.Value = (double)_xmlreader.ReadElementContentAsInt();
                        }
                    }



                    // The backlight section holds BLC area bounds, HLC settings and, on 2M/3M
                    // models, a WDR limit, read in that order.
                    if (_xmlreader.ReadToFollowing("ImageBackLight"))
                    {
                        if (_xmlreader.ReadToFollowing("Mode"))
                        {
                            blCombo_blmode.SelectedIndex = _xmlreader.ReadElementContentAsInt();

                        }

                        //BLC Level
                        if (_xmlreader.ReadToFollowing("BLCLevel"))
                        {
                            // Sets the BLC level combo from the device value.
                            blTbl_BLClevel_Mode.SelectedIndex = _xmlreader.ReadElementContentAsInt();
                        }

                        if (_xmlreader.ReadToFollowing("BLCTop"))
                        {
                            // The raw BLC bounds are kept in the fields `_BLCTOP`, `_BLCBOTTOM`,
                            // `_BLCLEFT` and `_BLCRIGHT` as well as shown on the slider, so other
                            // code in the class can use the integer values.
                            _BLCTOP = _xmlreader.ReadElementContentAsInt();
                            blTxt_BLCtop.Value = (double)_BLCTOP;
                        }

                        if (_xmlreader.ReadToFollowing("BLCBottom"))
                        {
                            // The bottom bound is stored and displayed the same way as the top.
                            _BLCBOTTOM = _xmlreader.ReadElementContentAsInt();
                            blTxt_BLCbottom.Value = (double)_BLCBOTTOM;
                        }

                        if (_xmlreader.ReadToFollowing("BLCLeft"))
                        {
                            // The left bound is stored and displayed the same way.
                            _BLCLEFT = _xmlreader.ReadElementContentAsInt();
                            blTxt_BLCleft.Value = (double)_BLCLEFT;
                        }

                        if (_xmlreader.ReadToFollowing("BLCRight"))
                        {
                            // The right bound is stored and displayed the same way.
                            _BLCRIGHT = _xmlreader.ReadElementContentAsInt();
                            blTxt_BLCright.Value = (double)_BLCRIGHT;
                        }


                        //HLC Level
                        if (_xmlreader.ReadToFollowing("HLCLevel"))
                        {
                            // Sets the HLC level combo from the device value.
                            HLCComboLevel.SelectedIndex = _xmlreader.ReadElementContentAsInt();
                        }

                        //HLC Mask
                        if (_xmlreader.ReadToFollowing("HLCMasktone"))
                        {
                            // Sets the HLC mask tone combo from the device value.
                            HLCCombo_MaskTone.SelectedIndex = _xmlreader.ReadElementContentAsInt();
                        }
                        
                        // `WDRLimit` is searched for only on 2M/3M models. On other models the
                        // reader stays where it is and the next lookup starts from the HLC mask
                        // tone.
                        if (_2MegaMode || _3MegaMode)
                        {
                            //WDR Mode
                            if (_xmlreader.ReadToFollowing("WDRLimit"))
                            {
                                // Sets the WDR level combo from the device value.
                                blTbl_WDRlevel_Mode.SelectedIndex = _xmlreader.ReadElementContentAsInt();
                            }


                        }    

                    }

                    // The exposure section is read in a fixed order, from brightness through
                    // sens-up. The last lookup, for an indoor/outdoor "Mode", decides which
                    // shutter combo receives the shutter speed.
                    if(_xmlreader.ReadToFollowing("ImageExposure"))
                    {

                        if (_xmlreader.ReadToFollowing("Brightness"))
                        {
                            // Brightness is a slider value, so the integer is converted to double.
                            exposureTxt_brightness.Value = (double)_xmlreader.ReadElementContentAsInt();

                        }

                        if (_xmlreader.ReadToFollowing("IrisMode"))
                        {
                            // Sets the iris mode combo from the device value.
                            exposureCombo_iris.SelectedIndex = _xmlreader.ReadElementContentAsInt() ;
                        }

                        if (_xmlreader.ReadToFollowing("IrisLevel"))
                        {

                            // The iris level is always read, which moves the reader past the
                            // element, even when the value is then thrown away.
                            int _tempval = _xmlreader.ReadElementContentAsInt();

                            // `InitParams` is the plugin's startup parameter dictionary, so a
                            // missing "model" key throws here. Only the six listed models show the
                            // device iris level.
                            if (Application.Current.Host.InitParams["model"].Equals("SNZ-5190") ||
                                Application.Current.Host.InitParams["model"].Equals("SNP-5190H") ||
                                Application.Current.Host.InitParams["model"].Equals("SNP-5190") ||
                                Application.Current.Host.InitParams["model"].Equals("SNZ-5200") ||
                                Application.Current.Host.InitParams["model"].Equals("SNP-5200H") ||
                                Application.Current.Host.InitParams["model"].Equals("SNP-5200")
                                )
                                exposureTxt_IrisLevel.SelectedIndex = _tempval;
                            else
                            {
                                // For every other model the iris level combo is forced to its
                                // first entry, whatever the device sent.
                                exposureTxt_IrisLevel.SelectedIndex = 0;
                            }

                        }

                        // Sets the shutter mode combo from the device value.
                        if (_xmlreader.ReadToFollowing("ShutterMode"))
                        {
                            exposureComboshutter_Mode.SelectedIndex = _xmlreader.ReadElementContentAsInt(); 
                        }

                        if (_xmlreader.ReadToFollowing("ShutterSpeed"))
                        {
                            // The speed is kept in `_tempShutterSpeed` because on 2M/3M models the
                            // combo it belongs in is chosen only later, after the indoor "Mode"
                            // element is read.
                            _tempShutterSpeed = _xmlreader.ReadElementContentAsInt();
                            if (_2MegaMode || _3MegaMode)
                            {
                            }
                            else
                            {
                                // On models that are neither 2M nor 3M there is only one shutter
                                // combo, so the speed is applied at once.
                                exposureCombo_shutter.SelectedIndex = _tempShutterSpeed;
                            }
                        }

                        if (_xmlreader.ReadToFollowing("AGCMode"))
                        {
                            // Sets the AGC mode combo from the device value.
                            exposureComboAGC_Mode.SelectedIndex = _xmlreader.ReadElementContentAsInt();
                        }

                        if (_xmlreader.ReadToFollowing("AGCLevel"))
                        {
                            // Sets the AGC level combo from the device value.
                            exposureCombo_agcval.SelectedIndex = _xmlreader.ReadElementContentAsInt();
                        }

                        if (_xmlreader.ReadToFollowing("SSNRMode"))
                        {
                            // Setting index 0 first means the final assignment counts as a
                            // selection change, and raises its handlers, for any non-zero value,
                            // even if the combo already showed that value.
                            exposureComboSSNR3_Mode.SelectedIndex = 0;
                            exposureComboSSNR3_Mode.SelectedIndex = _xmlreader.ReadElementContentAsInt();
                        }

                        if (_xmlreader.ReadToFollowing("SSNRLevel"))
                        {
                            // Sets the SSNR level combo from the device value.
                            exposureSSNR3_Level.SelectedIndex = _xmlreader.ReadElementContentAsInt();
                        }

                        if (_xmlreader.ReadToFollowing("SensUpMode"))
                        {
                            // Sets the sens-up on/off combo from the device value.
                            exposureCombo_sensuponoff.SelectedIndex = _xmlreader.ReadElementContentAsInt();
                        }

                        if (_xmlreader.ReadToFollowing("SensUpCondition"))
                        {
                            // Sets the sens-up limit combo from the device value.
                            exposureCombo_sensuplimit.SelectedIndex = _xmlreader.ReadElementContentAsInt();
                        }
                        
                        if (_2MegaMode || _3MegaMode)
                        {
                            // On 2M/3M models the next "Mode" after the sens-up elements is the
                            // indoor/outdoor setting.
                            if (_xmlreader.ReadToFollowing("Mode"))
                            {
                                exposureCombo_indoor.SelectedIndex = _xmlreader.ReadElementContentAsInt();
                                // Index 0 selects the indoor shutter list. For example, with
                                // `_2MegaMode` true and index 0, only
                                // `exposureCombo_shutter_indoor` is shown, and it gets
                                // `_tempShutterSpeed`.
                                if (exposureCombo_indoor.SelectedIndex == 0)
                                {
                                    // `_2MegaMode` is checked before `_3MegaMode`, so if both are
                                    // set the 2M controls win.
                                    if (_2MegaMode)
                                    {
                                        exposureCombo_shutter.Visibility = System.Windows.Visibility.Collapsed;
                                        exposureCombo_shutter_indoor.Visibility = System.Windows.Visibility.Visible;
                                        exposureCombo_shutter_3MMode.Visibility = System.Windows.Visibility.Collapsed;
                                        exposureCombo_shutter_3MMode_indoor.Visibility = System.Windows.Visibility.Collapsed;
                                        // The index from ShutterSpeed is applied to whichever of
                                        // the four shutter combos is left visible.
                                        exposureCombo_shutter_indoor.SelectedIndex = _tempShutterSpeed;
                                    }
                                    else if (_3MegaMode)
                                    {
                                        exposureCombo_shutter_3MMode.Visibility = System.Windows.Visibility.Collapsed;
                                        exposureCombo_shutter_3MMode_indoor.Visibility = System.Windows.Visibility.Visible;
                                        exposureCombo_shutter.Visibility = System.Windows.Visibility.Collapsed;
                                        exposureCombo_shutter_indoor.Visibility = System.Windows.Visibility.Collapsed;
                                        // In 3M indoor mode only the 3M indoor combo is shown, and
                                        // it gets the stored speed.
                                        exposureCombo_shutter_3MMode_indoor.SelectedIndex = _tempShutterSpeed;
                                    }

                                }
                                else
                                {
                                    // Any non-zero indoor index takes this outdoor branch.
                                    if (_2MegaMode)
                                    {
                                        exposureCombo_shutter.Visibility = System.Windows.Visibility.Visible;
                                        exposureCombo_shutter_indoor.Visibility = System.Windows.Visibility.Collapsed;
                                        exposureCombo_shutter_3MMode.Visibility = System.Windows.Visibility.Collapsed;
                                        exposureCombo_shutter_3MMode_indoor.Visibility = System.Windows.Visibility.Collapsed;
                                        // In 2M outdoor mode the plain shutter combo is shown and
                                        // selected.
                                        exposureCombo_shutter.SelectedIndex = _tempShutterSpeed;
                                    }
                                    else if (_3MegaMode)
                                    {
                                        exposureCombo_shutter_3MMode.Visibility = System.Windows.Visibility.Visible;
                                        exposureCombo_shutter_3MMode_indoor.Visibility = System.Windows.Visibility.Collapsed;
                                        exposureCombo_shutter.Visibility = System.Windows.Visibility.Collapsed;
                                        exposureCombo_shutter_indoor.Visibility = System.Windows.Visibility.Collapsed;
                                        // In 3M outdoor mode the 3M combo is shown and gets the
                                        // stored speed.
                                        exposureCombo_shutter_3MMode.SelectedIndex = _tempShutterSpeed;
                                    }
                                }
                            }
                        }
                    }

                    // The special section covers the camera title, day/night, sharpness, gamma,
                    // color level and, on zoom/PTZ models, some OSD items.
                    if(_xmlreader.ReadToFollowing("ImageSpecial"))
                    {
                        if (_xmlreader.ReadToFollowing("CamTitleMode"))
                        {
                            specialCombo_CamTitle.SelectedIndex =  _xmlreader.ReadElementContentAsInt();
                        }
                        if (_xmlreader.ReadToFollowing("CamTitle"))
                        {
                            // The title text is read as a string, not an integer.
                            specialinput_title.Text = _xmlreader.ReadElementContentAsString();
                            // `_latestCamTitle` keeps the title as received from the device.
                            _latestCamTitle = specialinput_title.Text; 
                        }

                        if (_xmlreader.ReadToFollowing("CamTitlePosX"))
                        {
                            // The slider value is set before its Maximum is recalculated from the
                            // title length just read.
                            specialcamtitleXSlider.Value = (double)_xmlreader.ReadElementContentAsInt();

                            if (_2MegaMode)
                            {
                                // The condition is true only for an empty title. In that case the
                                // maximum is 59 rather than 60. A 10-character title gives 59 - 10
                                // + 1 = 50, so the title still fits on the row.
                                if ((59 - specialinput_title.Text.Length + 1) == 60)
                                {
                                    specialcamtitleXSlider.Maximum = 59;
                                }
                                else
                                {
                                    specialcamtitleXSlider.Maximum = 59 - specialinput_title.Text.Length + 1;
                                }
                            }
                            else if (_3MegaMode)
                            {
                                // 3M models use 41 columns: an empty title gives 41, and a
                                // 10-character title gives 32.
                                if ((41 - specialinput_title.Text.Length + 1) == 42)
                                {
                                    specialcamtitleXSlider.Maximum = 41;
                                }
                                else
                                {
                                    specialcamtitleXSlider.Maximum = 41 - specialinput_title.Text.Length + 1;
                                }
                            }
                            else
                            {
                                // Other models use 47 columns: an empty title gives 47, and a
                                // 5-character title gives 43.
                                if ((47 - specialinput_title.Text.Length + 1) == 48)
                                {
                                    specialcamtitleXSlider.Maximum = 47;
                                }
                                else
                                {
                                    specialcamtitleXSlider.Maximum = 47 - specialinput_title.Text.Length + 1;
                                }
                            }


                        }
                        if (_xmlreader.ReadToFollowing("CamTitlePosY"))
                        {
                            // Here the integer is assigned to the slider value without a cast; C#
                            // converts it to double implicitly.
                            specialcamtitleYSlider.Value = _xmlreader.ReadElementContentAsInt();
                        }

                        if (_xmlreader.ReadToFollowing("DayNightMode"))
                        {
                            // Sets the day/night mode combo from the device value.
                            specialCombo_dn.SelectedIndex = _xmlreader.ReadElementContentAsInt();
                        }
                        if (_xmlreader.ReadToFollowing("DayNightDwellTime"))
                        {
                            // Sets the day/night dwell time combo from the device value.
                            specialCombo_dwell.SelectedIndex = _xmlreader.ReadElementContentAsInt();
                        }
                        if (_xmlreader.ReadToFollowing("DayNightDuration"))
                        {
                            // Sets the day/night duration combo from the device value.
                            specialCombo_duration.SelectedIndex = _xmlreader.ReadElementContentAsInt();
                        }

                        if (_xmlreader.ReadToFollowing("SharpnessMode"))
                        {
                            // Sets the sharpness mode combo from the device value.
                            SpecialCombo_SharpnessMode.SelectedIndex = _xmlreader.ReadElementContentAsInt();
                        }
                        if (_xmlreader.ReadToFollowing("SharpnessLevel"))
                        {
                            // Sets the sharpness level combo from the device value.
                            specialCombo_Sharpness_Level.SelectedIndex = _xmlreader.ReadElementContentAsInt();
                        }

                        //ColorLevel Gamma
                        if (_xmlreader.ReadToFollowing("Gamma"))
                        {
                            // Sets the gamma combo from the device value.
                            specialCombo_Sharpness_Gamma.SelectedIndex = _xmlreader.ReadElementContentAsInt();
                        }

                        if (_xmlreader.ReadToFollowing("ColorLevel"))
                        {
                            // The color level goes to a slider, so the integer is converted to
                            // double.
                            special_Color_Level.Value = (double)_xmlreader.ReadElementContentAsInt();
                        }


                        ///////////////////////////////////////////////
                        // OSD Part
                        ///////////////////////////////////////////////

                        if (_zoomModelOnOff || _PTZModelOnOff)
                        {
                            // These OSD items are searched for only on zoom or PTZ models.
                            if (_xmlreader.ReadToFollowing("ZoomMag"))
                            {
                                // While a preset is being edited, the PTZ position display is
                                // forced off and locked, and the ZoomMag value is not read.
                                if (_PresetEdit)
                                {
                                    OSDCombo_PTZPosDisplay.SelectedIndex = 0;
                                    OSDCombo_PTZPosDisplay.IsEnabled = false;
                                }
                                else
                                {
                                    OSDCombo_PTZPosDisplay.SelectedIndex = _xmlreader.ReadElementContentAsInt();
                                }
                            }
                            // DispLang is only passed over. No control is set from it, and the DIS
                            // search starts after it.
                            if (_xmlreader.ReadToFollowing("DispLang"))
                            {
                            }
                            if (_xmlreader.ReadToFollowing("DIS"))
                            {
                                // Sets the DIS combo from the device value.
                                SpecialCombo_DIS.SelectedIndex = _xmlreader.ReadElementContentAsInt();
                            }

                        }

                        
                    }

                    // The IR section is searched for only when `_IRMode` is set. Otherwise the
                    // reader stays where it is for the focus lookups.
                    if (_IRMode)
                    {
                        if (_xmlreader.ReadToFollowing("ImageIR"))
                        {
                            // This "Mode" is the first one after ImageIR.
                            if (_xmlreader.ReadToFollowing("Mode"))
                            {
                                IRSelect_Mode.SelectedIndex = _xmlreader.ReadElementContentAsInt();
                            }

                            if (_xmlreader.ReadToFollowing("Level"))
                            {
                                // The IR level goes to a slider, so the integer is converted to
                                // double.
                                IRSilder_Level.Value = (double)_xmlreader.ReadElementContentAsInt();
                            }

                        }
                    }


                    // Focus and OSD sections are read only for zoom or PTZ models.
                    if (_zoomModelOnOff || _PTZModelOnOff)
                    {
                        if (_xmlreader.ReadToFollowing("ImageFocus"))
                        {
                            // Sets the focus mode combo from the device value.
                            if (_xmlreader.ReadToFollowing("Mode"))
                            {
                                Focus_Mode_Combo.SelectedIndex = _xmlreader.ReadElementContentAsInt();
                            }
                            if (_xmlreader.ReadToFollowing("ZoomTrack"))
                            {
                                // As with ZoomMag, preset editing forces zoom tracking to index 0
                                // and disables the combo, without reading the value.
                                if (_PresetEdit)
                                {
                                    Focus_Zoom_Track_Combo.SelectedIndex = 0;
                                    Focus_Zoom_Track_Combo.IsEnabled = false;
                                }
                                else
                                {
                                    Focus_Zoom_Track_Combo.SelectedIndex = _xmlreader.ReadElementContentAsInt();
                                }
                            }
                            if (_xmlreader.ReadToFollowing("ZoomSpeed"))
                            {
                                // Sets the zoom speed combo from the device value.
                                Focus_Zoom_Speed_Combo.SelectedIndex = _xmlreader.ReadElementContentAsInt();
                            }

                            if (_xmlreader.ReadToFollowing("DZoom"))
                            {
                                // Sets the digital zoom combo from the device value.
                                Focus_Digital_Zoom_Combo.SelectedIndex = _xmlreader.ReadElementContentAsInt();
                            }

                            if (_xmlreader.ReadToFollowing("DZoomLimit"))
                            {
                                // Sets the digital zoom limit combo from the device value.
                                Focus_Digital_Zoom_Limit_Combo.SelectedIndex = _xmlreader.ReadElementContentAsInt();
                            }

                            if (_xmlreader.ReadToFollowing("InitZoomPos"))
                            {
                                // Sets the initial zoom position combo from the device value.
                                Focus_Zoom_POS_Init_Combo.SelectedIndex = _xmlreader.ReadElementContentAsInt();
                            }

                            if (_xmlreader.ReadToFollowing("ManZoomPos"))
                            {
                                // Sets the manual zoom position combo from the device value.
                                Focus_Zoom_Man_Zoom_Init_Combo.SelectedIndex = _xmlreader.ReadElementContentAsInt();
                            }

                            if (_xmlreader.ReadToFollowing("InitLens"))
                            {
                                // Sets the lens initialization combo from the device value.
                                Focus_Init_Lens_Combo.SelectedIndex = _xmlreader.ReadElementContentAsInt();

                            }
                            if (_xmlreader.ReadToFollowing("InitLensDur"))
                            {
                                // Sets the lens initialization duration combo from the device
                                // value.
                                Focus_Lens_Init_Combo.SelectedIndex = _xmlreader.ReadElementContentAsInt();
                            }

                        }

                        // ImageOSD has to come after ImageFocus in the XML. If ImageFocus was
                        // absent, the reader is already at end of file and this lookup fails too.
                        if (_xmlreader.ReadToFollowing("ImageOSD"))
                        {
                            
                            if (_xmlreader.ReadToFollowing("DispDate"))
                            {
                                // Sets the date display combo from the device value.
                                OSDCombo_TimeDisplay.SelectedIndex = _xmlreader.ReadElementContentAsInt();
                            }
                            if (_xmlreader.ReadToFollowing("DateFormat"))
                            {
                                // Sets the date format combo from the device value.
                                OSDCombo_DateNotation.SelectedIndex = _xmlreader.ReadElementContentAsInt();    
                            }

                            if (_xmlreader.ReadToFollowing("DatePosX"))
                            {
                                // The date position values go to sliders, so the integers are
                                // converted to double.
                                OSDTimePosXSlider.Value = (double)_xmlreader.ReadElementContentAsInt();  
                            }

                            if (_xmlreader.ReadToFollowing("DatePosY"))
                            {
                                OSDTimePosYSlider.Value = (double)_xmlreader.ReadElementContentAsInt();
                            }

                            // The DispTime, TimeFormat, TimePosX and TimePosY lookups only move
                            // the reader forward. No control is set from them.
                            if( _xmlreader.ReadToFollowing("DispTime"))
                            {
                            }
                            if (_xmlreader.ReadToFollowing("TimeFormat"))
                            {
                            }

                            if (_xmlreader.ReadToFollowing("TimePosX"))
                            {
                            }

                            if (_xmlreader.ReadToFollowing("TimePosY"))
                            {
                            }


                            if (_xmlreader.ReadToFollowing("OSDColor"))
                            {
                                // Sets the title color combo from the device value.
                                OSDCombo_CamTitle_Color.SelectedIndex = _xmlreader.ReadElementContentAsInt();
                            }

                            if (_xmlreader.ReadToFollowing("CamIDMode"))
                            {
                                // Sets the camera ID mode combo from the device value.
                                OSDCombo_CameraID.SelectedIndex = _xmlreader.ReadElementContentAsInt();
                            }

                            if (_xmlreader.ReadToFollowing("CamIDValue"))
                            {
                                // The camera ID value goes to a slider.
                                OSDcamIDSlider.Value = (double)_xmlreader.ReadElementContentAsInt();
                            }

                            if (_xmlreader.ReadToFollowing("PTZPosX"))
                            {
                                // The PTZ position values go to sliders, so the integers are
                                // converted to double.
                                PTZPossliderX.Value = (double)_xmlreader.ReadElementContentAsInt();
                            }

                            if (_xmlreader.ReadToFollowing("PTZPosY"))
                            {
                                PTZPossliderY.Value = (double)_xmlreader.ReadElementContentAsInt();
                            }
                        }
                    }
                }

            }
            finally
            {
                // The reader is disposed even when parsing throws.
                if (_xmlreader != null)
                    _xmlreader.Dispose();

            }


            // This line and everything after it run only if parsing finished without an exception.
            // A throw inside the `try` leaves the reader disposed but skips `TestApply` and the
            // flag update.
            System.Diagnostics.Debug.WriteLine("[SNX-5190] : GetCommand End ");

            // While a preset is being edited, the loaded values are shown but `TestApply` is not
            // called.
            if (_PresetEdit == false)
            {
                TestApply();
            }

            // The flag is set after every parse that does not throw, even when none of the
            // expected elements were found.
            _isTestCmdSendOK = true;
            System.Diagnostics.Debug.WriteLine("_isTestCmdSendOK : " + _isTestCmdSendOK);

        }
    }
}
