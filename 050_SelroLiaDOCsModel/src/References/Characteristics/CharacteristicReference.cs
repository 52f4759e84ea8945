/*
 * Creates, links, unlinks, clears and copies characteristic objects that hang off other reference
 * objects through one-to-many links. New characteristics are built from a characteristic class
 * object, or as variable copies of existing characteristics, and are then ended through a save set
 * or on their own. Removal and clearing run inside the link master's Modify or ModifyAsync call,
 * passing commitChange: false and an optional save set. With a save set, deletions are queued on
 * it; without one, objects are deleted at once. The clearing paths first batch-load any unloaded
 * characteristic links, collect the characteristic groups in use, clear each link and then try to
 * delete groups left empty. Most public operations have a synchronous and an asynchronous form
 * that follow the same steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Characteristics
{
   /// <summary>
   /// Typed reference over the group identified by ReferenceId, whose objects are
   /// CharacteristicReferenceObject instances.
   /// </summary>
   public class CharacteristicReference : SpecialReference<CharacteristicReferenceObject>
   {
      #region Constructors, fields, properties, methods

      /// <summary>
      /// Factory the framework uses to build this reference and its class tree from a master
      /// parameter group.
      /// </summary>
      public class Factory : SpecialReferenceFactory<CharacteristicReference, CharacteristicTypes>
      {
         /// <summary>
         /// Internal, so code outside this assembly cannot create a factory.
         /// </summary>
         internal Factory()
         {
         }

         /// <summary>
         /// Создает экземпляр справочника
         /// </summary>
         /// <param name="masterGroup">Владелец</param>
         /// <returns>Экземпляр справочника</returns>
         public override CharacteristicReference CreateReference(ParameterGroup masterGroup)
         {
            // Goes through the private constructor, which takes the master group directly instead
            // of a connection.
            return new CharacteristicReference(masterGroup);
         }

         /// <inheritdoc/>
         public override CharacteristicTypes CreateClassTree(ParameterGroup masterGroup)
         {
            // Builds the class tree that the Classes property later casts back to
            // CharacteristicTypes.
            return new CharacteristicTypes(masterGroup);
         }

         /// <inheritdoc/>
         public override void LoadRequiredParameters(LoadSettings settings, bool oneToOneLink)
         {
            base.LoadRequiredParameters(settings, oneToOneLink);
            // Adds the characteristic group relation to the required load settings, so every load
            // through this factory also fetches each characteristic's group link.
            settings.AddRelation(CharacteristicReferenceObject.RelationKeys.CharacteristicGroup);
         }
      }

      /// <summary>
      /// Идентификатор группы в которой хранятся все характеристики
      /// </summary>
      public static readonly Guid ReferenceId = SystemParameterGroups.CharacteristicObjects;

      /// <summary>
      /// Public entry point: binds the reference to a connection and always to the ReferenceId
      /// group.
      /// </summary>
      public CharacteristicReference(ServerConnection connection)
         : base(connection, ReferenceId)
      {
      }

      /// <summary>
      /// Used only by Factory.CreateReference, where the master group is already known.
      /// </summary>
      private CharacteristicReference(ParameterGroup masterGroup)
         : base(masterGroup)
      {
      }

      /// <summary>
      /// Классы характеристик
      /// </summary>
      public CharacteristicTypes Classes
      {
         get
         {
            // A plain cast, so it throws InvalidCastException if base.Classes holds any other
            // class tree type.
            return (CharacteristicTypes)base.Classes;
         }
      }

      protected override CharacteristicReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
      {
         // Any class that is not a CharacteristicType yields null, so objects of such classes are
         // not created through this reference.
         CharacteristicType characteristicType = classObject as CharacteristicType;
         if (characteristicType == null)
            return null;

         _ = characteristicType.IsCharacterReference;
         return new CharacteristicReferenceObject(this);
      }

      /// <summary>
      /// Builds one characteristic from a class object by copying its id, name, symbol, data type
      /// and variable flag, then ends the changes before returning. The group may be null; the
      /// class object may not.
      /// </summary>
      public CharacteristicReferenceObject CreateCharacteristic(CharacteristicClassReferenceObject characteristicClassObject, CharacteristicGroupReferenceObject characteristicGroupObject)
      {
         if (characteristicClassObject == null)
            throw new ArgumentNullException(nameof(characteristicClassObject));

         CharacteristicReferenceObject newCharacteristicObject = CreateReferenceObject();

         // CharacterTypeID stores the Id of the class object, which ties the new characteristic
         // back to its class.
         newCharacteristicObject.CharacterTypeID.Value = characteristicClassObject.Id;
         newCharacteristicObject.Name.Value = characteristicClassObject.Name;
         newCharacteristicObject.Symbol.Value = characteristicClassObject.Symbol;
         newCharacteristicObject.DataType.Value = characteristicClassObject.DataType;
         newCharacteristicObject.IsVariable.Value = characteristicClassObject.IsVariable;

         // The unit is assigned only when the class has one, so a null measure never overwrites
         // the new object's default link.
         Unit linkClassCharacteristicMeasure = characteristicClassObject.LinkClassCharacteristicMeasure;
         if (linkClassCharacteristicMeasure != null)
            newCharacteristicObject.LinkCharacterMeasure = linkClassCharacteristicMeasure;

         if (characteristicGroupObject != null)
            newCharacteristicObject.CharacteristicGroup = characteristicGroupObject;

         // If the new object belongs to a save set, the whole set is ended so that related objects
         // are stored together; otherwise only this object is ended.
         var newObjectSaveSet = newCharacteristicObject.SaveSet;
         if (newObjectSaveSet != null)
            newObjectSaveSet.EndChanges();
         else
            newCharacteristicObject.EndChanges();

         return newCharacteristicObject;
      }

      /// <summary>
      /// Asynchronous form of CreateCharacteristic. It reads each class property through its async
      /// getter one at a time and passes the token to every call, including the final
      /// EndChangesAsync.
      /// </summary>
      public async ValueTask<CharacteristicReferenceObject> CreateCharacteristicAsync(
         CharacteristicClassReferenceObject characteristicClassObject,
         CharacteristicGroupReferenceObject characteristicGroupObject = null,
         CancellationToken token = default)
      {
         if (characteristicClassObject == null)
            throw new ArgumentNullException(nameof(characteristicClassObject));

         CharacteristicReferenceObject newCharacteristicObject = CreateReferenceObject();

         newCharacteristicObject.CharacterTypeID.Value = characteristicClassObject.Id;
         // The values are awaited in sequence, so a cancellation between reads leaves a new,
         // unended object behind.
         newCharacteristicObject.Name.Value = await characteristicClassObject.GetNameAsync(token).ConfigureAwait(false);
         newCharacteristicObject.Symbol.Value = await characteristicClassObject.GetSymbolAsync(token).ConfigureAwait(false);
         newCharacteristicObject.DataType.Value = await characteristicClassObject.GetDataTypeAsync(token).ConfigureAwait(false);
         newCharacteristicObject.IsVariable.Value = await characteristicClassObject.GetIsVariableAsync(token).ConfigureAwait(false);

         Unit linkClassCharacteristicMeasure = await characteristicClassObject.GetLinkClassCharacteristicMeasureAsync(token).ConfigureAwait(false);
         if (linkClassCharacteristicMeasure != null)
            newCharacteristicObject.LinkCharacterMeasure = linkClassCharacteristicMeasure;

         if (characteristicGroupObject != null)
            newCharacteristicObject.CharacteristicGroup = characteristicGroupObject;

         // Same choice as the synchronous form: end the owning save set if one exists, else end
         // just this object.
         var newObjectSaveSet = newCharacteristicObject.SaveSet;
         if (newObjectSaveSet != null)
            await newObjectSaveSet.EndChangesAsync(token).ConfigureAwait(false);
         else
            await newCharacteristicObject.EndChangesAsync(token).ConfigureAwait(false);

         return newCharacteristicObject;
      }

      /// <summary>
      /// Makes fresh variable copies of the given characteristics and ends them in one batch. A
      /// null or empty input returns an empty array without creating anything.
      /// </summary>
      public IReadOnlyList<CharacteristicReferenceObject> CreateCharacteristics(IEnumerable<CharacteristicReferenceObject> characteristicObjects)
      {
         if (characteristicObjects.IsNullOrEmpty())
            return Array.Empty<CharacteristicReferenceObject>();

         // Non-variable inputs are skipped, so the result can be shorter than the input. For
         // example, five inputs with two marked variable give two new objects.
         var variableCharacteristics = characteristicObjects.Where(c => c.IsVariable).ToArray();
         var createdCharacteristics = new List<CharacteristicReferenceObject>(variableCharacteristics.Length);

         foreach (var characteristic in variableCharacteristics)
         {
            var newCharacteristic = CreateVariableCharacteristic(characteristic);
            createdCharacteristics.Add(newCharacteristic);
         }

         // All new objects are ended together after the loop rather than one at a time.
         EndChanges(createdCharacteristics);

         return createdCharacteristics;
      }

      /// <summary>
      /// Same as CreateCharacteristics. Only the final batch end is asynchronous; the copies
      /// themselves are built synchronously.
      /// </summary>
      public async ValueTask<IReadOnlyList<CharacteristicReferenceObject>> CreateCharacteristicsAsync(IEnumerable<CharacteristicReferenceObject> characteristicObjects, CancellationToken token)
      {
         if (characteristicObjects.IsNullOrEmpty())
            return Array.Empty<CharacteristicReferenceObject>();

         var variableCharacteristics = characteristicObjects.Where(c => c.IsVariable).ToArray();
         var createdCharacteristics = new List<CharacteristicReferenceObject>(variableCharacteristics.Length);

         foreach (var characteristic in variableCharacteristics)
         {
            var newCharacteristic = CreateVariableCharacteristic(characteristic);
            createdCharacteristics.Add(newCharacteristic);
         }

         await EndChangesAsync(createdCharacteristics, token).ConfigureAwait(false);

         return createdCharacteristics;
      }

      /// <summary>
      /// Creates one characteristic per class object in characteristicTypes, ends them all, and
      /// then links each one to referenceObject through the link identified by linkGuid. Unlike
      /// CreateCharacteristic, it does not copy IsVariable and sets no group.
      /// </summary>
      public IReadOnlyList<CharacteristicReferenceObject> CreateCharacteristicsByClassifiers(ReferenceObject referenceObject, Guid linkGuid, List<CharacteristicClassReferenceObject> characteristicTypes)
      {
         var createdCharacteristics = new List<CharacteristicReferenceObject>(characteristicTypes.Count);

         foreach (var characteristicType in characteristicTypes)
         {
            CharacteristicReferenceObject newCharacteristicObject = CreateReferenceObject();

            newCharacteristicObject.Name.Value = characteristicType.Name;
            newCharacteristicObject.CharacterTypeID.Value = characteristicType.Id;
            newCharacteristicObject.DataType.Value = characteristicType.DataType;
            newCharacteristicObject.Symbol.Value = characteristicType.Symbol;

            // The measure is copied only when the class defines one.
            Unit linkClassCharacteristicMeasure = characteristicType.LinkClassCharacteristicMeasure;
            if (linkClassCharacteristicMeasure != null)
               newCharacteristicObject.LinkCharacterMeasure = linkClassCharacteristicMeasure;

            createdCharacteristics.Add(newCharacteristicObject);
         }

         // The new characteristics are ended before any link to them is added to referenceObject.
         EndChanges(createdCharacteristics);

         // Each link is added in its own Modify call on the owning object, once per created
         // characteristic.
         foreach (var characteristic in createdCharacteristics)
         {
            referenceObject.Modify(ro => ro.AddLinkedObject(linkGuid, characteristic));
         }

         return createdCharacteristics;
      }

      [Obsolete("Use prototype.CreateCopy")]
      public ReferenceObjectCopySet CopyCharacteristic(CharacteristicReferenceObject prototype)
      {
         throw new NotImplementedException("Use prototype.CreateCopy");
      }

      /// <summary>
      /// Builds an unended copy of an existing characteristic for the batch methods above.
      /// CharacterTypeID receives the source characteristic's own Id, IsVariable is forced to true,
      /// and the data type and group are not copied.
      /// </summary>
      private CharacteristicReferenceObject CreateVariableCharacteristic(CharacteristicReferenceObject characteristicObject)
      {
         CharacteristicReferenceObject newCharacteristicObject = CreateReferenceObject();

         newCharacteristicObject.CharacterTypeID.Value = characteristicObject.Id;
         newCharacteristicObject.Name.Value = characteristicObject.Name;
         newCharacteristicObject.Symbol.Value = characteristicObject.Symbol;
         // The copy is always variable, whatever the flag on the source.
         newCharacteristicObject.IsVariable.Value = true;

         ReferenceObject linkClassCharacteristicMeasure = characteristicObject.LinkCharacterMeasure;
         if (linkClassCharacteristicMeasure != null)
            newCharacteristicObject.LinkCharacterMeasure = linkClassCharacteristicMeasure;

         return newCharacteristicObject;
      }

      [Obsolete("Use RemoveLinkedCharacteristic(OneToManyLink characteristicsLink, CharacteristicReferenceObject characteristicObject, ReferenceObjectSaveSet saveSet)")]
      public static bool RemoveLinkedCharacteristic(OneToManyLink characteristicLink, CharacteristicReferenceObject characteristicObject)
      {
         // Passing a null save set makes the overload delete objects immediately instead of
         // queuing them.
         return RemoveLinkedCharacteristic(characteristicLink, characteristicObject, null);
      }

      /// <summary>
      /// Unlinks one characteristic from characteristicsLink and deletes it when it is variable or
      /// when no usage is reported for it. Returns true for variable characteristics; otherwise it
      /// returns the result of RemoveLinkedObject.
      /// </summary>
      public static bool RemoveLinkedCharacteristic(OneToManyLink characteristicsLink, CharacteristicReferenceObject characteristicObject, ReferenceObjectSaveSet saveSet)
      {
         ThrowIfCantRemoveLinkedCharacteristics(characteristicsLink, characteristicObject);

         bool result = false;

         // Both flags start from the variable flag. delete can then widen to cover unused
         // non-variable characteristics, while deleteVariable keeps the original value.
         bool delete = characteristicObject.IsVariable;
         bool deleteVariable = delete;
         // Usages are checked only when the characteristic is not variable, because the ||
         // short-circuits the call.
         delete = delete || (!characteristicObject.CharacteristicUsagesExists(characteristicsLink));

         characteristicsLink.MasterObject.Modify(
               _ =>
               {
                  // For a variable characteristic the || skips RemoveLinkedObject, so its link is
                  // not removed here and the deletion below covers it. For example, a variable
                  // characteristic returns true without calling RemoveLinkedObject. A non-variable
                  // one that still has usages is only unlinked.
                  result = deleteVariable || characteristicsLink.RemoveLinkedObject(characteristicObject);

                  if (!delete)
                     return;

                  // Without a save set the object is deleted at once; with one, the deletion is
                  // queued so it is saved together with the master's changes.
                  if (saveSet == null)
                     characteristicObject.Delete();
                  else
                     saveSet.AddObjectToDelete(characteristicObject);
               },
               saveSet,
               commitChange: false);

         return result;
      }

      [Obsolete("Use RemoveLinkedCharacteristicAsync(OneToManyLink characteristicsLink, CharacteristicReferenceObject characteristicObject, ReferenceObjectSaveSet saveSet, CancellationToken token = default)")]
      public static ValueTask<bool> RemoveLinkedCharacteristicAsync(OneToManyLink characteristicLink, CharacteristicReferenceObject characteristicObject, CancellationToken token = default)
      {
         // Forwards with a null save set, so the deletion happens immediately.
         return RemoveLinkedCharacteristicAsync(characteristicLink, characteristicObject, null, token);
      }

      /// <summary>
      /// Asynchronous form of RemoveLinkedCharacteristic with the same decision rules. The variable
      /// flag and the usage check are awaited before ModifyAsync starts.
      /// </summary>
      public static async ValueTask<bool> RemoveLinkedCharacteristicAsync(OneToManyLink characteristicsLink, CharacteristicReferenceObject characteristicObject, ReferenceObjectSaveSet saveSet, CancellationToken token = default)
      {
         ThrowIfCantRemoveLinkedCharacteristics(characteristicsLink, characteristicObject);

         bool result = false;

         // The usage check on the next lines is awaited only when this value is false.
         bool delete = await characteristicObject.GetIsVariableAsync(token).ConfigureAwait(false);
         bool deleteVariable = delete;
         delete = delete || (!await characteristicObject.CharacteristicUsagesExistsAsync(characteristicsLink, token).ConfigureAwait(false));

         await characteristicsLink.MasterObject.ModifyAsync(
               async (_, t) =>
               {
                  // The token t supplied by ModifyAsync is used inside the callback rather than
                  // the outer token.
                  result = deleteVariable || await characteristicsLink.RemoveLinkedObjectAsync(characteristicObject, t).ConfigureAwait(false);

                  if (!delete)
                     return;

                  if (saveSet == null)
                     await characteristicObject.DeleteAsync(t).ConfigureAwait(false);
                  else
                     saveSet.AddObjectToDelete(characteristicObject);
               },
               saveSet,
               commitChange: false,
               token: token).ConfigureAwait(false);

         return result;
      }

      /// <summary>
      /// Проверка наличия связей на группы характеристик
      /// </summary>
      /// <param name="classObject">Класс объекта</param>
      /// <returns>true, если есть связи на группы характеристик</returns>
      public static bool ContainsLinkedCharacteristicsGroups(ClassObject classObject)
      {
         if (classObject == null)
            throw new ArgumentNullException(nameof(classObject));

         // Classes whose main group is the characteristic group objects group always return false.
         // Other classes return true if they have a one-to-many link to the ReferenceId group.
         return classObject.MainGroup.Guid != SystemParameterGroups.CharacteristicGroupObjects && classObject.OneToManyLinks.FindLinkTo(ReferenceId) != null;
      }

      public static async ValueTask<bool> ContainsLinkedCharacteristicsGroupsAsync(ClassObject classObject, CancellationToken token = default)
      {
         if (classObject == null)
            throw new ArgumentNullException(nameof(classObject));

         // The async link lookup runs only when the main group check passes, because &&
         // short-circuits.
         return classObject.MainGroup.Guid != SystemParameterGroups.CharacteristicGroupObjects && await classObject.OneToManyLinks.FindLinkToAsync(ReferenceId, token).ConfigureAwait(false) != null;
      }

      /// <summary>
      /// Получить связи на группы характеристик
      /// </summary>
      /// <param name="classObject">Класс объекта</param>
      /// <returns>Связи на группы характеристик</returns>
      public static ParameterGroup[] GetLinkedCharacteristicsGroups(ClassObject classObject)
      {
         if (classObject == null)
            throw new ArgumentNullException(nameof(classObject));

         // Returns every one-to-many link group of the class that points at ReferenceId. An empty
         // array is returned for the characteristic group objects class itself.
         return
            classObject.MainGroup.Guid != SystemParameterGroups.CharacteristicGroupObjects
               ? classObject.OneToManyLinks.FindLinksTo(ReferenceId)
               : Array.Empty<ParameterGroup>();
      }

      public static async ValueTask<ParameterGroup[]> GetLinkedCharacteristicsGroupsAsync(ClassObject classObject, CancellationToken token = default)
      {
         if (classObject == null)
            throw new ArgumentNullException(nameof(classObject));

         // Loads the class's one-to-many links asynchronously before searching them, while the
         // synchronous form uses the OneToManyLinks property.
         return classObject.MainGroup.Guid != SystemParameterGroups.CharacteristicGroupObjects
               ? await (await classObject.GetOneToManyLinksAsync(token).ConfigureAwait(false)).FindLinksToAsync(ReferenceId, token).ConfigureAwait(false)
               : Array.Empty<ParameterGroup>();
      }

      /// <summary>
      /// Удаляет все связанные характеристики
      /// </summary>
      public static bool ClearLinkedCharacteristics(OneToManyLink characteristicsLink, ReferenceObjectSaveSet saveSet)
      {
         // Validates the link and its master, and checks that the link targets a
         // CharacteristicReference, before any linked object is read.
         ThrowIfCantChangeLinkedCharacteristics(characteristicsLink);
         var characteristics = characteristicsLink.GetLinkedObjects<CharacteristicReferenceObject>().ToArray();

         // Returns false only when nothing is linked. Any non-empty link makes the method return
         // true.
         if (characteristics.Length == 0)
            return false;

         List<CharacteristicReferenceObject> characteristicsToRemove = new List<CharacteristicReferenceObject>();
         List<CharacteristicReferenceObject> characteristicsToDelete = new List<CharacteristicReferenceObject>();

         // Sorts each characteristic into a remove list and a delete list. For example, with
         // variable A, non-variable B that has usages and non-variable C that has none, the remove
         // list is B and C and the delete list is A and C.
         foreach (var characteristic in characteristics)
         {
            if (characteristic.IsVariable.Value)
            {
               characteristicsToDelete.Add(characteristic);
            }
            else
            {
               characteristicsToRemove.Add(characteristic);
               if (!characteristic.CharacteristicUsagesExists(characteristicsLink))
               {
                  characteristicsToDelete.Add(characteristic);
               }
            }
         }

         // All unlinking and deletion happen in one Modify on the master object, and with a save
         // set the deletions are only queued.
         characteristicsLink.MasterObject.Modify(
            _ =>
            {
               foreach (var characteristic in characteristicsToRemove)
               {
                  characteristicsLink.RemoveLinkedObject(characteristic);
               }
               // The static Delete call removes the whole batch at once when no save set is given.
               if (saveSet == null)
                  Delete(characteristicsToDelete);
               else
                  saveSet.AddObjectsToDelete(characteristicsToDelete);
            }
            , saveSet, commitChange: false);

         return true;

      }

      /// <summary>
      /// Asynchronous form of the link-based ClearLinkedCharacteristics, using the same sorting
      /// rules.
      /// </summary>
      public static async ValueTask<bool> ClearLinkedCharacteristicsAsync(OneToManyLink characteristicsLink, ReferenceObjectSaveSet saveSet, CancellationToken token = default)
      {
         ThrowIfCantChangeLinkedCharacteristics(characteristicsLink);

         var characteristics = (await characteristicsLink.GetLinkedObjectsAsync<CharacteristicReferenceObject>(token).ConfigureAwait(false)).ToArray();

         if (characteristics.Length == 0)
            return false;

         List<CharacteristicReferenceObject> characteristicsToRemove = new List<CharacteristicReferenceObject>();
         List<CharacteristicReferenceObject> characteristicsToDelete = new List<CharacteristicReferenceObject>();

         foreach (var characteristic in characteristics)
         {
            // The async getter's result is compared as a nullable value, so a null flag counts as
            // not variable and the characteristic goes down the unlink path.
            if ((await characteristic.GetIsVariableAsync(token).ConfigureAwait(false))?.Value == true)
            {
               characteristicsToDelete.Add(characteristic);
            }
            else
            {
               characteristicsToRemove.Add(characteristic);
               if (!await characteristic.CharacteristicUsagesExistsAsync(characteristicsLink, token).ConfigureAwait(false))
               {
                  characteristicsToDelete.Add(characteristic);
               }
            }
         }

         await characteristicsLink.MasterObject.ModifyAsync(
            async (_, t) =>
            {
               foreach (var characteristic in characteristicsToRemove)
               {
                  await characteristicsLink.RemoveLinkedObjectAsync(characteristic, t).ConfigureAwait(false);
               }
               if (saveSet == null)
                  await DeleteAsync(characteristicsToDelete, t).ConfigureAwait(false);
               else
                  saveSet.AddObjectsToDelete(characteristicsToDelete);
            }
            , saveSet, commitChange: false, token: token).ConfigureAwait(false);

         return true;

      }

      /// <summary>
      /// Очищает значения всех характеристик, а также группы характеристик у объекта
      /// </summary>
      /// <param name="sourceObject">Объект - источник</param>
      /// <param name="saveSet">Набор для сохранения объектов</param>
      /// <returns>Возвращает true, если очистка произошла успешно</returns>
      public static bool ClearLinkedCharacteristics(ReferenceObject sourceObject, ReferenceObjectSaveSet saveSet)
      {
         // Clears every characteristic link of one object and then tries to delete the
         // characteristic groups those characteristics belonged to.
         if (sourceObject == null)
            throw new ArgumentNullException(nameof(sourceObject));

         // A class without characteristic links, or the characteristic group class itself, returns
         // false here.
         var groupsToClear = GetLinkedCharacteristicsGroups(sourceObject.Class);
         if (groupsToClear == null || groupsToClear.Length <= 0)
            return false;

         // Batch-loads any characteristic links of this object that are not loaded yet, so the
         // lookups below see the linked objects.
         TryLoadCharacteristicsLinks(sourceObject.Reference, new[] { sourceObject }, groupsToClear);
         // Links that are not found, or are not one-to-many, are filtered out by OfType.
         var characteristicsLinks = groupsToClear.Select(sourceObject.Links.ToMany.Find).OfType<OneToManyLink>().ToArray();
         // Groups are collected before clearing, because clearing unlinks or deletes the
         // characteristics and their groups could no longer be reached through these links.
         var characteristicGroups = characteristicsLinks.SelectMany(l => l.GetLinkedObjects<CharacteristicReferenceObject>())
                                                        .Select(c => c.CharacteristicGroup)
                                                        .SkipNulls()
                                                        .ToHashSet();

         var isChanged = false;

         // |= keeps isChanged true once any link or group reports a change, and every link is
         // still processed.
         foreach (var r in characteristicsLinks)
         {
            isChanged |= ClearLinkedCharacteristics(r, saveSet);
         }

         // Each collected group is passed to DeleteEmptyCharacteristicGroup, which decides whether
         // the group is empty and, if so, deletes it or queues it on saveSet.
         foreach (var characteristicGroup in characteristicGroups)
         {
            isChanged |= CharacteristicGroupReference.DeleteEmptyCharacteristicGroup(characteristicGroup, saveSet);
         }

         return isChanged;
      }

      /// <summary>
      /// Асинхронно очищает значения всех характеристик, а также группы характеристик у объекта
      /// </summary>
      /// <param name="sourceObject">Объект - источник</param>
      /// <param name="saveSet">Набор для сохранения объектов</param>
      /// <returns>Возвращает true, если очистка произошла успешно</returns>
      public static async ValueTask<bool> ClearLinkedCharacteristicsAsync(ReferenceObject sourceObject, ReferenceObjectSaveSet saveSet, CancellationToken token = default)
      {
         if (sourceObject == null)
            throw new ArgumentNullException(nameof(sourceObject));

         // Asynchronous form of the single-object clear. It follows the same order: load links,
         // collect groups, clear links, then delete empty groups.
         var groupsToClear = await GetLinkedCharacteristicsGroupsAsync(sourceObject.Class, token).ConfigureAwait(false);
         if (groupsToClear == null || groupsToClear.Length <= 0)
            return false;

         await TryLoadCharacteristicsLinksAsync(sourceObject.Reference, new[] { sourceObject }, groupsToClear, token).ConfigureAwait(false);
         var characteristicsLinks = groupsToClear.Select(sourceObject.Links.ToMany.Find).OfType<OneToManyLink>().ToArray();
         // Groups are gathered in an explicit loop because each characteristic's group is read
         // through an awaited getter.
         HashSet<CharacteristicGroupReferenceObject> characteristicGroups = new HashSet<CharacteristicGroupReferenceObject>();
         foreach (var link in characteristicsLinks)
         {
            var characteristics = await link.GetLinkedObjectsAsync<CharacteristicReferenceObject>(token).ConfigureAwait(false);
            foreach (var characteristic in characteristics)
            {
               var group = await characteristic.GetCharacteristicGroupAsync(token).ConfigureAwait(false);
               if (group != null)
               {
                  characteristicGroups.Add(group);
               }
            }
         }

         var isChanged = false;

         foreach (var r in characteristicsLinks)
         {
            isChanged |= await ClearLinkedCharacteristicsAsync(r, saveSet, token).ConfigureAwait(false);
         }

         foreach (var characteristicGroup in characteristicGroups)
         {
            isChanged |= await CharacteristicGroupReference.DeleteEmptyCharacteristicGroupAsync(characteristicGroup, saveSet, token).ConfigureAwait(false);
         }

         return isChanged;
      }

      /// <summary>
      /// Multi-object form of the clear. A null collection throws, and an empty one returns false.
      /// </summary>
      internal static bool ClearLinkedCharacteristics(ICollection<ReferenceObject> sourceObjects, ReferenceObjectSaveSet saveSet)
      {
         if (sourceObjects == null)
            throw new ArgumentNullException(nameof(sourceObjects));

         if (sourceObjects.IsEmpty())
            return false;

         // Distinct().SingleOrDefault() requires every source object to share one class; objects
         // of two or more classes make SingleOrDefault throw InvalidOperationException.
         var groupsToClear = GetLinkedCharacteristicsGroups(sourceObjects.Select(o => o.Class).Distinct().SingleOrDefault());
         if (groupsToClear == null || groupsToClear.Length <= 0)
            return false;

         // Objects are grouped by their reference so that missing links are loaded in one batch
         // per reference instead of one call per object.
         var byRef = sourceObjects.ToLookup(o => o.Reference);
         foreach (var r in byRef)
            TryLoadCharacteristicsLinks(r.Key, r, groupsToClear);

         var isChanged = false;

         // Groups are collected per object, and for each object they are collected before that
         // object's links are cleared.
         foreach (var sourceObject in sourceObjects)
         {
            var characteristicsLinks = groupsToClear.Select(sourceObject.Links.ToMany.Find).OfType<OneToManyLink>().ToArray();
            var characteristicGroups =
               characteristicsLinks
                  .SelectMany(l => l.GetLinkedObjects<CharacteristicReferenceObject>())
                  .Select(c => c.CharacteristicGroup)
                  .SkipNulls()
                  .ToHashSet();

            foreach (var r in characteristicsLinks)
            {
               isChanged |= ClearLinkedCharacteristics(r, saveSet);
            }

            foreach (var characteristicGroup in characteristicGroups)
            {
               isChanged |= CharacteristicGroupReference.DeleteEmptyCharacteristicGroup(characteristicGroup, saveSet);
            }
         }

         return isChanged;
      }

      internal static async ValueTask<bool> ClearLinkedCharacteristicsAsync(ICollection<ReferenceObject> sourceObjects, ReferenceObjectSaveSet saveSet, CancellationToken token = default)
      {
         if (sourceObjects == null)
            throw new ArgumentNullException(nameof(sourceObjects));

         if (sourceObjects.IsEmpty())
            return false;

         // Same single-class rule as the synchronous form: mixed classes make SingleOrDefault
         // throw.
         var groupsToClear = await GetLinkedCharacteristicsGroupsAsync(sourceObjects.Select(o => o.Class).Distinct().SingleOrDefault(), token).ConfigureAwait(false);
         if (groupsToClear == null || groupsToClear.Length <= 0)
            return false;

         var byRef = sourceObjects.ToLookup(o => o.Reference);
         foreach (var r in byRef)
            await TryLoadCharacteristicsLinksAsync(r.Key, r, groupsToClear, token).ConfigureAwait(false);

         var isChanged = false;

         // Each object is processed on its own: load its groups asynchronously, clear its links,
         // then try to delete groups left empty.
         foreach (var sourceObject in sourceObjects)
         {
            var characteristicsLinks = groupsToClear.Select(sourceObject.Links.ToMany.Find).OfType<OneToManyLink>().ToArray();
            HashSet<CharacteristicGroupReferenceObject> characteristicGroups = new HashSet<CharacteristicGroupReferenceObject>();
            foreach (var link in characteristicsLinks)
            {
               var characteristics = await link.GetLinkedObjectsAsync<CharacteristicReferenceObject>(token).ConfigureAwait(false);
               foreach (var characteristic in characteristics)
               {
                  var group = await characteristic.GetCharacteristicGroupAsync(token).ConfigureAwait(false);
                  if (group != null)
                  {
                     characteristicGroups.Add(group);
                  }
               }
            }

            foreach (var r in characteristicsLinks)
            {
               isChanged |= await ClearLinkedCharacteristicsAsync(r, saveSet, token).ConfigureAwait(false);
            }

            foreach (var characteristicGroup in characteristicGroups)
            {
               isChanged |= await CharacteristicGroupReference.DeleteEmptyCharacteristicGroupAsync(characteristicGroup, saveSet, token).ConfigureAwait(false);
            }
         }

         return isChanged;
      }

      /// <summary>
      /// Копирование характеристик в объект назначения
      /// </summary>
      /// <param name="sourceLink">Связь на характеристики исходного объекта (для существующих характеристик)</param>
      /// <param name="context">Описание контекста копирования</param>
      /// <returns>Созданные характеристики для объекта назначения</returns>
      internal static HashSet<ReferenceObject> CopyFrom(OneToManyLink sourceLink, CopyReferenceObjectsContext context)
      {
         // Copies every characteristic on sourceLink into the characteristic reference on the same
         // connection and gives the copies copied groups. Each source group is copied once.
         // Returns the set of copied characteristics and groups.
         if (sourceLink == null)
            throw new ArgumentNullException(nameof(sourceLink));

         if (context == null)
            throw new ArgumentNullException(nameof(context));

         // The link must point at the characteristics group. Otherwise ArgumentException is
         // thrown.
         if (sourceLink.LinkReference.ParameterGroup.Guid != ReferenceId)
            throw new ArgumentException(nameof(sourceLink.LinkReference));

         var connection = sourceLink.LinkReference.Connection;
         // storage and characteristicGroupsStorage are the copy targets, and
         // srcCharacteristicGroups is a separate reference used only to resolve the source groups
         // during loading.
         var storage = connection.CreateReference<CharacteristicReference>();
         var characteristicGroupsStorage = connection.CreateReference<CharacteristicGroupReference>();
         var srcCharacteristicGroups = connection.CreateReference<CharacteristicGroupReference>();

         var relationCharacteristicGroupGuid = CharacteristicReferenceObject.RelationKeys.CharacteristicGroup;
         var relationLinkGroupCharacteristicsGuid = CharacteristicGroupReferenceObject.RelationKeys.LinkGroupCharacteristics;

         // Loads the source characteristics with the group relation bound to
         // srcCharacteristicGroups, so GetObjectFromReference below can resolve each group from
         // that reference.
         ReferenceObjectCollection srcCharacteristics = sourceLink.Objects;
         var loadSettings = new LoadSettings(srcCharacteristics.LoadSettings);
         loadSettings.AddRelation(relationCharacteristicGroupGuid).StaticReference = srcCharacteristicGroups;
         srcCharacteristics.Load(loadSettings, -1);

         var copySet = context.CopySet;
         // When the context already has a copy set, the caller owns it and it is not ended here. A
         // set created locally is ended at the bottom of the method.
         bool needEndChanges = copySet != null;
         if (copySet == null)
         {
            copySet = new ReferenceObjectCopySet(context, sourceLink.LinkReference.PrototypeMode);
         }

         // Characteristic copies skip the group relation, so the group link is set by hand below
         // to point at the copied group instead of the source group.
         CopyReferenceObjectsContext contextCharacteristics = new CopyReferenceObjectsContext(context) { CopySet = copySet };
         contextCharacteristics.Skip.Add(relationCharacteristicGroupGuid);

         // Group copies skip their link back to the characteristics, so copying a group does not
         // copy its characteristics again.
         CopyReferenceObjectsContext contextCharacteristicGroups = new CopyReferenceObjectsContext(context) { CopySet = copySet };
         contextCharacteristicGroups.Skip.Add(relationLinkGroupCharacteristicsGuid);

         var count = srcCharacteristics.CountLoaded;
         // Capacity is twice the loaded count, enough for each characteristic and one group per
         // characteristic.
         HashSet<ReferenceObject> dstCharacteristics = new HashSet<ReferenceObject>(count * 2);
         Dictionary<int, CharacteristicGroupReferenceObject> dstGroupsByIds = new Dictionary<int, CharacteristicGroupReferenceObject>(count);

         foreach (CharacteristicReferenceObject srcCharacteristic in srcCharacteristics.OfType<CharacteristicReferenceObject>())
         {
            // Resolved with StaticReferenceLoadSettings.None from the reference already loaded
            // above; a characteristic without a group gives null.
            ReferenceObject srcCharacteristicGroup = srcCharacteristic.CharacteristicGroupLink.GetObjectFromReference(srcCharacteristicGroups, StaticReferenceLoadSettings.None);
            // A null result from CopyTo stops the whole copy with InvalidOperationException.
            var dstCharacteristic = (CharacteristicReferenceObject)srcCharacteristic.CopyTo(storage, ReferenceObject.CopyToOptions.CopyLinks, contextCharacteristics)
               ?? throw new InvalidOperationException("copyObject");
            // The empty Modify with commitChange: false registers the copy with copySet without
            // committing it.
            dstCharacteristic.Modify(_ => { }, copySet, commitChange: false);
            copySet.Add(dstCharacteristic);

            dstCharacteristics.Add(dstCharacteristic);

            if (srcCharacteristicGroup != null)
            {
               // dstGroupsByIds maps source group Id to its copy. For example, two characteristics
               // in source group 7 produce one group copy, and both copies link to it.
               if (!dstGroupsByIds.TryGetValue(srcCharacteristicGroup.Id, out var dstCharacteristicGroup))
               {
                  dstCharacteristicGroup = (CharacteristicGroupReferenceObject)srcCharacteristicGroup?.CopyTo(characteristicGroupsStorage, ReferenceObject.CopyToOptions.CopyLinks, contextCharacteristicGroups)
                     ?? throw new InvalidOperationException("copyGroup");

                  dstGroupsByIds.Add(srcCharacteristicGroup.Id, dstCharacteristicGroup);
               }

               // Points the copied characteristic at the copied group, taking the place of the
               // relation skipped in contextCharacteristics.
               dstCharacteristic.CharacteristicGroupLink.SetLinkedObject(dstCharacteristicGroup);
               dstCharacteristicGroup.Modify(_ => { }, copySet, commitChange: false);
               copySet.Add(dstCharacteristicGroup);
               dstCharacteristics.Add(dstCharacteristicGroup);
            }
         }

         // Only a copy set created by this method is ended here.
         if (!needEndChanges)
            copySet.EndChanges();

         return dstCharacteristics;
      }

      /// <summary>
      /// Loads the given characteristic links for those objects whose links are not loaded yet. It
      /// returns early for a null reference, no objects or no groups.
      /// </summary>
      static void TryLoadCharacteristicsLinks(Reference reference, IEnumerable<ReferenceObject> referenceObjects, ParameterGroup[] toCharacteristicsGroups)
      {
         if (reference == null || referenceObjects.IsEmpty() || toCharacteristicsGroups.Length == 0)
         {
            return;
         }

         // Objects whose characteristic links are all loaded are left out, so already loaded
         // objects are not fetched again.
         var notLoadedObjects = GetObjectsWithNotLoadedCharacteristics(referenceObjects, toCharacteristicsGroups);

         if (notLoadedObjects == null || notLoadedObjects.Count <= 0)
            return;

         // The settings are cloned so that adding relations does not change the reference's own
         // load settings.
         var loadSettings = reference.LoadSettings.Clone();

         foreach (var parameterGroup in toCharacteristicsGroups)
            loadSettings.AddRelation(parameterGroup);

         // One LoadLinks call covers every object that still needs loading.
         reference.LoadLinks(notLoadedObjects, loadSettings);
      }

      /// <summary>
      /// Asynchronous form of TryLoadCharacteristicsLinks, with the same guards and batching.
      /// Relations are added through AddRelationAsync.
      /// </summary>
      private static async ValueTask TryLoadCharacteristicsLinksAsync(
         Reference reference, 
         IEnumerable<ReferenceObject> referenceObjects, 
         ParameterGroup[] toCharacteristicsGroups, 
         CancellationToken token)
      {
         if (reference == null || referenceObjects.IsEmpty() || toCharacteristicsGroups.Length == 0)
         {
            return;
         }

         var notLoadedObjects = GetObjectsWithNotLoadedCharacteristics(referenceObjects, toCharacteristicsGroups);

         if (notLoadedObjects == null || notLoadedObjects.Count <= 0)
            return;

         var loadSettings = reference.LoadSettings.Clone();

         foreach (var parameterGroup in toCharacteristicsGroups)
            await loadSettings.AddRelationAsync(parameterGroup, token).ConfigureAwait(false);

         await reference.LoadLinksAsync(notLoadedObjects, loadSettings, token).ConfigureAwait(false);
      }

      /// <summary>
      /// Returns the objects that have at least one unloaded one-to-many link to the given groups.
      /// Links that are missing or of another kind do not count.
      /// </summary>
      private static List<ReferenceObject> GetObjectsWithNotLoadedCharacteristics(
         IEnumerable<ReferenceObject> referenceObjects,
         ParameterGroup[] toCharacteristicsGroups)
      {
         var notLoadedObjects = new List<ReferenceObject>();
         foreach (var referenceObject in referenceObjects)
         {
            var objectLinks = referenceObject.Links.ToMany;
            foreach (var characteristicsToGroup in toCharacteristicsGroups)
            {
               var linkBase = objectLinks.Find(characteristicsToGroup);
               if (linkBase is OneToManyLink link && !link.IsLoaded)
               {
                  notLoadedObjects.Add(referenceObject);
                  // Stops at the first unloaded link, so each object appears at most once in the
                  // result.
                  break;
               }
            }
         }
         return notLoadedObjects;
      }

      /// <summary>
      /// Rejects a null characteristic first, then applies the same link checks used by the
      /// clearing methods.
      /// </summary>
      private static void ThrowIfCantRemoveLinkedCharacteristics(OneToManyLink characteristicLink, CharacteristicReferenceObject characteristicObject)
      {
         if (characteristicObject == null)
            throw new ArgumentNullException(nameof(characteristicObject));

         ThrowIfCantChangeLinkedCharacteristics(characteristicLink);
      }

      /// <summary>
      /// Checks in order that the link is not null, that it has a master object, and that it points
      /// at a CharacteristicReference. Modify is called on that master, and linked objects are
      /// treated as characteristics.
      /// </summary>
      private static void ThrowIfCantChangeLinkedCharacteristics(OneToManyLink characteristicLink)
      {
         if (characteristicLink == null)
            throw new ArgumentNullException(nameof(characteristicLink));

         if (characteristicLink.MasterObject == null)
            throw new ArgumentException(nameof(characteristicLink.MasterObject));

         if (!(characteristicLink.LinkReference is CharacteristicReference))
            throw new ArgumentException(nameof(characteristicLink.LinkReference));
      }

      #endregion
   }
}
