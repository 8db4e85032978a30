/*
 * Dialog for choosing the direction setting of a virtual line: right, left or both, shown as three
 * radio buttons. Each radio's Checked handler sets the pair of public flags _rt and _lt, which the
 * caller reads after the dialog closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Security.Cryptography;
using WebViewer.Resources;
using System.Windows.Interop;
using System.Net.Sockets;

namespace WebViewer
{
    public partial class VirtualLineWindow : ChildWindow
    {
        public bool _rt = false;
        public bool _lt = false;
        public bool _isDel = false;
		
        public VirtualLineWindow(bool rt, bool lt)
        {
            InitializeComponent();
            // MOUSE RIGHT BUTTON DOWN
            this.MouseRightButtonDown += new MouseButtonEventHandler
                ((s, e) => { e.Handled = true; });

            // WINDOW TITLE
            this.Title = Strings.VLINEWIN_TITLE;
            OKButton.Content = Strings.BTNTXT_OK;
            CancelButton.Content = Strings.BTNTXT_CANCEL;
            DeleteBtn.Content = Strings.BTNTXT_DELETE;
            Radio_rt.Content = Strings.VLINE_RIGHT;
            Radio_lt.Content = Strings.VLINE_LEFT;
            Radio_both.Content = Strings.VLINE_BOTH;

            // When both arguments are false, no radio is checked and OK is not enabled here.
            if (rt && !lt)
                Radio_rt.IsChecked = true;
            else if (lt && !rt)
                Radio_lt.IsChecked = true;
            else if (rt && lt)
                Radio_both.IsChecked = true;

            // These assignments repeat what the radio's handler already set, and they keep both
            // flags false when no radio was checked.
            _rt = rt;
            _lt = lt;

            if (rt || lt)
                OKButton.IsEnabled = true;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        
        /// <summary>
        /// Each handler sets both flags together, so the pair always matches the checked radio:
        /// right gives (true, false), left gives (false, true), and both gives (true, true).
        /// </summary>
        private void rt_Checked(object sender, RoutedEventArgs e)
        {
            OKButton.IsEnabled = true;
            _rt = true;
            _lt = false;
        }

        private void lt_Checked(object sender, RoutedEventArgs e)
        {
            OKButton.IsEnabled = true;
            _rt = false;
            _lt = true;
        }

        private void both_Checked(object sender, RoutedEventArgs e)
        {
            OKButton.IsEnabled = true;
            _rt = true;
            _lt = true;
        }

        /// <summary>
        /// Delete closes like OK with no direction, which the page takes as removing the line.
        /// </summary>
        private void DeleteBtn_Click(object sender, RoutedEventArgs e)
        {
            _isDel = true;
            _rt = _lt = false;
            this.DialogResult = true;
        }

    }  //_CLASS
}
