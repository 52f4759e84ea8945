namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Columns { public interface IParameterColumnViewModelWpf { object GetParameterValue(byte[] bytes); } }
