/*
 * A control whose code only loads its XAML layout.
 */
using System.Windows.Controls;

namespace DeviceManager.View
{
    public partial class ViewHideWindow : UserControl
    {
        public ViewHideWindow()
        {
            InitializeComponent();
        }
    }
}
