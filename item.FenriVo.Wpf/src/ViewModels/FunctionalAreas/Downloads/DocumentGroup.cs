/*
 * Holds a localized title together with the list of documents shown under it.
 */
using item.Products;
using item.FenriVo.Models;
using System.Collections.Generic;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.Downloads
{
    public class DocumentGroup
    {
        public LocalizedName Title { get; set; }

        public List<Document> Documents { get; set; }
    }
}
