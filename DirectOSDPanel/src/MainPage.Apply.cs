/*
 * Builds an XML settings command from the current values of the panel's controls, stores the text
 * in _xmldata and then invokes the page script function SetDirectOSDCommand. When _PresetEdit is
 * set, the settings sit inside a SetPTZPresetAttr element that also carries pan, tilt and zoom
 * positions; otherwise they sit inside SetImageSetting. The flags _2MegaMode, _3MegaMode,
 * _zoomModelOnOff, _PTZModelOnOff and _IRMode decide which optional elements appear. Scriptable
 * members let page script trigger a test apply and write state markers to the debug log, and two
 * helpers map a culture name and the tilt slider to values.
 */
#region

using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;

#endregion

namespace DirectOSDPanel {
	public partial class MainPage : UserControl {
		#region 화면 URL로 보낼 값 저장

		//CGI 전송할 메시지
		private void Apply() {
			Debug.WriteLine("TEST : _2M : " + _2MegaMode + "_3M: " + _3MegaMode);

			// Each Append adds one element line ending in CRLF, so the order of calls is the
			// element order in the XML; the closing tags near the end must mirror the root branch
			// chosen below.
			var logic = new StringBuilder();

			#region 공통 항목

			// In preset edit mode the positions come first. Real values are the slider rounded to
			// an int times 100, Norm values times 50; e.g. a pan slider at 12.7 gives PanReal 1300
			// and PanNorm 650.
			if (_PresetEdit) {
				logic.Append("<SetPTZPresetAttr>\r\n");
				logic.Append("<Index>" + PRESETINDEX + "</Index>\r\n");
				logic.Append("<Position>\r\n");
				// Only when pan changed is PanNorm recomputed, cached in _PanPulseInit and the
				// flag cleared; otherwise the cached pulse is sent unchanged rather than being
				// derived from the slider.
				if (_isPanChanged) {
					logic.Append("<PanReal>" + Convert.ToInt32(PTZCoorSlider_PANPOS.Value) * 100 + "</PanReal>\r\n");
					logic.Append("<PanNorm>" + Convert.ToInt32(PTZCoorSlider_PANPOS.Value) * 50 + "</PanNorm>\r\n");
					_PanPulseInit = Convert.ToInt32(PTZCoorSlider_PANPOS.Value) * 50;
					_isPanChanged = false;
				} else {
					logic.Append("<PanReal>" + Convert.ToInt32(PTZCoorSlider_PANPOS.Value) * 100 + "</PanReal>\r\n");
					logic.Append("<PanNorm>" + _PanPulseInit + "</PanNorm>\r\n");
				}

				// Tilt follows the same changed-flag and cache pattern as pan, using
				// _TiltPulseInit.
				if (_isTiltChanged) {
					logic.Append("<TiltReal>" + Convert.ToInt32(PTZCoorSlider_TILTPOS.Value) * 100 + "</TiltReal>\r\n");
					logic.Append("<TiltNorm>" + Convert.ToInt32(PTZCoorSlider_TILTPOS.Value) * 50 + "</TiltNorm>\r\n");
					_TiltPulseInit = Convert.ToInt32(PTZCoorSlider_TILTPOS.Value) * 50;
					_isTiltChanged = false;
				} else {
					logic.Append("<TiltReal>" + Convert.ToInt32(PTZCoorSlider_TILTPOS.Value) * 100 + "</TiltReal>\r\n");
					logic.Append("<TiltNorm>" + _TiltPulseInit + "</TiltNorm>\r\n");
				}

				// Zoom is rounded to one decimal before scaling, e.g. 3.46 becomes 3.5, giving
				// ZoomReal 350, while ZoomNorm comes from ZoomPulseCal applied to the text of the
				// rounded value and is cached in _ZoomPulseInit.
				if (_isZoomChanged) {
					logic.Append("<ZoomReal>" + Convert.ToInt32(Math.Round(PTZCoorSlider_ZOOMPOS.Value, 1) * 100) + "</ZoomReal>\r\n");
					logic.Append("<ZoomNorm>" + ZoomPulseCal(Math.Round(PTZCoorSlider_ZOOMPOS.Value, 1).ToString()) +
					             "</ZoomNorm>\r\n");
					_ZoomPulseInit =
						ZoomPulseCal(Math.Round(PTZCoorSlider_ZOOMPOS.Value, 1).ToString());
					_isZoomChanged = false;
				} else {
					logic.Append("<ZoomReal>" + Convert.ToInt32(Math.Round(PTZCoorSlider_ZOOMPOS.Value, 1) * 100) + "</ZoomReal>\r\n");
					logic.Append("<ZoomNorm>" + _ZoomPulseInit + "</ZoomNorm>\r\n");
				}

				// Focus is always sent as the fixed pair 100 and 0, whatever the controls show.
				logic.Append("<FocusReal>" + 100 + "</FocusReal>\r\n");
				logic.Append("<FocusNorm>" + 0 + "</FocusNorm>\r\n");
				logic.Append("</Position>\r\n");
				// ImageSetting is opened only in preset mode and is closed again just before
				// TestCmd under the same condition.
				logic.Append("<ImageSetting>\r\n");
			} else {
				// Outside preset mode the root is SetImageSetting and the video source index is
				// always 0.
				logic.Append("<SetImageSetting>\r\n");
				logic.Append("<VideoSourceIndex>" + 0 + "</VideoSourceIndex>\r\n");
			}

			#region IC_Configure
			logic.Append("<ImageSSDR>\r\n");
			// SelectedIndex is -1 when nothing is selected, so Math.Abs sends 1 in that case
			// instead of a negative value.
			logic.Append("<Enabled>" + Math.Abs(ssdrCombo_OnOff.SelectedIndex) + "</Enabled>\r\n");
			logic.Append("<Level>" + Math.Abs(ssdrCombo_level.SelectedIndex) + "</Level>\r\n");
			logic.Append("<DynamicRange>" + Math.Abs(ssdrCombo_Drange.SelectedIndex) + "</DynamicRange>\r\n");
			logic.Append("</ImageSSDR>\r\n");
			logic.Append("<ImageWhiteBalance>\r\n");
			logic.Append("<Mode>" + Math.Abs(wbCombo_wbmode.SelectedIndex) + "</Mode>\r\n");
			logic.Append("<Red>" + Convert.ToInt32(RedGainSilder.Value) + "</Red>\r\n");
			logic.Append("<Blue>" + Convert.ToInt32(BlueGainSilder.Value) + "</Blue>\r\n");
			logic.Append("</ImageWhiteBalance>\r\n");
			logic.Append("<ImageBackLight>\r\n");
			logic.Append("<Mode>" + Math.Abs(blCombo_blmode.SelectedIndex) + "</Mode>\r\n");
			logic.Append("<BLCLevel>" + Math.Abs(blTbl_BLClevel_Mode.SelectedIndex) + "</BLCLevel>\r\n");
			logic.Append("<BLCTop>" + Convert.ToInt32(blTxt_BLCtop.Value) + "</BLCTop>\r\n");
			logic.Append("<BLCBottom>" + Convert.ToInt32(blTxt_BLCbottom.Value) + "</BLCBottom>\r\n");
			logic.Append("<BLCLeft>" + Convert.ToInt32(blTxt_BLCleft.Value) + "</BLCLeft>\r\n");
			logic.Append("<BLCRight>" + Convert.ToInt32(blTxt_BLCright.Value) + "</BLCRight>\r\n");
			logic.Append("<HLCLevel>" + Math.Abs(HLCComboLevel.SelectedIndex) + "</HLCLevel>\r\n");
			logic.Append("<HLCMasktone>" + Math.Abs(HLCCombo_MaskTone.SelectedIndex) + "</HLCMasktone>\r\n");
			// WDRLimit is emitted only for the 2M and 3M modes.
			if (_2MegaMode || _3MegaMode) {
			logic.Append("<WDRLimit>" + Math.Abs(blTbl_WDRlevel_Mode.SelectedIndex) + "</WDRLimit>\r\n");
			}
			
			logic.Append("</ImageBackLight>\r\n");
			logic.Append("<ImageExposure>\r\n");
			logic.Append("<Brightness>" + Convert.ToInt32(exposureTxt_brightness.Value) + "</Brightness>\r\n");
			logic.Append("<IrisMode>" + Math.Abs(exposureCombo_iris.SelectedIndex) + "</IrisMode>\r\n");
			// IrisLevel is the only combo here without Math.Abs, so an empty selection is sent as
			// -1.
			logic.Append("<IrisLevel>" + exposureTxt_IrisLevel.SelectedIndex + "</IrisLevel>\r\n");
			logic.Append("<ShutterMode>" + Math.Abs(exposureComboshutter_Mode.SelectedIndex) + "</ShutterMode>\r\n");
			// The ShutterSpeed source depends on the mode and on which shutter combo is visible.
			// In 2M or 3M mode, if neither candidate combo is visible, no ShutterSpeed element is
			// written at all; in any other mode exposureCombo_shutter is used regardless of its
			// visibility.
			if(_2MegaMode) {
			if (exposureCombo_shutter.Visibility == Visibility.Visible) {
			
			logic.Append("<ShutterSpeed>" + Math.Abs(exposureCombo_shutter.SelectedIndex) + "</ShutterSpeed>\r\n");
			
			} else if (exposureCombo_shutter_indoor.Visibility == Visibility.Visible) {
			
			logic.Append("<ShutterSpeed>" + Math.Abs(exposureCombo_shutter_indoor.SelectedIndex) + "</ShutterSpeed>\r\n");
			
			} } else if(_3MegaMode) {
				if (exposureCombo_shutter_3MMode.Visibility == Visibility.Visible) {
			
					logic.Append("<ShutterSpeed>" + Math.Abs(exposureCombo_shutter_3MMode.SelectedIndex) + "</ShutterSpeed>\r\n");
			
				} else if (exposureCombo_shutter_3MMode_indoor.Visibility == Visibility.Visible) {
			
					logic.Append("<ShutterSpeed>" + Math.Abs(exposureCombo_shutter_3MMode_indoor.SelectedIndex) + "</ShutterSpeed>\r\n");
			
				} 
			
			}else {
			logic.Append("<ShutterSpeed>" + Math.Abs(exposureCombo_shutter.SelectedIndex) + "</ShutterSpeed>\r\n");
			}
			logic.Append("<AGCMode>" + Math.Abs(exposureComboAGC_Mode.SelectedIndex) + "</AGCMode>\r\n");
			logic.Append("<AGCLevel>" + Math.Abs(exposureCombo_agcval.SelectedIndex) + "</AGCLevel>\r\n");
			logic.Append("<SSNRMode>" + Math.Abs(exposureComboSSNR3_Mode.SelectedIndex) + "</SSNRMode>\r\n");
			logic.Append("<SSNRLevel>" + Math.Abs(exposureSSNR3_Level.SelectedIndex) + "</SSNRLevel>\r\n");
			logic.Append("<SensUpMode>" + Math.Abs(exposureCombo_sensuponoff.SelectedIndex) +
			             "</SensUpMode>\r\n");
			logic.Append("<SensUpCondition>" + Math.Abs(exposureCombo_sensuplimit.SelectedIndex) +
			             "</SensUpCondition>\r\n");
			// An extra Mode element inside ImageExposure is added only for the 2M and 3M modes.
			if (_2MegaMode || _3MegaMode) {
				logic.Append("<Mode>" + Math.Abs(exposureCombo_indoor.SelectedIndex) + "</Mode>\r\n");
			}

			logic.Append("</ImageExposure>\r\n");
			logic.Append("<ImageSpecial>\r\n");
			logic.Append("<CamTitleMode>" + Math.Abs(specialCombo_CamTitle.SelectedIndex) + "</CamTitleMode>\r\n");
			// A null title becomes empty, and &, < and > are escaped so the text can sit inside
			// element content; & is replaced first so the entities produced by the later
			// replacements are not escaped a second time.
			logic.Append("<CamTitle>" +
			             (specialinput_title.Text ?? string.Empty).Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;") +
			             "</CamTitle>\r\n");
			// The title-changed flag is set on every apply, whether or not the title text differs.
			_isCAMTITLECHANGE = true;
			logic.Append("<CamTitlePosX>" + Convert.ToInt32(specialcamtitleXSlider.Value) + "</CamTitlePosX>\r\n");
			logic.Append("<CamTitlePosY>" + Convert.ToInt32(specialcamtitleYSlider.Value) + "</CamTitlePosY>\r\n");
			logic.Append("<DayNightMode>" + Math.Abs(specialCombo_dn.SelectedIndex) + "</DayNightMode>\r\n");
			logic.Append("<DayNightDwellTime>" + Math.Abs(specialCombo_dwell.SelectedIndex) + "</DayNightDwellTime>\r\n");
			logic.Append("<DayNightDuration>" + Math.Abs(specialCombo_duration.SelectedIndex) + "</DayNightDuration>\r\n");
			logic.Append("<SharpnessMode>" + Math.Abs(SpecialCombo_SharpnessMode.SelectedIndex) +
			             "</SharpnessMode>\r\n");
			logic.Append("<SharpnessLevel>" + Math.Abs(specialCombo_Sharpness_Level.SelectedIndex) +
			             "</SharpnessLevel>\r\n");
			logic.Append("<Gamma>" + Math.Abs(specialCombo_Sharpness_Gamma.SelectedIndex) + "</Gamma>\r\n");
			logic.Append("<ColorLevel>" + Convert.ToInt32(special_Color_Level.Value) + "</ColorLevel>\r\n");
			// Zoom and PTZ models also get ZoomMag, DIS and DispLang; DispLang is the culture init
			// parameter mapped through ConvertLanguage, e.g. "ko-KR" gives 1.
			if (_zoomModelOnOff || _PTZModelOnOff) {
				logic.Append("<ZoomMag>" + Math.Abs(OSDCombo_PTZPosDisplay.SelectedIndex) + "</ZoomMag>\r\n");
				logic.Append("<DispLang>" + ConvertLanguage(Application.Current.Host.InitParams["culture"]) + "</DispLang>\r\n");
				logic.Append("<DIS>" + Math.Abs(SpecialCombo_DIS.SelectedIndex) + "</DIS>\r\n");
			}
			logic.Append("</ImageSpecial>\r\n");
			#endregion

			#region ZoomCCTV / PTZCCTV // IR On 일때만 해당
			// The ImageIR block is written only while _IRMode is set.
			if (_IRMode) {   	
				logic.Append("<ImageIR>\r\n");
				logic.Append("<Mode>" + Math.Abs(IRSelect_Mode.SelectedIndex) + "</Mode>\r\n");
				logic.Append("<Level>" + Convert.ToInt32(IRSilder_Level.Value) + "</Level>\r\n");
				logic.Append("</ImageIR>\r\n");
			}
			#endregion
			#region ZoomCCTV / PTZCCTV 일때만 해당
			// The focus and OSD blocks are written only for zoom or PTZ models.
			if (_zoomModelOnOff || _PTZModelOnOff) {
				logic.Append("<ImageFocus>\r\n");
				logic.Append("<Mode>" + Math.Abs(Focus_Mode_Combo.SelectedIndex) + "</Mode>\r\n");
				logic.Append("<ZoomTrack>" + Math.Abs(Focus_Zoom_Track_Combo.SelectedIndex) + "</ZoomTrack>\r\n");
				logic.Append("<ZoomSpeed>" + Math.Abs(Focus_Zoom_Speed_Combo.SelectedIndex) + "</ZoomSpeed>\r\n");
				// In preset mode the digital zoom values come from the preset position controls
				// instead of the focus tab combos.
				if (_PresetEdit) {
					logic.Append("<DZoom>" + Math.Abs(PTZCoorSelect_DZoom.SelectedIndex) + "</DZoom>\r\n");
				} else {
					logic.Append("<DZoom>" + Math.Abs(Focus_Digital_Zoom_Combo.SelectedIndex) + "</DZoom>\r\n");
				}
				if (_PresetEdit) {
					logic.Append("<DZoomLimit>" + Math.Abs(PTZCoorSelect_DZoomLimit.SelectedIndex) + "</DZoomLimit>\r\n");
				} else {
					logic.Append("<DZoomLimit>" + Math.Abs(Focus_Digital_Zoom_Limit_Combo.SelectedIndex) +
					             "</DZoomLimit>\r\n");
				}
				logic.Append("<InitZoomPos>" + Math.Abs(Focus_Zoom_POS_Init_Combo.SelectedIndex) + "</InitZoomPos>\r\n");
				logic.Append("<ManZoomPos>" + Math.Abs(Focus_Zoom_Man_Zoom_Init_Combo.SelectedIndex) +
				             "</ManZoomPos>\r\n");
				logic.Append("<InitLens>" + Math.Abs(Focus_Init_Lens_Combo.SelectedIndex) + "</InitLens>\r\n");
				logic.Append("<InitLensDur>" + Math.Abs(Focus_Lens_Init_Combo.SelectedIndex) + "</InitLensDur>\r\n");
				logic.Append("</ImageFocus>\r\n");

				#region OSD 설정
				logic.Append("<ImageOSD>\r\n");
				logic.Append("<DispDate>" + Math.Abs(OSDCombo_TimeDisplay.SelectedIndex) + "</DispDate>\r\n");
				logic.Append("<DateFormat>" + Math.Abs(OSDCombo_DateNotation.SelectedIndex) + "</DateFormat>\r\n");
				logic.Append("<DatePosX>" + Convert.ToInt32(OSDTimePosXSlider.Value) + "</DatePosX>\r\n");
				logic.Append("<DatePosY>" + Convert.ToInt32(OSDTimePosYSlider.Value) + "</DatePosY>\r\n");
				// DispTime, TimeFormat and the time position are fixed constants, not read from
				// any control.
				logic.Append("<DispTime>" + 0 + "</DispTime>\r\n");
				logic.Append("<TimeFormat>" + 1 + "</TimeFormat>\r\n");
				logic.Append("<TimePosX>" + 0 + "</TimePosX>\r\n");
				logic.Append("<TimePosY>" + 0 + "</TimePosY>\r\n");
				logic.Append("<OSDColor>" + Math.Abs(OSDCombo_CamTitle_Color.SelectedIndex) + "</OSDColor>\r\n");
				logic.Append("<CamIDMode>" + Math.Abs(OSDCombo_CameraID.SelectedIndex) + "</CamIDMode>\r\n");
				logic.Append("<CamIDValue>" + Convert.ToInt32(OSDcamIDSlider.Value) + "</CamIDValue>\r\n");
				logic.Append("<PTZPosX>" + Convert.ToInt32(PTZPossliderX.Value) + "</PTZPosX>\r\n");
				logic.Append("<PTZPosY>" + Convert.ToInt32(PTZPossliderY.Value) + "</PTZPosY>\r\n");
				logic.Append("</ImageOSD> \r\n");
				#endregion
			}
			#endregion zoom 공통
			// This closes the ImageSetting opened in the preset branch; the two conditions must
			// stay identical or the XML is unbalanced.
			if (_PresetEdit) {
				logic.Append("</ImageSetting>\r\n");
			}

			// TestCmd is always 0 here, and the closing root tag matches the opening chosen at the
			// start.
			logic.Append("<TestCmd>0</TestCmd>\r\n");
			if (_PresetEdit) {
				logic.Append("</SetPTZPresetAttr>\r\n");
			} else {
				logic.Append("</SetImageSetting>\r\n");
			}

			#endregion

			// The last applied camera title is remembered only in the 2M and 3M modes.
			if (_2MegaMode || _3MegaMode) {
				_latestCamTitle = specialinput_title.Text;
			}

			// The XML is not passed to the script call; it is left in _xmldata, and
			// SetDirectOSDCommand is invoked with no arguments.
			_xmldata = logic.ToString();
			Debug.WriteLine("Set : " + _xmldata);
			HtmlPage.Window.Invoke("SetDirectOSDCommand");
			GC.Collect();
		}

