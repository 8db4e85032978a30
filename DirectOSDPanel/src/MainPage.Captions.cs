/*
 * Assigns localized captions to the settings panel's tab headers, labels and combo-box items,
 * drawing strings from Resources.Strings and passing most of them through ChangeStringToProfer
 * before they are shown. The text is chosen by two host init parameters. "culture" switches in
 * zh-CN resources or fixed literals, and gives ru-RU and hr-HR a plain "WB" header; "model"
 * changes the iris captions. Three groups of controls are labeled only when the class's
 * _zoomModelOnOff/_PTZModelOnOff, _PresetEdit and _IRMode flags are set, so those fields must hold
 * their final values before SetText runs. Within each page the default caption is written first
 * and a culture branch may then overwrite it, so the order of assignments decides which text wins.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;

namespace DirectOSDPanel
{
    [ScriptableType]
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Reads Application.Current.Host.InitParams by key each time it needs the culture or the
        /// model. The indexer throws KeyNotFoundException if the host did not pass "culture", or
        /// "model", which is reached in the exposure section, so both parameters are preconditions.
        /// The comparisons use string.Equals and string.Contains, which are ordinal and
        /// case-sensitive, so "zh-cn" or "ZH-CN" falls into the non-Chinese branches. Calling this
        /// again rewrites every caption it touches, but controls that only a zh-CN branch sets keep
        /// their previous text under other cultures.
        /// </summary>
        private void SetText()
        {
            #region "For SSDR page"

            // The SSDR on/off pair reuses the generic BL_OFF and DN_ON resources, as most on/off
            // combos below do, so changing those two strings relabels every such pair in the
            // panel.
            this.ssdrTbl_ssdr_mode.Text = this.ChangeStringToProfer(Resources.Strings.BL_MODE);
            this.ssdr_off.Content = this.ChangeStringToProfer(Resources.Strings.BL_OFF);
            this.ssdr_on.Content = this.ChangeStringToProfer(Resources.Strings.DN_ON);

            // For zh-CN the level caption is "SSDR " plus the Chinese level resource, and the
            // dynamic-range label is filled. Other cultures use AGC_LEVEL alone and leave
            // ssdrTbl_Drange untouched.
            if (Application.Current.Host.InitParams["culture"].Equals("zh-CN"))
            {
                this.ssdrTbl_ssdr_Level.Text = "SSDR " + this.ChangeStringToProfer(Resources.Strings.CHINA_GLOBAL_LEVEL);
                this.ssdrTbl_Drange.Text = this.ChangeStringToProfer(Resources.Strings.CHINA_DRANG);
            }
            else
            {
                this.ssdrTbl_ssdr_Level.Text = this.ChangeStringToProfer(Resources.Strings.AGC_LEVEL);
            }
            this.ssnrCombo_Drange_Narrow.Content = this.ChangeStringToProfer(Resources.Strings.SSDR_NARROW);
            this.ssnrCombo_Drange_Wide.Content = this.ChangeStringToProfer(Resources.Strings.SSDR_WIDE);
            #endregion

            #region "For WB page"
            // Only ru-RU and hr-HR get the fixed header "WB"; every other culture, zh-CN included,
            // takes TAB_WB through ChangeStringToProfer.
            if (Application.Current.Host.InitParams["culture"].Equals("ru-RU") || Application.Current.Host.InitParams["culture"].Equals("hr-HR"))
            {
                this.tab_wb.Header = "WB";
            }
            else
            {
                this.tab_wb.Header = this.ChangeStringToProfer(Resources.Strings.TAB_WB);
            }

            this.wbTbl_wbmode.Text = this.ChangeStringToProfer(Resources.Strings.WB_MODE);
            this.wbConbi_wbmode_Manual.Content = this.ChangeStringToProfer(Resources.Strings.WB_MANUAL);
            this.wbConbi_wbmode_ATWIndoor.Content = this.ChangeStringToProfer(Resources.Strings.WB_ATWINDOOR);
            this.wbConbi_wbmode_ATWOutdoor.Content = this.ChangeStringToProfer(Resources.Strings.WB_ATWOUTDOOR);
            this.wbTbl_redgain.Text = this.ChangeStringToProfer(Resources.Strings.WB_REDGAIN);
            this.wbTbl_bluegain.Text = this.ChangeStringToProfer(Resources.Strings.WB_BLUEGAIN);

            // These three white-balance controls get captions here only for zh-CN; under other
            // cultures SetText leaves them as they were.
            if (Application.Current.Host.InitParams["culture"].Equals("zh-CN"))
            {
                this.AWC_SET.Content = this.ChangeStringToProfer(Resources.Strings.WB_AWCSET);
                this.wbConbi_wbmode_ATW.Content = this.ChangeStringToProfer(Resources.Strings.WB_ATW);
                this.wbConbi_wbmode_AWC.Content = this.ChangeStringToProfer(Resources.Strings.WB_AWC);
            }
            #endregion

            #region "For BL page"
            this.tab_bl.Header = this.ChangeStringToProfer(Resources.Strings.TAB_BL);
            this.blTbl_blmode.Text = this.ChangeStringToProfer(Resources.Strings.BL_MODE);
            this.BLCombo_Off.Content = this.ChangeStringToProfer(Resources.Strings.BL_OFF);
            // The BLC, HLC and WDR item captions are taken straight from the resources without
            // ChangeStringToProfer, unlike the Off item above.
            this.BLCombo_BLC.Content = Resources.Strings.BL_BLC;
            this.BLCombo_HLC.Content = Resources.Strings.BL_HLC;
            this.BLCombo_WDR.Content = Resources.Strings.BL_WDR;

            // BLC
            if (Application.Current.Host.InitParams["culture"].Equals("zh-CN"))
            {
                this.blTbl_BLClevel.Text = this.ChangeStringToProfer(Resources.Strings.BLC_LEVEL);
            }
            else
            {
                // Outside zh-CN the caption is built from a literal mode prefix and the lowercased
                // AGC_LEVEL resource; a resource value of "Level" would yield "BLC level". ToLower
                // uses the current culture, and the lowered part skips ChangeStringToProfer. The
                // same pattern builds the HLC, WDR and SSNR3 level captions below.
                this.blTbl_BLClevel.Text = "BLC " + Resources.Strings.AGC_LEVEL.ToLower();
            }
            // The BLC, HLC and WDR level combos all reuse the same AGC_LOW, AGC_MIDDLE and
            // AGC_HIGH strings, so those three resources label nine items.
            this.BLCCombo_Low.Content = this.ChangeStringToProfer(Resources.Strings.AGC_LOW);
            this.BLCCombo_Midium.Content = this.ChangeStringToProfer(Resources.Strings.AGC_MIDDLE);
            this.BLCCombo_High.Content = this.ChangeStringToProfer(Resources.Strings.AGC_HIGH);
            this.blTbl_BLCtop.Text = this.ChangeStringToProfer(Resources.Strings.BL_BLCTOP);
            this.blTbl_BLCbottom.Text = this.ChangeStringToProfer(Resources.Strings.BL_BLCBOTTOM);
            this.blTbl_BLCleft.Text = this.ChangeStringToProfer(Resources.Strings.BL_BLCLEFT);
            this.blTbl_BLCright.Text = this.ChangeStringToProfer(Resources.Strings.BL_BLCRIGHT);
            this.blTbl_masktone.Text = this.ChangeStringToProfer(Resources.Strings.BL_MASKTONE);

            // HLC
            if (Application.Current.Host.InitParams["culture"].Equals("zh-CN"))
            {
                // In zh-CN, HLC_LEVEL is shown without conversion, and the exposure page's AGC
                // value label is also set here. That label gets no caption from SetText under any
                // other culture.
                this.blTbl_HLCLevel.Text = Resources.Strings.HLC_LEVEL;
                this.exposureTbl_agcval.Text = Resources.Strings.CHINA_AGCVAL;
            }
            else
            {
                this.blTbl_HLCLevel.Text = "HLC " + Resources.Strings.AGC_LEVEL.ToLower();
            }
            this.HLCCombo_Low.Content = this.ChangeStringToProfer(Resources.Strings.AGC_LOW);
            this.HLCCombo_Middle.Content = this.ChangeStringToProfer(Resources.Strings.AGC_MIDDLE);
            this.HLCCombo_High.Content = this.ChangeStringToProfer(Resources.Strings.AGC_HIGH);

            //WDR
            if (Application.Current.Host.InitParams["culture"].Equals("zh-CN"))
            {
                this.blTbl_WDRlevel.Text = this.ChangeStringToProfer(Resources.Strings.BL_WDRLEVEL);
            }
            else
            {
                this.blTbl_WDRlevel.Text = "WDR " + Resources.Strings.AGC_LEVEL.ToLower();
            }
            this.WDRCombo_Low.Content = this.ChangeStringToProfer(Resources.Strings.AGC_LOW);
            this.WDRCombo_Midium.Content = this.ChangeStringToProfer(Resources.Strings.AGC_MIDDLE);
            this.WDRCombo_High.Content = this.ChangeStringToProfer(Resources.Strings.AGC_HIGH);
            #endregion

            #region "For Exposure page"
            this.tab_exposure.Header = this.ChangeStringToProfer(Resources.Strings.TAB_EXPOSURE);
            this.exposureTbl_brightness.Text = this.ChangeStringToProfer(Resources.Strings.EXPOSURE_BRIGHTNESS);
            // The model parameter is checked by substring, so any model string containing "7000"
            // or "6000" anywhere gets the LENS caption and the "DC(...)" auto item below. All
            // other models use EXPOSURE_IRIS and plain DN_AUTO.
            if (Application.Current.Host.InitParams["model"].Contains("7000")
                    || Application.Current.Host.InitParams["model"].Contains("6000"))
              this.exposureTbl_iris.Text =  this.ChangeStringToProfer(Resources.Strings.LENS);
            else
                this.exposureTbl_iris.Text = this.ChangeStringToProfer(Resources.Strings.EXPOSURE_IRIS);

            this.exposureCombo_iris_Manual.Content = this.ChangeStringToProfer(Resources.Strings.AGC_MANUAL);
            // The auto item wraps the converted DN_AUTO text, so a converted value of "Auto" would
            // read "DC(Auto)".
            if (Application.Current.Host.InitParams["model"].Contains("7000")
                    || Application.Current.Host.InitParams["model"].Contains("6000"))
              this.exposureCombo_iris_Auto.Content = "DC(" + this.ChangeStringToProfer(Resources.Strings.DN_AUTO) + ")";
            else
                this.exposureCombo_iris_Auto.Content = this.ChangeStringToProfer(Resources.Strings.DN_AUTO);

            if (Application.Current.Host.InitParams["culture"].Equals("zh-CN"))
            {
                // A fixed zh-CN literal; other cultures leave this label as it is.
                this.exposureLabel_IrisMan.Text = "光圈值";
            }

            this.exposureTbl_shuttermode.Text = this.ChangeStringToProfer(Resources.Strings.EXPOSURE_SHUTTERMODE);
            this.exposureTbl_shutterspeed.Text = this.ChangeStringToProfer(Resources.Strings.EXPOSURE_SHUTTERSPEED);
            this.exposureTbl_sensup_mode.Text = this.ChangeStringToProfer(Resources.Strings.EXPOSURE_SENSUPMODE);
            this.exposureTbl_sensuplimit.Text = this.ChangeStringToProfer(Resources.Strings.EXPOSURE_SENSUPLIMIT);

            // One label shows both choices joined by a slash, each converted separately, so
            // "Indoor" and "Outdoor" give "Indoor/Outdoor". The matching combo items at the end of
            // this page take the two parts separately.
            this.exposureTbl_indoor.Text = this.ChangeStringToProfer(Resources.Strings.INDOOR) + "/" + this.ChangeStringToProfer(Resources.Strings.OUTDOOR);

            if (Application.Current.Host.InitParams["culture"].Equals("zh-CN"))
            {
                // zh-CN uses the dedicated EXPOSURE_AGCMODE resource unconverted; other cultures
                // build "AGC " plus the lowercased AGC_MODE.
                this.exposure_agcmode.Text = Resources.Strings.EXPOSURE_AGCMODE;
            }
            else
            {
                this.exposure_agcmode.Text = "AGC " + Resources.Strings.AGC_MODE.ToLower();
            }

            this.exposureCombo_AGC_OFF.Content = this.ChangeStringToProfer(Resources.Strings.BL_OFF);
            this.exposureCombo_AGC_LOW.Content = this.ChangeStringToProfer(Resources.Strings.AGC_LOW);
            this.exposureCombo_AGC_MEDIUM.Content = this.ChangeStringToProfer(Resources.Strings.AGC_MIDDLE);
            this.exposureCombo_AGC_HIGH.Content = this.ChangeStringToProfer(Resources.Strings.AGC_HIGH);
            // The manual AGC item borrows the white-balance WB_MANUAL string.
            this.exposureCombo_AGC_MANUAL.Content = this.ChangeStringToProfer(Resources.Strings.WB_MANUAL);




            // SSNR3
            if (Application.Current.Host.InitParams["culture"].Equals("zh-CN"))
            {
                // Both branches prefix "SSNR3 " and lowercase a level resource; only the resource
                // differs, CHINA_GLOBAL_LEVEL for zh-CN and AGC_LEVEL otherwise.
                this.exposure_SSNR3Level_Text.Text = "SSNR3 " + Resources.Strings.CHINA_GLOBAL_LEVEL.ToLower();
            }
            else
            {
                this.exposure_SSNR3Level_Text.Text = "SSNR3 " + Resources.Strings.AGC_LEVEL.ToLower();
            }

            this.exposureTbl_sensup_mode.Text = this.ChangeStringToProfer(Resources.Strings.EXPOSURE_SENSUPMODE);

            this.exposureTbl_sensuplimit.Text = this.ChangeStringToProfer(Resources.Strings.EXPOSURE_SENSUPLIMIT);

            // The shutter-mode Manual item gets WB_MANUAL first, and the zh-CN branch below
            // replaces it with EXPOSURE_MANUAL, so this line must stay before that branch. The ESC
            // and AFLK items are captioned only in zh-CN.
            this.exposureComboItem_MANUAL.Content = this.ChangeStringToProfer(Resources.Strings.WB_MANUAL);

            if (Application.Current.Host.InitParams["culture"].Equals("zh-CN"))
            {
                this.exposureComboItem_ESC.Content = this.ChangeStringToProfer(Resources.Strings.EXPOSURE_ESC);//"ESC"
                this.exposureComboItem_MANUAL.Content = this.ChangeStringToProfer(Resources.Strings.EXPOSURE_MANUAL);//"Manual"
                this.exposureComboItem_AFLK.Content = this.ChangeStringToProfer(Resources.Strings.EXPOSURE_AFLK);//"AFLK"
            }

            this.exposureComboItemSSNR3_Off.Content = this.ChangeStringToProfer(Resources.Strings.BL_OFF);
            this.exposureComboItemSSNR3_On.Content = this.ChangeStringToProfer(Resources.Strings.DN_ON);

            this.ExCombo_Off.Content = this.ChangeStringToProfer(Resources.Strings.BL_OFF);
            // This Auto item uses FOCUS_AUTO rather than the DN_AUTO used by the iris Auto item.
            this.ExCombo_Auto.Content = this.ChangeStringToProfer(Resources.Strings.FOCUS_AUTO);

            this.exposureCombo_indoor_INDOOR.Content = this.ChangeStringToProfer(Resources.Strings.INDOOR);
            this.exposureCombo_indoor_OUTDOOR.Content = this.ChangeStringToProfer(Resources.Strings.OUTDOOR);
            #endregion

            #region "For Special page"
            this.tab_special.Header = this.ChangeStringToProfer(Resources.Strings.TAB_SPECIAL);
            this.specialtxt_title.Text = this.ChangeStringToProfer(Resources.Strings.SPECIAL_CAMTITLE);
            this.specialCombo_Off.Content = this.ChangeStringToProfer(Resources.Strings.BL_OFF);
            this.specialCombo_On.Content = this.ChangeStringToProfer(Resources.Strings.DN_ON);
            this.SpecialCombo_DIS_Off.Content = this.ChangeStringToProfer(Resources.Strings.BL_OFF);
            this.SpecialCombo_DIS_On.Content = this.ChangeStringToProfer(Resources.Strings.DN_ON);
            if (Application.Current.Host.InitParams["culture"].Equals("zh-CN"))
            {
                // Fixed zh-CN literals for the camera-title position labels; other cultures use
                // the SPECIAL_CAMTITLE_POS_X/Y resources.
                this.specialinput_CamTitlePosX.Text = "摄像机名称 位置 X";
                this.specialinput_CamTitlePosY.Text = "摄像机名称 位置 Y";
            }
            else
            {
                this.specialinput_CamTitlePosX.Text = this.ChangeStringToProfer(Resources.Strings.SPECIAL_CAMTITLE_POS_X);
                this.specialinput_CamTitlePosY.Text = this.ChangeStringToProfer(Resources.Strings.SPECIAL_CAMTITLE_POS_Y);
            }
            
            // The day/night label on the Special page reuses the TAB_DN resource.
            this.specialtext_dn.Text = this.ChangeStringToProfer(Resources.Strings.TAB_DN);
            this.specialCombo_Auto.Content = this.ChangeStringToProfer(Resources.Strings.DN_AUTO);
            this.specialCombo_Color.Content = this.ChangeStringToProfer(Resources.Strings.SPECIAL_COLOR);
            if (Application.Current.Host.InitParams["culture"].Equals("zh-CN"))
            {
                // The black-and-white item is captioned only for zh-CN.
                this.specialCombo_BW.Content = this.ChangeStringToProfer(Resources.Strings.CHINA_BW);
            }
            this.specialtext_dwell.Text = this.ChangeStringToProfer(Resources.Strings.SPECIAL_DWELL);
            this.specialtext_duration.Text = this.ChangeStringToProfer(Resources.Strings.SPECIAL_DURATION);
            this.specialCombo_slow.Content = this.ChangeStringToProfer(Resources.Strings.SPECIAL_SLOW);
            this.specialCombo_fast.Content = this.ChangeStringToProfer(Resources.Strings.SPECIAL_FAST);


            SpecialTxt_SharpnessMode.Text = this.ChangeStringToProfer(Resources.Strings.SPECIAL_SHARPNESSMODE);

            if (Application.Current.Host.InitParams["culture"].Equals("zh-CN"))
            {
                // The dwell items get per-duration resources, unconverted, only for zh-CN; other
                // cultures keep their existing captions.
                this.specialComboItem_dwell_5sec.Content = Resources.Strings.CHINA_5SEC;
                this.specialComboItem_dwell_7sec.Content = Resources.Strings.CHINA_7SEC;
                this.specialComboItem_dwell_10sec.Content = Resources.Strings.CHINA_10SEC;
                this.specialComboItem_dwell_15sec.Content = Resources.Strings.CHINA_15SEC;
                this.specialComboItem_dwell_20sec.Content = Resources.Strings.CHINA_20SEC;
                this.specialComboItem_dwell_30sec.Content = Resources.Strings.CHINA_30SEC;
                this.specialComboItem_dwell_40sec.Content = Resources.Strings.CHINA_40SEC;
                this.specialComboItem_dwell_60sec.Content = Resources.Strings.CHINA_60SEC;
            }
            this.SpecialCombo_SharpnessMode_Off.Content = this.ChangeStringToProfer(Resources.Strings.BL_OFF);
            this.SpecialCombo_SharpnessMode_On.Content = this.ChangeStringToProfer(Resources.Strings.DN_ON);

            this.specialTxt_Sharpness_Level.Text = this.ChangeStringToProfer(Resources.Strings.SPECIAL_SHARPNESSLEVEL);
            this.specialTxt_Gamma_Value.Text = this.ChangeStringToProfer(Resources.Strings.SPECIAL_GAMMA_LEVEL);
            this.specialTxt_Color_Level.Text = this.ChangeStringToProfer(Resources.Strings.SPECIAL_COLORLEVEL);
            #endregion

            // Add PTZ Model 5190
            if (_zoomModelOnOff || _PTZModelOnOff)
            {
                // This block runs when either model flag is set. It labels the focus tab, the PTZ
                // coordinate digital-zoom controls, the OSD controls and the time OSD tab; when
                // both flags are false those controls get no caption from SetText. Debug.WriteLine
                // only emits output in builds that define DEBUG.
                Debug.WriteLine("[SNP5190] FIREEEEEEEEEEEEE");
                this.SpecialCombo_SharpnessMode_Off.Content = this.ChangeStringToProfer(Resources.Strings.BL_OFF);
                this.SpecialCombo_SharpnessMode_On.Content = this.ChangeStringToProfer(Resources.Strings.DN_ON);
                // The DIS caption comes straight from ZOOM_DIS without conversion.
                this.specialTxt_DIS.Text = Resources.Strings.ZOOM_DIS;
                // Focus Setting Start (Page)
                this.tab_Add5190.Header = this.ChangeStringToProfer(Resources.Strings.TAB_FOCUS);

                // The focus mode label reuses AGC_MODE, and its items reuse FOCUS_MANUAL, DN_AUTO
                // and FOCUS_ONESHOT.
                this.Focus_Mode.Text = this.ChangeStringToProfer(Resources.Strings.AGC_MODE);
                this.Focus_Mode_ComboItem_Manual.Content = this.ChangeStringToProfer(Resources.Strings.FOCUS_MANUAL);
                this.Focus_Mode_ComboItem_Auto.Content = this.ChangeStringToProfer(Resources.Strings.DN_AUTO);
                this.Focus_Mode_ComboItem_OnePush.Content = this.ChangeStringToProfer(Resources.Strings.FOCUS_ONESHOT);

                this.Focus_Zoom_Track.Text = this.ChangeStringToProfer(Resources.Strings.FOCUS_ZOOMTRACK);
                this.Focus_Zoom_Track_ComboItem_Off.Content = this.ChangeStringToProfer(Resources.Strings.BL_OFF);
                if (Application.Current.Host.InitParams["culture"].Equals("zh-CN"))
                {
                    // The auto-track item gets a fixed zh-CN literal, and other cultures keep its
                    // existing caption; the plain Track item below is set for every culture.
                    this.Focus_Zoom_Track_ComboItem_AutoTrack.Content = "自动跟踪";
                }
                this.Focus_Zoom_Track_ComboItem_Track.Content = this.ChangeStringToProfer(Resources.Strings.ZOOM_TRACK);

                this.Focus_Digital_Zoom.Text = this.ChangeStringToProfer(Resources.Strings.FOCUS_DIGITAL_ZOOM);
                // The same FOCUS_DIGITAL_ZOOM resource labels both the focus-page field and the
                // PTZ coordinate D-mode field. FOCUS_DIGITAL_ZOOM_LIMIT likewise labels the two
                // limit fields further down.
                this.PTZCoorTxt_DMode.Text = this.ChangeStringToProfer(Resources.Strings.FOCUS_DIGITAL_ZOOM);

                this.Focus_Zoom_Speed.Text = this.ChangeStringToProfer(Resources.Strings.ZOOM_SPEED);
                // The medium zoom speed reuses AGC_MIDDLE, and fast and slow reuse the Special
                // page SPECIAL_FAST and SPECIAL_SLOW strings.
                this.Focus_Zoom_Speed_ComboItem_Fast.Content = this.ChangeStringToProfer(Resources.Strings.SPECIAL_FAST);
                this.Focus_Zoom_Speed_ComboItem_Medium.Content = this.ChangeStringToProfer(Resources.Strings.AGC_MIDDLE);
                this.Focus_Zoom_Speed_ComboItem_Slow.Content = this.ChangeStringToProfer(Resources.Strings.SPECIAL_SLOW);

                this.Focus_Init_Lens.Text = this.ChangeStringToProfer(Resources.Strings.FOCUS_INIT_LENS);
                this.Focus_Init_Lens_ComboItem_Manual.Content = this.ChangeStringToProfer(Resources.Strings.FOCUS_MANUAL);
                this.Focus_Init_Lens_ComboItem_Auto.Content = this.ChangeStringToProfer(Resources.Strings.DN_AUTO);

                // The Focus_Lens_Init label reuses the SPECIAL_DURATION resource.
                this.Focus_Lens_Init.Text = this.ChangeStringToProfer(Resources.Strings.SPECIAL_DURATION);

                this.Focus_Digital_Zoom_ComboItem_Off.Content = this.ChangeStringToProfer(Resources.Strings.BL_OFF);
                this.Focus_Digital_Zoom_ComboItem_On.Content = this.ChangeStringToProfer(Resources.Strings.DN_ON);
                if (Application.Current.Host.InitParams["culture"].Equals("zh-CN"))
                {
                    // The seven day items get fixed zh-CN literals; other cultures keep their
                    // existing captions.
                    this.Focus_Lens_Init_ComboItem_Day1.Content = "1天";
                    this.Focus_Lens_Init_ComboItem_Day2.Content = "2天";
                    this.Focus_Lens_Init_ComboItem_Day3.Content = "3天";
                    this.Focus_Lens_Init_ComboItem_Day4.Content = "4天";
                    this.Focus_Lens_Init_ComboItem_Day5.Content = "5天";
                    this.Focus_Lens_Init_ComboItem_Day6.Content = "6天";
                    this.Focus_Lens_Init_ComboItem_Day7.Content = "7天";
                }

                this.Focus_Digital_Zoom_Limit.Text = this.ChangeStringToProfer(Resources.Strings.FOCUS_DIGITAL_ZOOM_LIMIT);
                // PTZ Coordinate
                this.PTZCoorTxt_DLimit.Text = this.ChangeStringToProfer(Resources.Strings.FOCUS_DIGITAL_ZOOM_LIMIT);
                this.PTZCoorTxt_DLimit_Combo_Off.Content = this.ChangeStringToProfer(Resources.Strings.BL_OFF);
                this.PTZCoorTxt_DLimit_Combo_On.Content = this.ChangeStringToProfer(Resources.Strings.DN_ON);

                this.Focus_Zoom_POS_Init.Text = this.ChangeStringToProfer(Resources.Strings.FOCUS_ZOOM_POS_INIT);
                this.Focus_Digital_Zoom_POS_Init_ComboItem_Off.Content = this.ChangeStringToProfer(Resources.Strings.BL_OFF);
                this.Focus_Digital_Zoom_POS_Init_ComboItem_Auto.Content = this.ChangeStringToProfer(Resources.Strings.DN_AUTO);
                this.Focus_Digital_Zoom_POS_Init_ComboItem_Manual.Content = this.ChangeStringToProfer(Resources.Strings.FOCUS_MANUAL);

                // The manual zoom init label shows only the FOCUS_MANUAL text.
                this.Focus_Zoom_Man_Zoom_Init.Text = this.ChangeStringToProfer(Resources.Strings.FOCUS_MANUAL);

                this.SpecialCombo_SharpnessMode_Off.Content = this.ChangeStringToProfer(Resources.Strings.BL_OFF);
                this.SpecialCombo_SharpnessMode_On.Content = this.ChangeStringToProfer(Resources.Strings.DN_ON);

                // OSD
                this.OSDtxt_CameraID.Text = this.ChangeStringToProfer(Resources.Strings.OSD_CAMERA) + " ID";
                // Both camera-ID labels start with the converted OSD_CAMERA text, one followed by
                // " ID" and the other by " ID No."; these suffixes are not localized.
                this.OSDtxt_CameraID_Value.Text = this.ChangeStringToProfer(Resources.Strings.OSD_CAMERA) + " ID No.";
                this.OSDCombo_CameraID_Off.Content = this.ChangeStringToProfer(Resources.Strings.BL_OFF);
                this.OSDCombo_CameraID_On.Content = this.ChangeStringToProfer(Resources.Strings.DN_ON);

                if (Application.Current.Host.InitParams["culture"].Equals("zh-CN"))
                {
                    // zh-CN uses a fixed literal, and other cultures join "OSD " with the
                    // converted SPECIAL_COLOR.
                    this.OSDtxt_OSDcolor.Text = "OSD  颜色";
                }
                else
                {
                    this.OSDtxt_OSDcolor.Text = "OSD " + this.ChangeStringToProfer(Resources.Strings.SPECIAL_COLOR);
                }

                this.OSDComboItem_PTZPosDisplay_Off.Content = this.ChangeStringToProfer(Resources.Strings.BL_OFF);
                this.OSDComboItem_PTZPosDisplay_On.Content = this.ChangeStringToProfer(Resources.Strings.DN_ON);
                // Within the model block, _zoomModelOnOff takes priority, and the position labels
                // start with the converted GLOBAL_ZOOM text. Only when it is false, so that
                // _PTZModelOnOff alone opened the block, do they start with the literal "PTZ ".
                // Either way POS_DISPLAY is lowercased and " X" or " Y" appended, so "Position"
                // gives "PTZ position X".
                if (_zoomModelOnOff)
                {
                    this.OSDtxt_PTZPosX.Text = this.ChangeStringToProfer(Resources.Strings.GLOBAL_ZOOM) + " " + Resources.Strings.POS_DISPLAY.ToLower() + " X";
                    this.OSDtxt_PTZPosY.Text = this.ChangeStringToProfer(Resources.Strings.GLOBAL_ZOOM) + " " + Resources.Strings.POS_DISPLAY.ToLower() + " Y";
                    this.OSDtxt_PTZPosDisplay.Text = this.ChangeStringToProfer(Resources.Strings.GLOBAL_ZOOM) + " " + Resources.Strings.POS_DISPLAY.ToLower();
                }
                else
                {
                    this.OSDtxt_PTZPosX.Text = "PTZ " + Resources.Strings.POS_DISPLAY.ToLower() + " X";
                    this.OSDtxt_PTZPosY.Text = "PTZ " + Resources.Strings.POS_DISPLAY.ToLower() + " Y";
                    this.OSDtxt_PTZPosDisplay.Text = "PTZ " + Resources.Strings.POS_DISPLAY.ToLower();
                }

                // Time
                if (Application.Current.Host.InitParams["culture"].Equals("zh-CN"))
                {
                    // The header suffix depends on culture: a Chinese literal appended directly
                    // for zh-CN, and " OSD" with a leading space otherwise.
                    this.tab_OSDinChina.Header = this.ChangeStringToProfer(Resources.Strings.GLOBAL_TIME) + "信息";
                }
                else
                {
                    this.tab_OSDinChina.Header = this.ChangeStringToProfer(Resources.Strings.GLOBAL_TIME) + " OSD";
                }

                if (Application.Current.Host.InitParams["culture"].Equals("zh-CN"))
                {
                    // The zh-CN caption joins the time and display text with no space, while other
                    // cultures insert one; "Time" and "Display" give "Time display".
                    this.OSDtxt_TimeDisplay.Text = this.ChangeStringToProfer(Resources.Strings.GLOBAL_TIME) + Resources.Strings.GLOBAL_DISPLAY.ToLower();
                }
                else
                {
                    this.OSDtxt_TimeDisplay.Text = this.ChangeStringToProfer(Resources.Strings.GLOBAL_TIME) + " " +  Resources.Strings.GLOBAL_DISPLAY.ToLower();
                }

                if (Application.Current.Host.InitParams["culture"].Equals("zh-CN"))
                {
                    // Fixed zh-CN date-order literals; other cultures keep the existing captions.
                    this.DateNotaionYMD.Content = "年-月-日";
                    this.DateNotaionMDY.Content = "月-日-年";
                    this.DateNotaionDMY.Content = "日-月-年";
                }

                this.OSDCombo_TimeDisplay_Off.Content = this.ChangeStringToProfer(Resources.Strings.BL_OFF);
                this.OSDCombo_TimeDisplay_On.Content = this.ChangeStringToProfer(Resources.Strings.DN_ON);

                OSDtxt_DateNotation.Text = this.ChangeStringToProfer(Resources.Strings.OSD_NOTATION);

                if (Application.Current.Host.InitParams["culture"].Equals("zh-CN"))
                {
                    // zh-CN uses fixed literals. Other cultures build the labels from the literal
                    // "Time " and the lowercased POS_DISPLAY, so the leading word is not
                    // localized.
                    this.OSDtxt_TimePosX.Text ="位置X";
                    this.OSDtxt_TimePosY.Text = "位置Y";
                }
                else
                {
                    this.OSDtxt_TimePosX.Text = "Time " + Resources.Strings.POS_DISPLAY.ToLower() + " X";
                    this.OSDtxt_TimePosY.Text = "Time " + Resources.Strings.POS_DISPLAY.ToLower() + " Y";
                }
            }

            // PTZ Position Preset Setting
            if (_PresetEdit)
            {
                // The pan, tilt and zoom position labels are set only when _PresetEdit is true,
                // independent of the model flags.
                this.PTZCoorTXT_PANPOS.Text = this.ChangeStringToProfer(Resources.Strings.PTZ_PANPOS);
                this.PTZCoorTXT_TILTPOS.Text = this.ChangeStringToProfer(Resources.Strings.PTZ_TILTPOS);
                this.PTZCoorTXT_ZOOMPOS.Text = this.ChangeStringToProfer(Resources.Strings.PTZ_ZOOMPOS);
            }

            //IR MODE
            if (_IRMode)
            {
                // The IR mode label and the tab header both prefix "IR " to the converted
                // AGC_MODE. Only the header is trimmed, so surrounding whitespace in the converted
                // text stays in the label but not in the tab.
                this.IRtxt_MODE.Text = "IR " + this.ChangeStringToProfer(Resources.Strings.AGC_MODE);
                this.tab_IRMode.Header = "IR " + this.ChangeStringToProfer(Resources.Strings.AGC_MODE).Trim();

                if (Application.Current.Host.InitParams["culture"].Equals("zh-CN"))
                {
                    // The zh-CN level label uses CHINA_GLOBAL_LEVEL, matching the SSDR and SSNR3
                    // pattern; other cultures use AGC_LEVEL.
                    this.IRtxt_Level.Text = this.ChangeStringToProfer(Resources.Strings.CHINA_GLOBAL_LEVEL);
                }
                else
                {
                    this.IRtxt_Level.Text = this.ChangeStringToProfer(Resources.Strings.AGC_LEVEL);
                }
                this.IRCombobox_Off.Content = this.ChangeStringToProfer(Resources.Strings.BL_OFF);
                this.IRCombobox_Auto.Content = this.ChangeStringToProfer(Resources.Strings.DN_AUTO);
                // The IR manual item borrows WB_MANUAL, as the AGC manual item does.
                this.IRCombobox_Manual.Content = this.ChangeStringToProfer(Resources.Strings.WB_MANUAL);
            }
        }
    }
}
