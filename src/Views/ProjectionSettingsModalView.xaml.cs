/*
 * Closes the settings modal when its backdrop itself is clicked, by setting IsSettingsModalOpen to
 * false on a ProjectionService data context.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LordeVio.Services;

namespace LordeVio.Views
{
    public partial class ProjectionSettingsModalView : System.Windows.Controls.UserControl
    {
        public ProjectionSettingsModalView()
        {
            InitializeComponent();
        }

        private void Backdrop_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Presses that start on a child element reach here with a different OriginalSource and
            // leave the modal open.
            if (e.OriginalSource != sender)
            {
                return;
            }

            if (DataContext is LordeVio.Services.ProjectionService s)
            {
                s.IsSettingsModalOpen = false;
            }
        }

        private void Card_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
    }
}
