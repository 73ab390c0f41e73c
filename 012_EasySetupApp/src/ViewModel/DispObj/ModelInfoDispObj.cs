/*
 * Wraps a product for a model search list. It decides whether the product matches a keyword string
 * and holds the product name split into parsed pieces for display. The constructor seeds the
 * pieces with one entry built from the whole name. UpdateStatus clears them and, for ordinary
 * items, recomputes visibility and the pieces from the keywords. Support-site link items skip
 * matching and are always shown.
 */
using EasySetup.App.Model.ModelNameParsing;
using EasySetup.Core.CooperationSystem;
using GalaSoft.MvvmLight;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace EasySetup.App.ViewModel.DispObj
{
    public class ModelInfoDispObj : ObservableObject
    {
        private bool shouldDisplayed = false;

        public ProductExpand ProductExpand { get; }

        //display status
        public bool ShouldDisplayed
        {
            get => this.shouldDisplayed;
            set
            {
                if (this.shouldDisplayed != value)
                {
                    this.shouldDisplayed = value;
                    this.RaisePropertyChanged(() => this.ShouldDisplayed);
                }
            }
        }

        //check is it Support Site Link Item(do not TextBlock.Inline mode)
        public bool IsSupportSiteLinkItem { get; }

        public ObservableCollection<ModelNameParsedStringData> ModelNameParsedStringDataCollection { get; } = new ObservableCollection<ModelNameParsedStringData>();

        public ModelInfoDispObj(ProductExpand productExpand, bool isSupportSiteLinkItem = false)
        {
            if (productExpand != null)
            {
                this.ProductExpand = productExpand;
                // With a null productExpand nothing is added and ProductExpand stays null. Such an
                // instance can only go through UpdateStatus as a support-site link item, because
                // the other branch reads the product name.
                this.ModelNameParsedStringDataCollection.Add(new ModelNameParsedStringData(this.ProductExpand.Product.Name));
            }

            this.IsSupportSiteLinkItem = isSupportSiteLinkItem;
        }

        public void UpdateStatus(string keywordString)
        {
            // Clearing comes first, so a support-site link item is left with an empty collection
            // after any update.
            this.ModelNameParsedStringDataCollection.Clear();
            if (this.IsSupportSiteLinkItem)
            {
                this.ShouldDisplayed = true;
            }
            else
            {
                var parsingService = new ModelNameParsingService(keywordString);
                // An item is shown only when every keyword occurs somewhere in the name, ignoring
                // case, in any order or position. For example, keywords "ab" and "12" both match
                // "AB-123". An empty keyword list makes All true, so every item is shown.
                this.ShouldDisplayed = parsingService.KeywordList.All(word => this.ProductExpand.Product.Name.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0);

                var parsingResult = parsingService.ParseModelName(this.ProductExpand.Product.Name);
                foreach (var nameData in parsingResult)
                {
                    this.ModelNameParsedStringDataCollection.Add(nameData);
                }
            }
        }
    }
}
