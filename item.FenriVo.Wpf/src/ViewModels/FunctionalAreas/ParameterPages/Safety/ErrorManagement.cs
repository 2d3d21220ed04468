/*
 * Builds, for each of fourteen error indices, the list of reaction choices offered on the
 * error-management page. The constructor creates one empty observable collection per index in
 * ErrorActions and subscribes to the model's MinimalActions. Each change notification clears and
 * refills every collection from the fixed action table, keeping only the actions whose value is at
 * least the minimal action stored for that index. Until the first notification arrives, every list
 * is empty.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using item.FenriVo.Models.Parameters.Safety;
using item.FenriVo.Services;
using item.FenriVo.Translation;
using TriniDat.AFW.Wpf;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.ParameterPages.Safety
{
    public class ErrorManagement : FunctionalPage
    {
        /// <summary>
        /// Ordered by strictly descending value. The TakeWhile in MinimalActionsPropertyChanged
        /// stops at the first entry below the minimum, so this order is what makes it return
        /// exactly the entries at or above that minimum.
        /// </summary>
        private readonly List<ComboBoxEntry> _actions = new List<ComboBoxEntry>()
        {
            new ComboBoxEntry(new TranslatedString("ComboBox_ErrorManagement_AmplifierStop"), 128),
            new ComboBoxEntry(new TranslatedString("ComboBox_ErrorManagement_StopWithMaximalCurrent"), 64),
            new ComboBoxEntry(new TranslatedString("ComboBox_ErrorManagement_StopRegulatorUnlock"), 16),
            new ComboBoxEntry(new TranslatedString("ComboBox_ErrorManagement_Warning"), 4),
            new ComboBoxEntry(new TranslatedString("ComboBox_ErrorManagement_PufferEntry"), 1),
            new ComboBoxEntry(new TranslatedString("ComboBox_ErrorManagement_NoAction"), 0)
        };

        /// <summary>
        /// Positions in MinimalActions.Values, and the keys of ErrorActions. Both loops walk this
        /// same list, so every key has a collection.
        /// </summary>
        private readonly IList<int> _indices = new List<int>() { 2, 3, 4, 8, 10, 11, 12, 17, 18, 31, 40, 43, 54, 55 }.AsReadOnly();

        public IDictionary<int, IEnumerable<ComboBoxEntry>> ErrorActions { get; private set; }

        public new item.FenriVo.Models.Parameters.Safety.ErrorManagement Model { get { return (item.FenriVo.Models.Parameters.Safety.ErrorManagement)base.Model; } }

        public ErrorManagement(IServiceInterface service)
             : base(service.GetErrorManagement())
        {
            Title = new TranslatedString("Title_ErrorManagement");
            HelpSearchKey = "Help_ErrorManagement";
            HelpResource = "SafetyErrorHelp";

            ErrorActions = new Dictionary<int, IEnumerable<ComboBoxEntry>>(_indices.Count);

            foreach (int i in _indices)
            {
                // Each collection instance is kept for the page's lifetime. The handler refills it
                // in place, so anything holding a reference sees the changes through collection
                // notifications.
                ErrorActions.Add(i, new ObservableCollection<ComboBoxEntry>());
            }

            Model.MinimalActions.PropertyChanged += MinimalActionsPropertyChanged;
        }

        private void MinimalActionsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on MinimalActions rebuilds all fourteen lists, not only the one
            // whose value changed.
            foreach (int index in _indices)
            {
                int minimalAction = Model.MinimalActions.Values[index];
                // The cast holds because the constructor stores only ObservableCollection
                // instances.
                var actions = (ObservableCollection<ComboBoxEntry>)ErrorActions[index];
                actions.Clear();
                // Example: a minimal action of 16 yields the 128, 64 and 16 entries and stops at
                // 4. A minimum of 0 yields all six entries, including NoAction. A minimum above
                // 128 yields none.
                foreach (ComboBoxEntry entry in _actions.TakeWhile(x => minimalAction <= x.Value))
                {
                    actions.Add(entry);
                }
            }
        }
    }
}
