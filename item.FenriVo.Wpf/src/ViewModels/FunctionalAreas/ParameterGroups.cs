/*
 * Builds four static groups of parameter pages: safety, device, I/O and communication. Each group
 * gets a translated title and pages made with Application.Create<T> in the order listed. The
 * static constructor runs once, before the first access to any of these properties, so every
 * caller shares the same FunctionalGroup instances and page objects. The setters are private, so
 * nothing outside this class can replace a group after initialization.
 */
using item.FenriVo.Translation;
using item.FenriVo.Wpf.ViewModels.FunctionalAreas.ParameterPages;
using item.FenriVo.Wpf.ViewModels.FunctionalAreas.ParameterPages.IO;
using item.FenriVo.Wpf.ViewModels.FunctionalAreas.ParameterPages.Interop;
using item.FenriVo.Wpf.ViewModels.FunctionalAreas.ParameterPages.Motor;
using item.FenriVo.Wpf.ViewModels.FunctionalAreas.ParameterPages.Safety;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas {
    public static class ParameterGroups {
        public static FunctionalGroup SafetyParameters { get; private set; }
        public static FunctionalGroup DeviceParameters { get; private set; }
        public static FunctionalGroup InOutParameters { get; private set; }
        public static FunctionalGroup CommunicationParameters { get; private set; }

        static ParameterGroups() {
            SafetyParameters = new FunctionalGroup(
                new TranslatedString("Title_Security"),
                Application.Create<SafetyParameters>(),
                Application.Create<SafetyModule>(),
                Application.Create<SafetyMonitoring>(),
                Application.Create<ErrorManagement>()
            );
            DeviceParameters = new FunctionalGroup(
                new TranslatedString("Title_DeviceParameter"),
                Application.Create<RegulatorUnlock>(),
                Application.Create<MotorBrake>(),
                Application.Create<Regulator>(),
                Application.Create<Platform>(),
                Application.Create<BrakingResistance>(),
                Application.Create<AngleTransmitter>(),
                Application.Create<PowerFactorControl>(),
                Application.Create<CommandLine>()
            );
            InOutParameters = new FunctionalGroup(
                new TranslatedString("Title_IOConfiguration"),
                Application.Create<DigitalInput>(),
                Application.Create<DigitalOutput>(),
                Application.Create<AnalogInput>(),
                Application.Create<AnalogOutput>()
            );
            CommunicationParameters = new FunctionalGroup( 
                new TranslatedString("Title_Communication"),
                Application.Create<Ethernet>(),
                Application.Create<CANOpen>(),
                Application.Create<Profibus>()
            );
        }
    }
}
