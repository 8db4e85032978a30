/*
 * Dialog for the events of the whole area: appearing, disappearing and scene change, plus an
 * enabled flag. The constructor fills the controls from its four arguments. It then shows a
 * control set chosen by the model init parameter: a combined appearing/disappearing check box for
 * 5200; count boxes, without the radios and the scene change box, for 3371; and separate appearing
 * and disappearing radios otherwise. The Checked and Unchecked handlers keep the public flags in
 * step with the controls and disable OK when appearing, disappearing and scene change are all off.
 * The caller reads the flags after the dialog closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Security.Cryptography;
using WebViewer.Resources;
using System.Windows.Interop;
using System.Diagnostics;
using System.Net.Sockets;

namespace WebViewer
{
    public partial class EntireAreaWindow : ChildWindow
    {
        public bool _appearing = false;
        public bool _disappearing = false;
        public bool _scenechange = false;
        public bool _isEnabled = false;

        public EntireAreaWindow(bool appearing, bool disappearing, bool scenechange, bool enabled)
        {
            InitializeComponent();

            // MOUSE RIGHT BUTTON DOWN
            this.MouseRightButtonDown += new MouseButtonEventHandler
                ((s, e) => { e.Handled = true; });

            // WINDOW TITLE
            this.Title = Strings.ENTAREAWIN_TITLE;

            OKButton.Content = Strings.BTNTXT_OK;
            CancelButton.Content = Strings.BTNTXT_CANCEL;
            DelButton.Content = Strings.BTNTXT_DELETE;
            Radio_appearing.Content = Strings.ENTAREAWIN_APPEARING;
            Radio_disappearing.Content = Strings.ENTAREAWIN_DISAPPEARING;
            Chkbox_scenechange.Content = Strings.ENTAREAWIN_SCENECHANGE;
            // The combined box carries the labels of both events, but its handlers set only
            // _appearing.
            Chkbox_AppearDisappear.Content = Strings.ENTAREAWIN_APPEARING + " / " + Strings.ENTAREAWIN_DISAPPEARING;

            if (appearing)
                Radio_appearing.IsChecked = true;
            else
                Radio_appearing.IsChecked = false;

            // The combined box mirrors the appearing argument, since on 5200 models it stands in
            // for both radios.
            if (appearing)
                Chkbox_AppearDisappear.IsChecked = true;
            else
                Chkbox_AppearDisappear.IsChecked = false;

            if (disappearing)
                Radio_disappearing.IsChecked = true;
            else
                Radio_disappearing.IsChecked = false;

            if (scenechange)
                Chkbox_scenechange.IsChecked = true;
            else
                Chkbox_scenechange.IsChecked = false;

            // Setting IsChecked above has already run the handlers. These lines overwrite the
            // flags with the arguments, so the starting state is exactly what was passed in.
            _appearing = appearing;
            _disappearing = disappearing;
            _scenechange = scenechange;
            _isEnabled = enabled;

            // With all three event arguments false, OK starts disabled. Otherwise it is left as
            // declared.
            if (!_scenechange && !_appearing && !_disappearing)
                OKButton.IsEnabled = false;


            // The model init parameter must be present. 5200 is tested before 3371, so a model
            // name containing both gets the 5200 layout.
            if (App.Current.Host.InitParams["model"].Contains("5200"))
            {
                Chkbox_AppearDisappear.Visibility = System.Windows.Visibility.Visible;
                Radio_appearing.Visibility = System.Windows.Visibility.Collapsed;
                Radio_disappearing.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (App.Current.Host.InitParams["model"].Contains("3371"))
            {
                Debug.WriteLine("Entire Area Model Name : " + App.Current.Host.InitParams["model"]);

                Radio_appearing.Visibility = System.Windows.Visibility.Collapsed;
                Radio_disappearing.Visibility = System.Windows.Visibility.Collapsed;
                Chkbox_scenechange.Visibility = System.Windows.Visibility.Collapsed;
                Chkbox_count.Visibility = System.Windows.Visibility.Visible;
                Chkbox_countVisible.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                Chkbox_AppearDisappear.Visibility = System.Windows.Visibility.Collapsed;
                Radio_appearing.Visibility = System.Windows.Visibility.Visible;
                Radio_disappearing.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// OK and Delete both set _isEnabled and close with true, while Cancel leaves it at the
        /// constructor value and closes with false.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            _isEnabled = true;
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void scenechange_Checked(object sender, RoutedEventArgs e)
        {
            _scenechange = true;
            OKButton.IsEnabled = true;
        }

        private void scenechange_Unchecked(object sender, RoutedEventArgs e)
        {
            _scenechange = false;
            // OK is disabled only when none of the three events is set. _isEnabled plays no part
            // in this check.
            if (!_scenechange && !_appearing && !_disappearing)
                OKButton.IsEnabled = false;
        }

        private void appearing_Checked(object sender, RoutedEventArgs e)
        {
            _appearing = true;
            OKButton.IsEnabled = true;
        }

        private void appearing_Unchecked(object sender, RoutedEventArgs e)
        {
            _appearing = false;
            if (!_scenechange && !_appearing && !_disappearing)
                OKButton.IsEnabled = false;
        }

        private void disappearing_Checked(object sender, RoutedEventArgs e)
        {
            _disappearing = true;
            OKButton.IsEnabled = true;
        }

        private void disappearing_Unchecked(object sender, RoutedEventArgs e)
        {
            _disappearing = false;
            if (!_scenechange && !_appearing && !_disappearing)
                OKButton.IsEnabled = false;
        }

        private void DelButton_Click(object sender, RoutedEventArgs e)
        {
            // Delete returns true like OK, but with _isEnabled false, and it leaves the three
            // event flags as they were.
            _isEnabled = false;
            this.DialogResult = true;
        }

        /// <summary>
        /// On 5200 models the radios are collapsed, so _disappearing keeps its constructor value
        /// and only _appearing follows this box.
        /// </summary>
        private void Chkbox_AppearDisappear_Checked(object sender, RoutedEventArgs e)
        {
            _appearing = true;
            OKButton.IsEnabled = true;
        }

        private void Chkbox_AppearDisappear_Unchecked(object sender, RoutedEventArgs e)
        {
            _appearing = false;
            if (!_scenechange && !_appearing && !_disappearing)
                OKButton.IsEnabled = false;
        }

        private void Chkbox_count_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void Chkbox_count_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        private void Chkbox_countVisible_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void Chkbox_countVisible_Unchecked(object sender, RoutedEventArgs e)
        {

        }

    }  //_CLASS
}
