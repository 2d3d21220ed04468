/*
 * Holds the UI mode switches. Expert mode is read from the "Expert" app setting at construction
 * and written back as "1" or "0" on every set. God mode exists only in memory, and switching it on
 * also switches expert mode on, which persists that setting. Switching god mode off leaves expert
 * mode as it was.
 */
using item.FenriVo.Services;
using System.Linq.Expressions;
using TriniDat.AFW.Shared;

namespace item.FenriVo.Wpf
{
    public class Options : WpfModel
    {
        #region Fields

        private bool _isExpertModeActive = false;
        private bool _IsGodModeActive = false;

        #endregion Fields

        #region Methods

        public Options()
        {
            // Only the exact string "1" enables expert mode; a missing or any other stored value
            // means off.
            _isExpertModeActive = (AppSettings.Get("Expert") == "1");
        }

        #endregion Methods

        #region Properties

        public bool IsExpertModeActive
        {
            get => _isExpertModeActive;
            set
            {
                _isExpertModeActive = value;
                // Notifies and persists on every assignment, even when the value is unchanged.
                OnPropertyChanged<bool>(() => IsExpertModeActive);
                AppSettings.Set("Expert", _isExpertModeActive ? "1" : "0");
            }
        }

        public bool IsGodModeActive
        {
            get => _IsGodModeActive;
            set
            {
                _IsGodModeActive = value;
                if(_IsGodModeActive)
                {
                    IsExpertModeActive = true;
                }
                OnPropertyChanged<bool>(() => IsGodModeActive);
            }
        }

        #endregion Properties
    }
}
