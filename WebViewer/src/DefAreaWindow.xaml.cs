/*
 * Dialog for choosing which events an area raises: entering, exiting and appearing, each a check
 * box. The three public flags follow the boxes through their Checked and Unchecked handlers, and
 * the caller reads them after the dialog closes. OK stays disabled while no flag is set. When the
 * model init parameter contains 3371, every handler also runs Dependencyin3371, which keeps
 * appearing exclusive of entering and exiting. Delete closes with a true result and all flags
 * cleared, and _isDel tells it apart from OK.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WebViewer.Resources;
using System.Windows.Interop;

namespace WebViewer
{
    public partial class DefAreaWindow : ChildWindow
    {
        /// <summary>
        /// These fields are public so the caller can read the choice once DialogResult is set. Only
        /// Delete sets _isDel.
        /// </summary>
        public bool _entering = false;
        public bool _exiting = false;
        public bool _appearing = false;
        public bool _isDel = false;
        public DefAreaWindow(bool entering, bool exiting, bool appearing)
        {

            InitializeComponent();

            // MOUSE RIGHT BUTTON DOWN
            this.MouseRightButtonDown += new MouseButtonEventHandler
                ((s, e) => { e.Handled = true; });

            // WINDOW TITLE
            this.Title = Strings.DEFAREAWIN_TITLE;

            OKButton.Content = Strings.BTNTXT_OK;
            CancelButton.Content = Strings.BTNTXT_CANCEL;
            DelButton.Content = Strings.BTNTXT_DELETE;
            Chkbox_entering.Content = Strings.DEFAREAWIN_ENTERING;
            Chkbox_exiting.Content = Strings.DEFAREAWIN_EXITING;
            Chkbox_appearing.Content = Strings.DEFAREAWIN_APPEARING;

            // Setting IsChecked raises the handlers, and on a 3371 model they can change the other
            // boxes. The fields are assigned from the boxes afterwards.
            if (entering)
                Chkbox_entering.IsChecked = true;
            else
                Chkbox_entering.IsChecked = false;

            if (exiting)
                Chkbox_exiting.IsChecked = true;
            else
                Chkbox_exiting.IsChecked = false;
            
            if (appearing)
                Chkbox_appearing.IsChecked = true;
            else
                Chkbox_appearing.IsChecked = false;

            // Reading the flags back from the boxes picks up changes made by Dependencyin3371. For
            // example, on a 3371 model with entering and appearing both passed true, checking
            // appearing makes the rule clear it again, so _appearing ends false.
            _entering = (Chkbox_entering.IsChecked == true);
            _exiting = (Chkbox_exiting.IsChecked == true);
            _appearing = (Chkbox_appearing.IsChecked == true);

            if (!_entering && !_exiting && !_appearing)
                OKButton.IsEnabled = false;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void entering_Checked(object sender, RoutedEventArgs e)
        {
            _entering = true;
            OKButton.IsEnabled = true;

            // The model init parameter must be present, because every handler here reads it
            // through the dictionary indexer.
            if (App.Current.Host.InitParams["model"].Contains("3371"))
            {
                Dependencyin3371();
            }
        }


        private void exiting_Checked(object sender, RoutedEventArgs e)
        {
            _exiting = true;
            OKButton.IsEnabled = true;

            if (App.Current.Host.InitParams["model"].Contains("3371"))
            {
                Dependencyin3371();
            }
        }

        private void appearing_Checked(object sender, RoutedEventArgs e)
        {
            _appearing = true;
            OKButton.IsEnabled = true;

            if (App.Current.Host.InitParams["model"].Contains("3371"))
            {
                Dependencyin3371();
            }
        }

        private void entering_Unchecked(object sender, RoutedEventArgs e)
        {
            _entering = false;
            // The flag is cleared first so the check sees the new state, and OK is disabled only
            // when all three flags are off.
            if (!_entering && !_exiting && !_appearing)
                OKButton.IsEnabled = false;

            if (App.Current.Host.InitParams["model"].Contains("3371"))
            {
                Dependencyin3371();
            }
        }


        private void exiting_Unchecked(object sender, RoutedEventArgs e)
        {
            _exiting = false;
            if (!_entering && !_exiting && !_appearing)
                OKButton.IsEnabled = false;

            if (App.Current.Host.InitParams["model"].Contains("3371"))
            {
                Dependencyin3371();
            }
        }

        private void appearing_Unchecked(object sender, RoutedEventArgs e)
        {
            _appearing = false;
            if (!_entering && !_exiting && !_appearing)
                OKButton.IsEnabled = false;

            if (App.Current.Host.InitParams["model"].Contains("3371"))
            {
                Dependencyin3371();
            }
        }

        /// <summary>
        /// Delete closes like OK with every event cleared, which the page takes as removing the area.
        /// </summary>
        private void DelButton_Click(object sender, RoutedEventArgs e)
        {
            _isDel = true;
            _entering = _exiting = _appearing = false;
            this.DialogResult = true;
        }
        /// <summary>
        /// Runs after every box change on a 3371 model. The first block is tested first, so if all
        /// three boxes are ticked, entering or exiting wins and appearing is cleared and disabled.
        /// The second block then finds appearing off and re-enables the other two. Changing
        /// IsChecked here raises the handlers again, and they re-run this method until the boxes
        /// settle.
        /// </summary>
        private void Dependencyin3371()
        {
            if (Chkbox_entering.IsChecked == true || Chkbox_exiting.IsChecked == true)
            {
                Chkbox_appearing.IsChecked = false;
                Chkbox_appearing.IsEnabled = false;
            }
            else
                Chkbox_appearing.IsEnabled = true;

            // This is reached with appearing still ticked only when neither entering nor exiting
            // is ticked, so those two are cleared and locked.
            if (Chkbox_appearing.IsChecked == true)
            {
                Chkbox_entering.IsChecked = false;
                Chkbox_exiting.IsChecked = false;
                Chkbox_entering.IsEnabled = false;
                Chkbox_exiting.IsEnabled = false;
            }
            else
            {
                Chkbox_entering.IsEnabled = true;
                Chkbox_exiting.IsEnabled = true;
            }
        }
    }  //_CLASS
}
