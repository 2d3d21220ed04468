/*
 * Backs the digital output parameter page. The constructor builds the list of usage choices, each
 * pairing a translated label with a numeric code, sets the page title and help entries, and then
 * indexes the labels' translation keys by code in a static map. GetOutputTranslationKey reads that
 * map, so other code can turn an output code into its label key once a page has been constructed.
 */
using item.FenriVo.Services;
using item.FenriVo.Translation;
using System.Collections.Generic;
using System.Linq;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.ParameterPages.IO;

public class DigitalOutput : FunctionalPage
{
    #region properties
    /// <summary>
    /// The list order is the display order and does not follow the codes. The codes are not
    /// contiguous either, since 3, 13 and 22 to 25 do not appear.
    /// </summary>
    public IEnumerable<ComboBoxEntry> DigitalOutputUsage { get; private set; }
    #endregion
    public item.FenriVo.Models.Parameters.IO.DigitalOutput Model => (item.FenriVo.Models.Parameters.IO.DigitalOutput)base.Model;
    public DigitalOutput(IServiceInterface service) : base(service.GetDigitalOutput())
    {
        DigitalOutputUsage = new List<ComboBoxEntry>
        {
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalOutput_Off"), 0),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalOutput_On"), 12),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalOutput_I2T_Monitoring"), 7),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalOutput_ComparisonSpeedReached"), 6),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalOutput_TargetPositionReached_Xshould_Xtarget"), 1),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalOutput_TargetPositionReached_Xis_Xtarget"), 2),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalOutput_RemainingPath"), 4),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalOutput_ReferenceDrive_Active"), 5),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalOutput_ReferencePosition_Valid"), 16),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalOutput_Undervoltage_IntermediateCircuit"), 9),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalOutput_ContouringError"), 8),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalOutput_AmplifierActive"), 11),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalOutput_FixingBrake_unlocked"), 10),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalOutput_LinearMotor_Identified"), 15),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalOutput_PositionTrigger1"), 18),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalOutput_PositionTrigger2"), 19),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalOutput_PositionTrigger3"), 20),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalOutput_PositionTrigger4"), 21),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalOutput_ShouldValueLock_Active"), 14),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalOutput_AlternateTargetReached"), 26),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalOutput_ComparisonTorqueReached"), 28),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalOutput_PositionSet_Active"), 27),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalOutput_ReadyForUnlock"), 17),
        };

        Title = new TranslatedString("Title_DigitalOutput");
        HelpSearchKey = "Help_DigitalOutput";
        HelpResource = "IoDigitalOutputHelp";

        // ToDictionary throws on a repeated key, so every code in the list above must stay
        // distinct. Each construction replaces the shared map with a new one built from this
        // instance's list.
        _translations = DigitalOutputUsage.ToDictionary(x => x.Value, x=> x.Name.Key);
    }

    /// <summary>
    /// Shared by all instances and filled only by the constructor, this map goes from an output
    /// code to its translation key.
    /// </summary>
    static Dictionary<int, string> _translations;
    internal static string? GetOutputTranslationKey(int value)
    {
        // A code not in the list, such as 3, yields null instead of throwing.
        if (_translations.TryGetValue(value, out var text))
        {
            return text;
        }
        else
        {
            return null;
        }
    }
}
