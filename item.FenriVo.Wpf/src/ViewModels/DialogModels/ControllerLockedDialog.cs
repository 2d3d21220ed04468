/*
 * Builds an information dialog that lists a translated message for each set bit from 16 through 26
 * of a controller status word. The list is resolved once, at construction.
 */
using System.Collections.Generic;
using System.Linq;
using item.FenriVo.Models.DataObjects;
using item.FenriVo.Translation;

namespace item.FenriVo.Wpf.ViewModels.DialogModels
{
    public class ControllerLockedDialog : DialogModel
    {
        public IList<string> Errors { get; private set; }

        public ControllerLockedDialog(UIntData status)
        {
            Title = new TranslatedString("Title_Information");
            Errors = CreateErrorsMessages(status).ToList();
        }

        private IEnumerable<string> CreateErrorsMessages(UIntData status)
        {
            // Each set bit i maps to the key "Error_ControllerLocked_" plus i, so bit 18 yields
            // "Error_ControllerLocked_18"; all other bits are ignored.
            for (var i = 16; i <= 26; i++)
                if (status.Values[i])
                    yield return TranslationEngine.Engine.TranslateString("Error_ControllerLocked_" + i.ToString());
        }
    }
}
