/*
 * Shows the about window with the executing assembly's version number and opens its hyperlinks
 * through the operating system.
 */
using System;
using System.Diagnostics;
using MahApps.Metro.Controls;
using Shoozla.DataModel;
using Shoozla.DataModel.Helper;
using System.Windows.Threading;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.ServiceModel;

namespace Shoozla.View
{
    /// <summary>
    /// Interaktionslogik für AboutView
    /// </summary>
    public partial class AboutView : MetroWindow
    {
        /// <summary>
        /// Chains to the parameterless constructor, so the component and the version text are set
        /// up before Owner is assigned.
        /// </summary>
        public AboutView(Window owner) : this()
        {
            this.Owner = owner;

        }

        public AboutView()
        {
            this.InitializeComponent();
            this.versionTB.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        private void HandleRequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            string navigateUri = ((System.Windows.Documents.Hyperlink)sender).NavigateUri.ToString();
            // Passing the link text to Process.Start lets the shell open it in the default
            // handler; marking the event handled stops the Hyperlink from navigating on its own.
            Process.Start(new ProcessStartInfo(navigateUri));
            e.Handled = true;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }

}
