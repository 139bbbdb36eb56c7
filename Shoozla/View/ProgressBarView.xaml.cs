/*
 * Shows a modal progress window driven by a ProgressBarViewModel. A thread-pool timer fires every
 * 300 ms and marshals onto the window's dispatcher to copy the model's Current and Description
 * into the controls. The model's RequestClose closes the window, and closing disposes the timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using Shoozla.ViewModel;

namespace Shoozla.View
{
    /// <summary>
    /// ProgressBarView.xaml 的交互逻辑
    /// </summary>
    public partial class ProgressBarView : MetroWindow
    {
        ProgressBarViewModel viewModel;
        System.Threading.Timer updateTimer;

        public ProgressBarView()
        {
            InitializeComponent();

            viewModel = new ProgressBarViewModel(this, App.MainView);
            DataContext = viewModel;

            viewModel.RequestClose += (s, e) => { Close(); };
            Closed += (s, e) => { updateTimer.Dispose(); };

            updateTimer = new System.Threading.Timer(updateUIMethod, null, 0, 300);
        }

        private void updateUIMethod(object o)
        {
            // Timer callbacks run on pool threads, so the update is queued on the dispatcher
            // unless the callback is already on the UI thread.
            if (this.Dispatcher.CheckAccess())
            {
                updateMethod();
            }
            else
                this.Dispatcher.BeginInvoke((System.Action)(updateMethod));
        }

        /// <summary>
        /// Each control is written only when its value changed, which avoids redundant UI updates
        /// on every tick.
        /// </summary>
        private void updateMethod()
        {
            if (mainPB.Value != viewModel.Current)
            {
                mainPB.Value = viewModel.Current;
            }

            if (currentTB.Text != viewModel.Current.ToString())
            {
                currentTB.Text = viewModel.Current.ToString();
            }

            if (descriptionTB.Text != viewModel.Description)
            {
                descriptionTB.Text = viewModel.Description;
            }
        }
    }
}
