/*
 * Represents a signature parameter as a leaf step of a search path: it has no child items or
 * operators and reads one SignatureParameter from an object's signatures. The parent sets the
 * scope. Under a SignaturePathItem it covers all signatures and can pass each parameter value that
 * is a ReferenceObject to the next path item. Under a SignatureTypeItem it covers only signatures
 * of that type, optionally narrowed by SignatureIndex to one position among them. GetValue and
 * Match read the object's Signatures collection on each call, and the index takes part in
 * serialization, copying, equality and hashing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ObjectsInstances;
using SelroLia.DOCs.Model.Signatures;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Search.Path
{
    public class SignatureParameterItem : PathItem
    {
        /// <summary>
        /// Zero-based position among signatures of the parent type; any negative value means all of
        /// them.
        /// </summary>
        public int SignatureIndex { get; set; } = -1;

        internal SignatureParameterItem(
          SignatureTypeItem parent,
          SignatureParameter parameter,
          int index = -1)
          : base((PathItem)parent)
        {
            // The base constructor has already run with the parent, so a null parent is rejected
            // only afterwards; the two constructors limit parents to the two signature item kinds
            // that Clone and GetValue handle.
            if (parent == null)
                throw new ArgumentNullException(nameof(parent));
            this.Parameter = parameter;
            this.SignatureIndex = index;
        }

        internal SignatureParameterItem(SignaturePathItem parent, SignatureParameter parameter, int index = -1)
          : base(parent)
        {
            if (parent == null)
                throw new ArgumentNullException(nameof(parent));
            this.Parameter = parameter;
            this.SignatureIndex = index;
        }

        public override IconImage Icon => ParameterInfo.DefaultIcon;

        public override string Name => this.Parameter.GetName();

        public override PathItemType Type => PathItemType.SignatureParameter;

        public SignatureParameter Parameter { get; }

        protected override List<PathItem> GetItems() => new List<PathItem>();

        protected override List<ComparisonOperator> GetOperators()
        {
            return new List<ComparisonOperator>();
        }

        /// <summary>
        /// Copies only under the same two parent kinds the constructors accept; any other parent
        /// throws NotSupportedException.
        /// </summary>
        protected override PathItem Clone(PathItem parent)
        {
            switch (parent)
            {
                case SignaturePathItem _:
                    return new SignatureParameterItem((SignaturePathItem)parent, this.Parameter, this.SignatureIndex);
                case SignatureTypeItem _:
                    return new SignatureParameterItem((SignatureTypeItem)parent, this.Parameter, this.SignatureIndex);
                default:
                    throw new NotSupportedException();
            }
        }

        internal override string Serialize(ObjectSerializationMode mode)
        {
            // Name mode uses the display name, otherwise the enum text; a non-negative index is
            // appended in parentheses, e.g. index 2 gives Name(2), while -1 adds nothing.
            string str = mode == ObjectSerializationMode.Name ? this.Name : this.Parameter.EnumToString<SignatureParameter>();
            return this.SignatureIndex >= 0 ? str + "(" + this.SignatureIndex.ToString() + ")" : str;
        }

        internal override PathItem FindCopyInParent(PathItem parent)
        {
            if (parent == null)
                throw new ArgumentNullException(nameof(parent));
            // Finds the child under the new parent that has the same parameter and copies this
            // index onto it, since the found item need not carry the same index; no match throws
            // with the parameter's enum text.
            SignatureParameterItem childItem = parent.FindChildItem<SignatureParameterItem>((object)this.Parameter, (Func<IEnumerable<SignatureParameterItem>, SignatureParameterItem>)(items => items.FirstOrDefault<SignatureParameterItem>((Func<SignatureParameterItem, bool>)(i => i.Parameter == this.Parameter))));
            if (childItem == null)
                throw new InvalidOperationException(this.Parameter.EnumToString<SignatureParameter>());
            childItem.SignatureIndex = this.SignatureIndex;
            return (PathItem)childItem;
        }

        internal override ObjectValue GetValue(
          int index,
          PathCalculationSettings settings,
          ReferenceObject @object,
          ComplexHierarchyLink link,
          ReferenceObjectInstance objectInstance)
        {
            SignatureCollection signatures = @object.Signatures;
            if (signatures == null)
                return ObjectValue.Null;
            // Under a signature path every signature is used regardless of type, and the index is
            // not applied.
            if (this.Parent is SignaturePathItem)
                return this.GetValueCollection(index, settings, (IEnumerable<Signature>)signatures);
            switch (this.Parent)
            {
                case SignatureTypeItem _:
                    if (this.SignatureIndex < 0)
                        return (ObjectValue)new ListObjectValueCollection(signatures.Where<Signature>((Func<Signature, bool>)(sign => sign.TypeId == ((SignatureTypeItem)this.Parent).SignatureType.Id)).Select<Signature, SignatureObjectValue>((Func<Signature, SignatureObjectValue>)(sign => new SignatureObjectValue(sign, this.Parameter))).ToList<ObjectValue>());
                    // Counts only signatures of the parent type: for types A, B, A and
                    // SignatureIndex 1, the B signature is skipped and the second A signature is
                    // returned; an index past the last match falls through to ObjectValue.Null.
                    int position = 0;
                    int id = ((SignatureTypeItem)this.Parent).SignatureType.Id;
                    foreach (Signature signature in signatures.Where<Signature>((Func<Signature, bool>)(sign => sign.TypeId == id)))
                    {
                        if (this.SignatureIndex == position++)
                            return (ObjectValue)new SignatureObjectValue(signature, this.Parameter);
                    }
                    break;
            }
            return ObjectValue.Null;
        }

        private ObjectValue GetValueCollection(
          int index,
          PathCalculationSettings settings,
          IEnumerable<Signature> signatures)
        {
            // Capacity is the signature count, though continuing paths can add several values per
            // signature or none.
            List<ObjectValue> result = new List<ObjectValue>(signatures.Count<Signature>());
            foreach (Signature signature in signatures)
                this.AddValues(index, settings, result, signature);
            return (ObjectValue)new ListObjectValueCollection((IEnumerable<ObjectValue>)result);
        }

        private void AddValues(
          int index,
          PathCalculationSettings settings,
          List<ObjectValue> result,
          Signature signature)
        {
            // A following path item exists, so the parameter value is followed only when it is a
            // ReferenceObject; other values contribute nothing, and collection results are
            // flattened into one list.
            if (this.Path.Count > index + 1)
            {
                if (!(signature[this.Parameter] is ReferenceObject obj))
                    return;
                ObjectValue objectValue = this.Path[index + 1].GetValue(index + 1, settings, obj, (ComplexHierarchyLink)null, (ReferenceObjectInstance)null);
                if (objectValue.IsCollection)
                    result.AddRange((IEnumerable<ObjectValue>)objectValue);
                else
                    result.Add(objectValue);
            }
            else
                result.Add((ObjectValue)new SignatureObjectValue(signature, this.Parameter));
        }

        internal override bool IsLoaded(
          int index,
          ReferenceObject @object,
          ComplexHierarchyLink link)
        {
            return false;
        }

        internal override bool Match(
          int index,
          ReferenceObject @object,
          ComplexHierarchyLink link,
          ReferenceObjectInstance objectInstance,
          ComparisonOperator @operator,
          object value)
        {
            // Only signatures under a type parent can be matched; a signature path parent or any
            // other parent gives false.
            if (this.Parent is SignaturePathItem)
                return false;
            if (!(this.Parent is SignatureTypeItem parent))
                return false;
            if (@object.Signatures == null)
                return false;
            IEnumerable<object> enumerable = @object.Signatures.Where<Signature>((Func<Signature, bool>)(sign => sign.TypeId == parent.SignatureType.Id)).Select<Signature, object>((Func<Signature, object>)(sign => sign[this.Parameter]));
            // With an index, only the signature at that position among the type's signatures is
            // compared, and too few signatures means false; without one, any matching signature is
            // enough, and none gives false.
            if (this.SignatureIndex >= 0)
            {
                object[] array = enumerable.ToArray<object>();
                return array.Length > this.SignatureIndex && @operator.Compare(array[this.SignatureIndex], value);
            }
            return enumerable.Any<object>((Func<object, bool>)(val => @operator.Compare(val, value)));
        }

        protected override bool EqualsCore(PathItem other)
        {
            // The index is part of identity, so the same parameter at different positions compares
            // unequal.
            return other is SignatureParameterItem signatureParameterItem && this.Parameter == signatureParameterItem.Parameter && this.SignatureIndex == signatureParameterItem.SignatureIndex;
        }

        protected override int GetHashCodeCore()
        {
            // Parameter as an int times 397, XORed with the index: a parameter of value 3 with
            // index 1 gives 1191 ^ 1 = 1190.
            return (int)this.Parameter * 397 ^ this.SignatureIndex;
        }
    }
}
