/*
 * Lets the user choose which cover search plug-in the application uses. The list comes from
 * AppModel.AvailableCoverSearchers and starts on the current AppModel.CoverSearcher. Only Save
 * writes the choice back before closing; Cancel closes without changing AppModel.
 */
using Shoozla.DataModel;
using System.Collections.Generic;
using System.Windows;

namespace Shoozla.ViewModel
{
    public class OptionsViewModel : ViewModelBase
    {
        private RelayCommand _CmdSave;
        private RelayCommand _CmdCancel;

        public OptionsViewModel(Window view, Window owner)
            : base(view, owner)
        {
            SelectedCoverPlugIn = AppModel.CoverSearcher;
        }

        public List<CoverSearcher> AddIns
        {
            get
            {
                return AppModel.AvailableCoverSearchers;
            }
        }
        /// <summary>
        /// Bound to the chosen list item; changes stay local to this window until Save copies them
        /// to AppModel.
        /// </summary>
        public CoverSearcher SelectedCoverPlugIn { get; set; }
        public RelayCommand CmdSave
        {
            get
            {
                return _CmdSave ?? (_CmdSave = new RelayCommand(param => this.DoCmdSave(), param =>
                {
                    return true;
                }));
            }
        }

        public RelayCommand CmdCancel
        {
            get
            {
                return _CmdCancel ?? (_CmdCancel = new RelayCommand(param => this.DoCmdCancel(), param =>
                {
                    return true;
                }));
            }
        }

        private void DoCmdSave()
        {
            AppModel.CoverSearcher = SelectedCoverPlugIn;
            OnRequestClose();
        }

        private void DoCmdCancel()
        {
            this.OnRequestClose();
        }
    }
}
