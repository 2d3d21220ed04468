/*
 * Builds one shared positioning group, with the reference-drive and test-drive pages, the first
 * time the property is used.
 */
using item.FenriVo.Translation;
using item.FenriVo.Wpf.ViewModels.FunctionalAreas.Positioning;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas {
    public static class PositioningGroup {
        public static FunctionalGroup PositioningParameters { get; private set; }

        static PositioningGroup() {
            PositioningParameters = new FunctionalGroup(
                new TranslatedString("Title_Positioning"),
                Application.Create<ReferenceDrive>(),
                Application.Create<TestDrive>()
            );
        }
    }
}
