using item.FenriVo.Models.Parameters.IO;
using item.FenriVo.Services;
using item.FenriVo.Translation;
using System.Collections.Generic;
using System.ComponentModel;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.ParameterPages.IO
{
    /// <summary>
    /// ViewModel class for the parameter page "IO -> Analog Output".
    /// </summary>
    public class AnalogOutput : FunctionalPage
    {
        #region Private Fields

        /// <summary>
        /// These flags tell the view whether the fixed voltage option (value 9) is selected for
        /// each output.
        /// </summary>
        bool _AOUT0isFixedVoltage = false;

        bool _AOUT1isFixedVoltage = false;

        private readonly IServiceInterface _service;

        #endregion Private Fields

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalogOutput"/> class.
        /// </summary>
        /// <param name="service">Access to the service layer.</param>
        public AnalogOutput(IServiceInterface service): base(service.GetAnalogOutput())
        {
            _service = service;

            // The values are the parameter codes written to the controller. The list is shown in
            // display order, not numeric order, and value 10 is not offered.
            OutputUsage = new List<ComboBoxEntry<uint>>()
            {
                new ComboBoxEntry<uint>(new TranslatedString("ComboBox_AnalogOutput_SpeedShould"), 1),
                new ComboBoxEntry<uint>(new TranslatedString("ComboBox_AnalogOutput_SpeedIs"), 2),
                new ComboBoxEntry<uint>(new TranslatedString("ComboBox_AnalogOutput_PositionShould"), 11),
                new ComboBoxEntry<uint>(new TranslatedString("ComboBox_AnalogOutput_PositionIs"), 12),
                new ComboBoxEntry<uint>(new TranslatedString("ComboBox_AnalogOutput_ActiveCurrentShould"), 3),
                new ComboBoxEntry<uint>(new TranslatedString("ComboBox_AnalogOutput_ActiveCurrentIs"), 4),
                new ComboBoxEntry<uint>(new TranslatedString("ComboBox_AnalogOutput_IdleCurrentShould"), 5),
                new ComboBoxEntry<uint>(new TranslatedString("ComboBox_AnalogOutput_IdleCurrentIs"), 6),
                new ComboBoxEntry<uint>(new TranslatedString("ComboBox_AnalogOutput_PhaseCurrent"), 7),
                new ComboBoxEntry<uint>(new TranslatedString("ComboBox_AnalogOutput_RotorPosition"), 8),
                new ComboBoxEntry<uint>(new TranslatedString("ComboBox_AnalogOutput_IntermediateCircuitVoltage"), 13),
                new ComboBoxEntry<uint>(new TranslatedString("ComboBox_AnalogOutput_FixedVoltage"), 9)
            };

            // Availability and the fixed-voltage flags only update when these events fire. The
            // constructor doesn't set their starting values.
            Model.ProductData.PropertyChanged += ProductDataPropertyChanged;
            Model.AnalogOut0.PropertyChanged += AnalogOut0_PropertyChanged;
            Model.AnalogOut1.PropertyChanged += AnalogOut1_PropertyChanged;

            Title = new TranslatedString("Title_AnalogOutput");
            HelpSearchKey = "Help_AnalogOutput";
            HelpResource = "IoAnalogOutputHelp";
        }

        #endregion Constructors and Destructors

        #region Properties

        /// <summary>
        /// A list of enums of all possible values for specifing analog output that can be sent. 
        /// Includes missing ">fixed voltage" option. 
        /// </summary>
        public IEnumerable<ComboBoxEntry<uint>> OutputUsage { get; private set; }
        public bool AOUT0IsFixedVoltage
        {
            get => _AOUT0isFixedVoltage;
            set
            {
                _AOUT0isFixedVoltage = value;
                OnPropertyChanged(() => AOUT0IsFixedVoltage);
            }
        }

        public bool AOUT1IsFixedVoltage
        {
            get => _AOUT1isFixedVoltage;
            set
            {
                _AOUT1isFixedVoltage = value;
                OnPropertyChanged(() => AOUT1IsFixedVoltage);
            }
        }

        /// <summary>The model containing the parameter data for the page.</summary>
        public new item.FenriVo.Models.Parameters.IO.AnalogOutput Model => (item.FenriVo.Models.Parameters.IO.AnalogOutput)base.Model;

        #endregion Properties

        private void ProductDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Controller")
            {
                // Hidden for the B and L series. With no controller, the comparison is not true,
                // so the page stays available.
                IsAvailable = Model.ProductData.Controller?.IsBLSeries != true;
            }
        }

        /// <summary>
        /// Property changed event handler for the analog output 0, 
        /// updates if the option for fixed analog output 0 was selected 
        /// </summary>
        private void AnalogOut0_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                // Value 9 is the fixed voltage entry in OutputUsage. If that code changes, this
                // comparison and the one for output 1 must change with it.
                AOUT0IsFixedVoltage = Model.AnalogOut0.Value == 9;
            }
        }

        /// <summary>
        /// Property changed event handler for the analog output 1,
        /// updates if the option for fixed analog output 1 was selected 
        /// </summary>
        private void AnalogOut1_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                AOUT1IsFixedVoltage = Model.AnalogOut1.Value == 9;
            }
        }
    }
}
