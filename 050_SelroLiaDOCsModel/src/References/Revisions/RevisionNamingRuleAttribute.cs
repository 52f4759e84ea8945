/*
 * Class attribute holding the Guid of a revision naming rule, or an inherit flag meaning no rule
 * of its own. Inheriting keeps the value Guid.Empty and writes an empty XML element. A Guid read
 * back from XML clears the flag. The caption is fixed, and the attribute can be neither renamed
 * nor removed.
 */
using System;
using System.Xml;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Revisions
{
	class RevisionNamingRuleAttribute : ClassObjectAttribute
	{
		private Guid _value;
		private bool _isInherit;

		internal RevisionNamingRuleAttribute()
		{
			_isInherit = true;
		}

        public override bool CanChangeCaption
		{
			get { return false; }
		}

		public override bool IsSystem
		{
			get { return true; }
		}

		public override string Caption
		{
			get { return Texts.RevisionNamingRuleText; }
			set { throw new NotSupportedException(); }
		}

		public override object Value
		{
			get { return _value; }
			set
			{
				// Only Guid values are accepted; anything else, or a read-only attribute, throws.
				if (this.IsReadOnly || !(value is Guid))
					throw new NotSupportedException();
				Guid newValue = (Guid)value;
				// An unchanged value returns early, so SetModified is not raised.
				if (newValue == _value)
					return;

				_value = newValue;
                SetModified();
			}
		}

		public override bool CanRemove
		{
			get { return false; }
		}

		public bool IsInherit
		{
			get { return _isInherit; }
			set
			{
				if (_isInherit == value)
					return;
				_isInherit = value;
                // Switching back to inherit drops the stored Guid.
                if (_isInherit)
                    _value = Guid.Empty;
                SetModified();
			}
		}

        protected override void ReadXml(XmlReader reader)
		{
			// The state is reset first, so an empty element reads as inherited.
			_isInherit = true;
			_value = Guid.Empty;
			bool isEmptyElement = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (isEmptyElement)
				return;

			// Text that fails to parse leaves the flag set and _value at Guid.Empty.
			if (Guid.TryParse(reader.ReadContentAsString(), out _value))
				_isInherit = false;
			reader.ReadEndElement();
		}

		protected override void WriteXml(XmlWriter writer)
		{
			// An inherited attribute writes no content, which ReadXml reads back as inherited.
			if (!_isInherit)
				writer.WriteValue(_value.ToString());
		}

        public override ClassObjectAttribute Clone()
        {
            return new RevisionNamingRuleAttribute()
            {
                _isInherit = this._isInherit,
                _value = this._value
            };
        }
    }
}
