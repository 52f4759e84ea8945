// The part's code names its server texts as Strings.Texts (SelroLia.DOCs.ServerResources.Strings.Texts)
// from files that import only SelroLia.DOCs.ServerResources or no resources namespace at all.
global using Strings = SelroLia.DOCs.ServerResources.Strings;
