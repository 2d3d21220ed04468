/*
 * Gives the sidebar two simulated analog input values and passes each change to the service. The
 * base item is built from the service's analog monitor model. The constructor subscribes to both
 * values, and the shared handler picks the channel by comparing the sender with each instance
 * before calling SimulateAnalogInput. The voltage limits are fixed at -10 and 10.
 */
using item.EvsaLin;
using item.FenriVo.Models.DataObjects;
using item.FenriVo.Models.SidebarItems;
using item.FenriVo.Services;
using item.FenriVo.Translation;
using System.ComponentModel;
using System.Windows;

namespace item.FenriVo.Wpf.ViewModels.SidebarItems
{
    public class AnalogMonitor : SidebarItem
    {
        #region Fields

        private readonly IServiceInterface _service;

        #endregion // Fields

        #region Constructors

        public AnalogMonitor(IServiceInterface service) : base(service.GetAnalogMonitor())
        {
            _service = service;

            Title = new TranslatedString(nameof(Strings.Title_AnalogInput));
            SimulatedAIN0.PropertyChanged += SimulatedInputChanged;
            SimulatedAIN1.PropertyChanged += SimulatedInputChanged;
        }

        #endregion // Constructors

        #region Properties

        public double MinimumVoltage => -10;
        public double MaximumVoltage => 10;

        public DoubleData SimulatedAIN0 { get; set; } = new DoubleData();
        public DoubleData SimulatedAIN1 { get; set; } = new DoubleData();

        #endregion // Properties

        #region Event Methods

        /// <summary>
        /// Only changes to Value count, and other notifications are ignored. For example, setting
        /// SimulatedAIN1 to 2.5 leads to SimulateAnalogInput(Ain1, 2.5).
        /// </summary>
        private void SimulatedInputChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DoubleData.Value))
            {
                if(sender == SimulatedAIN0)
                    _service.SimulateAnalogInput(AnalogIn.Ain0, SimulatedAIN0.Value);

                else if(sender == SimulatedAIN1)
                    _service.SimulateAnalogInput(AnalogIn.Ain1, SimulatedAIN1.Value);
            }
        }

        #endregion // Event Methods
    }
}
