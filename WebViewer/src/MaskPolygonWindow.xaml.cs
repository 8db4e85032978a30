using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WebViewer.Resources;

namespace WebViewer
{
    /// <summary>
    /// Asks for the name and colour of a mask area. The area's index is in the title.
    /// </summary>
    public partial class MaskPolygonWindow : ChildWindow
    {
        public MaskPolygonWindow(bool isModifying, int id)
        {
            InitializeComponent();

            // MOUSE RIGHT BUTTON DOWN
            this.MouseRightButtonDown += new MouseButtonEventHandler
                ((s, e) => { e.Handled = true; });

            // WINDOW TITLE
            this.Title = (isModifying ? Strings.MASKWIN_TITLE : Strings.MASKWIN_NEWTITLE) + " " + id;
            OKButton.Content = Strings.BTNTXT_OK;
            CancelButton.Content = Strings.BTNTXT_CANCEL;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
