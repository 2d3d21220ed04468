/*
 * Builds the grouped document list for the downloads page from the status model's product data.
 * The constructor subscribes to product data changes and culture changes, and both handlers
 * rebuild the whole list. That way the groups follow a new product set or a new language.
 * LocalizedName picks each group's title for the current language.
 */
using item.FenriVo.Models;
using item.FenriVo.Services;
using item.FenriVo.Translation;
using item.Products;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.Downloads
{
    /// <summary>
    /// The documents of the axis' products (controller, motor, linear unit, gearbox, limit switch) in
    /// the current language, one group per product that has any.
    /// </summary>
    public class Downloads : FunctionalPage
    {
        private List<DocumentGroup> _documentGroups = new List<DocumentGroup>();

        public Downloads(IServiceInterface service) : base(service.GetStatusModel())
        {
            Title = new TranslatedString("Title_Downloads");
            Model.ProductData.PropertyChanged += OnProductDataChanged;
            TranslationEngine.Engine.CultureChanged += OnCultureChanged;
            RefreshDocumentGroups();
        }

        public new StatusModel Model => (StatusModel)base.Model;

        public List<DocumentGroup> DocumentGroups
        {
            get => _documentGroups;
            private set => Set(ref _documentGroups, value);
        }

        private void RefreshDocumentGroups()
        {
            // Only the two-letter code is compared, so cultures such as de-DE and de-AT both match
            // documents tagged "de".
            string language = TranslationEngine.Engine.CurrentCulture.TwoLetterISOLanguageName;
            var products = new obraVel[] { Model.ProductData.Controller, Model.ProductData.Motor, Model.ProductData.LinearUnit, Model.ProductData.GearBox, Model.ProductData.LimitSwitch };

            // Null products are dropped, and each remaining product keeps documents that have no
            // language or exactly the current code. Products left with no documents get no group.
            // For example, with "de" current, a document tagged "en" is skipped while an untagged
            // one stays.
            DocumentGroups = products.Where(x => x != null)
                .Select(x => new DocumentGroup
                {
                    Title = new LocalizedName(x.Name, x.Translations, language),
                    Documents = x.Documents.Where(d => string.IsNullOrEmpty(d.Language) || d.Language == language).ToList()
                })
                .Where(x => x.Documents.Count > 0)
                .ToList();
        }

        private void OnProductDataChanged(object sender, PropertyChangedEventArgs e)
        {
            RefreshDocumentGroups();
        }

        private void OnCultureChanged(object sender, EventArgs e)
        {
            RefreshDocumentGroups();
        }
    }

    /// <summary>
    /// A product's name in one language: its translation if it has one, else its plain name.
    /// </summary>
    public class LocalizedName
    {
        public LocalizedName(string name, Dictionary<string, string> translations, string language)
        {
            // A null dictionary or a missing language key falls back to the plain name.
            Text = translations != null && translations.TryGetValue(language, out string translated) ? translated : name;
        }

        public string Text { get; private set; }

        public override string ToString()
        {
            return Text;
        }
    }
}