		#endregion

		/// <summary>
		/// Maps a culture name to an index from 0 to 20. Any name not listed, including null, falls
		/// to the default and gives 0, the same as "en-US".
		/// </summary>
		private int ConvertLanguage(string lang) {
			var result = 0;
			switch (lang) {
				case "en-US":
					result = 0;
					break;
				case "ko-KR":
					result = 1;
					break;
				case "zh-CN":
					result = 2;
					break;
				case "fr-FR":
					result = 3;
					break;
				case "it-IT":
					result = 4;
					break;
				case "es-ES":
					result = 5;
					break;
				case "de-DE":
					result = 6;
					break;
				case "ja-JP":
					result = 7;
					break;
				case "ru-RU":
					result = 8;
					break;
				case "sv-SE":
					result = 9;
					break;
				case "da-DK":
					result = 10;
					break;
				case "pt-PT":
					result = 11;
					break;
				case "cs-CZ":
					result = 12;
					break;
				case "pl-PL":
					result = 13;
					break;
				case "tr-TR":
					result = 14;
					break;
				case "ro-RO":
					result = 15;
					break;
				case "sr-Cyrl-CS":
					result = 16;
					break;
				case "nl-NL":
					result = 17;
					break;
				case "hr-HR":
					result = 18;
					break;
				case "hu-HU":
					result = 19;
					break;
				case "el-GR":
					result = 20;
					break;
					
				default:
					result = 0;
					break;
			}

			return result;
		}

