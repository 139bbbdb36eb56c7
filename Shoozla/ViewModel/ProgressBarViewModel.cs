/*
 * Backs the progress window that runs a list of IProgressOperation items: AddWork subscribes to
 * each operation's events, adds its Maximum to the bar and starts it. Progress events are
 * marshalled onto the UI thread and overwrite Description, Maximum and Current. Completion
 * unsubscribes the handlers, then on the UI thread removes the operation and closes the window
 * once the list is empty. Cancel asks for confirmation and stops all work through AppModel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using Shoozla.DataModel;

namespace Shoozla.ViewModel
{
    class ProgressBarViewModel  : ViewModelBase
    {
        private List<IProgressOperation> _workQueue;

        public string Description { get; set;}
		public double Maximum { get;set;}
		public double Minimum { get;set;}
		public double Current { get;set;}
		public bool ShowBar { get; set; }


        public ProgressBarViewModel(Window view, Window owner)
            : base(view, owner)
        {
			Maximum = 100;
			Minimum = 0;
			Current = 0;
			ShowBar = false;

			this._workQueue = new List<IProgressOperation>();
        }

        RelayCommand _CmdCancel;
        public RelayCommand CmdCancel
        {
            get
            {
                if (_CmdCancel == null)
                {
                    _CmdCancel = new RelayCommand(param => { DoCmdCancel(); }, c =>
                    {
                        if (AppModel.IsAppWorking == true)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    });
                }

                return _CmdCancel;
            }
        }

        private void DoCmdCancel()
        {
            // only show the dialog when the user initiated the cancel
            if (AppModel.IsAppWorking == true)
            {
                // Only an OK answer stops the work and closes the window; any other answer lets
                // the operations continue.
                MessageBoxResult result = MetroMessageBox.MetroShow(string.Empty, "Do you really want to stop the operation?", true, App.MainView, MessageIcon.Information, true);
                if (result == MessageBoxResult.OK)
                {
                    AppModel.StopAllWork();
                    OnRequestClose();
                }
            }
        }


        public void AddWork(List<IProgressOperation> operations)
        {
            // The passed list itself becomes the work queue, and the completion handler removes
            // finished operations from it.
            this._workQueue = operations;
            foreach (var newProgressOperation in _workQueue)
            {
                newProgressOperation.ProgressChanged += newProgressOperation_ProgressChanged;
                newProgressOperation.Started += newProgressOperation_Started;
                newProgressOperation.Completed += newProgressOperation_Completed;
                // Maximum accumulates from its starting 100: one operation with Maximum 50 gives
                // 150, until the first progress event replaces it with that event's Maximum.
                this.Maximum += newProgressOperation.Maximum;
                // Each operation is started inside the loop, right after its own handlers are
                // attached and before later operations are subscribed.
                newProgressOperation.Start();
            }

            OnPropertyChanged("Maximum");
            OnPropertyChanged("Minimum");
            OnPropertyChanged("Current");
        }


        void newProgressOperation_Completed(object sender, ProgressOperationEventArgs e)
        {
            ((IProgressOperation)sender).ProgressChanged -= newProgressOperation_ProgressChanged;
            ((IProgressOperation)sender).Started -= newProgressOperation_Started;
            ((IProgressOperation)sender).Completed -= newProgressOperation_Completed;
			
			// BeginInvoke queues the removal on the UI thread, so the list is only changed and
			// checked for emptiness there.
			DispatcherUIThread.BeginInvoke(new Action(() =>
			{
				_workQueue.Remove((IProgressOperation)sender);
				
				// Close if it is time to close
				if (_workQueue.Count == 0)
				{					
					OnRequestClose();
				}
			}));
		}


		void newProgressOperation_Started(object sender, ProgressOperationEventArgs e)
        {
		}


		void newProgressOperation_ProgressChanged(object sender, ProgressOperationEventArgs e)
        {
			// Invoke blocks the reporting thread until the UI thread has applied the new values
			// and raised the change notifications.
			DispatcherUIThread.Invoke(new Action(() =>
			{
				Description = e.Message;
				Maximum = e.Maximum;
				Current = e.Current;

				OnPropertyChanged("Description");
				OnPropertyChanged("Maximum");
				OnPropertyChanged("Current");				
			}));
		}
    }
}
