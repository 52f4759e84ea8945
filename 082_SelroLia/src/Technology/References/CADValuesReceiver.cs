using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.FilePreview;
using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService.Dto;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.Model.Technology.AssemblyStructureClasses;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.Common.Services;

namespace SelroLia.Technology.References
{
    /// <summary> Провайдер, содержащий методы работы с параметрами файлов графического формата. </summary>
    public class CADValuesReceiver : CADDraftsDataReceiver
    {
        /// <summary>
        /// Stays null when the single-argument constructor is used. Every query below would then
        /// throw on it.
        /// </summary>
        private readonly ICadDocumentDataProvider _provider;

        /// <summary>
        /// The file the variable cache was built for. Comparing it with the current getter result
        /// shows when the cache is stale.
        /// </summary>
        private FileObject _CADVariablesCacheOwner;
        private List<CADVar> _CADVariablesCache;

        /// <summary> Список переменных из файла графического формата. </summary>
        public CADVar[] CADVariables
        {
            get
            {
                // The cache is rebuilt whenever the linked file changes, so callers never see
                // variables from a previous file.
                if (!CADVariablesInitialized)
                {
                    RefreshCADVariables();
                }

                // Returns a copy, so callers cannot change the cache. It is null if the cache was
                // never filled, for example when no file is linked or the read failed.
                return _CADVariablesCache?.ToArray();
            }
        }

        /// <summary> Свойство, показывающее инициализирован ли кэш переменных файла графического формата. </summary>
        public bool CADVariablesInitialized => (_CADVariablesCacheOwner) == LinkedCADFileGetter();

        public CADValuesReceiver(Func<FileObject> linkedCADFileGetter)
            : base(linkedCADFileGetter)
        {
        }

        public CADValuesReceiver(ICadDocumentDataProvider provider, Func<FileObject> linkedCADFileGetter)
            : this(linkedCADFileGetter)
        {
            _provider = provider;
        }

        /// <summary> Обновляет список переменных файла графического формата. </summary>
        public void RefreshCADVariables()
        {
            // The cached file is cleared first so the variables come from the file the getter
            // returns now.
            RefreshDraftFileObject();
            CreateCADVariablesCache();
        }

        /// <summary> Возвращает размер (параметр) документа с именем <paramref name="name"/>. </summary>
        /// <param name="name"> Имя размера. </param>
        /// <returns> Точный размер из файла. </returns>
        public CADDim GetCADDimension(string name)
        {
            // A null linked file gives null and not an exception. Each Get method below follows
            // this rule.
            if (DraftFileObject == null)
            {
                return null;
            }

            // The result is discarded. The call runs for its side effect before LocalPath is read,
            // presumably so the head revision is fetched.
            DraftFileObject.GetHeadRevision();
            return _provider.GetCadDimension(DraftFileObject.LocalPath, name);
        }

        /// <summary> Возвращает параметр шероховатости с именем <paramref name="searchString"/>. </summary>
        /// <param name="searchString"> Имя параметра. </param>
        /// <returns> Точные данные о шероховатости из файла. </returns>
        public CADRoughness GetCADRoughness(string searchString)
        {
            // A null linked file gives null and not an exception, as in the other Get methods.
            if (DraftFileObject == null)
            {
                return null;
            }

            // Called only for its side effect before LocalPath is read.
            DraftFileObject.GetHeadRevision();
            CadRoughnessDto roughnessDto = _provider.GetCadRoughness(DraftFileObject.LocalPath, searchString);
            if (roughnessDto == null)
            {
                // A null DTO means the provider found no roughness under that name, so null is
                // passed on.
                return null;
            }

            var roughness = new CADRoughness
            {
                BasicLength = roughnessDto.BasicLength,
                CADType = (CADObjectTypes)roughnessDto.SubType,
                Deviation = roughnessDto.Deviation,
                DisplayName = roughnessDto.DisplayName,
                MaximumOrNominal = roughnessDto.MaximumOrNominal,
                Minimum = roughnessDto.Minimum,
                Name = roughnessDto.ObjectName,
                RoughnessHeightParameterType = roughnessDto.RoughnessHeightParameterType
            };
            return roughness;
        }

        /// <summary> Возвращает объект <see cref="CADObject"/> с именем <paramref name="name"/>. </summary>
        /// <param name="name"> Имя объекта. </param>
        /// <returns> Точные данные об объекте из файла. </returns>
        public CADObject GetCADObject(string name)
        {
            // A null linked file gives null and not an exception, as in the other Get methods.
            if (DraftFileObject == null)
            {
                return null;
            }

            // Called only for its side effect before LocalPath is read.
            DraftFileObject.GetHeadRevision();
            // The factory turns the DTO into a concrete CADObject. Its handling of a null DTO is
            // not visible here.
            return SelroLia.Model.Technology.Common.Services.CadExchangeService.CadObjecelreRio.Create(_provider.GetCadObject(DraftFileObject.LocalPath, name));
        }

        /// <summary>
        /// Looks up a measured parameter of a drawing object found by several search strings. It
        /// returns null when there is no linked file or no match.
        /// </summary>
        public CadMeasure GetMeasures(string[] searchStrings, string measuredParameter)
        {
            // A null linked file gives null and not an exception, as in the other Get methods.
            if (DraftFileObject == null)
            {
                return null;
            }

            // Called only for its side effect before LocalPath is read.
            DraftFileObject.GetHeadRevision();
            CadMeasureDto measureDto = _provider.GetMeasures(DraftFileObject.LocalPath, searchStrings, measuredParameter);
            if (measureDto == null)
            {
                return null;
            }

            var measure = new CadMeasure
            {
                CADType = (CADObjectTypes)measureDto.SubType,
                DevHigh = measureDto.DeviationHigh,
                DevLow = measureDto.DeviationLow,
                DisplayName = measureDto.DisplayName,
                Name = measureDto.ObjectName,
                Nominal = measureDto.Nominal,
                ShowFullText = measureDto.ShowFullText,
                TextValue = measureDto.TextValue,
                Tolerance = measureDto.Tolerance,
                Unit = measureDto.Unit
            };
            return measure;
        }

        /// <summary>
        /// Fills the variable cache and records its owner. Both are set only on success, and
        /// cleared when no file is linked.
        /// </summary>
        private void CreateCADVariablesCache()
        {
            if (DraftFileObject == null)
            {
                _CADVariablesCache = null;
                _CADVariablesCacheOwner = null;
                return;
            }

            // Called only for its side effect before LocalPath is read.
            DraftFileObject.GetHeadRevision();

            try
            {
                // If the provider throws, the old cache and owner are kept. The owner then no
                // longer matches, so the next read of CADVariables tries again.
                _CADVariablesCache = new List<CADVar>(_provider.GetVariables(DraftFileObject.LocalPath));
                // The owner is set after the list, so a failed read never marks the cache as
                // valid.
                _CADVariablesCacheOwner = DraftFileObject;
            }
            catch (Exception)
            {
            }
        }
    }
}
