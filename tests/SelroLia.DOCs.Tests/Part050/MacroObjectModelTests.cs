using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using Xunit;

namespace SelroLia.DOCs.Tests.Part050
{
    // The macros' object model: search terms and the default types a macro names.
    public class MacroObjectModelTests
    {
        // A collection value is stored as its items joined, an empty one as nothing.
        [Fact]
        public void ACollectionValueIsStoredAsItsItemsAndAnEmptyOneAsNothing()
        {
            Assert.Equal("1, 2", new SearchTerm("Name", "=", new[] { 1, 2 }).Value);
            Assert.Equal(string.Empty, new SearchTerm("Name", "=", new int[0]).Value);
        }

        // The Russian list of signature types is its own list class, not the single type's.
        [Fact]
        public void TheRussianSignatureTypeListIsTheListClass()
        {
            Assert.Equal(typeof(ТипыПодписей), AccessorManager.GetDefaultTypeClass(DefaultSupportedType.SignatureTypeList, Language.RU));
            Assert.Equal(typeof(ТипПодписи), AccessorManager.GetDefaultTypeClass(DefaultSupportedType.SignatureType, Language.RU));
        }
    }
}
