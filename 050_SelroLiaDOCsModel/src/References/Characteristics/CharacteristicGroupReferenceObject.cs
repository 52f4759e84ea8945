using System;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.Characteristics
{
    /// <summary>
    /// A group of characteristics that are either all variable or all permanent, as set by
    /// ForVariables; saving enforces that every linked characteristic matches.
    /// </summary>
    public class CharacteristicGroupReferenceObject : SpecialReferenceObject<CharacteristicGroupReference>
    {
        #region Конструкторы

        /// <summary>
        /// Created only by its reference, which supplies the typed objects this class wraps.
        /// </summary>
        internal CharacteristicGroupReferenceObject(CharacteristicGroupReference reference)
            : base(reference)
        {
        }

        #endregion
        
        #region Свойства
        
        /// <inheritdoc cref="ReferenceObject.Class"/>
        public new CharacteristicGroupType Class => (CharacteristicGroupType)base.Class;

		public StringParameter Name => (StringParameter)this[FieldKeys.Name];

		public GuidParameter CharacteristicGroupClassObject => (GuidParameter)this[FieldKeys.CharacteristicGroupClassObject];

		public BooleanParameter ForVariables => (BooleanParameter)this[FieldKeys.ForVariables];

        /// <summary>Группы характеристик могут быть связаны с Характеристиками.</summary>
        [Obsolete("Use Characteristics")]
        public ReferenceObjectCollection LinkGroupCharacteristics => Links.ToMany[RelationKeys.LinkGroupCharacteristics].Objects;

        /// <summary>Группы характеристик могут быть связаны с Характеристиками.</summary>
        public ReferenceObjectCollection<CharacteristicReferenceObject> Characteristics => ((ReferenceObjectCollection<CharacteristicReferenceObject>)Links.ToMany[RelationKeys.LinkGroupCharacteristics].Objects);

        /// <summary>Асинхронно получает коллекцию объектов, связанных с этим объектом по связи с ключом LinkGroupCharacteristics.</summary>
        /// <param name="token"><see cref="CancellationToken"/> для выполнения операции.</param>
        public ValueTask<System.Collections.Generic.IEnumerable<CharacteristicReferenceObject>> GetCharacteristicsAsync(CancellationToken token = default) => Links.ToMany[RelationKeys.LinkGroupCharacteristics].GetLinkedObjectsAsync<CharacteristicReferenceObject>(token);

        /// <summary>Добавляет связь Группы характеристик → Характеристики.</summary>
        /// <param name="newLinkedObject">Характеристики, которые нужно связать с объектом.</param>
        /// <returns>Характеристики, которые были связаны с объектом.</returns>
        [Obsolete("Use AddCharacteristic")]
        public ReferenceObject AddLinkGroupCharacteristic(ReferenceObject newLinkedObject) => AddLinkedObject(RelationKeys.LinkGroupCharacteristics, newLinkedObject);

        /// <summary>Добавляет связь Группы характеристик → Характеристики.</summary>
        /// <param name="newLinkedCharacteristic">Характеристики, которые нужно связать с объектом.</param>
        /// <returns>Характеристики, которые были связаны с объектом.</returns>
        public CharacteristicReferenceObject AddCharacteristic(CharacteristicReferenceObject newLinkedCharacteristic) => AddLinkedObject(RelationKeys.LinkGroupCharacteristics, newLinkedCharacteristic) as CharacteristicReferenceObject;

        /// <summary>Удаляет связь Группы характеристик → Характеристики.</summary>
        /// <param name="linkedObject">Характеристики, для которого нужно удалить связь с объектом.</param>
        /// <returns>True - если связь была удалена, false - если связь не существовала.</returns>
        [Obsolete("Use RemoveCharacteristic")]
        public bool RemoveLinkGroupCharacteristic(ReferenceObject linkedObject) => RemoveLinkedObject(RelationKeys.LinkGroupCharacteristics, linkedObject);

        /// <summary>Удаляет связь Группы характеристик → Характеристики.</summary>
        /// <param name="linkedCharacteristic">Характеристики, для которого нужно удалить связь с объектом.</param>
        /// <returns>True - если связь была удалена, false - если связь не существовала.</returns>
        public bool RemoveCharacteristic(CharacteristicReferenceObject linkedCharacteristic) => RemoveLinkedObject(RelationKeys.LinkGroupCharacteristics, linkedCharacteristic);

        /// <inheritdoc cref="ReferenceObject.GetAsync{T}(Guid,CancellationToken)"/>
        public ValueTask<StringParameter> GetNameAsync(CancellationToken token = default) => GetAsync<StringParameter>(FieldKeys.Name, token);

        /// <inheritdoc cref="ReferenceObject.GetAsync{T}(Guid,CancellationToken)"/>
        public ValueTask<GuidParameter> GetCharacteristicGroupClassGuidAsync(CancellationToken token = default) => GetAsync<GuidParameter>(FieldKeys.CharacteristicGroupClassObject, token);

        /// <inheritdoc cref="ReferenceObject.GetAsync{T}(Guid,CancellationToken)"/>
        public ValueTask<BooleanParameter> GetForVariablesAsync(CancellationToken token = default) => GetAsync<BooleanParameter>(FieldKeys.ForVariables, token);

        #endregion
        
        /// <summary>
        /// Every linked characteristic is checked before the base save runs, so one mismatched
        /// characteristic aborts the whole save with an exception instead of returning false.
        /// </summary>
        protected override bool OnSaving()
        {
            foreach (var characteristic in Characteristics)
            {
                ValidateOrThrowCharacteristic(characteristic);
            }

            return base.OnSaving();
        }

        /// <summary>
        /// Async counterpart of OnSaving: loads the linked characteristics and checks each one in
        /// turn before calling the base save.
        /// </summary>
        protected override async ValueTask<bool> OnSavingAsync(CancellationToken token)
        {
            var characteristics = await GetCharacteristicsAsync(token).ConfigureAwait(false);

            foreach (var characteristic in characteristics)
            {
                await ValidateOrThrowCharacteristicAsync(characteristic, token).ConfigureAwait(false);
            }

            return await base.OnSavingAsync(token).ConfigureAwait(false);
        }

        /// <summary>
        /// With a copy context, a permanent group may be shared rather than duplicated; without one
        /// the base copy applies unchanged.
        /// </summary>
        internal override ReferenceObject CopyTo(Reference reference, CopyToOptions options = CopyToOptions.None, CopyReferenceObjectsContext? context = null)
        {
            // No context means a plain copy, so the linking options below cannot apply.
            if (context == default)
            {
                return base.CopyTo(reference, options, context);
            }

            // Copying linked prototypes takes precedence: the group is duplicated even when it is
            // permanent and linking is requested.
            if (context.CopyLinkedPrototypes)
            {
                return reference.CopyReferenceObject(this, context).GetNewObject(this);
            }

            // A permanent group with LinkPermanentCharacteristicsOnCopy set returns this same
            // object, so the copy links to the existing group and no new object is created.
            if (!ForVariables.Value && context.LinkPermanentCharacteristicsOnCopy)
            {
                return this;
            }

            // Variable groups, and permanent ones without the link option, are always duplicated
            // through the context.
            return reference.CopyReferenceObject(this, context).GetNewObject(this);
        }

        /// <summary>
        /// Throws unless the characteristic's IsVariable equals this group's ForVariables; a
        /// matching characteristic returns silently.
        /// </summary>
        internal void ValidateOrThrowCharacteristic(CharacteristicReferenceObject characteristic)
        {
            if (characteristic is null)
            {
                throw new ArgumentNullException(nameof(characteristic));
            }

            // Read once so the comparison and the choice of message use the same value.
            var forVariables = ForVariables.Value;

            if (forVariables == characteristic.IsVariable.Value)
            {
                return;
            }

            // The message names the group's kind: a variable group reports a non-variable
            // characteristic, and a permanent group reports a variable one.
            throw new InvalidOperationException(forVariables
                ? SelroLia.DOCs.Resources.Strings.Messages.VariableGroupContainsNonVariableCharacteristicsError
                : SelroLia.DOCs.Resources.Strings.Messages.NonVariableGroupContainsVariableCharacteristicsError);
        }

        /// <summary>
        /// Same rule as ValidateOrThrowCharacteristic, but reads both flags asynchronously.
        /// </summary>
        internal async Task ValidateOrThrowCharacteristicAsync(CharacteristicReferenceObject characteristic, CancellationToken token = default)
        {
            if (characteristic is null)
            {
                throw new ArgumentNullException(nameof(characteristic));
            }

            // The group's flag is read before the characteristic's, and the result decides which
            // message is thrown.
            var forVariables = (bool)await GetForVariablesAsync(token).ConfigureAwait(false);
            if (forVariables == (bool)await characteristic.GetIsVariableAsync(token).ConfigureAwait(false))
            {
                return;
            }

            throw new InvalidOperationException(forVariables
                ? SelroLia.DOCs.Resources.Strings.Messages.VariableGroupContainsNonVariableCharacteristicsError
                : SelroLia.DOCs.Resources.Strings.Messages.NonVariableGroupContainsVariableCharacteristicsError);
        }

        /// <summary>Этот класс содержит <see cref="Guid"/> параметров Группы характеристик.</summary>
        public class FieldKeys
        {
          /// <summary>Параметр типа String: Наименование.</summary>
		  public static readonly Guid Name = new Guid("8e24812f-f097-4a9b-9736-b160bf09cd7a");
          /// <summary>Параметр типа Guid: Класс группы характеристик.</summary>
		  public static readonly Guid CharacteristicGroupClassObject = new Guid("27b6e8fe-733b-4ff6-9f09-fd5deb9758f0");
          /// <summary>Параметр типа Boolean: Параметр группы характеристик, содержит признак того, что это группа характеристик переменных.</summary>
		  public static readonly Guid ForVariables = new Guid("1ed95228-b2f3-48be-ae2b-a5d0b3490966");
		}

        /// <summary>Этот класс содержит <see cref="Guid"/> связей Группы характеристик.</summary>
        public class RelationKeys
        {
        	/// <summary>Вложенная Характеристика</summary>
			public static readonly Guid LinkGroupCharacteristics = new Guid("5c5a369d-1baf-4e1b-b35b-be0367c71d90");
		}
	}
}
