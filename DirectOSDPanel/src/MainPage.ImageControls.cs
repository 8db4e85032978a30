/*
 * Drives the image-settings controls of the panel: back-light compensation area edges, brightness,
 * color level, title and PTZ positions, shutter, gain, sharpness, focus and OSD camera ID. Slider
 * ValueChanged handlers mirror the rounded slider value into a label, and the three BLC edge
 * handlers also snap an edge when the area breaks its size rule. The plus and minus buttons step a
 * slider by one, which raises ValueChanged first, and then call script.InvokeSelf; most other
 * handlers end with that same call. Selection handlers enable, disable, show or hide dependent
 * controls before it. Shared state is the per-edge change counters and the _3MegaMode/_2MegaMode
 * flags, which pick the shutter list pair in use.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace DirectOSDPanel
{
    public partial class MainPage : UserControl
    {
        #region "coordinate value changed event"
        /// <summary>
        /// Keeps the bottom edge inside the BLC area rule and refreshes its label. CalMinMaxBLC
        /// supplies the bounds for the bottom edge.
        /// </summary>
        private void blTxt_BLCbottom_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Counts every change, including ones this handler causes itself. Before the third
            // change no correction happens, so the first two values are accepted as they are, even
            // out of range.
            _bottomChangeCount++;
            // Corrects only when BLCAreaRangeCheck reports the area out of range and at least two
            // earlier changes have been counted.
            if (!(BLCAreaRangeCheck()) && _bottomChangeCount > 2)
            {
                int max = 0;
                int min = 0;

                // Both bounds are fetched for the bottom edge, but only one of them is applied
                // below.
                max = CalMinMaxBLC("bottom", "max");
                min = CalMinMaxBLC("bottom", "min");

                // A value strictly above max snaps down to max. Any other out-of-range value snaps
                // to min, even one that lies between min and max. Example: with min 30 and max 70,
                // a value of 75 becomes 70, and a value of 50 becomes 30.
                if ((Convert.ToInt32(blTxt_BLCbottom.Value) - max) > 0)
                {
                    blTxt_BLCbottom.Value = max;
                }
                else
                {
                    // Assigning Value raises ValueChanged again and re-enters this handler with
                    // the counter one higher. That nested call writes the label too, and then this
                    // outer call writes it again.
                    blTxt_BLCbottom.Value = min;
                }
                // Convert.ToInt32 on a double rounds to nearest with ties to even, so a value of
                // 12.5 shows as 12 and 13.5 shows as 14.
                blLabel_BOTTOM.Content = Convert.ToInt32(blTxt_BLCbottom.Value).ToString();
            }
            else
            {
                blLabel_BOTTOM.Content = Convert.ToInt32(blTxt_BLCbottom.Value).ToString();
            }
        }

        private void blTxt_BLCleft_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Pushes the left edge on mouse release, so a drag sends one call rather than one per
            // intermediate value.
            script.InvokeSelf();
        }

        /// <summary>
        /// Same snap rule as the bottom edge, applied to the left edge with its own counter
        /// _leftChangeCount. The first two changes are never corrected.
        /// </summary>
        private void blTxt_BLCleft_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            _leftChangeCount++;
            int min = 0;
            int max = 0;
            if (!(BLCAreaRangeCheck()) && _leftChangeCount > 2)
            {
                max = CalMinMaxBLC("left", "max");
                min = CalMinMaxBLC("left", "min");

                // Above max snaps to max, otherwise to min. Example: with max 40, a value of 45
                // becomes 40, and a value of 35 that fails the area rule becomes min.
                if ((Convert.ToInt32(blTxt_BLCleft.Value) - max) > 0)
                {
                    blTxt_BLCleft.Value = max;
                }
                else
                {
                    blTxt_BLCleft.Value = min;
                }
                blLabel_LEFT.Content = Convert.ToInt32(blTxt_BLCleft.Value).ToString();
            }
            else
            {
                blLabel_LEFT.Content = Convert.ToInt32(blTxt_BLCleft.Value).ToString();
            }
        }

        private void blTxt_BLCright_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            script.InvokeSelf();
        }

        /// <summary>
        /// Same snap rule for the right edge. The counter is bumped after the locals are set, which
        /// has the same effect as in the other edge handlers.
        /// </summary>
        private void blTxt_BLCright_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int min = 0;
            int max = 0;
            _rightChangeCount++;

            // Uses the same shared area check, so a right-edge change can be corrected because of
            // the current top and bottom values.
            if (!(BLCAreaRangeCheck()) && _rightChangeCount > 2)
            {
                max = CalMinMaxBLC("right", "max");
                min = CalMinMaxBLC("right", "min");

                if ((Convert.ToInt32(blTxt_BLCright.Value) - max) > 0)
                {
                    blTxt_BLCright.Value = max;
                }
                else
                {
                    blTxt_BLCright.Value = min;
                }
                blLabel_RIGHT.Content = Convert.ToInt32(blTxt_BLCright.Value).ToString();
            }
            else
            {
                blLabel_RIGHT.Content = Convert.ToInt32(blTxt_BLCright.Value).ToString();
            }
        }

        /// <summary>
        /// Brightness never shows below 1 through this handler. A rounded 0 is lifted to 1, and a
        /// rounded 1 is rewritten as exactly 1.
        /// </summary>
        private void exposureTxt_brightness_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Example: a value of 0.4 rounds to 0, becomes 1, and the re-raised event then labels
            // it "1". Setting 1 when the value is already 1 raises no further event.
            if (Convert.ToInt32(exposureTxt_brightness.Value) == 1 || Convert.ToInt32(exposureTxt_brightness.Value) == 0)
            { exposureTxt_brightness.Value = 1; }
            ExposureLabel_Brightness.Content = Convert.ToInt32(exposureTxt_brightness.Value).ToString();
        }

        /// <summary>
        /// Color level uses the same floor of 1 as brightness. A rounded 0 or 1 is stored as
        /// exactly 1 before the label is set.
        /// </summary>
        private void special_Color_Level_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (Convert.ToInt32(special_Color_Level.Value) == 1 || Convert.ToInt32(special_Color_Level.Value) == 0)
            { special_Color_Level.Value = 1; }
            ColorLevelLabel.Content = Convert.ToInt32(special_Color_Level.Value).ToString();
        }

        private void special_Color_Level_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Sends the color level on mouse release, after ValueChanged has already set the label
            // during the drag.
            script.InvokeSelf();
        }

        private void specialcamtitleXSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Only the label follows the title X slider here; sending happens in the click
            // handlers.
            specialcamtitleXContent.Content = Convert.ToInt32(specialcamtitleXSlider.Value).ToString();
        }

        private void specialcamtitleYSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            specialcamtitleYContent.Content = Convert.ToInt32(specialcamtitleYSlider.Value).ToString();
        }
        #endregion

        #region "mouseLeftbutton event"
        private void exposureTxt_IrisLevel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }
        #endregion

        #region "slider mouseLeftbutton up event(RSPTest can't set value,so we change it)"
        private void BlueGainSilder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Sends the current slider state on mouse release instead of on every ValueChanged
            // during a drag.
            script.InvokeSelf();
        }
        #endregion

        #region "cooridiation click event"
        /// <summary>
        /// Each step button changes Value by 1 first. That raises ValueChanged synchronously, so
        /// the label and any BLC snap are settled before script.InvokeSelf runs. The slider's
        /// Minimum and Maximum bound the step.
        /// </summary>
        private void TOPDecrease_Click(object sender, RoutedEventArgs e)
        {
            this.blTxt_BLCtop.Value--;
            script.InvokeSelf();
        }

        private void BottomDecrease_Click(object sender, RoutedEventArgs e)
        {
            // Lowering the bottom edge can shrink the area below 20, and then the bottom handler
            // may snap the value before the call below.
            this.blTxt_BLCbottom.Value--;
            script.InvokeSelf();
        }

        private void LeftDecrease_Click(object sender, RoutedEventArgs e)
        {
            this.blTxt_BLCleft.Value--;
            script.InvokeSelf();
        }

        private void RightDecrease_Click(object sender, RoutedEventArgs e)
        {
            this.blTxt_BLCright.Value--;
            script.InvokeSelf();
        }

        private void TOPIncrease_Click(object sender, RoutedEventArgs e)
        {
            this.blTxt_BLCtop.Value++;
            script.InvokeSelf();
        }

        private void BottomIncrease_Click(object sender, RoutedEventArgs e)
        {
            this.blTxt_BLCbottom.Value++;
            script.InvokeSelf();
        }

        private void LeftIncrease_Click(object sender, RoutedEventArgs e)
        {
            this.blTxt_BLCleft.Value++;
            script.InvokeSelf();
        }

        private void RightIncrease_Click(object sender, RoutedEventArgs e)
        {
            this.blTxt_BLCright.Value++;
            script.InvokeSelf();
        }
        #endregion

        #region "special click event"
        private void BrightnessDecrease_Click(object sender, RoutedEventArgs e)
        {
            // At 0 or 1 the value is pinned to 1 instead of decremented, matching the floor kept
            // by the brightness ValueChanged handler. Example: 5 steps down to 4, while 1 stays 1.
            if (Convert.ToInt32(exposureTxt_brightness.Value) == 1
                || Convert.ToInt32(exposureTxt_brightness.Value) == 0)
            { exposureTxt_brightness.Value = 1; }
            else this.exposureTxt_brightness.Value--;

            script.InvokeSelf();
        }

        private void BrightnessIncrease_Click(object sender, RoutedEventArgs e)
        {
            // No upper check here; only the slider's Maximum limits the increase.
            this.exposureTxt_brightness.Value++;
            script.InvokeSelf();
        }

        private void ColorLevelDecrease_Click(object sender, RoutedEventArgs e)
        {
            // Same floor of 1 as brightness: the value is decremented only when it rounds to 2 or
            // more.
            if (Convert.ToInt32(special_Color_Level.Value) == 1
                || Convert.ToInt32(special_Color_Level.Value) == 0)
            { special_Color_Level.Value = 1; }
            else
                this.special_Color_Level.Value--;

            script.InvokeSelf();

        }

        private void ColorLevelIncrease_Click(object sender, RoutedEventArgs e)
        {
            this.special_Color_Level.Value++;
            script.InvokeSelf();
        }

        private void specialcamtitleXDecrease_Click(object sender, RoutedEventArgs e)
        {
            // The title X step relies on the slider's range for limits, and the label updates
            // through ValueChanged.
            this.specialcamtitleXSlider.Value--;
            script.InvokeSelf();
        }

        private void specialcamtitleXIncrease_Click(object sender, RoutedEventArgs e)
        {
            this.specialcamtitleXSlider.Value++;
            script.InvokeSelf();
        }

        private void specialcamtitleYDecrease_Click(object sender, RoutedEventArgs e)
        {
            this.specialcamtitleYSlider.Value--;
            script.InvokeSelf();
        }

        private void specialcamtitleYIncrease_Click(object sender, RoutedEventArgs e)
        {
            this.specialcamtitleYSlider.Value++;
            script.InvokeSelf();
        }




        #endregion

        #region "combo box selectionChanged event"
        private void ssdrCombo_OnOff_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Combo changes with no dependent controls go straight to script.InvokeSelf.
            script.InvokeSelf();
        }

        private void ssdrCombo_level_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            script.InvokeSelf();
        }
        private void ssdrCombo_Drange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            script.InvokeSelf();
        }

        private void blTbl_BLClevel_Mode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            script.InvokeSelf();
        }

        private void HLCCombo_MaskTone_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            script.InvokeSelf();
        }

        private void HLCComboLevel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            script.InvokeSelf();
        }

        private void exposureCombo_shutter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            script.InvokeSelf();
        }
        private void exposureCombo_shutter_indoor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            script.InvokeSelf();
        }

        private void exposureCombo_agcval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            script.InvokeSelf();
        }

        /// <summary>
        /// Switches between the outdoor and indoor shutter lists of the active resolution mode and
        /// carries the selected index across. If neither mode flag is set, only the final call
        /// runs. If both flags are set, the 3M branch wins because it is tested first.
        /// </summary>
        private void exposureCombo_indoor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 shows the indoor list, and any other index shows the outdoor list.
            if (exposureCombo_indoor.SelectedIndex == 0)
            {
                if (_3MegaMode == true)
                {

                    exposureCombo_shutter_3MMode.Visibility = Visibility.Collapsed;
                    exposureCombo_shutter_3MMode_indoor.Visibility = Visibility.Visible;

                    exposureCombo_shutter.Visibility = Visibility.Collapsed;
                    exposureCombo_shutter_indoor.Visibility = Visibility.Collapsed;

                    // Index 21 is the highest index copied into the 3M indoor list. Example:
                    // outdoor index 25 becomes indoor index 21, while index 10 is copied as 10.
                    if (exposureCombo_shutter_3MMode.SelectedIndex > 21)
                    {
                        exposureCombo_shutter_3MMode_indoor.SelectedIndex = 21;
                    }
                    else
                    {
                        exposureCombo_shutter_3MMode_indoor.SelectedIndex = exposureCombo_shutter_3MMode.SelectedIndex;
                    }
                }
                else if (_2MegaMode == true)
                {
                    exposureCombo_shutter_3MMode.Visibility = Visibility.Collapsed;
                    exposureCombo_shutter_3MMode_indoor.Visibility = Visibility.Collapsed;
                    exposureCombo_shutter.Visibility = Visibility.Collapsed;
                    exposureCombo_shutter_indoor.Visibility = Visibility.Visible;

                    // The 2M indoor list is capped at index 19. Example: outdoor index 22 becomes
                    // 19.
                    if (exposureCombo_shutter.SelectedIndex > 19)
                    {
                        exposureCombo_shutter_indoor.SelectedIndex = 19;
                    }
                    else
                    {
                        exposureCombo_shutter_indoor.SelectedIndex = exposureCombo_shutter.SelectedIndex;
                    }

                }
            }//indoor value : Out Door Mode
            else
            {
                if (_3MegaMode == true)
                {

                    exposureCombo_shutter_3MMode.Visibility = Visibility.Visible;
                    exposureCombo_shutter_3MMode_indoor.Visibility = Visibility.Collapsed;

                    exposureCombo_shutter.Visibility = Visibility.Collapsed;
                    exposureCombo_shutter_indoor.Visibility = Visibility.Collapsed;

                    // Going back to the outdoor list copies the indoor index unchanged, so the
                    // capped value stays capped. Example: an earlier 25 that became 21 returns as
                    // 21.
                    exposureCombo_shutter_3MMode.SelectedIndex = exposureCombo_shutter_3MMode_indoor.SelectedIndex;
                }
                else if (_2MegaMode == true)
                {

                    exposureCombo_shutter.Visibility = Visibility.Visible;
                    exposureCombo_shutter_indoor.Visibility = Visibility.Collapsed;

                    exposureCombo_shutter_3MMode.Visibility = Visibility.Collapsed;
                    exposureCombo_shutter_3MMode_indoor.Visibility = Visibility.Collapsed;
                    // Same copy-back for 2M mode, with the outdoor list made visible first.
                    exposureCombo_shutter.SelectedIndex = exposureCombo_shutter_indoor.SelectedIndex;
                }

            }
            // Runs after the visibility and index updates, so it sees the list switch already
            // complete.
            script.InvokeSelf();
        }

        private void exposureSSNR3_Level_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            script.InvokeSelf();
        }
        /// <summary>
        /// Both sens-up controls are locked when shutter mode index is 1 or 2, or when AGC mode
        /// index is 0 or 4. Otherwise the on/off combo is enabled, and the limit combo follows it.
        /// </summary>
        private void exposureCombo_sensuponoff_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (exposureComboshutter_Mode.SelectedIndex == 1 ||
                exposureComboshutter_Mode.SelectedIndex == 2 ||
                exposureComboAGC_Mode.SelectedIndex == 0 ||
                exposureComboAGC_Mode.SelectedIndex == 4)
            {
                exposureCombo_sensuponoff.IsEnabled = false;
                exposureCombo_sensuplimit.IsEnabled = false;
            }
            else
            {
                exposureCombo_sensuponoff.IsEnabled = true;
                // Reads this combo's own new selection: only index 1 enables the limit. Example:
                // index 0 leaves the limit disabled.
                if(exposureCombo_sensuponoff.SelectedIndex == 1)
                    exposureCombo_sensuplimit.IsEnabled = true;
                else
                    exposureCombo_sensuplimit.IsEnabled = false;
            }

            script.InvokeSelf();
        }

        private void exposureCombo_sensuplimit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            script.InvokeSelf();
        }


        private void specialCombo_dwell_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            script.InvokeSelf();
        }

        private void specialCombo_duration_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            script.InvokeSelf();
        }

        private void SpecialCombo_SharpnessMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Sharpness mode index 0 disables the level combo, and any other index enables it.
            if (SpecialCombo_SharpnessMode.SelectedIndex == 0)
            {
                specialCombo_Sharpness_Level.IsEnabled = false;
            }
            else
            {
                specialCombo_Sharpness_Level.IsEnabled = true;
            }
            script.InvokeSelf();
        }

        /// <summary>
        /// Despite the name, this handler acts on the DIS combo. Index 1 there forces digital zoom
        /// back to its first entry and locks it; any other index unlocks digital zoom.
        /// </summary>
        private void specialCombo_Sharpness_Level_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SpecialCombo_DIS.SelectedIndex == 1)
            {
                Focus_Digital_Zoom_Combo.SelectedIndex = 0;
                Focus_Digital_Zoom_Combo.IsEnabled = false;
            }
            else
            {
                Focus_Digital_Zoom_Combo.IsEnabled = true;
            }
            script.InvokeSelf();
        }

        private void specialCombo_Sharpness_Gamma_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            script.InvokeSelf();
        }

        private void Focus_Digital_Zoom_Limit_Combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void Focus_Digital_Zoom_Combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Digital zoom index 0 disables the zoom limit combo, and any other selection enables
            // it.
            if (Focus_Digital_Zoom_Combo.SelectedIndex == 0)
            {
                Focus_Digital_Zoom_Limit_Combo.IsEnabled = false;
            }
            else
            {
                Focus_Digital_Zoom_Limit_Combo.IsEnabled = true;
            }
            script.InvokeSelf();
        }

        /// <summary>
        /// Reads Focus_Zoom_POS_Init_Combo, not the sender, and only toggles ManZoomInit_Area
        /// visibility. It makes no script.InvokeSelf call.
        /// </summary>
        private void Focus_Digital_Zoom_POS_Init_Combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Focus_Zoom_POS_Init_Combo.SelectedIndex == 0)
            {
                ManZoomInit_Area.Visibility = Visibility.Collapsed;
            }
            else
            {
                ManZoomInit_Area.Visibility = Visibility.Visible;
            }
        }

        private void Focus_Zoom_POS_Init_Combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only index 2 enables the manual zoom init combo; indexes 0, 1 and any others disable
            // it.
            if (Focus_Zoom_POS_Init_Combo.SelectedIndex == 2)
            {
                Focus_Zoom_Man_Zoom_Init_Combo.IsEnabled = true;

            }
            else
            {
                Focus_Zoom_Man_Zoom_Init_Combo.IsEnabled = false;
            }
            script.InvokeSelf();
        }
        #endregion

        #region "silder KeyDown event"
        private void RedGainSilder_KeyDown(object sender, KeyEventArgs e)
        {
        }
        #endregion

        #region "slider IsEnabledChanged event"
        private void RedGainSilder_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        private void Focus_Digital_POS_Init_Combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reads Focus_Init_Lens_Combo. Index 1 enables the lens init combo, and any other
            // index disables it.
            if (Focus_Init_Lens_Combo.SelectedIndex == 1)
            {
                Focus_Lens_Init_Combo.IsEnabled = true;
            }
            else
            {
                Focus_Lens_Init_Combo.IsEnabled = false;
            }
            script.InvokeSelf();
        }
        #endregion

        #region "coordinate about function"
        /// <summary>
        /// True only when both BLC spans are between 20 and 60 inclusive, using rounded slider
        /// values. The edge handlers use a false result to decide on snapping.
        /// </summary>
        private Boolean BLCAreaRangeCheck()
        {
            // Height is bottom minus top and width is right minus left. Example: top 10 and bottom
            // 40 give 30, which passes; left 5 and right 90 give 85, so the result is false.
            if ((Convert.ToInt32(blTxt_BLCbottom.Value) - Convert.ToInt32(blTxt_BLCtop.Value)) >= 20
                && (Convert.ToInt32(blTxt_BLCbottom.Value) - Convert.ToInt32(blTxt_BLCtop.Value)) <= 60
                && (Convert.ToInt32(blTxt_BLCright.Value) - Convert.ToInt32(blTxt_BLCleft.Value)) >= 20
                && (Convert.ToInt32(blTxt_BLCright.Value) - Convert.ToInt32(blTxt_BLCleft.Value)) <= 60)
                return true;
            else return false;
        }
        #endregion

        private void OSDinput_title_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void OSDcamtitleXSlider_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Sends on mouse release, matching the other slider release handlers.
            script.InvokeSelf();
        }
        private void OSDCombo_PTZMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        #region "OSD Cam ID Slider Decrease"
        private void OSDcamIDSliderDecrease_Click(object sender, RoutedEventArgs e)
        {
            // Changing the slider raises its ValueChanged first, so the label is current when
            // script.InvokeSelf runs.
            this.OSDcamIDSlider.Value--;
            script.InvokeSelf();
        }

        private void OSDcamIDSliderIncrease_Click(object sender, RoutedEventArgs e)
        {
            this.OSDcamIDSlider.Value++;
            script.InvokeSelf();
        }

        private void OSDcamIDSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Shows the camera ID rounded to a whole number; the sending happens in the click and
            // release handlers.
            OSDcamIDSliderContent.Content = Convert.ToInt32(OSDcamIDSlider.Value).ToString();
        }
        #endregion

        #region "PTZ Pos Slider X Decrease"
        private void PTZPossliderXDecrease_Click(object sender, RoutedEventArgs e)
        {
            // PTZ X step: ValueChanged updates PTZLabelPosX before the call, and the slider range
            // limits the step.
            this.PTZPossliderX.Value--;
            script.InvokeSelf();
        }

        private void PTZPossliderXIncrease_Click(object sender, RoutedEventArgs e)
        {
            this.PTZPossliderX.Value++;
            script.InvokeSelf();
        }
        #endregion

        #region "PTZ Pos Slider Y Decrease"
        private void PTZPossliderYDecrease_Click(object sender, RoutedEventArgs e)
        {
            // PTZ Y step: same order as X, with the label updated before the call.
            this.PTZPossliderY.Value--;
            script.InvokeSelf();
        }

        private void PTZPossliderYIncrease_Click(object sender, RoutedEventArgs e)
        {
            this.PTZPossliderY.Value++;
            script.InvokeSelf();
        }
        #endregion

        private void PTZPossliderX_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Labels only; dragging the PTZ sliders sends nothing until the mouse-up handlers run.
            PTZLabelPosX.Content = Convert.ToInt32(PTZPossliderX.Value).ToString();
        }

        private void PTZPossliderY_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            PTZLabelPosY.Content = Convert.ToInt32(PTZPossliderY.Value).ToString();
        }

        private void PTZPossliderX_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Sends the PTZ position once the drag ends.
            script.InvokeSelf();
        }

        private void PTZPossliderY_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            script.InvokeSelf();
        }

        private void OSDCombo_CameraID_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 disables the camera ID slider together with its two step buttons, so none of
            // them can change the ID. Any other index enables all three.
            if (OSDCombo_CameraID.SelectedIndex == 0)
            {
                OSDcamIDSlider.IsEnabled = false;
                OSDcamIDSliderDecrease.IsEnabled = false;
                OSDcamIDSliderIncrease.IsEnabled = false;
            }
            else
            {
                OSDcamIDSlider.IsEnabled = true;
                OSDcamIDSliderDecrease.IsEnabled = true;
                OSDcamIDSliderIncrease.IsEnabled = true;
            }
            script.InvokeSelf();
        }
        private void OSDCombo_CamTitle_Color_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Title color changes need no dependent updates before the call.
            script.InvokeSelf();
        }

    }
}