		/// <summary>
		/// Marked scriptable so page script can run a test apply; it delegates to TestApply and
		/// then writes a marker to the debug log.
		/// </summary>
		[ScriptableMember]
		public void TestApplyinWeb() {
			TestApply();
			Debug.WriteLine("FIREEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEE : ");
		}

		/// <summary>
		/// Writes a marker line for the given state code: codes 1, 2, 11, 12, 21 and 22 each have
		/// their own line, and any other value writes the 3 line. Only code 2 changes state,
		/// incrementing _state2Count, which is included in its log line.
		/// </summary>
		[ScriptableMember]
		public void STATE(int state) {
			if (state == 1) {
				Debug.WriteLine("[STATE] : 111111111111111111111111111111111111111111111111111111111111111111111111111");
			} else if (state == 2) {
				_state2Count++;
				Debug.WriteLine("[STATE] : 2222222222222222222222222222222222222222222222222222222222222222222222222222  : "+_state2Count);
			} else if (state == 11) {
				Debug.WriteLine("[STATE1] : 111111111111111111111111111111111111111111111111111111111111111111111111111");
			} else if (state == 12) {
				Debug.WriteLine("[STATE1] : 2222222222222222222222222222222222222222222222222222222222222222222222222222");
			} else if (state == 21) {
				Debug.WriteLine("[STATE2] : 111111111111111111111111111111111111111111111111111111111111111111111111111");
			} else if (state == 22) {
				Debug.WriteLine("[STATE2] : 2222222222222222222222222222222222222222222222222222222222222222222222222222");
			} else {
				Debug.WriteLine("[STATE] : 3333333333333333333333333333333333333333333333333333333333333333333333333333333");
			}

		}

		/// <summary>
		/// Lets page script write an arbitrary string to the debug log, prefixed with [STATEWRITE].
		/// </summary>
		[ScriptableMember]
		public void STATEWRITE(string state) {
			Debug.WriteLine("[STATEWRITE] : " + state);
		}

		/// <summary>
		/// The tilt slider is rounded to an int. At -5 the fixed text "-500" is returned; any other
		/// value returns the integer text followed by _TiltPulseString, e.g. a slider at 10 gives
		/// "10" plus that suffix.
		/// </summary>
		public string ConvertTiltReal() {
			if (Convert.ToInt32(PTZCoorSlider_TILTPOS.Value) == -5) {
				return "-500";
			}

			return Convert.ToInt32(PTZCoorSlider_TILTPOS.Value).ToString() + _TiltPulseString;
		}
	}
}
